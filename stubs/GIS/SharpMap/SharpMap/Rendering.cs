// Stand-in for SharpMap 1.x rendering: VectorRenderer, symbolizers, label collision detection
// and SharpMap.Utilities.Transform.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using GeoAPI.Geometries;
using SharpMap.Rendering.Symbolizer;

namespace SharpMap.Rendering
{
    public static class VectorRenderer
    {
        private static PointF[] ToImage(IEnumerable<Coordinate> coordinates, Map map) => coordinates.Select(map.WorldToImage).ToArray();

        /// <summary>
        /// The clip argument is ignored and the polygon is always drawn unclipped; SharpMap clips
        /// it to the map view when clip is true.
        /// </summary>
        public static void DrawPolygon(Graphics g, IPolygon polygon, Brush brush, Pen pen, bool clip, Map map)
        {
            if (polygon.ExteriorRing == null || polygon.ExteriorRing.Coordinates.Length < 3) return;
            using (var path = new GraphicsPath(FillMode.Alternate))
            {
                path.AddPolygon(ToImage(polygon.ExteriorRing.Coordinates, map));
                foreach (var hole in polygon.InteriorRings.Where(h => h.Coordinates.Length >= 3))
                    path.AddPolygon(ToImage(hole.Coordinates, map));
                if (brush != null) g.FillPath(brush, path);
                if (pen != null) g.DrawPath(pen, path);
            }
        }

        public static void DrawMultiPolygon(Graphics g, IMultiPolygon multiPolygon, Brush brush, Pen pen, bool clip, Map map)
        {
            foreach (IPolygon polygon in multiPolygon) DrawPolygon(g, polygon, brush, pen, clip, map);
        }

        /// <summary>
        /// offset is ignored in this stub; SharpMap shifts the line sideways by that many pixels.
        /// </summary>
        public static void DrawLineString(Graphics g, ILineString line, Pen pen, Map map, float offset = 0)
        {
            if (pen != null && line.Coordinates.Length > 1) g.DrawLines(pen, ToImage(line.Coordinates, map));
        }

        public static void DrawMultiLineString(Graphics g, IMultiLineString lines, Pen pen, Map map, float offset = 0)
        {
            foreach (ILineString line in lines) DrawLineString(g, line, pen, map, offset);
        }

        public static void DrawPoint(IPointSymbolizer symbolizer, Graphics g, IPoint point, Map map, Pen outline = null)
        {
            symbolizer.Render(map, point, g);
        }

        public static void DrawPoint(Graphics g, IPoint point, Image symbol, float symbolScale, PointF offset, float rotation, Map map, Pen outline = null)
        {
            var p = map.WorldToImage(point.Coordinate);
            // Without a symbol this stub draws an 8-pixel black dot, where SharpMap draws its
            // built-in default point symbol.
            if (symbol == null)
            {
                DrawPoint(g, point, Brushes.Black, 8, offset, map, outline);
                return;
            }
            var state = g.Save();
            g.TranslateTransform(p.X + offset.X, p.Y + offset.Y);
            g.RotateTransform(rotation);
            float w = symbol.Width * symbolScale, h = symbol.Height * symbolScale;
            g.DrawImage(symbol, -w / 2, -h / 2, w, h);
            g.Restore(state);
        }

        public static void DrawPoint(Graphics g, IPoint point, Brush brush, float size, PointF offset, Map map, Pen outline = null)
        {
            var p = map.WorldToImage(point.Coordinate);
            var rect = new RectangleF(p.X + offset.X - size / 2, p.Y + offset.Y - size / 2, size, size);
            g.FillEllipse(brush, rect);
            if (outline != null) g.DrawEllipse(outline, rect);
        }

        public static void DrawMultiPoint(IPointSymbolizer symbolizer, Graphics g, IMultiPoint points, Map map)
        {
            foreach (IPoint point in points) DrawPoint(symbolizer, g, point, map);
        }

        public static void DrawMultiPoint(Graphics g, IMultiPoint points, Image symbol, float symbolScale, PointF offset, float rotation, Map map)
        {
            foreach (IPoint point in points) DrawPoint(g, point, symbol, symbolScale, offset, rotation, map);
        }

        public static void DrawMultiPoint(Graphics g, IMultiPoint points, Brush brush, float size, PointF offset, Map map, Pen outline = null)
        {
            foreach (IPoint point in points) DrawPoint(g, point, brush, size, offset, map, outline);
        }
    }

    public class Label
    {
        public string Text { get; set; }
        public RectangleF Box { get; set; }
    }

    public class LabelCollisionDetection
    {
        public delegate void LabelFilterMethod(List<Label> labels);

        public static void ThoroughCollisionDetection(List<Label> labels)
        {
            var kept = new List<Label>();
            foreach (var label in labels)
                if (!kept.Any(k => k.Box.IntersectsWith(label.Box))) kept.Add(label);
            labels.Clear();
            labels.AddRange(kept);
        }
    }
}

namespace SharpMap.Rendering.Symbolizer
{
    public interface IPointSymbolizer : ICloneable
    {
        void Render(Map map, IPoint point, Graphics g);
    }

    public interface ILineSymbolizer
    {
        void Begin(Graphics g, Map map, int aproximateNumberOfGeometries);
        void Render(Map map, ILineal lineal, Graphics g);
        void Symbolize(Graphics g, Map map);
        void End(Graphics g, Map map);
    }

    public class CharacterPointSymbolizer : IPointSymbolizer
    {
        public Font Font { get; set; } = new Font("Arial", 12);
        public int CharacterIndex { get; set; } = 65;
        public Brush Foreground { get; set; } = new SolidBrush(Color.Black);
        public bool HaloEnabled { get; set; }
        public float Halo { get; set; }
        public Brush HaloBrush { get; set; } = new SolidBrush(Color.White);

        public object Clone() => MemberwiseClone();

        public void Render(Map map, IPoint point, Graphics g)
        {
            var p = map.WorldToImage(point.Coordinate);
            var text = ((char)CharacterIndex).ToString();
            using (var path = new GraphicsPath())
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                path.AddString(text, Font.FontFamily, (int)Font.Style, Font.Size * g.DpiY / 72, p, format);
                if (HaloEnabled && HaloBrush != null)
                    using (var pen = new Pen(HaloBrush, 2 * Halo) { LineJoin = LineJoin.Round })
                        g.DrawPath(pen, path);
                g.FillPath(Foreground, path);
            }
        }
    }
}

namespace SharpMap.Utilities
{
    public static class Transform
    {
        public static PointF WorldtoMap(Coordinate p, Map map) => map.WorldToImage(p);
    }
}
