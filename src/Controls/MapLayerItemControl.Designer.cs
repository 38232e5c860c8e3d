using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Controls
{
    partial class MapLayerItemControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MapLayerItemControl
            // 
            this.AutoScaleDimensions = new SizeF(120F, 120F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.White;
            this.Margin = new Padding(0, 0, 0, 3);
            this.MinimumSize = new Size(230, 0);
            this.Name = "MapLayerItemControl";
            this.Size = new Size(230, 0);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
