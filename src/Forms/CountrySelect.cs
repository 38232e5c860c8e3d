/*
 * Lets the user pick one country from the ISOCountries resource, filtered to rows whose CATEGORY
 * is self_governing and sorted by LISTNAME_EN. The combo box shows the list name and carries
 * GAUL_CODE as its value, and starts on Netherlands when that entry exists. The OK button is
 * enabled only while an item is selected. Clicking it passes the selected code to
 * RegistrationCheck.setProductType, and the form closes only when that call returns true.
 */
using System;
using System.Windows.Forms;
using ZenreVik.Helpers;
using ZenreVik.Security;
using ZenreVik.Properties;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;


namespace ZenreVik.Forms
{
    internal class CountrySelect : Form
    {
        /// <summary>
        /// Window style bit for the system menu; clearing it from the style also drops the
        /// title-bar close box.
        /// </summary>
        private const int WS_SYSMENU = 0x80000;
        private IContainer components;
        private Label label1;
        private ComboBox cbCountrySelect;
        private Button btnSaveResult;

        protected override CreateParams CreateParams
        {
            get
            {
                // Remove the Close (X) control box on the right hand side of title bar.
                CreateParams cp = base.CreateParams;
                cp.Style &= ~WS_SYSMENU;
                return cp;
            }
        }

        internal CountrySelect()
        {
            InitializeComponent();

            List<string> mHeader = new List<string>();
            // The resource is parsed as a '|' separated table; the view's filter and sort do not
            // change the underlying table.
            System.Data.DataView viewGeocode = Csv.DataSetGet(Resources.ISOCountries, "|", out mHeader).DefaultView;
            viewGeocode.RowFilter = "CATEGORY = 'self_governing'";
            viewGeocode.Sort = "LISTNAME_EN";
            cbCountrySelect.DisplayMember = "LISTNAME_EN";
            cbCountrySelect.ValueMember = "GAUL_CODE";
            // DataSource is set last so the display and value members are already in place when
            // the items are bound.
            cbCountrySelect.DataSource = viewGeocode;

            // FindStringExact returns -1 when nothing matches, so the default is applied only if
            // that exact name is in the list; otherwise the binding's own first selection stays.
            if (cbCountrySelect.Items.Count > 0 && cbCountrySelect.FindStringExact("Netherlands") > -1)
            {
                cbCountrySelect.SelectedIndex = cbCountrySelect.FindStringExact("Netherlands");
            }
        }

        private void cbCountrySelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbCountrySelect.SelectedItem != null)
            {
                btnSaveResult.Enabled = true;
            }
            else
            {
                btnSaveResult.Enabled = false;
            }
        }

        private void btnSaveResult_Click(object sender, EventArgs e)
        {
            // The && short-circuits, so setProductType is never called without a selection; a
            // false return leaves the form open so the user can choose again.
            if (cbCountrySelect.SelectedItem != null && (new RegistrationCheck().setProductType(cbCountrySelect.SelectedValue.ToString())))
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CountrySelect));
            this.label1 = new System.Windows.Forms.Label();
            this.cbCountrySelect = new System.Windows.Forms.ComboBox();
            this.btnSaveResult = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(29, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(290, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please select a country which will be availble for geocoding.\r\nThis can only be c" +
        "hanged once a year!";
            // 
            // cbCountrySelect
            // 
            this.cbCountrySelect.FormattingEnabled = true;
            this.cbCountrySelect.Location = new System.Drawing.Point(32, 70);
            this.cbCountrySelect.Name = "cbCountrySelect";
            this.cbCountrySelect.Size = new System.Drawing.Size(226, 21);
            this.cbCountrySelect.TabIndex = 1;
            this.cbCountrySelect.SelectedIndexChanged += new System.EventHandler(this.cbCountrySelect_SelectedIndexChanged);
            // 
            // btnSaveResult
            // 
            this.btnSaveResult.Enabled = false;
            this.btnSaveResult.Location = new System.Drawing.Point(124, 117);
            this.btnSaveResult.Name = "btnSaveResult";
            this.btnSaveResult.Size = new System.Drawing.Size(75, 23);
            this.btnSaveResult.TabIndex = 2;
            this.btnSaveResult.Text = "OK";
            this.btnSaveResult.UseVisualStyleBackColor = true;
            this.btnSaveResult.Click += new System.EventHandler(this.btnSaveResult_Click);
            // 
            // CountrySelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(327, 152);
            this.Controls.Add(this.btnSaveResult);
            this.Controls.Add(this.cbCountrySelect);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CountrySelect";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CountrySelect";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
