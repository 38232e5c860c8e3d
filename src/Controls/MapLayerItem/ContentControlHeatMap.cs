using System.Collections.Generic;
using System.Threading;
using SharpMap.Forms;
using SharpMap.Layers;

namespace ZenreVik.Controls.MapLayerItem
{
    /// <summary>
    /// Settings panel of a heat map: zoom and delete, and a legend row per colour stop that follows
    /// the layer's InflectionsModified.
    /// </summary>
    internal class ContentControlHeatMap : ContentControl
    {
        private HeatMapLayer HLayer;
        private MapBox MapBox;

        internal ContentControlHeatMap(Expander.Expander _expander, Layer _layer, MapBox _mapBox, SynchronizationContext mUiContext)
            : base(_expander, _layer, _mapBox)
        {
            HLayer = (HeatMapLayer)_layer;
            MapBox = _mapBox;
            // The stops change while the layer renders, so the legend is rebuilt on the UI thread.
            HLayer.InflectionsModified += () => mUiContext.Post(updateLegend, null);
            updateLegend(null);
        }

        internal void updateLegend(object state)
        {
            pnlLegend.Controls.Clear();
            foreach (KeyValuePair<double, System.Drawing.Color> stop in HLayer.InflectionColors)
            {
                pnlLegend.Controls.Add(new ItemControlThematic(HLayer, stop.Key, stop.Key.ToString("0.##"), stop.Value, MapBox, true));
            }
        }
    }
}
