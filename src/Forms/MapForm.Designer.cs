namespace ZenreVik.Forms
{
    partial class MapForm
    {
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
            this.mapBox1 = new SharpMap.Forms.MapBox();
            this.btnPan = new System.Windows.Forms.Button();
            this.btnZoomIn = new System.Windows.Forms.Button();
            this.btnZoomOut = new System.Windows.Forms.Button();
            this.btnZoomInBox = new System.Windows.Forms.Button();
            this.btnMeasure = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            this.infoBox = new System.Windows.Forms.TextBox();
            this.contextMenuStripMap = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.viewAllLayersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.previousViewtoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.hideDistanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pDFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modifySizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.modifyZoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStripMap.SuspendLayout();
            this.mapBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mapBox1: fills the form, so form client and map image coordinates coincide
            // 
            this.mapBox1.BackColor = System.Drawing.Color.White;
            this.mapBox1.ContextMenuStrip = this.contextMenuStripMap;
            this.mapBox1.Controls.Add(this.btnPan);
            this.mapBox1.Controls.Add(this.btnZoomIn);
            this.mapBox1.Controls.Add(this.btnZoomOut);
            this.mapBox1.Controls.Add(this.btnZoomInBox);
            this.mapBox1.Controls.Add(this.btnMeasure);
            this.mapBox1.Controls.Add(this.btnSelect);
            this.mapBox1.Controls.Add(this.infoBox);
            this.mapBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapBox1.Location = new System.Drawing.Point(0, 0);
            this.mapBox1.Name = "mapBox1";
            this.mapBox1.Size = new System.Drawing.Size(800, 600);
            this.mapBox1.TabIndex = 0;
            this.mapBox1.MouseHover += new System.EventHandler(this.MapUserControl_MouseHover);
            this.mapBox1.GeometryDefined += this.mapBox1_GeometryDefined;
            this.mapBox1.MouseUp += this.mapBox1_MouseUp;
            this.mapBox1.MouseMove += this.mapBox1_MouseMove;
            this.mapBox1.MapRefreshed += new System.EventHandler(this.mapBox1_MapRefreshed);
            this.mapBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.mapBox1_MouseClick);
            this.mapBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.mapBox1_Paint);
            this.mapBox1.DoubleClick += new System.EventHandler(this.mapBox1_DoubleClick);
            // 
            // btnPan
            // 
            this.btnPan.BackColor = System.Drawing.Color.CornflowerBlue;
            this.btnPan.Location = new System.Drawing.Point(8, 8);
            this.btnPan.Name = "btnPan";
            this.btnPan.Size = new System.Drawing.Size(60, 26);
            this.btnPan.TabIndex = 1;
            this.btnPan.Text = "Pan";
            this.btnPan.UseVisualStyleBackColor = false;
            this.btnPan.Click += new System.EventHandler(this.btnPan_Click);
            // 
            // btnZoomIn
            // 
            this.btnZoomIn.BackColor = System.Drawing.Color.Lavender;
            this.btnZoomIn.Location = new System.Drawing.Point(8, 38);
            this.btnZoomIn.Name = "btnZoomIn";
            this.btnZoomIn.Size = new System.Drawing.Size(60, 26);
            this.btnZoomIn.TabIndex = 2;
            this.btnZoomIn.Text = "+";
            this.btnZoomIn.UseVisualStyleBackColor = false;
            this.btnZoomIn.Click += new System.EventHandler(this.btnZoomIn_Click);
            // 
            // btnZoomOut
            // 
            this.btnZoomOut.BackColor = System.Drawing.Color.Lavender;
            this.btnZoomOut.Location = new System.Drawing.Point(8, 68);
            this.btnZoomOut.Name = "btnZoomOut";
            this.btnZoomOut.Size = new System.Drawing.Size(60, 26);
            this.btnZoomOut.TabIndex = 3;
            this.btnZoomOut.Text = "-";
            this.btnZoomOut.UseVisualStyleBackColor = false;
            this.btnZoomOut.Click += new System.EventHandler(this.btnZoomOut_Click);
            // 
            // btnZoomInBox
            // 
            this.btnZoomInBox.BackColor = System.Drawing.Color.Lavender;
            this.btnZoomInBox.Location = new System.Drawing.Point(8, 98);
            this.btnZoomInBox.Name = "btnZoomInBox";
            this.btnZoomInBox.Size = new System.Drawing.Size(60, 26);
            this.btnZoomInBox.TabIndex = 4;
            this.btnZoomInBox.Text = "Zoom";
            this.btnZoomInBox.UseVisualStyleBackColor = false;
            this.btnZoomInBox.Click += new System.EventHandler(this.btnZoomInBox_Click);
            // 
            // btnMeasure
            // 
            this.btnMeasure.BackColor = System.Drawing.Color.Lavender;
            this.btnMeasure.Location = new System.Drawing.Point(8, 128);
            this.btnMeasure.Name = "btnMeasure";
            this.btnMeasure.Size = new System.Drawing.Size(60, 26);
            this.btnMeasure.TabIndex = 5;
            this.btnMeasure.Text = "Measure";
            this.btnMeasure.UseVisualStyleBackColor = false;
            this.btnMeasure.Click += new System.EventHandler(this.btnMeasure_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.BackColor = System.Drawing.Color.Lavender;
            this.btnSelect.Location = new System.Drawing.Point(8, 158);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(60, 26);
            this.btnSelect.TabIndex = 6;
            this.btnSelect.Text = "Select";
            this.btnSelect.UseVisualStyleBackColor = false;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // infoBox
            // 
            this.infoBox.Location = new System.Drawing.Point(76, 8);
            this.infoBox.Multiline = true;
            this.infoBox.Name = "infoBox";
            this.infoBox.ReadOnly = true;
            this.infoBox.Size = new System.Drawing.Size(200, 80);
            this.infoBox.TabIndex = 7;
            this.infoBox.Visible = false;
            // 
            // contextMenuStripMap
            // 
            this.contextMenuStripMap.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewAllLayersToolStripMenuItem,
            this.previousViewtoolStripMenuItem,
            this.toolStripSeparator1,
            this.hideDistanceToolStripMenuItem,
            this.toolStripSeparator2,
            this.saveAsToolStripMenuItem,
            this.copyToClipboardToolStripMenuItem,
            this.modifySizeToolStripMenuItem,
            this.modifyZoomToolStripMenuItem});
            this.contextMenuStripMap.Name = "contextMenuStripMap";
            this.viewAllLayersToolStripMenuItem.Name = "viewAllLayersToolStripMenuItem";
            this.viewAllLayersToolStripMenuItem.Text = "View all layers";
            this.viewAllLayersToolStripMenuItem.Click += new System.EventHandler(this.viewAllLayersToolStripMenuItem_Click);
            this.previousViewtoolStripMenuItem.Name = "previousViewtoolStripMenuItem";
            this.previousViewtoolStripMenuItem.Text = "Previous view";
            this.previousViewtoolStripMenuItem.Click += new System.EventHandler(this.previousViewtoolStripMenuItem_Click);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.hideDistanceToolStripMenuItem.Name = "hideDistanceToolStripMenuItem";
            this.hideDistanceToolStripMenuItem.Text = "Hide scalebar";
            this.hideDistanceToolStripMenuItem.Click += new System.EventHandler(this.hideDistanceToolStripMenuItem_Click);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.saveAsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.imageToolStripMenuItem,
            this.pDFToolStripMenuItem});
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Text = "Save as";
            this.imageToolStripMenuItem.Name = "imageToolStripMenuItem";
            this.imageToolStripMenuItem.Text = "Image";
            this.imageToolStripMenuItem.Click += new System.EventHandler(this.imageToolStripMenuItem_Click);
            this.pDFToolStripMenuItem.Name = "pDFToolStripMenuItem";
            this.pDFToolStripMenuItem.Text = "PDF";
            this.pDFToolStripMenuItem.Click += new System.EventHandler(this.pDFToolStripMenuItem_Click);
            this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            this.copyToClipboardToolStripMenuItem.Text = "Copy to clipboard";
            this.copyToClipboardToolStripMenuItem.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
            this.modifySizeToolStripMenuItem.Name = "modifySizeToolStripMenuItem";
            this.modifySizeToolStripMenuItem.Text = "Modify size";
            this.modifySizeToolStripMenuItem.Visible = false;
            this.modifyZoomToolStripMenuItem.Name = "modifyZoomToolStripMenuItem";
            this.modifyZoomToolStripMenuItem.Text = "Modify zoom";
            this.modifyZoomToolStripMenuItem.Visible = false;
            // 
            // MapForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.mapBox1);
            this.Name = "MapForm";
            this.Load += new System.EventHandler(this.MapUserControl_Load);
            this.Move += new System.EventHandler(this.MapForm_Move);
            this.contextMenuStripMap.ResumeLayout(false);
            this.mapBox1.ResumeLayout(false);
            this.mapBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
