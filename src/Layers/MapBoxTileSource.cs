/*
 * Builds a BruTile tile source for MapBox from a spherical-mercator schema with rows counted from
 * the top, and a web provider that gets its URLs from MapBoxRequest and keeps no persistent cache.
 */
using BruTile;
using BruTile.Predefined;
using BruTile.Web;

namespace ZenreVik.Layers
{
    public enum MapBoxMapType
    {
        Roads,
        RoadsNight,
        Satelite,
        Hybrid,
        Terrain
    }

    internal class MapBoxTileSource : ITileSource
    {
        public ITileProvider Provider { get; private set; }

        public ITileSchema Schema { get; private set; }

        public string Title { get; private set; }

        public MapBoxTileSource(string url, string accessToken, MapBoxMapType mapType, string format = "png")
        {
            var schema = new SphericalMercatorInvertedWorldSchema();
            schema.Format = format;
            Schema = schema;
            Provider = new WebTileProvider(new MapBoxRequest(url, accessToken, mapType), persistentCache: null, fetchTile: null);
            // The enum name is used directly, e.g. "MapBox Hybrid".
            Title = "MapBox " + mapType;
        }
    }
}
