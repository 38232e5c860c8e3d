/*
 * Turns a selection of spreadsheet rows into one waypoint-sequence routing request and writes back
 * the visiting order the routing service returns. Each row becomes a waypoint, either from its
 * geocoded address or from its X/Y columns, and its relative row number travels inside the request
 * so the response can be mapped back to rows. The result is either copied into a new sheet with
 * order, next-stop, distance and time columns, or written as an order column beside the source
 * data, which is then sorted. At the end the form TOF is closed and the geocode and route counts
 * are passed to RegistrationCheck.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.VisualBasic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using SharpMap;
using ZenreVik.Security;
using ZenreVik.Helpers;
using System.Net.Http;
using BruTile;
using SharpMap.Forms;
using System.Xml.Linq;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering;
using System.Windows.Forms;
using SharpMap.Styles;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

#pragma warning disable 1591

namespace ZenreVik
{
    public partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Runs synchronously from start to finish. It blocks on geocoding and on the routing task,
        /// so Excel is busy until both return. depart chooses between a departure and an arrival
        /// time. timeframe is in minutes and only shifts the time for public transport. For private
        /// transport, a negative timeframe drops the time entirely.
        /// </summary>
        internal void closeTravelOrderCalculation(TravelDataSet TravelStart, bool addNewSheet, string travelType, DateTime time, bool depart, int timeframe, bool traffic)
        {
            GeocodeDataSet GeoStart = null;
            // These two values go to rc.CheckValidGeoResult, which decides whether a geocoded row
            // is accepted as a waypoint.
            string geocodeISOCode = rc.getCountryISOCode;
            int serviceCode = Convert.ToInt32(RegistrationCheck.getServiceCode);
            // usedRoutes is added to the pending request count in the 1000-request limit check
            // inside both waypoint loops.
            int usedRoutes = RegistrationCheck.getRoutes(0);
            // Geo1 and Routes are only counted here and reported to RegistrationCheck at the very
            // end.
            int Geo1 = 0;
            int Routes = 0;
            int maxConnections = 75;
            // The offset is taken for the requested time, not for now. For UTC+01:00 this gives
            // "%2B01:00", "%2B" being a URL-encoded plus. The "hh\:mm" format drops the sign, so a
            // negative offset needs the explicit "-".
            TimeSpan currentTimeZone = TimeZone.CurrentTimeZone.GetUtcOffset(time);
            string timeZone = (currentTimeZone < TimeSpan.Zero ? "-" : "%2B") + currentTimeZone.ToString("hh\\:mm");
            // Raises the process-wide limit on concurrent HTTP connections per host to 75.
            ServicePointManager.DefaultConnectionLimit = maxConnections;
            List<Task<JObject>> fastRoute = new List<Task<JObject>>();
            Microsoft.Office.Interop.Excel.Range XYData = TravelStart.addLayerResults.selectionRng;
            dynamic xValues = null;
            dynamic yValues = null;
            // offset turns a zero-based loop index j into a one-based row within the selection. It
            // stays 2 only when the selection starts in sheet row 1 and has headers, so the header
            // row is skipped. Otherwise it is 1.
            int offset = 2;
            if (TravelStart.geoType == "geocode")
            {
                // GeocodeData runs on a worker task, but the Wait blocks at once, so GeoStart is
                // set before anything below reads it.
                Task.Factory.StartNew(() =>
                {
                    GeoStart = GeocodeData(TravelStart.addLayerResults);

                }).Wait();
                offset = 2;
                // The first cell equals the top cell of its column only when the selection starts
                // in row 1. A selection starting lower is taken to have no header row.
                if (XYData.Cells[1, 1].Address != XYData.Cells[1, 1].EntireColumn.Cells[1, 1].Address)
                {
                    offset = 1;
                }
                else if (!TravelStart.ContainsHeaders)
                {
                    offset = 1;
                }
            }
            else
            {
                // Picks the Value2 arrays of the X and Y columns. For a multi-cell column these
                // are one-based two-dimensional arrays, indexed below as [row, 1]. If neither
                // column matches, xValues stays null and no waypoints are built.
                foreach (Microsoft.Office.Interop.Excel.Range r in TravelStart.addLayerResults.selectionRng.Columns)
                {
                    if (TravelStart.addLayerResults.XData == r.Column)
                    {
                        xValues = r.Value2;
                    }
                    if (TravelStart.addLayerResults.YData == r.Column)
                    {
                        yValues = r.Value2;
                    }
                }
                if (TravelStart.addLayerResults.selectionRng.Cells[1, 1].Address != TravelStart.addLayerResults.selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address)
                {
                    offset = 1;
                }
                else if (!TravelStart.ContainsHeaders)
                {
                    offset = 1;
                }
            }
            // Collects the query parameters of the routing request. Waypoint keys are made unique
            // with the loop index, so no key is added twice.
            NameValueCollection RouteCollection = new NameValueCollection();
            // Comparison is trimmed and case-insensitive. Any type other than the three named ones
            // falls through to public transport.
            if (travelType.Trim().ToLower() == "private transport")
            {
                RouteCollection.Add("mode", "fastest;car;traffic:" + (traffic ? "enabled" : "disabled"));
                // For car routing the departure or arrival time is sent only when timeframe is
                // zero or more.
                if (timeframe >= 0)
                {
                    if (depart)
                    {
                        // Time format is yyyy-MM-ddTHH:mm:00 followed by the zone offset built
                        // above. Seconds are always zero.
                        RouteCollection.Add("departure", time.ToString("yyyy-MM-dd") + "T" + time.ToString("HH:mm") + ":00" + timeZone);
                    }
                    else
                    {
                        RouteCollection.Add("arrival", time.ToString("yyyy-MM-dd") + "T" + time.ToString("HH:mm") + ":00" + timeZone);
                    }
                }
            }
            else if (travelType.Trim().ToLower() == "pedestrian")
            {
                RouteCollection.Add("mode", "shortest;pedestrian");
            }
            else if (travelType.Trim().ToLower() == "bicycle")
            {
                RouteCollection.Add("mode", "fastest;bicycle;traffic:disabled");
            }
            else
            {
                RouteCollection.Add("mode", "fastest;publicTransportTimeTable");
                if (depart)
                {
                    // For public transport, departure moves timeframe minutes earlier and arrival
                    // moves half of timeframe later, using integer division. With timeframe 45,
                    // departure is 45 minutes earlier and arrival 22 minutes later.
                    RouteCollection.Add("departure", time.AddMinutes(-timeframe).ToString("yyyy-MM-dd") + "T" + time.AddMinutes(-timeframe).ToString("HH:mm") + ":00" + timeZone);
                }
                else
                {
                    RouteCollection.Add("arrival", time.AddMinutes(timeframe / 2).ToString("yyyy-MM-dd") + "T" + time.AddMinutes(timeframe / 2).ToString("HH:mm") + ":00" + timeZone);
                }
            }
            RouteCollection.Add("representation", "overview");
            RouteCollection.Add("metricSystem", "metric");

            try
            {
                if (GeoStart != null)
                {
                    // Geo1 is raised once before any result and again for each accepted result.
                    // The reported count is therefore accepted results plus one.
                    Geo1++;
                    for (int j = 0; j < GeoStart.dTasks.Count; j++)
                    {
                        if (GeoStart.dTasks[j] != null)
                        {
                            if (GeoStart.dTasks[j].Result != null)
                            {
                                // The limit applies only when the service code ends in "9".
                                // fastRoute is still empty during this loop, so the test rests on
                                // usedRoutes alone, and it stops the loop at the first row
                                // checked.
                                if (RegistrationCheck.getServiceCode.EndsWith("9") && fastRoute.Count + usedRoutes >= 1000)
                                {
                                    System.Windows.Forms.MessageBox.Show("The trial version only allows 1000 routing requests, only the first 1000 rows will be routed.", "Maximum reached", System.Windows.Forms.MessageBoxButtons.OK);
                                    break;
                                }
                                try
                                {
                                    GeocodeResult geoResult1 = new GeocodeResult();
                                    // A geocode result is either an XPath document or JSON, and
                                    // each is parsed by its own reader.
                                    if (GeoStart.dTasks[j].Result is System.Xml.XPath.XPathDocument)
                                    {
                                        geoResult1.FromXPath(GeoStart.dTasks[j].Result);
                                    }
                                    else
                                    {
                                        geoResult1.FromJson(GeoStart.dTasks[j].Result);
                                    }
                                    // Rows whose country fails the check are skipped silently.
                                    // Parse errors are swallowed by the empty catch, so such rows
                                    // simply add no waypoint.
                                    if (rc.CheckValidGeoResult(geoResult1.country, geocodeISOCode, serviceCode))
                                    {
                                        Geo1++;
                                        // The first accepted row becomes "start". Each value has
                                        // the form "row;Y,X". Commas are replaced by dots so that
                                        // a comma-decimal culture still sends dots, for example
                                        // row 5 with Y 52.1 and X 4.3 gives "5;52.1,4.3".
                                        if (RouteCollection["start"] == null)
                                        {
                                            RouteCollection.Add("start", (j + offset) + ";" + geoResult1.Y.ToString().Replace(",", ".") + "," + geoResult1.X.ToString().Replace(",", "."));
                                        }
                                        else
                                        {
                                            // With lastRecordIsEnd, the last geocode task becomes
                                            // the fixed "end" of the sequence. This only happens
                                            // if that last row was itself accepted.
                                            if (TravelStart.lastRecordIsEnd && j == GeoStart.dTasks.Count - 1)
                                            {
                                                RouteCollection.Add("end", (j + offset) + ";" + geoResult1.Y.ToString().Replace(",", ".") + "," + geoResult1.X.ToString().Replace(",", "."));
                                            }
                                            else
                                            {
                                                RouteCollection.Add("destination" + j, (j + offset) + ";" + geoResult1.Y.ToString().Replace(",", ".") + "," + geoResult1.X.ToString().Replace(",", "."));
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
                else if (GeoStart == null && xValues != null)
                {
                    // The active sheet's used-range row count also caps the loop, so the loop
                    // stops after that many rows even when the array is longer.
                    int endOfSelection = _excelApplication.ActiveSheet.UsedRange.Rows.Count;
                    Geo1++;
                    // The loop bound lets j reach the array length, and the inner check is what
                    // keeps j + offset inside the array.
                    for (int j = 0; j <= xValues.GetLength(0) && j <= endOfSelection; j++)
                    {
                        if (xValues.GetLength(0) >= j + offset)
                        {
                            if (xValues[j + offset, 1] != null)
                            {
                                if (RegistrationCheck.getServiceCode.EndsWith("9") && fastRoute.Count + usedRoutes >= 1000)
                                {
                                    MessageBox.Show("The trial version only allows 1000 routing requests, only the first 1000 rows will be routed.", "Maximum reached", MessageBoxButtons.OK);
                                    break;
                                }
                                try
                                {
                                    double X, Y, XX, YY;
                                    // Text cells go through Functions.StringToDouble. Numeric
                                    // cells are converted with the invariant culture.
                                    if (xValues[j + offset, 1].GetType() == typeof(String))
                                    {
                                        X = Functions.StringToDouble((string)xValues[j + offset, 1]);
                                    }
                                    else
                                    {
                                        X = Convert.ToDouble(xValues[j + offset, 1], CultureInfo.InvariantCulture.NumberFormat);
                                    }
                                    if (yValues[j + offset, 1].GetType() == typeof(String))
                                    {
                                        Y = Functions.StringToDouble((string)yValues[j + offset, 1]);
                                    }
                                    else
                                    {
                                        Y = Convert.ToDouble(yValues[j + offset, 1], CultureInfo.InvariantCulture.NumberFormat);
                                    }
                                    // Rows with a zero coordinate, or with values at or below
                                    // -2,000,000, are left out of the route.
                                    if (X != 0 && Y != 0 && X > (-2000 * 1000) && Y > (-2000 * 1000))
                                    {
                                        // RD coordinates are truncated to whole numbers and
                                        // converted. The two outputs replace X and Y, so the
                                        // waypoint string below keeps the same Y,X order.
                                        if (TravelStart.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase)) //RD
                                        {
                                            CoordinateTransform.RDToLatLong((int)X, (int)Y, out YY, out XX);
                                            X = XX;
                                            Y = YY;
                                        }
                                        if (RouteCollection["start"] == null)
                                        {
                                            RouteCollection.Add("start", (j + offset) + ";" + Y.ToString().Replace(",", ".") + "," + X.ToString().Replace(",", "."));
                                        }
                                        else
                                        {
                                            // A row counts as the end when it is the last array
                                            // row or equals the used-range row count.
                                            if (TravelStart.lastRecordIsEnd && (xValues.GetLength(0) == j + offset || j + offset == endOfSelection))
                                            {
                                                RouteCollection.Add("end", (j + offset) + ";" + Y.ToString().Replace(",", ".") + "," + X.ToString().Replace(",", "."));
                                            }
                                            else
                                            {
                                                RouteCollection.Add("destination" + j, (j + offset) + ";" + Y.ToString().Replace(",", ".") + "," + X.ToString().Replace(",", "."));
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }


            // All waypoints go out in one request, so fastRoute holds a single task from here on.
            fastRoute.Add(Routing.GetJsonWebResponseHERE(Routing.HereWaypointSequence_token, RouteCollection));

            // The wait is skipped when the routing call returned no task.
            if (fastRoute.Count > 1 || (fastRoute.Count == 1 && fastRoute[0] != null))
            {
                Task.WaitAll(fastRoute.ToArray());
            }

            // New-sheet mode copies each routed row into a fresh sheet in visiting order and
            // leaves the source data unchanged.
            if (addNewSheet)
            {
                int count = 1;
                string newName = "TravelResult";
                // Finds the first free name in the sequence TravelResult, TravelResult2,
                // TravelResult3 and so on.
                while (_excelApplication.Worksheets.Cast<Microsoft.Office.Interop.Excel.Worksheet>().Any(x => x.Name == newName))
                {
                    count++;
                    newName = "TravelResult" + count;
                }
                // The new sheet is added after the workbook's last sheet and activated, so later
                // PasteSpecial calls land on it.
                Microsoft.Office.Interop.Excel.Worksheet resultsSheet = (Microsoft.Office.Interop.Excel.Worksheet)_excelApplication.Worksheets.Add(Missing.Value, _excelApplication.ActiveWorkbook.Worksheets[_excelApplication.ActiveWorkbook.Worksheets.Count], Missing.Value, Missing.Value);
                resultsSheet.Name = newName;
                resultsSheet.Activate();
                // The four result columns go just past the source sheet's last used column.
                int maxColumns = XYData.Worksheet.UsedRange.Column + XYData.Worksheet.UsedRange.Columns.Count - 1;
                int selectedRows = XYData.Worksheet.UsedRange.Rows.Count;
                int copyStart = 1;
                int destinationRowID = 0;
                // With headers, row 1 of the selection is copied as the header row, the four
                // column titles are added, and data starts on row 2.
                if (TravelStart.ContainsHeaders)
                {
                    XYData.Rows[1, Type.Missing].EntireRow.Copy();
                    resultsSheet.Rows[1, Type.Missing].EntireRow.PasteSpecial();
                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 1] = "Order";
                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 2] = "Next stop";
                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 3] = "Distance";
                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 4] = "Time";
                    copyStart = 2;
                }
                // Each waypoint result is one leg. The source row of the leg's start is copied,
                // then its order number, next stop, distance and time are written.
                for (int i = 0; i < fastRoute.Count; i++)
                {
                    if (fastRoute[i].Result != null)
                    {
                        try
                        {
                            WaypointResultSequence InterSequence = new WaypointResultSequence();
                            InterSequence.FromJson(fastRoute[i].Result);
                            int inter = 0;
                            //Add a new row for each instruction
                            foreach (WaypointResult r in InterSequence)
                            {
                                inter++;
                                // Legs without a positive row id are skipped and add nothing to
                                // Routes.
                                if (r.rowID > 0)
                                {
                                    // rowID is the relative row number placed in the request, and
                                    // XYData.Rows counts from the selection's first row, so this
                                    // copies the row that produced the waypoint.
                                    XYData.Rows[r.rowID, Type.Missing].EntireRow.Copy();
                                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.PasteSpecial();
                                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 1] = (destinationRowID + 1).ToString();
                                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 2] = r.toWaypoint;
                                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 3] = r.distance.ToString();
                                    resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 4] = r.time.ToString();
                                    // After the final leg, its destination row is appended with
                                    // only an order number. For legs A to B, B to C and C to D,
                                    // rows A, B and C get orders 1 to 3 and D gets order 4.
                                    if (inter == InterSequence.Count && r.toRowID > 0)
                                    {
                                        destinationRowID += 1;
                                        XYData.Rows[r.toRowID, Type.Missing].EntireRow.Copy();
                                        resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.PasteSpecial();
                                        resultsSheet.Rows[copyStart + destinationRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 1] = (destinationRowID + 1).ToString();
                                    }
                                    destinationRowID += 1;
                                    Routes++;
                                }
                            }
                            // Column widths are refitted after each response is written.
                            resultsSheet.UsedRange.Columns.AutoFit();
                        }
                        catch
                        {

                        }
                    }
                }
            }
            else
            {
                // In-place mode writes order numbers into the first column past the used range,
                // then sorts the sheet by that column.
                int maxColumns = XYData.Worksheet.UsedRange.Column + XYData.Worksheet.UsedRange.Columns.Count - 1;
                int selectedRows = XYData.Worksheet.UsedRange.Rows.Count;
                int destinationRowID = 0;
                if (TravelStart.ContainsHeaders)
                {
                    // Row 1 of the used range is labelled only when headers are present; only
                    // then does the sort below keep row 1 as a header.
                    XYData.Worksheet.UsedRange.Rows[1, Type.Missing].EntireRow.Cells[1, maxColumns + 1] = "Order";
                }
                for (int i = 0; i < fastRoute.Count; i++)
                {
                    if (fastRoute[i].Result != null)
                    {
                        try
                        {
                            WaypointResultSequence InterSequence = new WaypointResultSequence();
                            InterSequence.FromJson(fastRoute[i].Result);
                            int inter = 0;
                            // Uses the same numbering as the new-sheet branch. The start row of
                            // each leg gets the next number, and the final leg's destination row
                            // gets one more.
                            foreach (WaypointResult r in InterSequence)
                            {
                                inter++;
                                if (r.rowID > 0)
                                {
                                    XYData.Rows[r.rowID, Type.Missing].EntireRow.Cells[1, maxColumns + 1] = (destinationRowID + 1).ToString();
                                    if (inter == InterSequence.Count && r.toRowID > 0)
                                    {
                                        destinationRowID += 1;
                                        XYData.Rows[r.toRowID, Type.Missing].EntireRow.Cells[1, maxColumns + 1] = (destinationRowID + 1).ToString();
                                    }
                                    destinationRowID += 1;
                                    Routes++;
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                // Sorts the whole used range ascending by the order column. The header flag
                // follows ContainsHeaders, which keeps row 1 in place only when headers were
                // labelled above.
                XYData.Worksheet.UsedRange.Sort(XYData.Worksheet.UsedRange.Columns[maxColumns + 1, Type.Missing],
                    XlSortOrder.xlAscending, Type.Missing, Type.Missing, XlSortOrder.xlAscending,
                    Type.Missing, XlSortOrder.xlAscending, TravelStart.ContainsHeaders ? XlYesNoGuess.xlYes : XlYesNoGuess.xlNo, Type.Missing, Type.Missing,
                    XlSortOrientation.xlSortColumns, XlSortMethod.xlPinYin, XlSortDataOption.xlSortNormal,
                    XlSortDataOption.xlSortNormal, XlSortDataOption.xlSortNormal);
            }
            // Restores the Excel window and closes the form TOF. The form must not be used after
            // this.
            _excelApplication.Application.WindowState = XlWindowState.xlNormal;
            TOF.Close();
            TOF.Dispose();
            // Passes this run's geocode and route counts to RegistrationCheck.
            RegistrationCheck.getGeocodes(Geo1);
            RegistrationCheck.getRoutes(Routes);
        }
    }
}
