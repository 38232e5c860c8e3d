namespace SharpMap.Layers
{
    // A shapefile's regions with a theme. Point themes (sizes, pies, bars, heat) carry the
    // regions' centroids as their geometry. It is drawn like a vector layer, but is not one.
    public class ThematicShapeLayer : VectorDrawnLayer
    {
        public ThematicShapeLayer(string layername)
            : base(layername)
        {
        }

        internal string thematicColumn { get; set; }
        internal string thematicType { get; set; }
        internal string aggregation { get; set; }
        internal string shapePath { get; set; }
        internal VectorLayer baseLayer { get; set; }
        internal ExcelLayer thematicDataLayer { get; set; }
    }
}
