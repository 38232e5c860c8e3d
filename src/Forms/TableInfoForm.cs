/*
 * Shows a read-only grid under a title supplied by the caller, filled by one of two ShowData
 * overloads. A FeatureDataTable with more than one row is bound directly. With zero or one row it
 * is transposed, so each source column becomes a field-name row. Text is split into lines; when it
 * contains "^^" anywhere, the lines become name/value pairs in two columns, otherwise a single
 * Result column. The form itself only centres on load.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SharpMap.Data;

namespace ZenreVik.Forms
{
    internal class TableInfoForm : Form
    {
        private DataGridView dataGridView1;

        internal TableInfoForm()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void TableInfoForm_Load(object sender, EventArgs e)
        {
            CenterToScreen();
        }

        internal void ShowData(FeatureDataTable TableInfoFormData, string TableInfoFormTitle)
        {
            this.Text = TableInfoFormTitle;
            dataGridView1.AutoGenerateColumns = true;

            // Several features are listed one per row as bound; a single feature reads better
            // transposed into field and value rows.
            if (TableInfoFormData.Rows.Count > 1)
            {   
                dataGridView1.DataSource = TableInfoFormData;
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            }
            else
            {
                DataTable tempInfoTable = new DataTable();
                tempInfoTable.Columns.Add("Field Name");
                // Adds one column per source row: the first is named Value and later ones get
                // default names. With zero rows only Field Name exists, so the grid lists the
                // captions alone.
                for (int i = 0; i < TableInfoFormData.Rows.Count; i++)
                {
                    if (i == 0)
                    {
                        tempInfoTable.Columns.Add("Value");
                    }
                    else
                    {
                        tempInfoTable.Columns.Add();
                    }
                }

                for (int i = 0; i < TableInfoFormData.Columns.Count; i++)
                {
                    DataRow currentRow = tempInfoTable.NewRow();
                    currentRow[0] = TableInfoFormData.Columns[i].Caption;
                    for (int rowNumber = 0; rowNumber < TableInfoFormData.Rows.Count; rowNumber++)
                    {
                        // Index rowNumber+1 skips the Field Name column. For example, one row with
                        // columns A and B gives the rows (A, a) and (B, b).
                        currentRow[rowNumber + 1] = TableInfoFormData.Rows[rowNumber][i];
                    }
                    tempInfoTable.Rows.Add(currentRow);
                }

                dataGridView1.DataSource = tempInfoTable;
                dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                // The field-name column sizes to its displayed text while the value columns share
                // the remaining width.
                dataGridView1.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            }

            dataGridView1.AutoResizeColumns();
        }

        internal void ShowData(string TableInfoFormData, string TableInfoFormTitle)
        {
            this.Text = TableInfoFormTitle;
            dataGridView1.AutoGenerateColumns = true;

            DataTable tempInfoTable = new DataTable();
            // One check over the whole text picks the layout; in two-column mode, lines without
            // "^^" fill only the first column.
            if (TableInfoFormData.Contains("^^"))
            {
                tempInfoTable.Columns.Add("Name", typeof(string));
                tempInfoTable.Columns.Add("Value", typeof(string));
            }
            else
            {
                tempInfoTable.Columns.Add("Result", typeof(string));
            }
            // Splits on both CRLF and LF; StringSplitOptions.None keeps empty lines, including a
            // trailing one, as empty rows.
            foreach (string row in TableInfoFormData.Split(new string[] {"\r\n", "\n" }, StringSplitOptions.None))
            {
                DataRow currentRow = tempInfoTable.NewRow();
                if(row.Contains("^^") && tempInfoTable.Columns.Count > 1)
                {
                    // Only the text before and after the first "^^" is kept; "a^^b^^c" gives a and
                    // b, dropping c.
                    string[] cols = row.Split(new string[] { "^^" }, StringSplitOptions.None);
                    currentRow[0] = cols[0];
                    currentRow[1] = cols[1];
                }
                else
                {
                    currentRow[0] = row;
                }
                tempInfoTable.Rows.Add(currentRow);
            }

            dataGridView1.DataSource = tempInfoTable;
            dataGridView1.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            if (tempInfoTable.Columns.Count > 1)
            {
                dataGridView1.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            dataGridView1.AutoResizeColumns();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string strLink = e.Link.LinkData.ToString();
            //Open link
            if (strLink != null && strLink.Length > 0)
            {
                System.Diagnostics.Process.Start(strLink);
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableInfoForm));
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.Size = new System.Drawing.Size(298, 117);
            this.dataGridView1.TabIndex = 0;
            // 
            // TableInfoForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(298, 117);
            this.Controls.Add(this.dataGridView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TableInfoForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TableInfoForm";
            this.Load += new System.EventHandler(this.TableInfoForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
