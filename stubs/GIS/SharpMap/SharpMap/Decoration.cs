// Stand-in for SharpMap 1.x map decorations: Disclaimer and ScaleBar, placed by anchor.
using System;
using System.Drawing;
using System.Linq;

namespace SharpMap.Rendering.Decoration
{
    /// <summary>
    /// Decorations are drawn over the finished map. MapDecoration.Render asks the subclass for its
    /// inner size, pads it by BorderMargin, places the box 2 pixels in from the anchored corner,
    /// fills and outlines it, and then passes the inner rectangle to OnRender. Disclaimer draws its
    /// text there, and ScaleBar draws a banded bar sized from Zoom.
    /// </summary>
    public enum MapDecorationAnchor { LeftTop, RightTop, LeftBottom, RightBottom }

    public interface IMapDecoration
    {
        void Render(Graphics g, Map map);
    }

    public abstract class MapDecoration : IMapDecoration
    {
        public MapDecorationAnchor Anchor { get; set; } = MapDecorationAnchor.RightBottom;
        public Color BackgroundColor { get; set; } = Color.Transparent;
        public Color BorderColor { get; set; } = Color.Black;
        public int BorderWidth { get; set; } = 1;
        public Size BorderMargin { get; set; } = new Size(3, 3);
        public bool Enabled { get; set; } = true;

        protected abstract Size InternalSize(Graphics g, Map map);
        protected abstract void OnRender(Graphics g, Map map, RectangleF area);

        public void Render(Graphics g, Map map)
        {
            if (!Enabled) return;
            var inner = InternalSize(g, map);
            var size = new Size(inner.Width + 2 * BorderMargin.Width, inner.Height + 2 * BorderMargin.Height);
            var left = Anchor == MapDecorationAnchor.LeftTop || Anchor == MapDecorationAnchor.LeftBottom;
            var top = Anchor == MapDecorationAnchor.LeftTop || Anchor == MapDecorationAnchor.RightTop;
            var box = new Rectangle(left ? 2 : map.Size.Width - size.Width - 2, top ? 2 : map.Size.Height - size.Height - 2, size.Width, size.Height);
            using (var brush = new SolidBrush(BackgroundColor)) g.FillRectangle(brush, box);
            if (BorderWidth > 0) using (var pen = new Pen(BorderColor, BorderWidth)) g.DrawRectangle(pen, box);
            OnRender(g, map, new RectangleF(box.X + BorderMargin.Width, box.Y + BorderMargin.Height, inner.Width, inner.Height));
        }
    }

    public class Disclaimer : MapDecoration
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; } = new Font("Arial", 8);

        protected override Size InternalSize(Graphics g, Map map) => Size.Ceiling(g.MeasureString(Text, Font));

        protected override void OnRender(Graphics g, Map map, RectangleF area) => g.DrawString(Text, Font, Brushes.Black, area.Location);
    }
}

namespace SharpMap.Rendering.Decoration.ScaleBar
{
    public class ScaleBar : MapDecoration
    {
        private const int BarWidth = 150;
        private readonly Font _font = new Font("Arial", 8);

        public int MapUnit { get; set; } = 1;
        public int NumTicks { get; set; } = 4;
        public bool ShowVerbalScale { get; set; } = true;
        public Color BarColor1 { get; set; } = Color.Black;

        protected override Size InternalSize(Graphics g, Map map) => new Size(BarWidth + 30, ShowVerbalScale ? 40 : 26);

        protected override void OnRender(Graphics g, Map map, RectangleF area)
        {
            var metresPerPixel = map.Zoom / map.Size.Width;
            var step = Math.Pow(10, Math.Floor(Math.Log10(metresPerPixel * BarWidth)));
            var length = new[] { 5, 2, 1 }.Select(m => m * step).First(l => l <= metresPerPixel * BarWidth);
            var ticks = Math.Max(1, NumTicks);
            var pixels = (float)(length / metresPerPixel);
            for (var i = 0; i < ticks; i++)
                using (var brush = new SolidBrush(i % 2 == 0 ? BarColor1 : Color.White))
                    g.FillRectangle(brush, area.X + 5 + i * pixels / ticks, area.Y + 14, pixels / ticks, 6);
            using (var pen = new Pen(BarColor1)) g.DrawRectangle(pen, area.X + 5, area.Y + 14, pixels, 6);
            var text = length >= 1000 ? (length / 1000) + " km" : length + " m";
            g.DrawString("0", _font, Brushes.Black, area.X, area.Y);
            g.DrawString(text, _font, Brushes.Black, area.X + pixels - 5, area.Y);
            if (ShowVerbalScale)
                g.DrawString("1:" + Math.Round(metresPerPixel * g.DpiX / 0.0254).ToString("N0"), _font, Brushes.Black, area.X, area.Y + 24);
        }
    }
}
