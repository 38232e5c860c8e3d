using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using GeoAPI.Geometries;
using Microsoft.Office.Interop.Excel;
using SharpMap.Data.Providers;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using ZenreVik.Forms;

namespace SharpMap.Layers
{
    // A layer of worksheet rows: its FeatureProvider holds one feature per sheet row, keyed by
    // the "Range" column (the sheet row) with a "name" label column. It is drawn like a vector
    // layer, but is not one.
    public class ExcelLayer : Layer
    {
        public ExcelLayer(string layername)
            : base(new VectorStyle())
        {
            LayerName = layername;
        }

        public IProvider DataSource { get; set; }

        public VectorStyle Style { get { return base.Style as VectorStyle; } set { base.Style = value; } }

        public ITheme Theme { get; set; }

        public Workbook ExcelWorkBook { get; set; }
        public Worksheet ExcelWorkSheet { get; set; }
        public Window ExcelWindow { get; set; }
        public long ExcelWorkBookID { get; set; }
        public long ExcelWorkSheetID { get; set; }
        public long ExcelWindowID { get; set; }

        internal CancellationTokenSource VisualizeDataToken { get; set; }
        // The loading task; null once the rows are on the layer.
        internal Task VisualizeDataTask { get; set; }

        internal bool FirstRowTitle { get; set; }
        internal string GeoType { get; set; }
        internal Range rng { get; set; }
        internal string projection { get; set; }
        internal string thematicType { get; set; }
        internal List<int> thematicColumn { get; set; }
        internal bool colorRed { get; set; }
        internal string CountryCode { get; set; }
        internal string labelColumn { get; set; }
        internal AddLayerResults AddLayerResult { get; set; }
        internal ExcelLayer baseLayer { get; set; }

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
