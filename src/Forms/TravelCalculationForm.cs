/*
 * Computes a route for each start row paired by position with a destination row, and writes the
 * start row, destination row, distance and time into a new worksheet. Start and destination data
 * are picked through AddLayerForm, which calls closeDataImportForm back. isStartLocation, set by
 * whichever button opened the wizard, decides whether the pick goes to TravelStart or TravelEnd.
 * Calculate turns both data sets into point lists with Locations, either by geocoding or by
 * reading coordinate cells. It then sends one HERE routing request per pair, waits for all of them
 * before writing, and after closing the form passes the geocode and route counts to
 * RegistrationCheck.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using ZenreVik.Helpers;
using ZenreVik.Security;

namespace ZenreVik.Forms
{
    /// <summary>
    /// Drive times: the route from each start row to the destination row at the same place in
    /// the destination data, written as distance and time into a new sheet.
    /// </summary>
    internal partial class TravelCalculationForm : Form
    {
        private ZenreVikRibbon _parentForm;
        private AddLayerForm dataForm;
        /// <summary>
        /// Read by closeDataImportForm when the wizard returns, so it must be set before the wizard
        /// is shown.
        /// </summary>
        internal bool isStartLocation;
        /// <summary>
        /// Created up front so that its selectionCount can be carried into the next start pick.
        /// TravelEnd stays null until a destination is picked, and that keeps Calculate disabled.
        /// </summary>
        internal TravelDataSet TravelStart = new TravelDataSet();
        internal TravelDataSet TravelEnd;

        internal TravelCalculationForm(ZenreVikRibbon parentForm)
        {
            _parentForm = parentForm;
            InitializeComponent();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            isStartLocation = true;
            dataForm = new AddLayerForm(_parentForm, this);
            dataForm.ShowDialog();
        }

        private void btnDestination_Click(object sender, EventArgs e)
        {
            isStartLocation = false;
            dataForm = new AddLayerForm(_parentForm, this);
            dataForm.ShowDialog();
        }

        internal void closeDataImportForm(AddLayerResults addLayerResults)
        {
            TravelDataSet data = new TravelDataSet(addLayerResults);
            string address = addLayerResults.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
            // The same callback serves both buttons; only this flag tells a start pick from a
            // destination pick.
            if (isStartLocation)
            {
                // The wizard stored the start row count in TravelStart before calling.
                data.selectionCount = TravelStart.selectionCount;
                TravelStart = data;
                lblStart.Text = address;
            }
            else
            {
                TravelEnd = data;
                lblDestination.Text = address;
            }
            // Destinations become available after the first pick of either kind.
            btnDestination.Enabled = true;
            // Calculate needs a destination pick; once one exists, picking a new start keeps
            // Calculate enabled.
            btnCalculate.Enabled = TravelEnd != null;
            // The wizard is closed and released here, so the next button click builds a fresh one.
            if (dataForm != null)
            {
                dataForm.Close();
                dataForm.Dispose();
                dataForm = null;
            }
        }

        /// <summary>
        /// The sheet row and the latitude/longitude of each data row; null where the row has no
        /// usable location.
        /// </summary>
        private List<Tuple<int, double[]>> Locations(TravelDataSet data, ref int geocodes)
        {
            // Each entry pairs a sheet row with [x, y], which becomes [longitude, latitude] after
            // RD conversion. Rows keep their order so the caller can match starts and ends by
            // index.
            List<Tuple<int, double[]>> points = new List<Tuple<int, double[]>>();
            Worksheet sheet = data.addLayerResults.selectionRng.Worksheet;
            // For coordinates read from cells, RD is chosen only by the data's projection name;
            // for geocoded data this is replaced below.
            bool rd = data.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase);
            if (data.geoType == "geocode")
            {
                string country = _parentForm.rc.getCountryISOCode;
                int serviceCode = Convert.ToInt32(RegistrationCheck.getServiceCode);
                // Geocoded points are treated as RD exactly when the geocoder setting is "PDOK".
                rd = GlobalVar.Geocoder.Equals("PDOK");
                ZenreVikRibbon.GeocodeDataSet geocoded = _parentForm.GeocodeData(data.addLayerResults);
                // All geocode tasks must finish before their results are read in order.
                Task.WaitAll(geocoded.dTasks.ToArray());
                for (int i = 0; i < geocoded.dTasks.Count; i++)
                {
                    double[] point = null;
                    dynamic reply = geocoded.dTasks[i].Result;
                    if (reply != null)
                    {
                        GeocodeResult result = new GeocodeResult();
                        // XML replies and JSON replies go to different readers of GeocodeResult.
                        if (reply is XPathDocument)
                            result.FromXPath(reply);
                        else
                            result.FromJson(reply);
                        // A hit counts only if it has a non-zero coordinate and passes the
                        // registration country check; otherwise the row keeps a null point and is
                        // not counted in geocodes.
                        if ((result.X != 0 || result.Y != 0) && _parentForm.rc.CheckValidGeoResult(result.country, country, serviceCode))
                        {
                            point = new[] { result.X, result.Y };
                            geocodes++;
                        }
                    }
                    // eRows[i] gives the sheet row of task i, so the two lists must line up.
                    points.Add(Tuple.Create(geocoded.eRows[i].Item1, point));
                }
            }
            else
            {
                foreach (Tuple<int, string> row in _parentForm.DataRows(data.addLayerResults))
                {
                    double x = ZenreVikRibbon.CellDouble(sheet, row.Item1, data.addLayerResults.XData);
                    double y = ZenreVikRibbon.CellDouble(sheet, row.Item1, data.addLayerResults.YData);
                    // A zero in either cell means the row has no location.
                    points.Add(Tuple.Create(row.Item1, (x != 0 && y != 0) ? new[] { x, y } : null));
                }
            }
            for (int i = 0; i < points.Count; i++)
            {
                if (rd && points[i].Item2 != null)
                {
                    double latitude, longitude;
                    // RD values are truncated to whole numbers before conversion. The result is
                    // written back in place as longitude then latitude, the same x/y order as
                    // unconverted points.
                    CoordinateTransform.RDToLatLong((int)points[i].Item2[0], (int)points[i].Item2[1], out latitude, out longitude);
                    points[i].Item2[0] = longitude;
                    points[i].Item2[1] = latitude;
                }
            }
            return points;
        }

        private static string LatLng(double[] point)
        {
            // Points are stored [longitude, latitude] and the request wants "lat,lng", so [4.9,
            // 52.37] gives "52.37,4.9". Invariant culture keeps the decimal dot even where the
            // system uses a comma.
            return point[1].ToString(CultureInfo.InvariantCulture) + "," + point[0].ToString(CultureInfo.InvariantCulture);
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            // Shared by both Locations calls, so it totals geocoded starts and geocoded
            // destinations.
            int geocodes = 0;
            List<Tuple<int, double[]>> starts = Locations(TravelStart, ref geocodes);
            List<Tuple<int, double[]>> ends = Locations(TravelEnd, ref geocodes);
            string[] modes = { "car", "pedestrian", "bicycle" };
            List<Task<JObject>> routes = new List<Task<JObject>>();
            // Pairs are matched by position, and rows beyond the shorter list are left out.
            for (int i = 0; i < Math.Min(starts.Count, ends.Count); i++)
            {
                if (starts[i].Item2 == null || ends[i].Item2 == null)
                {
                    // A completed null task keeps routes aligned with starts and ends, so result
                    // row i still belongs to pair i.
                    routes.Add(Task.FromResult<JObject>(null));
                    continue;
                }
                NameValueCollection parameters = new NameValueCollection();
                // The mode array follows the combo box order; an index of -1 falls back to car.
                parameters.Add("transportMode", modes[Math.Max(cbTravelType.SelectedIndex, 0)]);
                parameters.Add("origin", LatLng(starts[i].Item2));
                parameters.Add("destination", LatLng(ends[i].Item2));
                // Without traffic the route is asked for "any" departure time.
                parameters.Add("departureTime", cbTraffic.Checked ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") : "any");
                parameters.Add("return", "travelSummary");
                routes.Add(Routing.GetJsonWebResponseHERE(Routing.HereRouting_token, parameters));
            }
            // Every request must complete before any result is written.
            Task.WaitAll(routes.ToArray());

            Microsoft.Office.Interop.Excel.Application excel = _parentForm._excelApplication;
            int count = 1;
            string newName = "TravelResult";
            // Finds the first free name: TravelResult, then TravelResult2, TravelResult3 and so
            // on.
            while (excel.Worksheets.Cast<Worksheet>().Any(x => x.Name == newName))
            {
                count++;
                newName = "TravelResult" + count;
            }
            // The new sheet goes after the last sheet of the active workbook.
            Worksheet resultSheet = (Worksheet)excel.Worksheets.Add(System.Reflection.Missing.Value, excel.ActiveWorkbook.Worksheets[excel.ActiveWorkbook.Worksheets.Count], System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            resultSheet.Name = newName;
            resultSheet.Activate();
            string[] headers = { "Start", "Destination", "Distance (km)", "Time (min)" };
            for (int c = 0; c < headers.Length; c++)
            {
                resultSheet.Cells[1, c + 1] = headers[c];
                resultSheet.Cells[1, c + 1].Font.Bold = true;
            }
            int found = 0;
            for (int i = 0; i < routes.Count; i++)
            {
                // Every pair gets a row with both sheet row numbers even when no route came back;
                // distance and time then stay empty.
                resultSheet.Cells[i + 2, 1] = starts[i].Item1;
                resultSheet.Cells[i + 2, 2] = ends[i].Item1;
                TravelResultCollection collection = new TravelResultCollection();
                collection.FromJson(routes[i].Result);
                if (collection.Count > 0)
                {
                    // With traffic on, the traffic time is used when it is positive; otherwise the
                    // plain travel time is used.
                    double time = cbTraffic.Checked && collection[0].TrafficTime > 0 ? collection[0].TrafficTime : collection[0].TravelTime;
                    // Metres become km and seconds become minutes, each rounded to one decimal:
                    // 12345 m gives 12.3 and 1830 s gives 30.5.
                    resultSheet.Cells[i + 2, 3] = Math.Round(collection[0].Distance / 1000, 1);
                    resultSheet.Cells[i + 2, 4] = Math.Round(time / 60, 1);
                    // Counts pairs that got at least one route; it is passed on as the route
                    // count.
                    found++;
                }
            }
            resultSheet.UsedRange.Columns.AutoFit();
            excel.Application.WindowState = XlWindowState.xlNormal;
            Close();
            RegistrationCheck.getGeocodes(geocodes);
            RegistrationCheck.getRoutes(found);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
