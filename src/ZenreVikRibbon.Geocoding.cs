/*
 * Turns the selected sheet areas into an ascending, duplicate-free list of data rows with their
 * area address, then drives web lookups from those rows. Forward geocoding builds one address
 * query per row from the chosen columns and starts one request per row on the service chosen by
 * GlobalVar.Geocoder, handing back the started tasks index-aligned with their rows without waiting
 * on them. Reverse geocoding reads X/Y cells per row, starts one request per row, blocks until all
 * finish, then writes the chosen address fields into new columns right of the used range. The cell
 * readers give null, an empty string or 0 for a column of 0 or less.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json.Linq;
using ZenreVik.Forms;
using ZenreVik.Helpers;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// One geocode task per data row (dTasks) and, at the same index, the sheet row and the
        /// address of its area (eRows). A row without an address gets a task with a null result.
        /// </summary>
        internal class GeocodeDataSet
        {
            /// <summary>
            /// GeocodeData adds to both lists in the same step, so index i in dTasks always belongs
            /// to the row at index i in eRows.
            /// </summary>
            internal List<Task<dynamic>> dTasks = new List<Task<dynamic>>();
            internal List<Tuple<int, string>> eRows = new List<Tuple<int, string>>();
        }

        /// <summary>
        /// The address fields reverse geocoding can write, in the order of the wizard's list.
        /// </summary>
        internal static readonly string[] ReverseGeocodeFields = { "Street", "Housenumber", "Zipcode", "City", "Country", "County", "State", "District", "MatchLevel", "Relevance" };

        /// <summary>
        /// The sheet rows of the selection's data with the address of their area. Row 1 is a
        /// header when the data has headers; rows past the used range and rows repeated by
        /// another area are left out.
        /// </summary>
        internal List<Tuple<int, string>> DataRows(AddLayerResults addLayerResults)
        {
            // Keying by sheet row drops rows shared by overlapping areas, keeping the first area's
            // address, and yields rows in ascending order whatever the order of the areas.
            SortedDictionary<int, string> rows = new SortedDictionary<int, string>();
            Range used = addLayerResults.selectionRng.Worksheet.UsedRange;
            // Last used sheet row, e.g. a used range starting at row 3 with 10 rows gives 3 + 10 -
            // 1 = 12, so selected rows past 12, such as the rest of a whole selected column, are
            // cut off.
            int lastRow = used.Row + used.Rows.Count - 1;
            foreach (Range area in addLayerResults.selectionRng.Areas)
            {
                // The header is skipped only when the area itself starts at row 1: with headers,
                // area A1:A5 gives rows 2..5 while area A3:A5 keeps 3..5.
                int first = (area.Row == 1 && addLayerResults.ContainsHeaders) ? 2 : area.Row;
                // Relative A1 address without $ signs, e.g. "A1:B5"; every row of this area
                // carries the same text.
                string address = area.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                for (int row = first; row < area.Row + area.Rows.Count && row <= lastRow; row++)
                {
                    if (!rows.ContainsKey(row))
                        rows.Add(row, address);
                }
            }
            List<Tuple<int, string>> result = new List<Tuple<int, string>>();
            foreach (KeyValuePair<int, string> row in rows)
                result.Add(Tuple.Create(row.Key, row.Value));
            return result;
        }

        /// <summary>
        /// A column of 0 or less reads no cell and gives null; Value2 gives the raw value, numbers
        /// and dates as double and text as string, without display formatting.
        /// </summary>
        internal static object CellValue(Worksheet sheet, int row, int column)
        {
            return column > 0 ? ((Range)sheet.Cells[row, column]).Value2 : null;
        }

        internal static string CellText(Worksheet sheet, int row, int column)
        {
            // Convert.ToString turns null into an empty string, so an empty cell or a column of 0
            // gives ""; numbers use the invariant culture, e.g. 1012.5 becomes "1012.5".
            return Convert.ToString(CellValue(sheet, row, column), CultureInfo.InvariantCulture).Trim();
        }

        /// <summary>
        /// Reads a coordinate cell as the code does elsewhere: text through StringToDouble,
        /// numbers as they are. An empty or unreadable cell gives 0.
        /// </summary>
        internal static double CellDouble(Worksheet sheet, int row, int column)
        {
            try
            {
                object value = CellValue(sheet, row, column);
                if (value is string)
                    return Functions.StringToDouble((string)value);
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends one request per data row to the geocoder of GlobalVar.Geocoder, built from the
        /// address columns of addLayerResults (or the one address column for a free search).
        /// </summary>
        internal GeocodeDataSet GeocodeData(AddLayerResults addLayerResults, CancellationToken ct = default(CancellationToken), IProgress<int> progress = null)
        {
            GeocodeDataSet geocodeDataSet = new GeocodeDataSet();
            Worksheet sheet = addLayerResults.selectionRng.Worksheet;
            // Raises the process-wide limit on simultaneous connections per host above the default
            // of two, so the per-row requests are not queued a couple at a time; the setting
            // outlives this call.
            ServicePointManager.DefaultConnectionLimit = 100;

            foreach (Tuple<int, string> row in DataRows(addLayerResults))
            {
                // Cancelling only stops new requests from being started; tasks already added keep
                // running, and the returned set covers only the rows reached so far.
                if (ct.IsCancellationRequested)
                    break;

                // In free search the street column holds the whole address; otherwise parts are
                // joined, e.g. "Main St", "12", "1011AB", "Town" gives "Main St 12, 1011AB Town",
                // and with no street or number only "1011AB Town" remains.
                string query = CellText(sheet, row.Item1, addLayerResults.StreetData);
                if (!addLayerResults.FreeSearch)
                {
                    query = (query + " " + CellText(sheet, row.Item1, addLayerResults.HousenumberData)).Trim();
                    string place = (CellText(sheet, row.Item1, addLayerResults.ZipcodeData) + " " + CellText(sheet, row.Item1, addLayerResults.CityData)).Trim();
                    if (place.Length > 0)
                        query = query.Length > 0 ? query + ", " + place : place;
                }
                // A country column above 0 wins per row; otherwise the single CountryCode of
                // addLayerResults is used for every row.
                string country = addLayerResults.CountryData > 0 ? CellText(sheet, row.Item1, addLayerResults.CountryData) : addLayerResults.CountryCode;

                NameValueCollection parameters = new NameValueCollection();
                Task<dynamic> task;
                // A row with no address text still gets a completed task, so dTasks and eRows stay
                // aligned with the rows of DataRows.
                if (query.Length == 0)
                {
                    task = Task.FromResult<dynamic>(null);
                }
                else if (GlobalVar.Geocoder.Equals("PDOK"))
                {
                    parameters.Add("q", query);
                    task = Geocoder.GetJsonWebResponse(Geocoder.PDOK2017, parameters, null);
                }
                else if (GlobalVar.Geocoder.Equals("Spectrum"))
                {
                    parameters.Add("Data.AddressLine1", query);
                    parameters.Add("Data.Country", country);
                    parameters.Add("Option.FallbackToPostal", "Y");
                    parameters.Add("Option.FallbackToGeographic", "Y");
                    parameters.Add("Option.AddressPointInterpolation", "Y");
                    task = Geocoder.GetJsonWebResponse(Geocoder.SpectrumJson, parameters, new NetworkCredential("YOUR_USERNAME", "YOUR_PASSWORD"));
                }
                else
                {
                    parameters.Add("q", query);
                    if (!string.IsNullOrEmpty(country))
                        parameters.Add("in", "countryCode:" + country);
                    task = Geocoder.GetJsonWebResponseHERE(parameters);
                }

                geocodeDataSet.dTasks.Add(task);
                geocodeDataSet.eRows.Add(row);
                // Reports the count of requests started so far (1, 2, 3 ...), not a percentage.
                if (progress != null)
                    progress.Report(geocodeDataSet.dTasks.Count);
            }
            return geocodeDataSet;
        }

        /// <summary>
        /// Receives the wizard in reverse geocode mode: looks up the address of each coordinate
        /// row and writes the chosen address fields into the columns after the used range.
        /// </summary>
        internal void closeReverseGeocodeForm(AddLayerResults addLayerResults)
        {
            // The wizard form is closed and released before the blocking lookups below start.
            addLayerForm.Close();
            addLayerForm.Dispose();
            addLayerForm = null;

            Worksheet sheet = addLayerResults.selectionRng.Worksheet;
            // New columns begin right of the last used column: a used range starting at column 2
            // over 4 columns ends at 5, so the first field goes to column 6.
            int usedColumns = sheet.UsedRange.Column + sheet.UsedRange.Columns.Count - 1;
            List<string> fields = addLayerResults.dataColumns;
            List<Tuple<int, string>> rows = DataRows(addLayerResults);
            List<Task<JObject>> tasks = new List<Task<JObject>>();
            ServicePointManager.DefaultConnectionLimit = 100;

            foreach (Tuple<int, string> row in rows)
            {
                double x = CellDouble(sheet, row.Item1, addLayerResults.XData);
                double y = CellDouble(sheet, row.Item1, addLayerResults.YData);
                // A coordinate of exactly 0, which is also what empty or unreadable cells give,
                // counts as no location; the null task keeps tasks aligned with rows.
                if (x == 0 || y == 0)
                {
                    tasks.Add(Task.FromResult<JObject>(null));
                    continue;
                }
                // The projection name is compared ignoring case; RD values are truncated to int
                // for the conversion, then longitude and latitude replace x and y so the request
                // below gets degrees.
                if (addLayerResults.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase))
                {
                    double latitude, longitude;
                    CoordinateTransform.RDToLatLong((int)x, (int)y, out latitude, out longitude);
                    x = longitude;
                    y = latitude;
                }
                NameValueCollection parameters = new NameValueCollection();
                // The latitude (y) comes first in prox; the invariant culture keeps the decimal
                // point from becoming a comma in cultures that use one.
                parameters.Add("prox", y.ToString(CultureInfo.InvariantCulture) + "," + x.ToString(CultureInfo.InvariantCulture) + ",50");
                parameters.Add("mode", "retrieveAddresses");
                parameters.Add("maxresults", "1");
                tasks.Add(Routing.GetJsonWebResponseHERE(Geocoder.HereReverse_token, parameters));
            }
            // Blocks the Excel thread until every request ends; if any task faults, WaitAll throws
            // AggregateException and no cell below is written.
            Task.WaitAll(tasks.ToArray());

            // Header names go into sheet row 1 in the same order as the fields, so each header
            // sits above its column of values.
            if (addLayerResults.ContainsHeaders)
            {
                for (int f = 0; f < fields.Count; f++)
                    sheet.Cells[1, usedColumns + 1 + f] = fields[f];
            }
            for (int i = 0; i < rows.Count; i++)
            {
                // Rows without coordinates keep their new cells empty.
                if (tasks[i].Result == null)
                    continue;
                ReverseGeocodeResult result = new ReverseGeocodeResult();
                result.FromJson(tasks[i].Result);
                // This array follows the order of ReverseGeocodeFields, so an index found there
                // picks the matching value.
                string[] values = { result.street, result.housenr, result.zipcode, result.city, result.country, result.county, result.state, result.district, result.MatchLevel, result.Relevance.ToString() };
                for (int f = 0; f < fields.Count; f++)
                {
                    // Column follows the field's place in the chosen list, e.g. fields City,
                    // Zipcode put City in the first new column and the zipcode (index 2 in
                    // ReverseGeocodeFields) in the second; a name not in ReverseGeocodeFields
                    // leaves its column empty.
                    int field = Array.IndexOf(ReverseGeocodeFields, fields[f]);
                    if (field > -1)
                        sheet.Cells[rows[i].Item1, usedColumns + 1 + f] = values[field];
                }
            }
            _excelApplication.Application.WindowState = XlWindowState.xlNormal;
        }
    }
}
