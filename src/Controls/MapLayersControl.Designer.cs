using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Controls
{
    partial class MapLayersControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        internal FlowLayoutPanel flpLayers;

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
            this.flpLayers = new FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // flpLayers
            // 
            this.flpLayers.AllowDrop = true;
            this.flpLayers.AutoScroll = true;
            this.flpLayers.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flpLayers.BackColor = Color.White;
            this.flpLayers.Dock = DockStyle.Fill;
            this.flpLayers.FlowDirection = FlowDirection.TopDown;
            this.flpLayers.Location = new Point(0, 0);
            this.flpLayers.Margin = new Padding(0);
            this.flpLayers.Name = "flpLayers";
            this.flpLayers.Size = new Size(200, 100);
            this.flpLayers.TabIndex = 0;
            this.flpLayers.DragDrop += new DragEventHandler(this.flpLayers_DragDrop);
            this.flpLayers.DragEnter += new DragEventHandler(this.flpLayers_DragEnter);
            // 
            // MapLayersControl
            // 
            this.AutoScaleDimensions = new SizeF(120F, 120F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = Color.White;
            this.Controls.Add(this.flpLayers);
            this.Margin = new Padding(0);
            this.MinimumSize = new Size(200, 100);
            this.Name = "MapLayersControl";
            this.Size = new Size(200, 100);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
