/*
 * Holds one travel result as settable properties with no logic of its own; each property starts
 * null, zero or DateTime.MinValue until a caller assigns it.
 */
using System;
using System.Collections.Generic;


namespace ZenreVik.Helpers
{
    internal class TravelResult
    {
        /// <summary>
        /// Starts null rather than empty, so readers must null-check before enumerating.
        /// </summary>
        internal List<LatLngZ> Coordinates { get; set; } = null;
        internal double Distance { get; set; } = 0;
        internal double TravelTime { get; set; } = 0;
        internal double TrafficTime { get; set; } = 0;
        internal string FromAddress { get; set; } = null;
        internal string ToAddress { get; set; } = null;
        internal string FromCity { get; set; } = null;
        internal string ToCity { get; set; } = null;
        internal string FromStation { get; set; } = null;
        /// <summary>
        /// DateTime.MinValue remains when no departure is set.
        /// </summary>
        internal DateTime Departure { get; set; } = DateTime.MinValue;
        internal DateTime Arrival { get; set; } = DateTime.MinValue;
    }
}
