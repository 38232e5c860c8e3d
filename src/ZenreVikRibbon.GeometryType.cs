/*
 * Compares the geom field's OGC geometry type with the given type.
 */
namespace ZenreVik
{
    using GeoAPI.Geometries;

    public partial class ZenreVikRibbon
    {
        private bool IsGeometryType(OgcGeometryType geometryType)
        {
            return geom.OgcGeometryType == geometryType;
        }
    }
}
