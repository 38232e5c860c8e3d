/*
 * Ribbon helpers and the Find Location button handler. The handler sends the text in the location
 * box to one of three geocoders, chosen by GlobalVar.Geocoder, and blocks until the reply arrives.
 * It parses each reply into a GeocodeResult and keeps only hits that pass the licence check,
 * converting between RD and WGS84 so the points match the map's projection. It then replaces any
 * earlier "Search Results" layer with the new points and zooms to them, or shows a notification
 * explaining why nothing was found. The smaller helpers look up task panes, build file URLs and
 * show message boxes.
 */
using System;
using System.Windows.Forms;
using SharpMap;											// Import class
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using SharpMap.Layers;
using SharpMap.Data.Providers;
using SharpMap.Rendering;
using SharpMap.Data;
using GeoAPI.Geometries;
using NetTopologySuite.Geometries;
using ZenreVik.Forms;
using ZenreVik.Helpers;
using DotSpatial.Projections;
using System.Management;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace ZenreVik
{
    public partial class ZenreVikRibbon
    {
        private void layer_LayerModified(ILayer layer, Layer.LayerModifier layerModifier)
        {
            // Passes the event on to the map's layer collection, so that collection reacts as if
            // it had raised the change itself.
            mapForm.getMapBox().Map.Layers.onLayerModified(layer, layerModifier);
        }

        // Get the taskpane for a specific page
        private CustomTaskPane GetTaskPane(string Title)
        {
            // Returns the first pane with a matching title whose Control and Window are both set;
            // a pane with that title but no Control or Window is passed over. If the search
            // throws, the exception is logged and null is returned.
            try
            {
                for (int i = 0; i < Globals.ThisAddIn.CustomTaskPanes.Count; i++)
                {
                    if (Globals.ThisAddIn.CustomTaskPanes[i].Title == Title)
                    {
                        if (((Globals.ThisAddIn.CustomTaskPanes[i].Control != null) &&
                            (Globals.ThisAddIn.CustomTaskPanes[i].Window != null)))
                        {
                            return Globals.ThisAddIn.CustomTaskPanes[i];
                        }
                    }
                }
            }
            catch (Exception e) { tracer.Warn("GetTaskPane", e.Message); }
            return null;
        }

        private string GetAssemblyPath()
        {
            string assemblyPath = "";
            try
            {
                // Any exception is logged and the empty string is returned instead of a path.
                assemblyPath = AppDomain.CurrentDomain.BaseDirectory.ToString();
            }
            catch (Exception e) { tracer.Warn("GetAssemblyPath", e.Message); }
            return assemblyPath;
        }

        private string GetImageURLPath(string filePath)
        {
            string imagePath = "";
            try
            {
                // A null filePath throws on Trim, which is caught and logged, so the result is ""
                // just as for an empty or blank path.
                if (filePath.Trim().Length > 0)
                {
                    imagePath = "file:///" + filePath.Replace("\\", "/");
                }
            }
            catch (Exception e) { tracer.Warn("getImageURLPath", e.Message); }
            return imagePath;
        }

        // Display exception message in alert
        // Response 0 is for a message box
        private void DisplayException(int alertResponse, string exceptionMessage)
        {
            string strTitle = "ZenreVik";
            try
            {
                // Only response 0 shows anything; any other value returns without output.
                // Exceptions from MessageBox are rethrown to the caller.
                if (alertResponse == 0)
                {
                    MessageBox.Show(exceptionMessage, strTitle);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        #region Finder
        private void btnFindLocation_Click(object sender, RibbonControlEventArgs e)
        {
            // The service code is a string converted to a number, so searching needs an activated
            // add-in and a code above zero.
            if (isActivated() && Convert.ToInt32(Security.RegistrationCheck.getServiceCode) > 0)
            {
                bool resultInvalidLocation = false;

                if (!mapForm.Visible)
                {
                    // Owning the form by Excel's window handle keeps the map form tied to the
                    // Excel window.
                    mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
                }

                btnAddMap.Checked = true;

                string strRestrictedCountry = rc.getCountryISOCode;
                int restrictedServiceCode = Convert.ToInt32(Security.RegistrationCheck.getServiceCode);

                SharpMap.Map map = mapForm.getMapBox().Map;
                string loc_CRS = "LatLong (WGS84)";

                FeatureDataTable fdt = new FeatureDataTable();
                fdt.Columns.Add("name", typeof(string));

                List<Task<dynamic>> tasks = new List<Task<dynamic>>();

                if (GlobalVar.Geocoder.Equals("PDOK"))
                {
                    // DefaultConnectionLimit is process-wide, so this setting also applies to
                    // every later HTTP connection made by the add-in.
                    System.Net.ServicePointManager.DefaultConnectionLimit = 10;

                    NameValueCollection queryString = new NameValueCollection();
                    queryString.Add("q", ebLocation.Text);

                    // PDOK replies are in RD coordinates, which loc_CRS records so the conversion
                    // below can detect them.
                    tasks.Add(Geocoder.GetJsonWebResponse(Geocoder.PDOK2017, queryString, null));

                    loc_CRS = "Netherlands National System (RD)";
                }
                else if (GlobalVar.Geocoder.Equals("Spectrum"))
                {
                    System.Net.ServicePointManager.DefaultConnectionLimit = 100;

                    NameValueCollection queryString = new NameValueCollection();

                    queryString.Add("Data.AddressLine1", ebLocation.Text.Trim());

                    queryString.Add("Data.Country", cbFindCountries.Text);

                    if (queryString.Count > 0)
                    {
                        NetworkCredential myCreds = new NetworkCredential("YOUR_USERNAME", "YOUR_PASSWORD");

                        queryString.Add("Option.FallbackToPostal", "Y");
                        queryString.Add("Option.FallbackToGeographic", "Y");
                        queryString.Add("Option.AddressPointInterpolation", "Y");

                        tasks.Add(Geocoder.GetJsonWebResponse(Geocoder.SpectrumJson, queryString, myCreds));
                    }
                }
                else 
                {
                    System.Net.ServicePointManager.DefaultConnectionLimit = 100;

                    NameValueCollection queryString = new NameValueCollection();
                    queryString.Add("q", ebLocation.Text);

                    tasks.Add(Geocoder.GetJsonWebResponseHERE(queryString));
                }
                // Blocks the ribbon's UI thread until the request finishes. If a task faults,
                // WaitAll throws an AggregateException before any result is read.
                Task.WaitAll(tasks.ToArray());

                for (int ii = 0; ii < tasks.Count; ii++)
                {
                    // A null result means no reply to parse and is skipped. Any exception while
                    // parsing or building the row drops that result and nothing more.
                    if (tasks[ii].Result != null)
                    {
                        try
                        {
                            var geocodeResult = new GeocodeResult();

                            // A reply can be XML or JSON, and each kind has its own parser.
                            if (tasks[ii].Result is System.Xml.XPath.XPathDocument)
                            {
                                geocodeResult.FromXPath(tasks[ii].Result);

                            }
                            else
                            {
                                geocodeResult.FromJson(tasks[ii].Result);
                            }

                            // Only results that pass the licence's country and service-code check
                            // become rows, and only a hit: X and Y left at 0 means nothing was found.
                            if (geocodeResult.X != 0 && geocodeResult.Y != 0 && rc.CheckValidGeoResult(geocodeResult.country, strRestrictedCountry, restrictedServiceCode))
                            {
                                var aRow = fdt.NewRow();

                                aRow.BeginEdit();
                                // RD results shown on a map that is not in EPSG:28992 are turned
                                // into lat/long. The (int) casts drop any fractional RD metres,
                                // and the latitude goes to result_y, so the Point is built as
                                // (longitude, latitude).
                                if (loc_CRS.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase) && mapForm.mapProjection != mapForm.epsg28992)
                                {
                                    double result_x;
                                    double result_y;
                                    CoordinateTransform.RDToLatLong((int)geocodeResult.X, (int)geocodeResult.Y, out result_y, out result_x);
                                    aRow.Geometry = new Point(result_x, result_y);
                                }
                                else if (loc_CRS.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) && mapForm.mapProjection == mapForm.epsg28992)
                                {
                                    double x;
                                    double y;

                                    // WGS84 results on an RD map are converted here, passing
                                    // latitude (Y) first. Because the row already holds RD values,
                                    // the layer below gets no reprojection.
                                    CoordinateTransform.LatLongToRD(geocodeResult.Y, geocodeResult.X, out x, out y);
                                    aRow.Geometry = new Point(x, y);
                                }
                                else
                                {
                                    // In every other case the coordinates are used as returned.
                                    aRow.Geometry = new Point(geocodeResult.X, geocodeResult.Y);
                                }

                                aRow["name"] = ebLocation.Text;
                                aRow.EndEdit();
                                fdt.Rows.Add(aRow);

                                resultInvalidLocation = true;
                            }
                            else if (geocodeResult.X != 0 && geocodeResult.Y != 0)
                            {
                                // Marks a hit that the licence check rejected. When no row is
                                // added, this flag changes the message shown to the user.
                                resultInvalidLocation = true;
                            }

                        }
                        catch
                        {
                        }
                    }
                }

                // Any previous "Search Results" layer is removed even if this search adds nothing,
                // so a failed search also clears the old markers.
                FeatureProvider searchFeatureProvider = new FeatureProvider(fdt);

                ExcelLayer layExcel = map.GetLayerByName("Search Results") as ExcelLayer;

                if (layExcel != null)
                {
                    map.Layers.RemoveLayer(layExcel);
                }

                layExcel = new ExcelLayer("Search Results");
                layExcel.DataSource = searchFeatureProvider;


                // On an EPSG:28992 map the rows are already in RD (see above).
                if ((loc_CRS.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) ||
                    loc_CRS.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase)) && mapForm.mapProjection != mapForm.epsg28992)
                {
                    // The rows here are lat/long, either native WGS84 or converted from RD above,
                    // so the layer is tagged 4326 and reprojected into the current map projection.
                    layExcel.SRID = 4326;
                    layExcel.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg4326, mapProjection());
                }
                else if (loc_CRS.Equals("Pop Visualisation", StringComparison.CurrentCultureIgnoreCase))
                {
                    layExcel.SRID = 900931;
                    layExcel.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg900913, mapProjection());
                }

                // The brush is picked using the current layer count.
                layExcel.Style.PointColor = Functions.GetRandomColorBrush(true, mapForm.getMapBox().Map.Layers.Count);

                if (fdt.Rows.Count > 0)
                {
                    map.Layers.Add(layExcel);

                    // Zoom is then kept at 500 or more. Example: a box giving zoom 200 is raised
                    // to 500, while 1000 becomes 1100, which leaves a margin around a wider set of
                    // results.
                    map.ZoomToBox(layExcel.Envelope);
                    if (map.Zoom < 500)
                    {
                        map.Zoom = 500;
                    }
                    else map.Zoom *= 1.1;

                    mapForm.getMapBox().Refresh();
                    // Refresh redraws the map, and RaiseZoomHandler notifies listeners of the new
                    // zoom.
                    mapForm.getMapBox().RaiseZoomHandler();
                }
                else
                {
                    string msg = "Could not find a result for: \n " + ebLocation.Text;
                    // The flag is also set for accepted hits, but this branch runs only when no
                    // row was added. There it means a hit was found and then filtered out, so the
                    // licence message replaces "not found".
                    if (resultInvalidLocation)
                    {
                        msg = "Your license does not allow results outside " + Security.RegistrationCheck.getCountryName;
                    }
                    Notification note = new Notification(msg);
                    note.Show();
                }
            }
            else
            {
                // Only a service code of exactly "0" produces a notice. A failed activation check
                // with any other code returns silently.
                if (Security.RegistrationCheck.getServiceCode.Equals("0"))
                {
                    Notification note = new Notification("Your license does not allow searching for addresses.");
                    note.Show();
                }
            }
        }
        #endregion
    }
}
