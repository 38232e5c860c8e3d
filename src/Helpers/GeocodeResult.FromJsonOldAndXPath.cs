/*
 * Fills this geocode result's coordinates and address fields from two kinds of geocoding service
 * response: an older JSON layout walked key by key, and XML responses read through XPath and
 * XmlDocument. FromJsonOld descends through the Response, View, Result and Location objects,
 * matching keys case-insensitively, and stops after the first Location it meets. FromXPath picks
 * one of two XML layouts by a substring test. It then reads coordinates, country, and either a
 * service match code or address parts from which it derives MatchLevel. Both methods write
 * straight into the shared fields, so a value from an earlier call stays wherever a response lacks
 * it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using SharpMap.Layers;
using Microsoft.VisualBasic.CompilerServices;
using ZenreVik.Helpers;
using Newtonsoft.Json.Linq;

namespace ZenreVik.Helpers
{
    partial class GeocodeResult
    {
        internal void FromJsonOld(JObject Result)
        {
            if (Result == null)
            {
                return;
            }

            // Response must be a JSON object and each View value a JSON array, because the casts
            // below throw InvalidCastException otherwise. Entries in those arrays that are not
            // objects are skipped by the is JObject checks. A null Result or a missing Response
            // key returns without changing any field.
            if (Result["Response"] == null)
            {
                return;
            }

            foreach (var jRespOp in (JObject)Result["Response"])
            {
                if (jRespOp.Key.Equals("View", StringComparison.CurrentCultureIgnoreCase))
                {
                    foreach (var jRespOpSub in (JArray)jRespOp.Value)
                    {
                        if (jRespOpSub is JObject)
                        {
                            foreach (var jRespOpView in (JObject)jRespOpSub)
                            {
                                if (jRespOpView.Key.Equals("Result", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    foreach (var jRespOpResults in (JArray)jRespOpView.Value)
                                    {
                                        if (jRespOpResults is JObject)
                                        {
                                            foreach (var jRespOpResult in (JObject)jRespOpResults)
                                            {
                                                if (jRespOpResult.Key.Equals("Location", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    // The children of Location are visited in document
                                                    // order. DisplayPosition supplies the coordinates
                                                    // and Address supplies the text fields; any other
                                                    // key is ignored.
                                                    foreach (var jRespOpLocation in (JObject)jRespOpResult.Value)
                                                    {
                                                        if (jRespOpLocation.Key.Equals("DisplayPosition", StringComparison.CurrentCultureIgnoreCase))
                                                        {
                                                            foreach (var jRespOpCoord in (JObject)jRespOpLocation.Value)
                                                            {
                                                                if (jRespOpCoord.Key.Equals("Latitude", StringComparison.CurrentCultureIgnoreCase))
                                                                {
                                                                    // Commas become dots before invariant parsing, so
                                                                    // "52,5308" and "52.5308" both give 52.5308.
                                                                    // Latitude goes to Y and Longitude to X.
                                                                    Y = Convert.ToDouble(jRespOpCoord.Value.ToString().Replace(",", "."), CultureInfo.InvariantCulture.NumberFormat);
                                                                }
                                                                else if (jRespOpCoord.Key.Equals("Longitude", StringComparison.CurrentCultureIgnoreCase))
                                                                {
                                                                    X = Convert.ToDouble(jRespOpCoord.Value.ToString().Replace(",", "."), CultureInfo.InvariantCulture.NumberFormat);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (jRespOpLocation.Key.Equals("Address", StringComparison.CurrentCultureIgnoreCase))
                                                            {
                                                                foreach (var jRespOpAddress in (JObject)jRespOpLocation.Value)
                                                                {
                                                                    if (jRespOpAddress.Key.Equals("Street", StringComparison.CurrentCultureIgnoreCase))
                                                                    {
                                                                        // Each Address key is tested on its own, and only
                                                                        // these five keys are copied. A key absent from the
                                                                        // response leaves its field as it was. This method
                                                                        // never sets MatchLevel.
                                                                        street = jRespOpAddress.Value.ToString();
                                                                    }

                                                                    if (jRespOpAddress.Key.Equals("HouseNumber", StringComparison.CurrentCultureIgnoreCase))
                                                                    {
                                                                        housenr = jRespOpAddress.Value.ToString();
                                                                    }

                                                                    if (jRespOpAddress.Key.Equals("PostalCode", StringComparison.CurrentCultureIgnoreCase))
                                                                    {
                                                                        zipcode = jRespOpAddress.Value.ToString();
                                                                    }

                                                                    if (jRespOpAddress.Key.Equals("City", StringComparison.CurrentCultureIgnoreCase))
                                                                    {
                                                                        city = jRespOpAddress.Value.ToString();
                                                                    }

                                                                    if (jRespOpAddress.Key.Equals("Country", StringComparison.CurrentCultureIgnoreCase))
                                                                    {
                                                                        country = jRespOpAddress.Value.ToString();
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Returning here ends the whole method after the
                                                    // first result object that holds a Location, so
                                                    // later results and views are never read.
                                                    return;
                                                }
                                            } // iterate jRespOpResult
                                        }
                                    } // iterate jRespOpResults                                
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Result must not be null, because CreateNavigator is called on it directly. Exceptions
        /// raised outside the two try blocks, such as a malformed point, reach the caller.
        /// </summary>
        internal void FromXPath(XPathDocument Result)
        {
            XPathNavigator nav = Result.CreateNavigator();
            // The namespace manager is built on the navigator's name table and given prefixes in
            // whichever branch runs. The XPath queries below depend on these exact prefixes.
            XmlNamespaceManager xnm = new XmlNamespaceManager(nav.NameTable);

            // The branch is chosen by a plain substring search over the whole inner XML. The
            // operation name appearing anywhere in the response selects the first branch.
            if (nav.InnerXml.ToString().Contains("GeocodeAddressAllCountries"))
            {
                // This is the response from the supplementary service of requests to uncoded countries
                xnm.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                xnm.AddNamespace("a", "http://www.g1.com/services/GeocodeAddressAllCountries");
                XmlDocument doc = new XmlDocument();
                // The navigator's XML is parsed again into an XmlDocument, so that each row can be
                // read with the child-element indexer.
                doc.LoadXml(nav.OuterXml);
                try
                {
                    // The leading double slash finds the SOAP Body at any depth in the document.
                    XmlNodeList addressRows = doc.DocumentElement.SelectNodes("//soap:Body/a:GeocodeAddressAllCountriesResponse/a:rows/a:row", xnm);
                    // Every row is visited and each one overwrites the fields, so with several
                    // rows the last row's values are kept.
                    foreach (XmlNode GeocodeAddressAllCountriesResult in addressRows)
                    {
                        Y = Convert.ToDouble(GeocodeAddressAllCountriesResult["Latitude"].InnerText, CultureInfo.InvariantCulture.NumberFormat);
                        X = Convert.ToDouble(GeocodeAddressAllCountriesResult["Longitude"].InnerText, CultureInfo.InvariantCulture.NumberFormat);
                        // The indexer returns null for a missing child element, and reading
                        // InnerText then throws. The empty catch swallows that, keeping whatever
                        // the row already wrote. For example, if Longitude is absent, Y is set but
                        // X, MatchLevel and country stay unchanged.
                        MatchLevel = GeocodeAddressAllCountriesResult["Geocoder.MatchCode"].InnerText;
                        country = GeocodeAddressAllCountriesResult["Country"].InnerText;
                    }
                }
                catch (Exception)
                {

                }
            }
            else
            {
                // This is the normal response for other requests
                xnm.AddNamespace("xls", "http://www.opengis.net/xls");
                xnm.AddNamespace("gml", "http://www.opengis.net/gml");

                if (nav.Select("/xls:GeocodeResponse/xls:GeocodeResponseList", xnm) != null)
                {
                    // If the list holds no GeocodedAddress, the MoveNext call below returns false
                    // and no field changes.
                    XPathNodeIterator itAddresses = nav.Select("/xls:GeocodeResponse/xls:GeocodeResponseList/xls:GeocodedAddress", xnm);
                    if (itAddresses != null)
                    {
                        // Only the first GeocodedAddress, the best match, is read: its point
                        // here and its address below, as the JSON readers take the first hit.
                        if (itAddresses.MoveNext())
                        {
                            // The path is relative to the current GeocodedAddress, so only its
                            // direct gml:Point children are read.
                            XPathNodeIterator itPoints = itAddresses.Current.Select("gml:Point", xnm);
                            if (itPoints != null)
                            {
                                // With several points, the last point's coordinates are kept.
                                while (itPoints.MoveNext())
                                {
                                    // The point's text is split on single spaces; the first token
                                    // goes to X and the second to Y. For example, "4.8952 52.3702"
                                    // gives X = 4.8952 and Y = 52.3702. Text with fewer than two
                                    // tokens throws IndexOutOfRangeException here, outside any
                                    // try, so the exception reaches the caller.
                                    string[] coords = itPoints.Current.Value.Split(new char[] { Convert.ToChar(" ") });
                                    double x = Convert.ToDouble(coords[0], CultureInfo.InvariantCulture.NumberFormat);
                                    double y = Convert.ToDouble(coords[1], CultureInfo.InvariantCulture.NumberFormat);
                                    X = x; Y = y;
                                }
                            }
                            // Only the address part is guarded. An exception inside keeps the
                            // coordinates already set, along with any address fields written
                            // before the failure.
                            try
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(nav.OuterXml);
                                // addressRow[0] is the first GeocodedAddress, whose point was read above.
                                XmlNodeList addressRow = doc.DocumentElement.SelectNodes("/xls:GeocodeResponse/xls:GeocodeResponseList/xls:GeocodedAddress", xnm);
                                // The XmlNode indexer matches the qualified name, so the Address
                                // element must carry the literal xls prefix. Otherwise the result
                                // is null and the next line throws into the catch below, leaving
                                // country and the address fields unchanged.
                                XmlElement AddressRowAddress = addressRow[0]["xls:Address"];
                                // A missing countryCode attribute throws into the same catch
                                // before any address part is read.
                                country = AddressRowAddress.Attributes["countryCode"].Value.ToString();

                                //extract data from address block
                                foreach (XmlNode addr in addressRow[0]["xls:Address"])
                                {
                                    string val = addr.InnerText;
                                    string name = addr.LocalName;
                                    // StreetAddress is read one level deeper: Building gives
                                    // housenr and Street gives street, and other children are
                                    // ignored.
                                    if (name.Equals("StreetAddress", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        foreach (XmlNode streetadr in addr)
                                        {
                                            val = streetadr.InnerText;
                                            name = streetadr.LocalName;
                                            if (name.Equals("Building", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                // The subdivision is appended with no separator, so
                                                // number "12" and subdivision "A" give "12A". A
                                                // Building without a number attribute throws into
                                                // the catch.
                                                housenr = streetadr.Attributes["number"].Value;
                                                if (streetadr.Attributes["subdivision"] != null) housenr += streetadr.Attributes["subdivision"].Value;
                                            }
                                            if (name.Equals("Street", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                street = val;
                                            }
                                        }
                                    }
                                    else if (name.Equals("Place", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // A subdivision attribute wins over the element text.
                                        // Without it, the text is used only when type is
                                        // municipalitysubdivision in any letter case, and other
                                        // Place elements leave city alone. With several matching
                                        // Place elements, the last one counts.
                                        if (addr.Attributes["subdivision"] != null)
                                        {
                                            city = addr.Attributes["subdivision"].Value;
                                        }
                                        else if (addr.Attributes["type"] != null && addr.Attributes["type"].Value.ToLower().Equals("municipalitysubdivision"))
                                        {
                                            city = val;
                                        }
                                    }
                                    else if (name.Equals("Postalcode", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // The name test ignores case, so both Postalcode and
                                        // PostalCode elements fill zipcode.
                                        zipcode = val;
                                    }
                                }
                                // MatchLevel reports the most precise part found, in the order
                                // house number, postal code, street, city. A part not found keeps
                                // the empty text the constructor gives it.
                                if (housenr.Length > 0)
                                {
                                    this.MatchLevel = "Housenumber";
                                }
                                else if (zipcode.Length > 0)
                                {
                                    // For example, with housenr empty, zipcode "1011" and street
                                    // set, MatchLevel becomes "Postalcode" because the zipcode
                                    // test comes first. If all four parts are empty, MatchLevel
                                    // keeps its previous value.
                                    this.MatchLevel = "Postalcode";
                                }
                                else if (street.Length > 0)
                                {
                                    this.MatchLevel = "Street";
                                }
                                else if (city.Length > 0)
                                {
                                    this.MatchLevel = "City";
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }
    }
}
