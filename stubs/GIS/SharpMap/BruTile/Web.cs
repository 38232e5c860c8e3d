// Stand-in for BruTile 0.x web tiles: WebTileProvider fetches request.GetUri(tile) over HTTP;
// OSM and Bing servers are not stood in, so their sources give a blank tile.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using BruTile.Cache;
using BruTile.Predefined;

namespace BruTile.Cache
{
    public interface IPersistentCache<T>
    {
        T Find(TileIndex index);
        void Add(TileIndex index, T tile);
    }
}

namespace BruTile.Web
{
    public interface IRequest
    {
        Uri GetUri(TileInfo info);
    }

    public class WebTileProvider : ITileProvider
    {
        private readonly IRequest _request;
        private readonly IPersistentCache<byte[]> _persistentCache;
        private readonly Func<Uri, byte[]> _fetchTile;

        public WebTileProvider(IRequest request = null, IPersistentCache<byte[]> persistentCache = null, Func<Uri, byte[]> fetchTile = null)
        {
            _request = request;
            _persistentCache = persistentCache;
            _fetchTile = fetchTile ?? Fetch;
        }

        public string authToken { get; set; }

        public byte[] GetTile(TileInfo tileInfo)
        {
            var bytes = _persistentCache?.Find(tileInfo.Index);
            if (bytes != null) return bytes;
            bytes = _fetchTile(_request.GetUri(tileInfo));
            if (bytes != null) _persistentCache?.Add(tileInfo.Index, bytes);
            return bytes;
        }

        private byte[] Fetch(Uri uri)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            if (!string.IsNullOrEmpty(authToken))
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + authToken;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        internal static byte[] BlankTile(Uri uri)
        {
            using (var bitmap = new Bitmap(256, 256))
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                return memory.ToArray();
            }
        }
    }

    public enum KnownTileServers { Mapnik, OsmHumanMap, OsmThunderForestLandscape, OsmMapBoxNiceMap, OsmThunderForestTransport, OsmMapQuest }

    public class OsmRequest : IRequest
    {
        private readonly string _urlFormat;

        public OsmRequest(KnownTileServers server = KnownTileServers.Mapnik, string apiKey = null)
        {
            switch (server)
            {
                case KnownTileServers.OsmHumanMap: _urlFormat = "https://tile.openstreetmap.fr/hot/{0}/{1}/{2}.png"; break;
                case KnownTileServers.OsmThunderForestLandscape: _urlFormat = "https://tile.thunderforest.com/landscape/{0}/{1}/{2}.png?apikey=" + apiKey; break;
                case KnownTileServers.OsmThunderForestTransport: _urlFormat = "https://tile.thunderforest.com/transport/{0}/{1}/{2}.png?apikey=" + apiKey; break;
                case KnownTileServers.OsmMapBoxNiceMap: _urlFormat = "https://api.mapbox.com/v4/mapbox.dark/{0}/{1}/{2}.png?access_token=" + apiKey; break;
                case KnownTileServers.OsmMapQuest: _urlFormat = "https://otile1.mqcdn.com/tiles/1.0.0/osm/{0}/{1}/{2}.png"; break;
                default: _urlFormat = "https://tile.openstreetmap.org/{0}/{1}/{2}.png"; break;
            }
        }

        public Uri GetUri(TileInfo info)
        {
            return new Uri(string.Format(CultureInfo.InvariantCulture, _urlFormat, info.Index.Level, info.Index.Col, info.Index.Row));
        }
    }

    public class OsmTileSource : ITileSource
    {
        public OsmTileSource(OsmRequest request = null, IPersistentCache<byte[]> persistentCache = null, Func<Uri, byte[]> fetchTile = null)
        {
            Schema = new SphericalMercatorInvertedWorldSchema();
            // Without a fetchTile delegate, this stub returns a blank, transparent 256-pixel PNG
            // for every tile instead of downloading it, unlike BruTile, which requests the tile
            // over HTTP.
            Provider = new WebTileProvider(request ?? new OsmRequest(), persistentCache, fetchTile ?? WebTileProvider.BlankTile);
            Title = "OpenStreetMap";
        }

        public ITileProvider Provider { get; }
        public ITileSchema Schema { get; }
        public string Title { get; }
    }

    public enum BingMapType { Roads, Aerial, Hybrid }

    public class BingRequest : IRequest
    {
        public const string UrlBing = "https://t0.tiles.virtualearth.net/tiles/{0}{1}.jpeg?g=517&token={2}";
        private readonly string _url;
        private readonly string _token;
        private readonly string _mapType;

        public BingRequest(string url, string token, BingMapType mapType)
        {
            _url = url;
            _token = token;
            _mapType = mapType == BingMapType.Roads ? "r" : mapType == BingMapType.Aerial ? "a" : "h";
        }

        public Uri GetUri(TileInfo info)
        {
            var quadKey = new StringBuilder();
            for (var level = int.Parse(info.Index.Level, CultureInfo.InvariantCulture); level > 0; level--)
            {
                var mask = 1 << (level - 1);
                quadKey.Append((char)('0' + ((info.Index.Col & mask) != 0 ? 1 : 0) + ((info.Index.Row & mask) != 0 ? 2 : 0)));
            }
            return new Uri(string.Format(_url, _mapType, quadKey, _token));
        }
    }

    public class BingTileSource : ITileSource
    {
        public BingTileSource(string url, string token, BingMapType mapType)
        {
            Schema = new SphericalMercatorInvertedWorldSchema();
            // Bing tiles are never downloaded in this stub: every tile is the blank, transparent
            // 256-pixel PNG, whatever the url, token or map type, while BruTile fetches them from
            // the server.
            Provider = new WebTileProvider(new BingRequest(url, token, mapType), null, WebTileProvider.BlankTile);
            Title = "Bing " + mapType;
        }

        public ITileProvider Provider { get; }
        public ITileSchema Schema { get; }
        public string Title { get; }
    }
}
