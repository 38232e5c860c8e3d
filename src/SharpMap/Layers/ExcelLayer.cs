using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using ZenreVik.Forms;

namespace SharpMap.Layers
{
    // A layer of worksheet rows: its FeatureProvider holds one feature per sheet row, keyed by
    // the "Range" column (the sheet row) with a "name" label column. It is drawn like a vector
    // layer, but is not one.
    public class ExcelLayer : VectorDrawnLayer
    {
        public ExcelLayer(string layername)
            : base(layername)
        {
        }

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
    }
}
