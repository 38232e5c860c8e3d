/*
 * Asks for a drive time in minutes, limited to 1–240 and starting at 5, and copies the spinner
 * value into iMinutes on every change so the caller can read it after the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal class IsochroneSettings : Form
    {
        private IContainer components;
        private NumericUpDown nudIsoMinutes;
        private Label lblIsoSettings;
        private Label lblIsoText;
        /// <summary>
        /// Starts at 5 to match the spinner, because ValueChanged is wired only after the initial
        /// Value is set and does not fire for it.
        /// </summary>
        internal int iMinutes = 5;

        internal IsochroneSettings()
        {
            InitializeComponent();
        }

        private void nudIsoMinutes_ValueChanged(object sender, EventArgs e)
        {
            iMinutes = Convert.ToInt32(nudIsoMinutes.Value);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IsochroneSettings));
            this.nudIsoMinutes = new System.Windows.Forms.NumericUpDown();
            this.lblIsoSettings = new System.Windows.Forms.Label();
            this.lblIsoText = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nudIsoMinutes)).BeginInit();
            this.SuspendLayout();
            // 
            // nudIsoMinutes
            // 
            this.nudIsoMinutes.Location = new System.Drawing.Point(36, 81);
            this.nudIsoMinutes.Maximum = new decimal(new int[] {
            240,
            0,
            0,
            0});
            this.nudIsoMinutes.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudIsoMinutes.Name = "nudIsoMinutes";
            this.nudIsoMinutes.Size = new System.Drawing.Size(63, 20);
            this.nudIsoMinutes.TabIndex = 0;
            this.nudIsoMinutes.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudIsoMinutes.ValueChanged += new System.EventHandler(this.nudIsoMinutes_ValueChanged);
            // 
            // lblIsoSettings
            // 
            this.lblIsoSettings.AutoSize = true;
            this.lblIsoSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblIsoSettings.Location = new System.Drawing.Point(33, 33);
            this.lblIsoSettings.Name = "lblIsoSettings";
            this.lblIsoSettings.Size = new System.Drawing.Size(136, 16);
            this.lblIsoSettings.TabIndex = 1;
            this.lblIsoSettings.Text = "Isochrone Settings";
            // 
            // lblIsoText
            // 
            this.lblIsoText.AutoSize = true;
            this.lblIsoText.Location = new System.Drawing.Point(33, 55);
            this.lblIsoText.Name = "lblIsoText";
            this.lblIsoText.Size = new System.Drawing.Size(177, 13);
            this.lblIsoText.TabIndex = 2;
            this.lblIsoText.Text = "Enter the drivetime value in minutes:";
            // 
            // IsochroneSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(241, 138);
            this.Controls.Add(this.lblIsoText);
            this.Controls.Add(this.lblIsoSettings);
            this.Controls.Add(this.nudIsoMinutes);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "IsochroneSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Isochrone Settings";
            ((System.ComponentModel.ISupportInitialize)(this.nudIsoMinutes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
