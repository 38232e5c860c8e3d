// Stand-in for SharpMap 1.x layers (with the customised LayerModified event): ILayer, Layer,
// VectorLayer (asks its Theme for a style per feature) and LabelLayer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Rendering;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;

namespace SharpMap.Layers
{
    /// <summary>
    /// Layers the Map draws in order. Layer holds the shared settings and, when a
    /// CoordinateTransformation is set, converts envelopes and geometries between the source and
    /// target systems. VectorLayer and LabelLayer query their provider with the map envelope
    /// converted back to source coordinates, then transform each returned row's geometry forward.
    /// VectorLayer draws each geometry with the theme's style, or the layer's own style when there
    /// is no theme. LabelLayer draws a text label positioned by alignment and offset, after an
    /// optional collision filter.
    /// </summary>
    public interface ILayer
    {
        string LayerName { get; set; }
        bool Enabled { get; set; }
        int SRID { get; set; }
        int TargetSRID { get; set; }
        Envelope Envelope { get; }
        double MinVisible { get; set; }
        double MaxVisible { get; set; }
        void Render(Graphics g, Map map);
    }

    public abstract class Layer : ILayer, IDisposable
    {
        public delegate void LayerModifiedHandler(ILayer layer, LayerModifier layerModifier);
        public enum LayerModifier { Style, Data }

        public event LayerModifiedHandler LayerModified;

        protected Layer() { }
        protected Layer(IStyle style) { Style = style; }

        public string LayerName { get; set; }
        public bool Enabled { get; set; } = true;
        public virtual int SRID { get; set; }
        public int TargetSRID { get; set; }
        public double MinVisible { get; set; }
        public double MaxVisible { get; set; } = double.MaxValue;
        public IStyle Style { get; set; }
        public ICoordinateTransformation CoordinateTransformation { get; set; }
        public virtual Envelope Envelope => null;

        public virtual void Render(Graphics g, Map map) { }

        protected void OnLayerModified(LayerModifier modifier) { LayerModified?.Invoke(this, modifier); }

        protected virtual void ReleaseManagedResources() { }

        public virtual void Dispose() { ReleaseManagedResources(); }

        public override string ToString() => LayerName;

        internal Envelope ToTarget(Envelope box) =>
            CoordinateTransformation == null || box == null ? box : GeometryTransform.TransformBox(box, CoordinateTransformation.Source, CoordinateTransformation.Target);

        internal Envelope ToSource(Envelope box) =>
            CoordinateTransformation == null ? box : GeometryTransform.TransformBox(box, CoordinateTransformation.Target, CoordinateTransformation.Source);

        internal IGeometry ToTarget(IGeometry geometry) =>
            CoordinateTransformation == null ? geometry : GeometryTransform.TransformGeometry(geometry, CoordinateTransformation.Source, CoordinateTransformation.Target, CoordinateTransformation.TargetFactory);
    }

    public class VectorLayer : Layer
    {
        public VectorLayer(string layername) : base(new VectorStyle()) { LayerName = layername; }
        public VectorLayer(string layername, IProvider dataSource) : this(layername) { DataSource = dataSource; }

        public IProvider DataSource { get; set; }
        public new VectorStyle Style { get => (VectorStyle)base.Style; set => base.Style = value; }
        public ITheme Theme { get; set; }
        public bool isExportable { get; set; } = true;

        public override Envelope Envelope => DataSource == null ? null : ToTarget(DataSource.GetExtents());

        public override void Render(Graphics g, Map map)
        {
            if (DataSource == null || Style == null || !Style.Enabled) return;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var ds = new FeatureDataSet();
            DataSource.ExecuteIntersectionQuery(ToSource(map.Envelope), ds);
            foreach (FeatureDataRow row in ds.Tables[0].Rows)
            {
                var style = Theme == null ? Style : Theme.GetStyle(row) as VectorStyle;
                if (style != null && style.Enabled) RenderGeometry(g, map, ToTarget(row.Geometry), style);
            }
        }

        private static void RenderGeometry(Graphics g, Map map, IGeometry geometry, VectorStyle style)
        {
            var outline = style.EnableOutline ? style.Outline : null;
            switch (geometry.OgcGeometryType)
            {
                case OgcGeometryType.Polygon:
                    VectorRenderer.DrawPolygon(g, (IPolygon)geometry, style.Fill, outline, false, map);
                    break;
                case OgcGeometryType.MultiPolygon:
                    VectorRenderer.DrawMultiPolygon(g, (IMultiPolygon)geometry, style.Fill, outline, false, map);
                    break;
                case OgcGeometryType.LineString:
                    if (style.LineSymbolizer != null) style.LineSymbolizer.Render(map, (ILineal)geometry, g);
                    else VectorRenderer.DrawLineString(g, (ILineString)geometry, style.Line, map, style.LineOffset);
                    break;
                case OgcGeometryType.MultiLineString:
                    if (style.LineSymbolizer != null) style.LineSymbolizer.Render(map, (ILineal)geometry, g);
                    else VectorRenderer.DrawMultiLineString(g, (IMultiLineString)geometry, style.Line, map, style.LineOffset);
                    break;
                case OgcGeometryType.Point:
                    if (style.PointSymbolizer != null) VectorRenderer.DrawPoint(style.PointSymbolizer, g, (IPoint)geometry, map, outline);
                    else if (style.Symbol != null || style.PointColor == null)
                        VectorRenderer.DrawPoint(g, (IPoint)geometry, style.Symbol, style.SymbolScale, style.SymbolOffset, style.SymbolRotation, map, outline);
                    else VectorRenderer.DrawPoint(g, (IPoint)geometry, style.PointColor, style.PointSize, style.SymbolOffset, map, outline);
                    break;
                case OgcGeometryType.MultiPoint:
                case OgcGeometryType.GeometryCollection:
                    foreach (var part in (IGeometryCollection)geometry) RenderGeometry(g, map, part, style);
                    break;
            }
        }
    }

    public class LabelLayer : Layer
    {
        public enum MultipartGeometryBehaviourEnum { CommonCenter }

        public LabelLayer(string layername) : base(new LabelStyle()) { LayerName = layername; }

        public IProvider DataSource { get; set; }
        public new LabelStyle Style { get => (LabelStyle)base.Style; set => base.Style = value; }
        public string LabelColumn { get; set; }
        public LabelCollisionDetection.LabelFilterMethod LabelFilter { get; set; }
        public TextRenderingHint TextRenderingHint { get; set; } = TextRenderingHint.AntiAlias;
        public SmoothingMode SmoothingMode { get; set; } = SmoothingMode.AntiAlias;
        /// <summary>
        /// This stub stores MultipartGeometryBehaviour but never reads it: any non-point geometry
        /// is labelled at its envelope centre, unlike SharpMap, which uses this setting to place
        /// labels on multipart geometries.
        /// </summary>
        public MultipartGeometryBehaviourEnum MultipartGeometryBehaviour { get; set; }

        public override Envelope Envelope => DataSource == null ? null : ToTarget(DataSource.GetExtents());

        public override void Render(Graphics g, Map map)
        {
            if (DataSource == null || Style == null || string.IsNullOrEmpty(LabelColumn)) return;
            g.TextRenderingHint = TextRenderingHint;
            g.SmoothingMode = SmoothingMode;
            var ds = new FeatureDataSet();
            DataSource.ExecuteIntersectionQuery(ToSource(map.Envelope), ds);
            var labels = new List<Label>();
            foreach (FeatureDataRow row in ds.Tables[0].Rows)
            {
                if (!row.Table.Columns.Contains(LabelColumn) || row.IsNull(LabelColumn)) continue;
                var text = Convert.ToString(row[LabelColumn]);
                var geometry = ToTarget(row.Geometry);
                var at = map.WorldToImage(geometry is IPoint ? geometry.Coordinate : geometry.EnvelopeInternal.Centre);
                var size = g.MeasureString(text, Style.Font);
                var x = at.X + Style.Offset.X - (Style.HorizontalAlignment == LabelStyle.HorizontalAlignmentEnum.Left ? 0 : Style.HorizontalAlignment == LabelStyle.HorizontalAlignmentEnum.Center ? size.Width / 2 : size.Width);
                var y = at.Y + Style.Offset.Y - (Style.VerticalAlignment == LabelStyle.VerticalAlignmentEnum.Top ? 0 : Style.VerticalAlignment == LabelStyle.VerticalAlignmentEnum.Middle ? size.Height / 2 : size.Height);
                labels.Add(new Label { Text = text, Box = new RectangleF(x, y, size.Width, size.Height) });
            }
            if (Style.CollisionDetection && LabelFilter != null)
            {
                foreach (var label in labels) label.Box = RectangleF.Inflate(label.Box, Style.CollisionBuffer.Width, Style.CollisionBuffer.Height);
                LabelFilter(labels);
                foreach (var label in labels) label.Box = RectangleF.Inflate(label.Box, -Style.CollisionBuffer.Width, -Style.CollisionBuffer.Height);
            }
            using (var brush = new SolidBrush(Style.ForeColor))
                foreach (var label in labels)
                {
                    if (Style.Halo != null)
                        using (var path = new GraphicsPath())
                        {
                            path.AddString(label.Text, Style.Font.FontFamily, (int)Style.Font.Style, Style.Font.Size * g.DpiY / 72, label.Box.Location, StringFormat.GenericDefault);
                            g.DrawPath(Style.Halo, path);
                            g.FillPath(brush, path);
                        }
                    else g.DrawString(label.Text, Style.Font, brush, label.Box.Location);
                }
        }
    }
}
