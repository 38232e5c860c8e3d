/*
 * Process-wide settings and state kept in static fields that any part of the add-in can read or
 * change. The values here are only the starting values until other code assigns them.
 */
using System;
using System.Net.Http;

namespace ZenreVik
{
    internal static class GlobalVar
    {
        internal static bool ActivationChecked = false;
        internal static bool ApplicationActivated = false;
        internal static DateTime ExpireDate;
        internal static string ExcelVersion = "";
        internal static int versionOverride = -1;
        internal static bool checkProxy = false;
        internal static HttpClient httpClient;
        /// <summary>
        /// Locations compares this with "PDOK" to decide whether geocoded X/Y are RD coordinates
        /// that need converting.
        /// </summary>
        internal static string Geocoder = "Here";
        internal static bool addNewLayerToMap = true;
        internal static bool allowMapPositionChange = true;
        internal static bool AddCoords = false;
        internal static bool AddAddress = false;
        internal static bool ContainsHeaders = true;
        internal static bool layerPanelsAdded = false;
        internal static bool Debug = false;
        internal static string geoCountry = "";
    }
}
