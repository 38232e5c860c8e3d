/*
 * Turns routing-service responses into coordinates, either as a flat point list or as zones made
 * of polygons. FromJson reads isoline JSON in two layouts and appends one RoutingResultobject per
 * isoline to RRObjecten. FromJsonOld flattens every isoline shape point into Coordinates.
 * FromXPath reads either a SOAP travel-boundary reply, which sets both lists, or a geocode reply,
 * which sets Coordinates only. Parse errors in FromJson and on the travel-boundary path are
 * swallowed, so a failed parse shows up only as missing or partial data.
 */
using GeoAPI.Geometries;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace ZenreVik.Helpers
{
    class RoutingResult
    {
        /// <summary>
        /// Flat point list filled by FromJsonOld and FromXPath. Each of those replaces it rather
        /// than appending, and it stays null until one of them reaches its list creation.
        /// </summary>
        internal List<Coordinate> Coordinates { get; set; }
        /// <summary>
        /// One entry per isoline, or a single entry for a travel boundary. It stays null until a
        /// reader creates it.
        /// </summary>
        internal List<RoutingResultobject> RRObjecten { get; set; }
        /// <summary>
        /// One outline of a zone. Type is "Polygon" for an area outline or "Connection" for a
        /// connection shape read from an isoline.
        /// </summary>
        internal class Polygon
        {
            internal List<Coordinate> Coordinates;
            internal Polygon()
            {
                this.Coordinates = new List<Coordinate>();
            }
            public string Type { get; internal set; }
        }

        /// <summary>
        /// One reachable zone: its Range as reported by the service, or 0 when absent or
        /// unreadable, and the outlines that make it up. Its own Coordinates list is initialised,
        /// but none of the readers here fill it.
        /// </summary>
        internal class RoutingResultobject
        {
            internal List<Coordinate> Coordinates { get; set; }
            internal List<Polygon> Polygons { get; set; }
            internal int Range { get; set; }
            internal RoutingResultobject()
            {
                this.Coordinates = new List<Coordinate>();
                this.Range = 0;
                this.Polygons = new List<Polygon>();
            }
            public string Type { get; internal set; }
        }

        /// <summary>
        /// Reads one parsed JSON response and appends its zones to RRObjecten, doing nothing on
        /// null input. Any exception in the outer try is swallowed: zones added before the failure
        /// stay, and the zone being built is dropped.
        /// </summary>
        internal void FromJson(dynamic Result)
        {
            if (Result!=null)
            {
                try
                {
                    // There are two layouts: response.isoline, with shapes as comma-separated text
                    // pairs, or top-level isolines, with polyline-encoded outer rings. When
                    // response is present the second layout is not tried.
                    if (Result.response != null)
                    {
                        if (Result.response.isoline != null)
                        {
                            // RRObjecten is created only when an isoline array is present, and
                            // later calls add to it (one call per transit stop).
                            RRObjecten = RRObjecten ?? new List<RoutingResultobject>();
                            foreach (var isoline in Result.response.isoline)
                            {
                                RoutingResultobject zone = new RoutingResultobject();
                                // Range is taken as given here, whereas the other layout converts
                                // range.value.
                                zone.Range = isoline.range;
                                foreach (var component in isoline.component)
                                {
                                    Polygon AddPoly = new Polygon();
                                    AddPoly.Type = "Polygon";
                                    foreach (var coor in component.shape)
                                    {
                                        // Each shape entry is text with two comma-separated
                                        // numbers, parsed with invariant culture so "." is the
                                        // decimal mark. The second number becomes X and the first
                                        // Y, e.g. "52.37,4.89" gives Coordinate(4.89, 52.37). An
                                        // entry without a comma makes Split[1] throw, which ends
                                        // the whole parse.
                                        string[] Split = coor.ToString().Split(',');

                                        AddPoly.Coordinates.Add(new Coordinate(Convert.ToDouble(Split[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat), Convert.ToDouble(Split[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat)));
                                    }
                                    zone.Polygons.Add(AddPoly);

                                }
                                // Connections are optional. They go into the same Polygons list
                                // and are told apart only by Type.
                                if (isoline.connection != null)
                                {
                                    foreach (var connection in isoline.connection)
                                    {
                                        Polygon AddPoly = new Polygon();
                                        AddPoly.Type = "Connection";
                                        foreach (var coor in connection.shape)
                                        {
                                            string[] Split = coor.ToString().Split(',');

                                            AddPoly.Coordinates.Add(new Coordinate(Convert.ToDouble(Split[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat), Convert.ToDouble(Split[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat)));
                                        }
                                        zone.Polygons.Add(AddPoly);
                                    }
                                }
                                RRObjecten.Add(zone);
                            }
                        }
                    }
                    else if (Result.isolines != null)
                    {
                        RRObjecten = RRObjecten ?? new List<RoutingResultobject>();
                        foreach (var isoline in Result.isolines)
                        {
                            RoutingResultobject zone = new RoutingResultobject();
                            // A missing or non-numeric range.value is ignored and leaves Range at
                            // 0, so one bad range does not lose the zone.
                            try
                            {
                                zone.Range = Convert.ToInt32(isoline.range.value);
                            }
                            catch
                            {
                            }
                            foreach (var polygon in isoline.polygons)
                            {
                                Polygon AddPoly = new Polygon();
                                AddPoly.Type = "Polygon";
                                // Only the outer ring is decoded. Lng becomes X and Lat becomes Y,
                                // matching the order used for the text layout.
                                List<LatLngZ> points = PolylineEncoderDecoder.Decode(polygon.outer.Value);
                                foreach (var point in points)
                                {
                                    AddPoly.Coordinates.Add(new Coordinate(point.Lng, point.Lat));
                                }
                                zone.Polygons.Add(AddPoly);

                            }
                            RRObjecten.Add(zone);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Flattens every shape point of every isoline in response into one Coordinates list,
        /// losing zone boundaries and ranges. Keys are matched case-insensitively. There is no try
        /// block, so a failed cast (response not an object, shape not an array) or a malformed pair
        /// propagates to the caller.
        /// </summary>
        internal void FromJsonOld(JObject Result)
        {
            if (Result != null)
            {
                var res = Result["response"];
                if (res != null)
                {
                    // Replaced only when response exists; without it, Coordinates keeps its
                    // previous value.
                    this.Coordinates = new List<Coordinate>();
                    foreach (var item1 in (JObject)Result["response"])
                    {
                        if ((item1).Key.Equals("isoline", StringComparison.CurrentCultureIgnoreCase))
                        {
                            foreach (var iso in (JArray)item1.Value)
                            {
                                // Non-object entries in the isoline array are skipped.
                                if (iso is JObject)
                                {
                                    foreach (var item2 in (JObject)iso)
                                    {
                                        if ((item2).Key.Equals("shape", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            foreach (var Value1 in (JArray)item2.Value)
                                            {
                                                // Same pair layout as FromJson: the second number is
                                                // X, the first is Y.
                                                string[] split = Value1.ToString().Split(',');
                                                this.Coordinates.Add(new Coordinate(Convert.ToDouble(split[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat), Convert.ToDouble(split[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat)));

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Chooses between two XML layouts by a text check. Any reply whose XML contains
        /// "GetTravelBoundary" anywhere is treated as a travel boundary; everything else is read as
        /// a geocode response.
        /// </summary>
        internal void FromXPath(XPathDocument Result)
        {
            if (Result != null)
            {
                XPathNavigator nav = Result.CreateNavigator();
                XmlNamespaceManager manager = new XmlNamespaceManager(nav.NameTable);
                if (nav.InnerXml.ToString().Contains("GetTravelBoundary"))
                {
                    manager.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                    manager.AddNamespace("a", "http://www.g1.com/services/GetTravelBoundary");
                    XmlDocument travelBoundaryResponse = new XmlDocument();
                    // With no resolver, external resources referenced by the reply are not fetched
                    // while its text is reloaded into an XmlDocument for namespace-aware XPath.
                    travelBoundaryResponse.XmlResolver = null;
                    travelBoundaryResponse.LoadXml(nav.OuterXml);
                    try
                    {
                        // Each IsoRouteResponse row is one boundary point with Longitude and
                        // Latitude child elements. A row lacking either makes the indexer return
                        // null and throw; the catch swallows this, leaving the points read so far
                        // in Coordinates and RRObjecten unchanged.
                        XmlNodeList rows = travelBoundaryResponse.DocumentElement.SelectNodes("//soap:Body/a:GetTravelBoundaryResponse/a:rows/a:IsoRouteResponse", manager);
                        this.Coordinates = new List<Coordinate>();
                        foreach (XmlNode item in rows)
                        {
                            this.Coordinates.Add(new Coordinate(Convert.ToDouble(item["Longitude"].InnerText, System.Globalization.CultureInfo.InvariantCulture.NumberFormat), Convert.ToDouble(item["Latitude"].InnerText, System.Globalization.CultureInfo.InvariantCulture.NumberFormat)));
                        }
                        // The boundary points form one area, handed on through RRObjecten as the
                        // isoline readers do.
                        Polygon boundary = new Polygon();
                        boundary.Type = "Polygon";
                        // The polygon shares the same list object as Coordinates, so a later
                        // change to one is seen through the other.
                        boundary.Coordinates = this.Coordinates;
                        RoutingResultobject travelBoundary = new RoutingResultobject();
                        travelBoundary.Polygons.Add(boundary);
                        // Unlike FromJson, this replaces RRObjecten, so earlier zones are dropped.
                        // The single zone keeps Range 0.
                        RRObjecten = new List<RoutingResultobject> { travelBoundary };
                    }
                    catch
                    {
                    }
                }
                else
                {
                    //<xls:GeocodeResponseList numberOfGeocodedAddresses="1">
                    //<xls:GeocodedAddress>
                    //    <gml:Point srsName="EPSG:4326">
                    //        <gml:pos>-74.011062 40.70324</gml:pos>
                    //    </gml:Point>
                    manager.AddNamespace("xls", "http://www.opengis.net/xls");
                    manager.AddNamespace("gml", "http://www.opengis.net/gml");
                    // This query is used only for the null check; the addresses themselves are
                    // selected afresh on the next line.
                    XPathNodeIterator rows = nav.Select("/xls:GeocodeResponse/xls:GeocodeResponseList", manager);
                    if (rows != null)
                    {
                        rows = nav.Select("/xls:GeocodeResponse/xls:GeocodeResponseList/xls:GeocodedAddress", manager);
                        // Replaced whenever the reply is not a travel boundary, even if no address
                        // is found, so the list may end up empty.
                        this.Coordinates = new List<Coordinate>();
                        while (rows.MoveNext())
                        {
                            XPathNodeIterator point = rows.Current.Select("gml:Point", manager);
                            while (point.MoveNext())
                            {
                                // The point's text value is its position as two space-separated
                                // numbers, first X then Y, e.g. "5.12 52.09" gives
                                // Coordinate(5.12, 52.09).
                                string[] w = point.Current.Value.Split((Convert.ToChar(" ")));
                                double X = Convert.ToDouble(w[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                double Y = Convert.ToDouble(w[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                this.Coordinates.Add(new Coordinate(X, Y));
                            }
                        }
                    }
                }
            }
        }
    }
}
