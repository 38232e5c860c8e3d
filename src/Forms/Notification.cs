using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal class Notification : Form
    {
        private Timer closeTimer = new Timer();

        internal Notification(string message) : this(message, "ZenreVik", 5000)
        {
        }

        internal Notification(string message, int ms) : this(message, "ZenreVik", ms)
        {
        }

        internal Notification(string message, string title, int ms) : this(message, title, null, null, ms)
        {
        }

        internal Notification(string message, string title, string site, string download, int ms)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ShowInTaskbar = false;
            ClientSize = new Size(360, 140);
            Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, Padding = new Padding(10) });
            if (!string.IsNullOrEmpty(site))
            {
                LinkLabel link = new LinkLabel { Text = site, Dock = DockStyle.Bottom, Padding = new Padding(10, 0, 10, 10), Height = 30 };
                link.LinkClicked += delegate
                {
                    Uri uri;
                    if (Uri.TryCreate(download, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
                        System.Diagnostics.Process.Start(uri.AbsoluteUri);
                };
                Controls.Add(link);
            }
            closeTimer.Interval = ms;
            closeTimer.Tick += delegate { closeTimer.Stop(); Close(); };
            Shown += delegate { closeTimer.Start(); };
            Disposed += delegate { closeTimer.Dispose(); };
        }
    }
}
