/*
 * Turns a dynamic JSON result (Newtonsoft JObject) holding Res.Isochrone.IsoDest into a list of
 * IsoTransitResult records, one per destination entry. FromJson replaces IsoStops with a new list
 * only when both Result and Result.Res are non-null; otherwise IsoStops keeps whatever it held
 * before, which may be null. Each attribute is read in its own try block, so a missing or
 * malformed value leaves that field at its default and does not stop the rest of the entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenreVik.Helpers
{
    /// <summary>
    /// One destination entry; fields keep 0, empty strings or a zero TimeSpan when the JSON lacks
    /// them.
    /// </summary>
    class IsoTransitResult
    {
        internal int distance;
        internal double x;
        internal double y;
        internal string duration = "";
        internal TimeSpan timeDuration = new TimeSpan(0, 0, 0);
        internal string name = "";
        internal string id = "";
    }

    class IsoTransitResultCollection
    {
        /// <summary>
        /// Null until FromJson runs with a non-null Res.
        /// </summary>
        internal List<IsoTransitResult> IsoStops;

        public void FromJson(dynamic Result)
        {
            if (Result != null && Result.Res != null)
            {
                // This lookup and the loop over isoDests sit outside any try, so a failure here
                // reaches the caller.
                dynamic isoDests = Result.Res.Isochrone.IsoDest;
                IsoStops = new List<IsoTransitResult>();
                foreach (dynamic stopData in isoDests)
                {
                    IsoTransitResult isoResult = new IsoTransitResult();
                    // Keys are matched ignoring case; any key other than @duration and Stn is
                    // skipped.
                    foreach (var data in (Newtonsoft.Json.Linq.JObject)stopData)
                    {
                        if (data.Key.Equals("@duration",StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The raw text is kept even when the parse below fails.
                            try { isoResult.duration = data.Value.ToString(); } catch { }
                            try
                            {
                                int hrs = 0; int mins = 0;
                                // Example: "PT1H25M" becomes "1H25M", giving hrs 1 and remainder
                                // "25M", then mins 25, so the TimeSpan is 1:25:00; "PT45M" gives 0
                                // hours and 45 minutes.
                                string timeStr = data.Value.ToString(); timeStr = timeStr.Replace("PT", "");
                                if (timeStr.Contains("H"))
                                {
                                    // Non-numeric text makes Convert throw, which is caught, so
                                    // timeDuration stays zero.
                                    hrs = Convert.ToInt32(timeStr.Substring(0, timeStr.IndexOf("H")));
                                    timeStr = timeStr.Substring(timeStr.IndexOf("H") + 1);
                                }
                                if (timeStr.Contains("M"))
                                {
                                    mins = Convert.ToInt32(timeStr.Substring(0, timeStr.IndexOf("M")));
                                }

                                // Only hours and minutes are read; any seconds part is dropped.
                                isoResult.timeDuration = new TimeSpan(hrs, mins, 0);
                            }
                            catch { }
                        }
                        else if (data.Key.Equals("Stn", StringComparison.CurrentCultureIgnoreCase))
                        {
                            var stnData = data.Value;
                            try { isoResult.distance = Convert.ToInt32(stnData["@distance"]); } catch { }
                            try { isoResult.name = stnData["@name"].ToString(); } catch { }
                            // Invariant culture makes "12.5" parse with a dot whatever the user's
                            // locale.
                            try { isoResult.x = Convert.ToDouble(stnData["@x"], CultureInfo.InvariantCulture.NumberFormat); } catch { }
                            try { isoResult.y = Convert.ToDouble(stnData["@y"], CultureInfo.InvariantCulture.NumberFormat); } catch { }
                            try { isoResult.id = stnData["@id"].ToString(); } catch { }
                        }
                    }

                    // Added even when no key matched, so IsoStops gets one entry per IsoDest item.
                    IsoStops.Add(isoResult);
                }
            }
        }

    }
}
