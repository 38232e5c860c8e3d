namespace ZenreVik.Controls.MapLayerItem
{
    partial class ItemControlThematic
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblValue = new System.Windows.Forms.Label();
            this.btnValue = new System.Windows.Forms.Button();
            this.btnColor = new HaloLabel();
            this.SuspendLayout();
            // 
            // lblValue
            // 
            this.lblValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblValue.Location = new System.Drawing.Point(32, 9);
            this.lblValue.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(169, 20);
            this.lblValue.TabIndex = 1;
            this.lblValue.Text = "label1";
            // 
            // btnValue
            // 
            this.btnValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnValue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnValue.Location = new System.Drawing.Point(28, 6);
            this.btnValue.Margin = new System.Windows.Forms.Padding(0);
            this.btnValue.Name = "btnValue";
            this.btnValue.Size = new System.Drawing.Size(172, 25);
            this.btnValue.TabIndex = 2;
            this.btnValue.Text = "button1";
            this.btnValue.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnValue.UseVisualStyleBackColor = true;
            this.btnValue.Click += new System.EventHandler(this.btnValue_Click);
            // 
            // btnColor
            // 
            this.btnColor.AutoSize = true;
            this.btnColor.BackColor = System.Drawing.Color.Transparent;
            this.btnColor.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnColor.Font = new System.Drawing.Font("Wingdings 2", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.btnColor.Location = new System.Drawing.Point(3, 0);
            this.btnColor.Margin = new System.Windows.Forms.Padding(0);
            this.btnColor.Name = "btnColor";
            this.btnColor.Size = new System.Drawing.Size(37, 29);
            this.btnColor.TabIndex = 0;
            this.btnColor.Text = "\uF098";
            this.btnColor.Click += new System.EventHandler(this.btnColor_Click);
            // 
            // ItemControlThematic
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnValue);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.btnColor);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.MaximumSize = new System.Drawing.Size(0, 27);
            this.Name = "ItemControlThematic";
            this.Size = new System.Drawing.Size(203, 27);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal HaloLabel btnColor;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Button btnValue;
    }
}
