// Stand-in for BruTile 0.x predefined Web Mercator schemas.
using System.Globalization;

namespace BruTile.Predefined
{
    public class GlobalMercator : TileSchema
    {
        public GlobalMercator(string format = "png", int maxZoomLevel = 19)
        {
            SetWebMercator(this, format, maxZoomLevel, AxisDirection.Normal);
            Name = "GlobalMercator";
        }

        internal static void SetWebMercator(TileSchema schema, string format, int maxZoomLevel, AxisDirection axis)
        {
            const double half = 20037508.342789;
            for (var level = 0; level <= maxZoomLevel; level++)
            {
                var id = level.ToString(CultureInfo.InvariantCulture);
                schema.Resolutions[id] = new Resolution { Id = id, UnitsPerPixel = 2 * half / 256 / (1 << level) };
            }
            schema.Extent = new Extent(-half, -half, half, half);
            schema.OriginX = -half;
            schema.OriginY = axis == AxisDirection.Normal ? -half : half;
            schema.Width = 256;
            schema.Height = 256;
            schema.Format = format;
            schema.Axis = axis;
            schema.Srs = "EPSG:3857";
        }
    }

    public class SphericalMercatorInvertedWorldSchema : TileSchema
    {
        public SphericalMercatorInvertedWorldSchema()
        {
            GlobalMercator.SetWebMercator(this, "png", 19, AxisDirection.InvertedY);
            Name = "WorldSphericalMercatorInverted";
        }
    }
}
