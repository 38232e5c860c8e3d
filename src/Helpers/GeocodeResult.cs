/*
 * Holds one address result: its text parts, X and Y coordinates, a match level and a relevance
 * score, all as settable properties with no behaviour beyond their defaults.
 */
using BruTile;
using DotSpatial.Projections;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace ZenreVik.Helpers
{
    //Class used to store an address result
    internal partial class GeocodeResult
    {
        internal string address { set; get; }
        internal string street { set; get; }
        internal string housenr { set; get; }
        internal string city { set; get; }
        internal string zipcode { set; get; }
        internal string country { set; get; }
        internal double X { set; get; }
        internal double Y { set; get; }
        internal string MatchLevel { get; set; }
        internal double Relevance { get; set; }
        /// <summary>
        /// Sets every string to empty and every number to zero, so a result that is read before it
        /// is filled gives empty text rather than null.
        /// </summary>
        internal GeocodeResult()
        {
            address = "";
            street = "";
            housenr = "";
            city = "";
            zipcode = "";
            country = "";
            X = 0;
            Y = 0;
            MatchLevel = "";
            Relevance = 0;
        }
    }
}
