/*
 * Reads a geocoding XML response into this result, and picks the parsing route by whether the raw
 * XML mentions GeocodeAddressAllCountries. A SOAP response is loaded again as an XmlDocument and
 * its rows copied into MatchLevel and country. Any other response is walked as an XLS
 * GeocodeResponse whose point coordinates are parsed.
 */
using ZenreVik.Helpers;
using GeoAPI.Geometries;
using Newtonsoft.Json;
using SharpMap;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Remoting.Lifetime;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace ZenreVik.Helpers
{
    internal partial class ReverseGeocodeResult
    {
        internal void FromXPath(System.Xml.XPath.XPathDocument Result)
        {
            System.Xml.XPath.XPathNavigator nav = Result.CreateNavigator();

            System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(nav.NameTable);
            // The route rests on a plain substring test of the whole document text, not on the
            // root element's name or namespace.
            if (nav.InnerXml.ToString().Contains("GeocodeAddressAllCountries"))
            {
                nsmgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
                nsmgr.AddNamespace("a", "http://www.g1.com/services/GeocodeAddressAllCountries");
                XmlDocument xmlDocument = new XmlDocument();
                // Rows are queried through XmlNode.SelectNodes, so the navigator's markup is
                // parsed a second time into an XmlDocument.
                xmlDocument.LoadXml(nav.OuterXml);
                try
                {
                    var nodes = xmlDocument.DocumentElement.SelectNodes("//soap:Body/a:GeocodeAddressAllCountriesResponse/a:rows/a:row", nsmgr);
                    foreach (XmlNode node in nodes)
                    {
                        // Each row overwrites the previous values, so the last row wins. A row
                        // missing either child throws, the empty catch absorbs it, and the values
                        // set before stay.
                        MatchLevel = node["Geocoder.MatchCode"].InnerText;
                        country = node["Country"].InnerText;
                    }
                }
                catch
                { }
            }
            else
            {
                nsmgr.AddNamespace("xls", "http://www.opengis.net/xls");
                nsmgr.AddNamespace("gml", "http://www.opengis.net/gml");

                if (nav.Select("/xls:GeocodeResponse/xls:GeocodeResponseList", nsmgr) != null)
                {
                    var it = nav.Select("/xls:GeocodeResponse/xls:GeocodeResponseList/xls:GeocodedAddress", nsmgr);

                    while (it.MoveNext())
                    {
                        var it2 = it.Current.Select("gml:Point", nsmgr);
                        while (it2.MoveNext())
                        {
                            // A point's text holds two space-separated numbers, read first as
                            // latitude and then as longitude with invariant culture, so a dot is
                            // the decimal separator.
                            string[] pos = it2.Current.Value.Split(new char[] { Convert.ToChar(" ") });
                            double lattitude = Convert.ToDouble(pos[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                            double longtitude = Convert.ToDouble(pos[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

                        }

                    }
                }
            }
        }
    }
}
