using System.Drawing;
using GeoAPI.Geometries;
using SharpMap.Data.Providers;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;

namespace SharpMap.Layers
{
    // A layer with its own data source, style and theme that is drawn like a vector layer, but is
    // not one (ExcelLayer, ThematicShapeLayer).
    public abstract class VectorDrawnLayer : Layer
    {
        protected VectorDrawnLayer(string layername)
            : base(new VectorStyle())
        {
            LayerName = layername;
        }

        public IProvider DataSource { get; set; }

        public VectorStyle Style { get { return base.Style as VectorStyle; } set { base.Style = value; } }

        public ITheme Theme { get; set; }

        public override Envelope Envelope
        {
            get { return DataSource == null ? new Envelope() : AsVectorLayer().Envelope; }
        }

        public override void Render(Graphics g, Map map)
        {
            if (DataSource != null)
                AsVectorLayer().Render(g, map);
            base.Render(g, map);
        }

        // A vector layer over the same data, style, theme and transformation, which does the drawing.
        private VectorLayer AsVectorLayer()
        {
            VectorLayer layer = new VectorLayer(LayerName, DataSource);
            layer.Style = Style;
            layer.Theme = Theme;
            layer.CoordinateTransformation = CoordinateTransformation;
            return layer;
        }
    }
}
