/*
 * Checks that each reply parser turns a service reply into the right fields. The add-in's own
 * Geocoder and Routing helpers send the requests while an AddIn is open, and each reply goes to
 * the matching result class through FromJson or FromXPath. Expected values are mostly derived, not
 * copied: distances come from the haversine formula, times from fixed speeds of 50 km/h by car and
 * 5 km/h on foot, and isoline radii from range times speed.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Xml.XPath;
using Newtonsoft.Json.Linq;
using ZenreVik.Helpers;
using Xunit;

namespace ZenreVik.Tests
{
    /// <summary>The add-in's own requests to the service stand-in, read by its reply parsers.</summary>
    public class ParserTests
    {
        /// <summary>
        /// Reference point; query strings put latitude before longitude.
        /// </summary>
        const double Lat = 52.0799, Lng = 4.3133;

        /// <summary>
        /// Arguments alternate name and value; an odd count throws IndexOutOfRangeException when
        /// pairs[i + 1] is read.
        /// </summary>
        static NameValueCollection Query(params string[] pairs)
        {
            NameValueCollection q = new NameValueCollection();
            for (int i = 0; i < pairs.Length; i += 2)
                q.Add(pairs[i], pairs[i + 1]);
            return q;
        }

        /// <summary>
        /// Blocks on the task with Result and hands back the parsed JSON.
        /// </summary>
        static JObject Here(string url, params string[] pairs) => Routing.GetJsonWebResponseHERE(url, Query(pairs)).Result;

        /// <summary>
        /// Haversine distance in metres on a 6,371,000 m sphere; dividing degree differences by 360
        /// and multiplying by PI gives the half-angle in radians.
        /// </summary>
        static double Metres(double lat1, double lng1, double lat2, double lng2) =>
            2 * 6371000 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin((lat2 - lat1) * Math.PI / 360), 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Pow(Math.Sin((lng2 - lng1) * Math.PI / 360), 2)));

        /// <summary>
        /// Services differ in format: postcodes with or without a space, three- or two-letter
        /// country codes, their own match-level words, and the "spectrum" row returns the house
        /// number inside the street.
        /// </summary>
        [Theory]
        [InlineData("here", 4.3133, 52.0799, "Binnenhof", "1a", "2513 AA", "NLD", "houseNumber")]
        [InlineData("pdok", 81386.07, 455169.35, "Binnenhof", "1a", "2513AA", "NLD", "adres")]
        [InlineData("openls", 81386.07, 455169.35, "Binnenhof", "1a", "2513AA", "NL", "Housenumber")]
        [InlineData("spectrum", 4.3133, 52.0799, "Binnenhof 1a", "", "2513 AA", "NLD", "S8HPNTSC-A")]
        public void GeocodeRepliesAreRead(string service, double x, double y, string street, string number, string zipcode, string country, string match)
        {
            using (new AddIn())
            {
                GeocodeResult result = new GeocodeResult();
                // Three services reply in JSON; "openls" replies in XML, which goes through
                // FromXPath.
                if (service == "here")
                    result.FromJson(Geocoder.GetJsonWebResponseHERE(Query("q", "Binnenhof 1a Den Haag")).Result);
                else if (service == "pdok")
                    result.FromJson(Geocoder.GetJsonWebResponse(Geocoder.PDOK2017, Query("q", "Binnenhof 1a Den Haag")).Result);
                else if (service == "openls")
                    result.FromXPath(System.Threading.Tasks.Task.Run(() => Geocoder.GetWebResponse(Geocoder.PDOK2017, Query("q", "Binnenhof 1a Den Haag"))).Result);
                else
                    result.FromJson(Geocoder.GetJsonWebResponse(Geocoder.SpectrumJson, Query("Data.AddressLine1", "Binnenhof 1a", "Data.City", "Den Haag"), new NetworkCredential("YOUR_USERNAME", "YOUR_PASSWORD")).Result);
                Assert.Equal(x, result.X, 5);
                Assert.Equal(y, result.Y, 5);
                Assert.Equal(new[] { street, number, zipcode, "Den Haag", country, match },
                    new[] { result.street, result.housenr, result.zipcode, result.city, result.country, result.MatchLevel });
            }
        }

        [Fact]
        public void ReverseGeocodeReplyIsRead()
        {
            using (new AddIn())
            {
                ReverseGeocodeResult result = new ReverseGeocodeResult();
                // "prox" is latitude, longitude and a search radius of 50.
                result.FromJson(Here(Geocoder.HereReverse_token, "prox", "52.0800,4.3134,50", "mode", "retrieveAddresses", "maxresults", "1"));
                Assert.Equal(new[] { "Binnenhof", "1a", "2513 AA", "Den Haag", "NLD", "Den Haag", "Zuid-Holland", "houseNumber" },
                    new[] { result.street, result.housenr, result.zipcode, result.city, result.country, result.county, result.state, result.MatchLevel });
                Assert.Equal(1, result.Relevance);
            }
        }

        [Fact]
        public void IsolineAndTravelBoundaryRepliesGiveClosedRings()
        {
            using (new AddIn())
            {
                RoutingResult isoline = new RoutingResult();
                // Two range values give two isolines, read back in order as 600 and 1200.
                isoline.FromJson(Here(Routing.HereIso_token, "origin", Lat + "," + Lng, "transportMode", "car", "Range[type]", "time", "Range[values]", "600,1200"));
                RoutingResult boundary = new RoutingResult();
                // The boundary request passes its parameters as three separate collections.
                boundary.FromXPath(Routing.GetWebResponse(Routing.Spectrum, Query("account.id", "dev"), Query("ResultType", "Geometry"),
                    Query("Latitude", Lat.ToString(), "Longitude", Lng.ToString(), "TravelBoundaryCost", "600", "TravelBoundaryCostUnits", "Seconds")));
                Assert.Equal(new[] { 600, 1200 }, isoline.RRObjecten.Select(r => r.Range));
                foreach (RoutingResult.Polygon ring in isoline.RRObjecten.Select(r => r.Polygons.Single()).Concat(boundary.RRObjecten[0].Polygons))
                {
                    // Each ring has 36 distinct vertices plus a repeat of the first one to close
                    // it.
                    Assert.Equal(37, ring.Coordinates.Count);
                    Assert.Equal(ring.Coordinates[0], ring.Coordinates[36]);
                    // The first vertex lies due north of the origin, at the same longitude.
                    Assert.Equal(Lng, ring.Coordinates[0].X, 5);
                }
                // Degrees of latitude per second at 50 km/h: 13.89 m/s is about 1.249e-4 degrees
                // per second, so 600 s puts the first vertex about 0.0749 degrees north.
                double car = 50 / 3.6 * 180 / Math.PI / 6371000;
                Assert.Equal(Lat + 600 * car, isoline.RRObjecten[0].Polygons[0].Coordinates[0].Y, 5);
                Assert.Equal(Lat + 1200 * car, isoline.RRObjecten[1].Polygons[0].Coordinates[0].Y, 5);
                Assert.Equal(Lat + 600 * car, boundary.RRObjecten[0].Polygons[0].Coordinates[0].Y, 5);
            }
        }

        [Fact]
        public void MatrixSequenceAndRouteRepliesAreRead()
        {
            using (new AddIn())
            {
                // far goes to 52.0907,5.1214 and near to 52.0115,4.3587, both in metres.
                double far = Metres(Lat, Lng, 52.0907, 5.1214), near = Metres(Lat, Lng, 52.0115, 4.3587);
                MatrixCollection matrix = new MatrixCollection();
                matrix.FromJson(Here(Routing.HereCalculateMatrix_token, "mode", "fastest;car", "start0", Lat + "," + Lng, "start1", "52.0907,5.1214", "destination0", Lat + "," + Lng, "destination1", "52.0907,5.1214"));
                // Two starts by two destinations give 4 cells, including the same-point pairs.
                Assert.Equal(4, matrix.Count);
                MatrixResult across = matrix.Single(m => m.StartIndex == 0 && m.DestinationIndex == 1);
                Assert.Equal(Math.Round(far), across.Distance);
                // Expected travel time is the distance divided by 13.89 m/s, rounded.
                Assert.Equal(Math.Round(far / (50 / 3.6)), across.BaseTime);

                WaypointResultSequence sequence = new WaypointResultSequence();
                sequence.FromJson(Here(Routing.HereWaypointSequence_token, "mode", "fastest;car", "start", "2;" + Lat + "," + Lng, "destination1", "3;52.0907,5.1214", "destination2", "4;52.0115,4.3587"));
                // rowIDs come from the numbers before ';'; the near waypoint 4 is visited before
                // the far waypoint 3.
                Assert.Equal(new[] { "2>4", "4>3" }, sequence.Select(w => w.rowID + ">" + w.toRowID));
                Assert.Equal(Math.Round(near), sequence[0].distance);
                // Time here is derived from the already rounded distance.
                Assert.Equal(Math.Round(Math.Round(near) / (50 / 3.6)), sequence[0].time);

                TravelResultCollection routes = new TravelResultCollection();
                routes.FromJson(Here(Routing.HereRouting_token, "transportMode", "pedestrian", "origin", Lat + "," + Lng, "destination", "52.0907,5.1214", "return", "travelSummary"));
                Assert.Equal(Math.Round(far), routes.Single().Distance);
                // The walking time uses 5 km/h, about 1.389 m/s.
                Assert.Equal(Math.Round(Math.Round(far) / (5 / 3.6)), routes[0].TravelTime);
                // The route has 11 coordinates, the last at the destination's longitude.
                Assert.Equal(11, routes[0].Coordinates.Count);
                Assert.Equal(5.1214, routes[0].Coordinates[10].Lng, 5);
                Assert.Equal(routes[0].TravelTime, (routes[0].Arrival - routes[0].Departure).TotalSeconds);
            }
        }
    }
}
