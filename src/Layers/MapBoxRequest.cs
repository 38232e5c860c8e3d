/*
 * Turns a BruTile tile index into a MapBox tile URL by filling a settings template with a style
 * chosen from the map type.
 */
using BruTile;
using BruTile.Web;
using System;
using System.Globalization;

namespace ZenreVik.Layers
{
    // Builds MapBox raster tile URLs: {0} style, {1} zoom, {2} x, {3} y, {4} access token.
    public class MapBoxRequest : IRequest
    {
        /// <summary>
        /// This template comes from application settings.
        /// </summary>
        public static string UrlMapBox => Properties.Settings.Default.MapBoxRequest_UrlMapBox;

        private readonly string _url;
        private readonly string _accessToken;
        private readonly string _style;

        public MapBoxRequest(string url, string accessToken, MapBoxMapType mapType)
        {
            _url = url;
            _accessToken = accessToken;
            // Roads and any value without its own case use the streets style.
            switch (mapType)
            {
                case MapBoxMapType.RoadsNight: _style = "dark-v11"; break;
                case MapBoxMapType.Satelite: _style = "satellite-v9"; break;
                case MapBoxMapType.Hybrid: _style = "satellite-streets-v12"; break;
                case MapBoxMapType.Terrain: _style = "outdoors-v12"; break;
                default: _style = "streets-v12"; break;
            }
        }

        public Uri GetUri(TileInfo info)
        {
            // Invariant culture keeps the numbers free of locale separators, and the escaped token
            // cannot break the query.
            return new Uri(string.Format(CultureInfo.InvariantCulture, _url, _style, info.Index.Level, info.Index.Col, info.Index.Row, Uri.EscapeDataString(_accessToken)));
        }
    }
}
