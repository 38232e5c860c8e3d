using System.Drawing;
using GeoAPI.Geometries;
using SharpMap.Data.Providers;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;

namespace SharpMap.Layers
{
    // A shapefile's regions with a theme. Point themes (sizes, pies, bars, heat) carry the
    // regions' centroids as their geometry. It is drawn like a vector layer, but is not one.
    public class ThematicShapeLayer : Layer
    {
        public ThematicShapeLayer(string layername)
            : base(new VectorStyle())
        {
            LayerName = layername;
        }

        public IProvider DataSource { get; set; }

        public VectorStyle Style { get { return base.Style as VectorStyle; } set { base.Style = value; } }

        public ITheme Theme { get; set; }

        internal string thematicColumn { get; set; }
        internal string thematicType { get; set; }
        internal string aggregation { get; set; }
        internal string shapePath { get; set; }
        internal VectorLayer baseLayer { get; set; }
        internal ExcelLayer themeticDataLayer { get; set; }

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
