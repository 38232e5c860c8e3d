/*
 * Builds BruTile tile URLs for the HERE map tile service. The abstract base stores the map type,
 * language and tile size, and asks each subclass for three pieces: the base address (SetHereAPI),
 * the path segment after the version (GetMapBasis) and the style query value (GetMapStyle). GetUri
 * joins these with the tile's level, column and row into one URL. HereRequestRaster maps many map
 * types to base or background tiles with a fitting style, and HereRequestTraffic always asks for
 * flow tiles from the traffic address.
 */
using BruTile;
using BruTile.Web;
using System;
using System.Globalization;

namespace ZenreVik.Layers
{
    public abstract class HereRequest : IRequest
    {
        /// <summary>
        /// _mapType holds the service name from ToMapTypeName. Several enum values share one name,
        /// so hereMapType is kept too, letting subclasses tell e.g. Hybrid from Hybrid_No_Label.
        /// </summary>
        protected string _mapType;
        protected HereMapType hereMapType;

        private static string HereRasterAPI => Properties.Settings.Default.HereRequest_HereRasterAPI;
        private static string HereTrafficAPI => Properties.Settings.Default.HereRequest_HereTrafficAPI;
        private const string HereAPIVersion = @"v3";
        private readonly string LanguageHereMaps = @"en";
        private readonly string LanguageHereMaps2 = @"";
        private readonly int tileSizeHereMaps = 256;
        private readonly int ppi = 100;

        protected string HereAPI;

        /// <summary>
        /// The fields are set first, and then SetHereAPI is called. The override runs during base
        /// construction, before the subclass constructor body, so it may only rely on static state,
        /// as both overrides here do.
        /// </summary>
        public HereRequest(HereMapType mapType, int size)
        {
            hereMapType = mapType;
            _mapType = ToMapTypeName(mapType);
            LanguageHereMaps = "en";
            LanguageHereMaps2 = "";
            tileSizeHereMaps = size;

            SetHereAPI();
        }

        public HereRequest(HereMapType mapType, string lang = "en", string lang2 = "", int size = 256)
        {
            hereMapType = mapType;
            _mapType = ToMapTypeName(mapType);
            LanguageHereMaps = lang;
            LanguageHereMaps2 = lang2;
            tileSizeHereMaps = size;

            SetHereAPI();
        }

        //API https://developer.here.com/documentation/map-tile/dev_guide/topics_api/resource-base-map.html

        protected abstract void SetHereAPI();
        protected abstract string GetMapBasis();
        protected abstract string GetMapStyle();

        /// <summary>
        /// E.g. Roads at level 5, column 16, row 10, size 256 gives HereAPI +
        /// "/v3/base/mc/5/16/10/png8?style=explore.day&amp;size=256&amp;lang=en". InvariantCulture
        /// keeps the numbers free of culture-specific formatting.
        /// </summary>
        public System.Uri GetUri(TileInfo info)
        {
            //https://developer.here.com/documentation/map-tile/dev_guide/topics_api/resource-base-map.html
            string mapBasis = GetMapBasis();

            var uristring = string.Format(
                CultureInfo.InvariantCulture,
                "{0}/{1}/{2}/{3}/{4}/{5}/{6}/png8?style={7}&size={8}&lang={9}",
                HereAPI,
                HereAPIVersion,
                mapBasis,
                "mc",
                info.Index.Level,
                info.Index.Col,
                info.Index.Row,
                GetMapStyle(),
                tileSizeHereMaps,
                LanguageHereMaps);

            // lang2 is only added when it is not blank after trimming, and the untrimmed value is
            // the one appended.
            if (LanguageHereMaps2.Trim().Length > 0)
            {
                uristring = uristring + "&lang2=" + LanguageHereMaps2;
            }
            return new System.Uri(uristring);
        }

        /// <summary>
        /// Unlisted values throw ArgumentException, which makes both constructors throw for them,
        /// because they call this before SetHereAPI.
        /// </summary>
        protected string ToMapTypeName(HereMapType mapType)
        {
            switch (mapType)
            {
                case HereMapType.Roads: return "normal.day";
                case HereMapType.RoadsNight: return "normal.night";
                case HereMapType.Hybrid: return "hybrid.day";
                case HereMapType.Hybrid_No_Label: return "hybrid.day";
                case HereMapType.Terrain: return "terrain.day";
                case HereMapType.Terrain_No_Label: return "terrain.day";
                case HereMapType.Satelite: return "satellite.day";
                case HereMapType.Gray: return "normal.day.grey";
                case HereMapType.Transit: return "normal.day.transit";
                case HereMapType.Traffic: return "normal.traffic.day";
                case HereMapType.Pedestrian: return "pedestrian.day";
                case HereMapType.Reduced_Day: return "reduced.day";
                case HereMapType.Reduced_Night: return "reduced.night";
                case HereMapType.Simple: return "reduced.day";
                case HereMapType.Reduced_No_Street: return "reduced.day";
                default: throw new ArgumentException(@"Unknown MapType");
            }
        }
    }

    public class HereRequestRaster : HereRequest
    {
        private static string HereRasterAPI => Properties.Settings.Default.HereRequest_HereRasterAPI;

        public HereRequestRaster(HereMapType mapType, int size = 256) : base(mapType, size)
        { }

        public HereRequestRaster(HereMapType mapType, string lang = "en", string lang2 = "", int size = 256) : base(mapType, lang, lang2, size)
        { }

        /// <summary>
        /// Reads the raster address from the application settings each time a request is
        /// constructed.
        /// </summary>
        protected override void SetHereAPI()
        {
            HereAPI = HereRasterAPI;
        }

        /// <summary>
        /// The four no-label variants (Hybrid_No_Label, Terrain_No_Label, Simple and
        /// Reduced_No_Street) ask for background tiles; every other type, including plain Hybrid
        /// and Terrain, gets base tiles.
        /// </summary>
        protected override string GetMapBasis()
        {
            switch (_mapType)
            {
                case "hybrid.day":

                    if (hereMapType == HereMapType.Hybrid_No_Label)
                    {
                        return "background";
                    }
                    break;

                case "terrain.day":

                    if (hereMapType == HereMapType.Terrain_No_Label)
                    {
                        return "background";
                    }
                    break;

                case "reduced.day":

                    if (hereMapType == HereMapType.Simple
                        || hereMapType == HereMapType.Reduced_No_Street)
                    {
                        return "background";
                    }
                    break;
                default:
                    break;
            }

            return "base";
        }

        /// <summary>
        /// Names not listed here, such as normal.day.grey, normal.day.transit, pedestrian.day and
        /// reduced.night, fall back to explore.day.
        /// </summary>
        protected override string GetMapStyle()
        {
            switch (_mapType)
            {
                case "normal.day": return "explore.day";
                case "normal.night": return "explore.night";
                case "hybrid.day": return "explore.satellite.day";
                case "terrain.day": return "topo.day";
                case "satellite.day": return "satellite.day";
                case "reduced.day": return "lite.day";
                default:
                    break;
            }

            return "explore.day";
        }
    }

    /// <summary>
    /// Always built with HereMapType.Traffic, so the style name is normal.traffic.day; GetUri
    /// yields traffic-address/v3/flow/mc/z/x/y with style lite.day.
    /// </summary>
    public class HereRequestTraffic : HereRequest
    {
        private static string HereTrafficAPI => Properties.Settings.Default.HereRequest_HereTrafficAPI;

        public HereRequestTraffic(int size = 256) : base(HereMapType.Traffic, size)
        { }

        public HereRequestTraffic(string lang = "en", string lang2 = "", int size = 256) : base(HereMapType.Traffic, lang, lang2, size)
        { }

        protected override void SetHereAPI()
        {
            HereAPI = HereTrafficAPI;
        }

        /// <summary>
        /// See !URL https://developer.here.com/documentation/traffic/dev_guide/topics_api/resource-flow-raster.html
        /// </summary>
        protected override string GetMapBasis()
        {
            return "flow";
        }

        protected override string GetMapStyle()
        {
            return "lite.day";
        }
    }
}
