/*
 * Builds a BruTile tile source whose tiles are fetched as WMS 1.3.0 GetMap requests.
 * SingleTileSource wraps a SingleTileRequest in a WebTileProvider and pairs it with a
 * SingleTileSchema of the same size. For each tile, GetUri turns the tile's extent into the BBOX
 * of a square transparent PNG of mapSize pixels.
 */
using System;
using System.Globalization;
using BruTile;
using BruTile.Cache;
using BruTile.Web;
using BruTile.Predefined;


namespace ZenreVik.Helpers
{
    class SingleTileRequest : IRequest
    {
        private readonly string _baseUrl;
        private readonly string mapLayers;
        private readonly int mapSize;
        private readonly int _SRID;

        public SingleTileRequest(string baseUrl, string MapLayers, int size, int SRID)
        {
            _baseUrl = baseUrl;
            mapSize = size;
            mapLayers = MapLayers;
            _SRID = SRID;
        }

        /// <summary>
        /// The format begins with "&amp;", so baseUrl must already hold the "?" and any earlier
        /// parameters; invariant culture keeps decimal dots. Example: extent 0,0 to 1000,500, size
        /// 256, SRID 3857 gives
        /// "...&amp;BBOX=0,0,1000,500&amp;WIDTH=256&amp;HEIGHT=256&amp;...&amp;CRS=EPSG:3857".
        /// </summary>
        public Uri GetUri(TileInfo info)
        {
            return new Uri(String.Format(CultureInfo.InvariantCulture,
              "{0}&BBOX={1},{2},{3},{4}&WIDTH={5}&HEIGHT={6}&Layers={7}&FORMAT=image/png&CRS=EPSG:{8}&VERSION=1.3.0&Styles=&TRANSPARENT=True",
              _baseUrl, info.Extent.MinX, info.Extent.MinY, info.Extent.MaxX, info.Extent.MaxY,mapSize,mapSize, mapLayers,_SRID));
        }
    }

    class SingleTileSource : ITileSource
    {
        public ITileProvider Provider { get; private set; }

        public ITileSchema Schema { get; private set; }

        public string Title { get; private set; }
        public SingleTileSource(string url, string MapLayers, int size, int SRID) : this(new SingleTileRequest(url, MapLayers, size, SRID), size) { }
        /// <summary>
        /// The same size sets both the requested image width and height and the schema.
        /// </summary>
        public SingleTileSource(IRequest tileRequest, int size) : this(tileRequest, new SingleTileSchema(size)) { }
        public SingleTileSource(IRequest tileRequest, ITileSchema tileSchema)
        {
            Schema = tileSchema;
            // The provider fetches each tile from the address GetUri builds for it.
            Provider = new WebTileProvider(tileRequest);
        }
    }
}
