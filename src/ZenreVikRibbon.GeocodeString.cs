/*
 * Geocodes a free-text search through the web geocoder named in the global setting and returns the
 * match as a point with longitude as X and latitude as Y. It returns null if activation fails or
 * no result passes the country and service check. PDOK requests run as XML tasks and the other
 * geocoder as a JSON task. Both go through one shared wait-and-parse loop. The ribbon handler
 * replaces any earlier add-layer form with a new modal one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.XPath;
using System.Web.Services.Description;
using Microsoft.Office.Tools.Ribbon;
using GeoAPI.Geometries;
using GeoJSON.Net.Geometry;
using DotSpatial.Projections;
using ZenreVik.Forms;
using ZenreVik.Helpers;
using ZenreVik.Security;
using BruTile.Web;
using BruTile;
using BruTile.Predefined;
using BruTile.Cache;
using ZenreVik.Layers;
using NetTopologySuite.Geometries;
using System.Windows.Forms;
using Microsoft.Office.Tools.Excel;
using SharpMap.Forms;
using System.Drawing;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        internal NetTopologySuite.Geometries.Point GeocodeString(string searchString)
        {
            NetTopologySuite.Geometries.Point point = null;

            // Not activated means null is returned without any web request.
            if (!isActivated())
                return point;

            string currentCountry = rc.getCountryISOCode;
            int service = Convert.ToInt32(RegistrationCheck.getServiceCode);
            string geocoder = GlobalVar.Geocoder;
            // PDOK answers in RD; the other geocoders in WGS84.
            string projection = geocoder.Equals("PDOK") ? "RD" : "LatLong (WGS84)";

            // Declared dynamic so the XML task list and the object task list can share the wait,
            // count and index code below.
            dynamic tasks;
            if (geocoder.Equals("PDOK"))
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = 10;
                tasks = new List<Task<XPathDocument>>();
                NameValueCollection postParameters = new NameValueCollection();
                postParameters.Add("q", searchString);
                tasks.Add(Task<XPathDocument>.Factory.StartNew(() => Geocoder.GetWebResponse(Geocoder.PDOK2017, postParameters)));
            }
            else //Geocoder.Here
            {
                ServicePointManager.DefaultConnectionLimit = 100;
                tasks = new List<Task<object>>();
                var postParameters = new NameValueCollection();
                postParameters.Add("q", searchString);
                tasks.Add(Geocoder.GetJsonWebResponseHERE(postParameters));
            }

            // Blocks the calling thread until every request finishes, so each Result read below
            // returns at once.
            Task.WaitAll(tasks.ToArray());

            // A later valid result overwrites point, so the last one that passes the check wins.
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i].Result != null)
                {
                    try
                    {
                        var result = new GeocodeResult();
                        // The runtime type of the result picks the parser: an XML document goes to
                        // FromXPath and anything else to FromJson.
                        if (tasks[i].Result is XPathDocument)
                        {
                            result.FromXPath(tasks[i].Result);
                        }
                        else
                        {
                            result.FromJson(tasks[i].Result);
                        }

                        // A result outside the registered country or service is dropped, and point
                        // keeps its earlier value.
                        if (rc.CheckValidGeoResult(result.country, currentCountry, service))
                        {
                            if (projection.Equals("RD", StringComparison.CurrentCultureIgnoreCase))
                            {
                                double latitude, longitude;
                                // The casts truncate the RD coordinates, for example 155000.7
                                // becomes 155000, before the conversion to latitude and longitude.
                                CoordinateTransform.RDToLatLong((int)result.X, (int)result.Y, out latitude, out longitude);
                                point = new NetTopologySuite.Geometries.Point(longitude, latitude);
                            }
                            else
                            {
                                point = new NetTopologySuite.Geometries.Point(result.X, result.Y);
                            }
                        }
                    }
                    catch { }
                }
            }

            return point;
        }

        private void btnReverseGeocode_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                try
                {
                    // Any earlier form is disposed before a new one is made, and errors while
                    // disposing it are ignored.
                    if (addLayerForm != null)
                    {
                        addLayerForm.Dispose();
                    }
                }
                catch { }

                addLayerForm = new AddLayerForm(this, true);
                // Modal, so the ribbon waits until the dialog closes.
                addLayerForm.ShowDialog();
            }
        }
    }
}
