/*
 * Fills a GeocodeResult from the first hit of a JSON geocode reply, trying the reply shapes in a
 * fixed order and stopping at the first one that has a hit. X always receives the east value and Y
 * the north value, whether that is longitude/latitude or an RD pair.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace ZenreVik.Helpers
{
    partial class GeocodeResult
    {
        /// <summary>
        /// Reads the first hit of a HERE geocode v1 reply (items[]), a PDOK locatieserver reply
        /// (response.docs[], X/Y in RD) or a Spectrum reply (Output[]). No hit leaves the fields as
        /// they are.
        /// </summary>
        internal void FromJson(dynamic Result)
        {
            // Anything that is not a JObject, null included, leaves the result untouched.
            JObject json = Result as JObject;
            if (json == null)
                return;

            if (json["items"] is JArray items && items.Count > 0)
            {
                JToken item = items[0];
                // HERE gives latitude and longitude by name, so X takes lng and Y takes lat.
                X = (double)item["position"]["lng"];
                Y = (double)item["position"]["lat"];
                JToken a = item["address"];
                street = (string)a["street"] ?? "";
                housenr = (string)a["houseNumber"] ?? "";
                zipcode = (string)a["postalCode"] ?? "";
                city = (string)a["city"] ?? "";
                country = (string)a["countryCode"] ?? "";
                MatchLevel = (string)item["resultType"] ?? "";
                // Relevance falls back to 0 when the reply has no query score.
                Relevance = (double?)item.SelectToken("scoring.queryScore") ?? 0;
            }
            else if (json.SelectToken("response.docs") is JArray docs && docs.Count > 0)
            {
                JToken doc = docs[0];
                // The centroid is text such as "POINT(120000.5 480000)"; stripping the wrapper and
                // splitting on the space gives X then Y.
                string[] point = ((string)doc["centroide_rd"]).Replace("POINT(", "").Replace(")", "").Split(' ');
                X = Convert.ToDouble(point[0], CultureInfo.InvariantCulture);
                Y = Convert.ToDouble(point[1], CultureInfo.InvariantCulture);
                street = (string)doc["straatnaam"] ?? "";
                // The full house number text is preferred, with the plain number as fallback.
                housenr = (string)(doc["huis_nlt"] ?? doc["huisnummer"]) ?? "";
                zipcode = (string)doc["postcode"] ?? "";
                city = (string)doc["woonplaatsnaam"] ?? "";
                // This service gives no country, so NLD is set for every hit.
                country = "NLD";
                MatchLevel = (string)doc["type"] ?? "";
            }
            else if (json["Output"] is JArray output && output.Count > 0)
            {
                JToken o = output[0];
                // Coordinates here arrive as strings and are parsed with the invariant culture.
                Y = Convert.ToDouble((string)o["Latitude"], CultureInfo.InvariantCulture);
                X = Convert.ToDouble((string)o["Longitude"], CultureInfo.InvariantCulture);
                street = (string)o["AddressLine1"] ?? "";
                zipcode = (string)o["PostalCode"] ?? "";
                city = (string)o["City"] ?? "";
                country = (string)o["Country"] ?? "";
                MatchLevel = (string)o["Geocoder.MatchCode"] ?? "";
            }
        }
    }
}
