using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenreVik.Controls
{
    /// <summary>
    /// Label whose text (a symbol glyph) can be drawn with an outline, as the map draws a symbol
    /// with its halo or an area with its border.
    /// </summary>
    internal class HaloLabel : Label
    {
        private bool halo;
        private Brush haloColor = Brushes.Black;
        private float haloWidth = 1;

        internal bool Halo
        {
            get { return halo; }
            set { halo = value; Invalidate(); }
        }

        internal Brush HaloColor
        {
            get { return haloColor; }
            set { haloColor = value; Invalidate(); }
        }

        internal float HaloWidth
        {
            get { return haloWidth; }
            set { haloWidth = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!halo || haloColor == null || Text.Length == 0)
            {
                base.OnPaint(e);
                return;
            }
            if (Image != null)
            {
                e.Graphics.DrawImage(Image, 0, 0);
            }
            using (GraphicsPath path = new GraphicsPath())
            using (Pen pen = new Pen(haloColor, (haloWidth > 0 ? haloWidth : 1) * 2))
            using (SolidBrush fore = new SolidBrush(ForeColor))
            {
                path.AddString(Text, Font.FontFamily, (int)Font.Style, e.Graphics.DpiY * Font.SizeInPoints / 72, new Point(Padding.Left, Padding.Top), StringFormat.GenericDefault);
                pen.LineJoin = LineJoin.Round;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.DrawPath(pen, path);
                e.Graphics.FillPath(fore, path);
            }
        }
    }
}
