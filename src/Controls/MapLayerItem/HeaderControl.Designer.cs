namespace ZenreVik.Controls.MapLayerItem
{
    partial class HeaderControl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.tlpHeader = new System.Windows.Forms.TableLayoutPanel();
            this.cbVisible = new System.Windows.Forms.CheckBox();
            this.btnColor = new HaloLabel();
            this.lblName = new System.Windows.Forms.Label();
            this.btnToggle = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnDelete = new System.Windows.Forms.Button();
            this.tlpHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlpHeader
            // 
            this.tlpHeader.AutoSize = true;
            this.tlpHeader.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tlpHeader.BackColor = System.Drawing.Color.FromArgb(193, 232, 210);
            this.tlpHeader.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tlpHeader.ColumnCount = 4;
            this.tlpHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tlpHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tlpHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpHeader.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.tlpHeader.Controls.Add(this.cbVisible, 0, 0);
            this.tlpHeader.Controls.Add(this.btnColor, 1, 0);
            this.tlpHeader.Controls.Add(this.lblName, 2, 0);
            this.tlpHeader.Controls.Add(this.btnToggle, 3, 0);
            this.tlpHeader.Cursor = System.Windows.Forms.Cursors.NoMoveVert;
            this.tlpHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpHeader.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.tlpHeader.Location = new System.Drawing.Point(0, 0);
            this.tlpHeader.Margin = new System.Windows.Forms.Padding(0);
            this.tlpHeader.MinimumSize = new System.Drawing.Size(100, 20);
            this.tlpHeader.Name = "tlpHeader";
            this.tlpHeader.RowCount = 1;
            this.tlpHeader.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpHeader.Size = new System.Drawing.Size(131, 35);
            this.tlpHeader.TabIndex = 0;
            // 
            // cbVisible
            // 
            this.cbVisible.AutoSize = true;
            this.cbVisible.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbVisible.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cbVisible.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cbVisible.Location = new System.Drawing.Point(3, 3);
            this.cbVisible.Name = "cbVisible";
            this.cbVisible.Size = new System.Drawing.Size(22, 27);
            this.cbVisible.TabIndex = 0;
            this.cbVisible.UseVisualStyleBackColor = true;
            this.cbVisible.CheckedChanged += new System.EventHandler(this.cbVisible_CheckedChanged);
            // 
            // btnColor
            // 
            this.btnColor.AutoSize = true;
            this.btnColor.BackColor = System.Drawing.Color.Transparent;
            this.btnColor.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnColor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnColor.Font = new System.Drawing.Font("Wingdings 2", 23F);
            this.btnColor.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.btnColor.Location = new System.Drawing.Point(31, 0);
            this.btnColor.Name = "btnColor";
            this.btnColor.Size = new System.Drawing.Size(26, 33);
            this.btnColor.TabIndex = 1;
            this.btnColor.Text = "\uF098";
            this.btnColor.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblName.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblName.Location = new System.Drawing.Point(63, 0);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(35, 33);
            this.lblName.TabIndex = 2;
            this.lblName.Text = "label1";
            this.lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnToggle
            // 
            this.btnToggle.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnToggle.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnToggle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnToggle.Image = global::ZenreVik.Properties.Resources.Expand;
            this.btnToggle.Location = new System.Drawing.Point(101, 5);
            this.btnToggle.Margin = new System.Windows.Forms.Padding(0, 3, 6, 3);
            this.btnToggle.Name = "btnToggle";
            this.btnToggle.Size = new System.Drawing.Size(22, 23);
            this.btnToggle.TabIndex = 3;
            this.btnToggle.UseVisualStyleBackColor = true;
            this.btnToggle.Click += new System.EventHandler(this.btnToggle_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.Transparent;
            this.btnDelete.FlatAppearance.BorderSize = 0;
            this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDelete.Image = global::ZenreVik.Properties.Resources.Gnome_Edit_Delete_25;
            this.btnDelete.Location = new System.Drawing.Point(95, 1);
            this.btnDelete.Margin = new System.Windows.Forms.Padding(2);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(30, 30);
            this.btnDelete.TabIndex = 14;
            this.btnDelete.UseVisualStyleBackColor = false;
            this.btnDelete.Visible = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // HeaderControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(159, 213, 183);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.tlpHeader);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "HeaderControl";
            this.Size = new System.Drawing.Size(131, 35);
            this.tlpHeader.ResumeLayout(false);
            this.tlpHeader.PerformLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox cbVisible;
        private HaloLabel btnColor;
        private System.Windows.Forms.Button btnToggle;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.ToolTip toolTip1;
        public System.Windows.Forms.TableLayoutPanel tlpHeader;
        private System.Windows.Forms.Button btnDelete;
    }
}
