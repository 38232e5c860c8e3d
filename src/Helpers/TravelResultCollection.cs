/*
 * Turns a dynamic routing response into TravelResult entries appended to this list, reading one of
 * two shapes: a response.route array with one summary per route, or a top-level routes array whose
 * sections are summed per route. Parsing adds to whatever the list already holds. A null input
 * adds nothing. An exception outside the per-field try blocks ends parsing quietly, and entries
 * added before it stay in the list.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ZenreVik.Helpers
{
    internal class TravelResultCollection : List<TravelResult>
    {
        /// <summary>
        /// The response.route shape is read whenever response is non-null, so routes is only looked
        /// at when response is absent.
        /// </summary>
        internal void FromJson(dynamic Result)
        {
            if (Result != null)
            {
                try
                {
                    if (Result.response != null)
                    {
                        if (Result.response.route != null)
                        {
                            foreach (var routes in Result.response.route)
                            {
                                TravelResult thisTravelTime = new TravelResult();
                                // Each field has its own try, so a missing or unconvertible value
                                // falls back to a default instead of dropping the route.
                                try { thisTravelTime.Distance = routes.summary.distance; } catch { thisTravelTime.Distance = 0; }
                                try { thisTravelTime.TravelTime = routes.summary.travelTime; } catch { thisTravelTime.TravelTime = 0; }
                                // TrafficTime is assigned only when trafficTime is present;
                                // otherwise it keeps the value a new TravelResult starts with.
                                if (routes.summary.trafficTime != null) try { thisTravelTime.TrafficTime = routes.summary.trafficTime; } catch { thisTravelTime.TrafficTime = 0; }
                                // The fallback DateTime(1, 1, 1) equals DateTime.MinValue, the
                                // same empty marker the sections branch uses.
                                try { thisTravelTime.Departure = Convert.ToDateTime(routes.summary.departure); } catch { thisTravelTime.Departure = new DateTime(1, 1, 1); }
                                // waypoint[0] is read as the start and waypoint[1] as the end; if
                                // a route has fewer than two waypoints, the missing ends become
                                // empty strings.
                                try { thisTravelTime.FromAddress = routes.waypoint[0].mappedRoadName; } catch { thisTravelTime.FromAddress = ""; }
                                try { thisTravelTime.ToAddress = routes.waypoint[1].mappedRoadName; } catch { thisTravelTime.ToAddress = ""; }
                                try { thisTravelTime.FromCity = routes.waypoint[0].mappedRoadName; } catch { thisTravelTime.FromCity = ""; }
                                try { thisTravelTime.ToCity = routes.waypoint[1].mappedRoadName; } catch { thisTravelTime.ToCity = ""; }
                                this.Add(thisTravelTime);
                            }
                        }
                    }
                    else
                    {
                        // In this shape one result is built per route by walking its sections, not
                        // by reading a single summary.
                        if (Result.routes != null)
                        {
                            foreach (var routes in Result.routes)
                            {
                                TravelResult currentTravelRoute = new TravelResult();
                                // Departure starts late and Arrival early so the Min and Max below
                                // keep the earliest section departure and the latest section
                                // arrival. For sections leaving 08:10 and 08:40, Departure ends as
                                // 08:10. If no section time parses, the seed goes back to MinValue
                                // after the loop.
                                currentTravelRoute.Departure = new DateTime(2100, 1, 1);
                                currentTravelRoute.Arrival = new DateTime(2000, 1, 1);
                                currentTravelRoute.Coordinates = new List<LatLngZ>();
                                // Totals add up across sections. Sections of 1200 m and 800 m give
                                // a Distance of 2000; a section missing a value adds nothing for
                                // that field.
                                foreach (var sections in routes.sections)
                                {
                                    try { currentTravelRoute.Distance += sections.travelSummary.length.Value; } catch { }
                                    try
                                    {
                                        if (sections.travelSummary.trafficDuration != null)
                                        {
                                            // A trafficDuration whose Value is null counts as 0.
                                            currentTravelRoute.TrafficTime += sections.travelSummary.trafficDuration.Value ?? 0;
                                        }
                                    }
                                    catch { }
                                    try { currentTravelRoute.TravelTime += sections.travelSummary.duration.Value; } catch { }
                                    try { currentTravelRoute.Departure = new DateTime(Math.Min(currentTravelRoute.Departure.Ticks, Convert.ToDateTime(sections.departure.time).Ticks)); } catch { }
                                    try { currentTravelRoute.Arrival = new DateTime(Math.Max(currentTravelRoute.Arrival.Ticks, Convert.ToDateTime(sections.arrival.time).Ticks)); } catch { }
                                    try
                                    {
                                        // Only the first non-transit section that arrives at a
                                        // station, such as a walk to a platform, sets FromStation;
                                        // the IsNullOrEmpty check keeps later stations from
                                        // replacing it.
                                        if (sections.type != "transit" && sections.arrival.place != null && sections.arrival.place.type == "station" && string.IsNullOrEmpty(currentTravelRoute.FromStation))
                                        {
                                            currentTravelRoute.FromStation = sections.arrival.place.name;
                                        }
                                    }
                                    catch { }
                                    try
                                    {
                                        // Decoded points are appended in section order, so
                                        // Coordinates holds the whole path joined end to end.
                                        if (sections.polyline != null) currentTravelRoute.Coordinates.AddRange(PolylineEncoderDecoder.Decode(sections.polyline.Value));
                                    }
                                    catch { }
                                }
                                if (currentTravelRoute.Departure == new DateTime(2100, 1, 1)) currentTravelRoute.Departure = DateTime.MinValue;
                                if (currentTravelRoute.Arrival == new DateTime(2000, 1, 1)) currentTravelRoute.Arrival = DateTime.MinValue;
                                // A route is added even when none of its sections yields a value,
                                // leaving zero totals and MinValue times.
                                this.Add(currentTravelRoute);
                            }
                        }
                    }
                }
                catch { }
            }
        }
    }
}
