/*
 * Mutable data holder for a route between two waypoints: its coordinate path, endpoint names,
 * distance, time, rest and waiting figures, and two row numbers.
 */
using System.Collections.Generic;

using GeoAPI.Geometries;

namespace ZenreVik.Helpers
{
    internal class WaypointResult
    {
        /// <summary>
        /// Defaults to null, so callers must assign a list before reading it.
        /// </summary>
        internal List<Coordinate> Coordinates { get; set; }
        internal string fromWaypoint { get; set; }
        internal string toWaypoint { get; set; }
        internal double distance { get; set; }
        internal double time { get; set; }
        internal double rest { get; set; }
        internal double waiting { get; set; }
        internal int rowID { get; set; }
        internal int toRowID { get; set; }
    }
}
