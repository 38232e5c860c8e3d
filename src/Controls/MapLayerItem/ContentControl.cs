using System.Windows.Forms;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;

namespace ZenreVik.Controls.MapLayerItem
{
    /// <summary>
    /// Settings panel for layers without a gradient, pie or bar theme: zoom, delete, point size and
    /// label column come from ContentControlThematic; the legend lists the range classes, or one
    /// row for an unthemed shape or spreadsheet layer.
    /// </summary>
    internal class ContentControl : ContentControlThematic
    {
        internal FlowLayoutPanel pnlLegend;

        internal ContentControl(Expander.Expander _expander, Layer _layer, MapBox _mapBox)
            : base(_expander, _layer, _mapBox)
        {
            // The base builds the legend panel (with the unique-value rows) and the other controls.
            pnlLegend = (FlowLayoutPanel)Controls["pnlLegend"];
            Controls["nudMaxPointSize"].Visible = false;
            Controls["lblMaxPointSize"].Visible = false;
            if (!(_layer is ExcelLayer || _layer is ThematicShapeLayer))
            {
                Controls["nudPointSize"].Visible = false;
                Controls["lblMinPointSize"].Visible = false;
            }
            if (_mapBox.Map.Layers[_layer.LayerName + "_labels"] == null)
            {
                Controls["lblLabelColumn"].Visible = false;
                Controls["cbLabelColumn"].Visible = false;
                Controls["btnTextStyle"].Visible = false;
            }

            ITheme theme = _layer is ExcelLayer ? ((ExcelLayer)_layer).Theme : _layer is ThematicShapeLayer ? ((ThematicShapeLayer)_layer).Theme : null;
            string type = _layer is ThematicShapeLayer ? "region" : "point";
            if (theme is RangeTheme)
            {
                RangeTheme rangeTheme = (RangeTheme)theme;
                double[] values = rangeTheme.UniqueValues;
                for (int i = 0; i < values.Length; i++)
                {
                    // Each class runs from its key up to the next key, the last one up to Max.
                    double upper = i < values.Length - 1 ? values[i + 1] : rangeTheme.Max;
                    pnlLegend.Controls.Add(new ItemControlThematic((VectorStyle)rangeTheme.GetStyle(values[i]), values[i] + " - " + upper, rangeTheme, _mapBox, type, values[i]));
                }
            }
            else if (theme == null && _layer is ThematicShapeLayer)
            {
                pnlLegend.Controls.Add(new ItemControlThematic((ThematicShapeLayer)_layer, _layer.LayerName, _mapBox, type));
            }
            else if (theme == null && _layer is ExcelLayer)
            {
                pnlLegend.Controls.Add(new ItemControlThematic((ExcelLayer)_layer, _layer.LayerName, _mapBox, type));
            }
        }
    }
}
