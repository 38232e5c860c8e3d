/*
 * Wraps a HERE request in a BruTile tile source: it picks the traffic or raster request from the
 * map type, pairs it with an inverted spherical-mercator schema and a web provider with no
 * persistent cache, and sets the provider's auth token. The map-type constructor also removes
 * schema resolutions whose level lies outside MinResolution..MaxResolution.
 */
using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using BruTile.Web;
using ZenreVik.Security;
using System.Collections.Generic;
using System.Globalization;

namespace ZenreVik.Layers
{
    internal class HereTileSource : ITileSource
    {
        internal int MaxResolution = 20;

        /// <summary>
        /// Left at 0, so with MaxResolution 20 the levels 0 to 20 are kept.
        /// </summary>
        internal int MinResolution;

        public ITileProvider Provider { get; private set; }

        public ITileSchema Schema { get; private set; }

        public string Title { get; private set; }

        public HereTileSource(HereMapType mapType, int size = 256)
        {
            HereRequest hereRequest = null;

            if (mapType == HereMapType.Traffic)
            {
                hereRequest = new HereRequestTraffic(size);
            }
            else
            {
                hereRequest = new HereRequestRaster(mapType, size);
            }

            Schema = new SphericalMercatorInvertedWorldSchema();
            Provider = new WebTileProvider(hereRequest, persistentCache: null, fetchTile: null);
            Provider.authToken = RegistrationCheck.getToken(false);

            var resolutions = new List<int>();
            
            var dict = Schema.Resolutions;
            var count = dict.Count;

            // The keys are read as "0".."count-1", and each Id must parse as an int. Indexes out
            // of range are collected first and then removed from the schema's dictionary;
            // Insert(0) puts them in descending order.
            for (var i = 0; i < count; i++)
            {
                var key = i.ToString(CultureInfo.InvariantCulture);

                var scaleLevel = int.Parse(dict[key].Id);
                if (scaleLevel < MinResolution || scaleLevel > MaxResolution)
                    resolutions.Insert(0, i);
            }

            foreach (var key in resolutions)
            {
                dict.Remove(key.ToString(CultureInfo.InvariantCulture));
            }
        }

        public HereTileSource(IRequest hereRequest)
        {
            Schema = new SphericalMercatorInvertedWorldSchema();
            Provider = new WebTileProvider(hereRequest, persistentCache: null, fetchTile: null);
            Provider.authToken = RegistrationCheck.getToken(false);
        }
    }
}
