using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal class LoadingForm : Form
    {
        internal Label lblProgress = new Label { Text = "0%", Dock = DockStyle.Bottom, TextAlign = ContentAlignment.MiddleCenter };

        internal LoadingForm()
        {
            Text = "Loading";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ClientSize = new Size(200, 90);
            Controls.Add(new PictureBox { Image = Properties.Resources.loading, Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.CenterImage });
            Controls.Add(lblProgress);
        }
    }
}
