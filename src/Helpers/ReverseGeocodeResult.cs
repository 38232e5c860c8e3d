/*
 * Holds one address result as separate string parts (street, house number, city, postcode,
 * country, county, state, district) together with a match level and a numeric relevance score.
 */
namespace ZenreVik.Helpers
{
    internal partial class ReverseGeocodeResult
    {
        internal string street { get; set; }
        internal string housenr { get; set; }
        internal string city { get; set; }
        internal string zipcode { get; set; }
        internal string country { get; set; }
        internal string county { get; set; }
        internal string state { get; set; }
        internal string district { get; set; }
        internal string MatchLevel { get; set; }
        internal double Relevance { get; set; }

        /// <summary>
        /// Starts each of these string properties as empty and Relevance at zero, so unfilled parts
        /// read as empty text rather than null.
        /// </summary>
        internal ReverseGeocodeResult()
        {
            street = "";
            housenr = "";
            city = "";
            zipcode = "";
            country = "";
            county = "";
            state = "";
            district = "";
            MatchLevel = "";
            Relevance = 0;
        }
    }
}
