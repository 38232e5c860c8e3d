using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        internal void closeTravelMatrixCalculation(TravelDataSet TravelStart, bool fixedStart, string travelType, DateTime time, bool depart, int timeframe, bool traffic)
        {
            GeocodeDataSet GeoStart = null;
            string ISOCountryCode = rc.getCountryISOCode;
            int ServicePass = Convert.ToInt32(Security.RegistrationCheck.getServiceCode);
            int Routes = Security.RegistrationCheck.getRoutes(0);
            int Geocodes = 0;
            int MaxRecords = 75;
            TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(time);
            // TimeSpan's "hh" format drops the sign, so the sign is added by hand. A plus is sent
            // as "%2B" so it survives URL encoding, e.g. +01:00 becomes "%2B01:00" and -05:00
            // becomes "-05:00".
            string sUTCOffset = String.Concat(offset < TimeSpan.Zero ? "-" : "%2B", offset.ToString("hh\\:mm"));
            System.Net.ServicePointManager.DefaultConnectionLimit = MaxRecords;
            List<Task<Newtonsoft.Json.Linq.JObject>> dTasks = new List<Task<Newtonsoft.Json.Linq.JObject>>();
            Microsoft.Office.Interop.Excel.Range selectionRng = TravelStart.addLayerResults.selectionRng;
            int sRows = selectionRng.Worksheet.UsedRange.Rows.Count;
            dynamic X = null;
            dynamic Y = null;
            // addMatrix turns a 0-based loop index into a 1-based row within the selection. It is
            // 2 when the selection starts at sheet row 1 and has headers, so the header row is
            // skipped. Otherwise it is 1.
            int addMatrix = 2;
            if (TravelStart.geoType == "geocode")
            {
                Task.Factory.StartNew(() => GeoStart = GeocodeData(TravelStart.addLayerResults)).Wait();
                addMatrix = 2;
                if ((selectionRng.Cells[1, 1].Address != selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address) || !TravelStart.ContainsHeaders)
                    addMatrix = 1;
            }
            else
            {
                foreach (Microsoft.Office.Interop.Excel.Range r in TravelStart.addLayerResults.selectionRng.Columns)
                {
                    if (TravelStart.addLayerResults.XData == r.Column)
                        X = r.Value2;
                    if (TravelStart.addLayerResults.YData == r.Column)
                        Y = r.Value2;
                }
                if ((selectionRng.Cells[1, 1].Address != selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address) || !TravelStart.ContainsHeaders)
                    addMatrix = 1;
            }
            NameValueCollection list = new NameValueCollection();
            if (travelType.Trim().ToLower() == "private transport")
            {
                list.Add("mode", "fastest;car;traffic:" + (traffic ? "enabled" : "disabled"));
                // A negative timeframe sends no time for car routing, so no departure or arrival
                // is requested.
                if (timeframe >= 0)
                {
                    if (depart == true)
                        list.Add("departure", time.ToString("yyyy-MM-dd") + @"T" + time.ToString("HH:mm") + ":00" + sUTCOffset);
                    else
                        list.Add("arrival", time.ToString("yyyy-MM-dd") + @"T" + time.ToString("HH:mm") + ":00" + sUTCOffset);
                }
            }
            else if (travelType.Trim().ToLower() == "pedestrian")
            {
                list.Add("mode", "shortest;pedestrian");
            }
            else if (travelType.Trim().ToLower() == "bicycle")
            {
                list.Add("mode", "fastest;bicycle;traffic:disabled");
            }
            else
            {
                list.Add("mode", "fastest;publicTransportTimeTable");
                // Public transport shifts the time by the timeframe. With time 08:00 and timeframe
                // 30, departure is 07:30 and arrival is 08:15. timeframe / 2 is integer division,
                // so 15 gives 7.
                if (depart == true)
                    list.Add("departure", time.AddMinutes(-1 * timeframe).ToString("yyyy-MM-dd") + @"T" + time.AddMinutes(-1 * timeframe).ToString("HH:mm") + ":00" + sUTCOffset);
                else
                    list.Add("arrival", time.AddMinutes(timeframe / 2).ToString("yyyy-MM-dd") + @"T" + time.AddMinutes(timeframe / 2).ToString("HH:mm") + ":00" + sUTCOffset);
            }
            // These parameters are shared by every mode and are added after the mode-specific
            // ones.
            list.Add("representation", "overview");
            list.Add("metricSystem", "metric");
            list.Add("walkSpeed", "1.8");
            var includedRows = new List<int>();
            NetTopologySuite.Geometries.Point resultD = null;
            // resultD stays null without an address. The fixedStart and addressIsDestination
            // branches then throw on it, and the catch skips the row.
            if (TravelStart.address != null && TravelStart.address != "")
                resultD = this.GeocodeString(TravelStart.address);
            try
            {
                    if (GeoStart != null)
                    {
                        // Geocodes counts one for the run plus one per accepted result. The total
                        // is reported at the end.
                        Geocodes++;
                        for (int i = 0; i < GeoStart.dTasks.Count; i++)
                        {
                            if (GeoStart.dTasks[i] != null)
                            {
                                if (GeoStart.dTasks[i].Result != null)
                                {
                                    // Trial codes end in "9". Once the limit is reached, no more
                                    // rows are added to the request.
                                    if (Security.RegistrationCheck.getServiceCode.EndsWith("9") && dTasks.Count + Routes >= 1000)
                                    {
                                        System.Windows.Forms.MessageBox.Show("The trial version only allows 1000 routing requests, only the first 1000 rows will be routed.", "Maximum reached", System.Windows.Forms.MessageBoxButtons.OK);
                                        break;
                                    }
                                    try
                                    {
                                        Helpers.GeocodeResult ResultConvert = new Helpers.GeocodeResult();
                                        // A geocode result arrives either as an XPathDocument or
                                        // as JSON.
                                        if (GeoStart.dTasks[i].Result is System.Xml.XPath.XPathDocument) { ResultConvert.FromXPath(GeoStart.dTasks[i].Result); } else { ResultConvert.FromJson(GeoStart.dTasks[i].Result); }
                                        // Rows whose country fails the registration check are left
                                        // out of the matrix.
                                        if (rc.CheckValidGeoResult(ResultConvert.country, ISOCountryCode, ServicePass))
                                        {
                                            Geocodes++;
                                            if (fixedStart)
                                            {
                                                // With a fixed start, only "start0" is added. Every
                                                // row then becomes "destinationN", where N is its
                                                // position in includedRows.
                                                if (includedRows.Count == 0)
                                                { list.Add("start" + includedRows.Count.ToString(), resultD.Y.ToString().Replace(",", ".") + "," + resultD.X.ToString().Replace(",", ".")); }
                                                list.Add("destination" + includedRows.Count.ToString(), ResultConvert.Y.ToString().Replace(",", ".") + "," + ResultConvert.X.ToString().Replace(",", "."));
                                                // includedRows keeps the 1-based selection row for
                                                // each waypoint index. Its order must match the
                                                // start/destination suffixes, because the sheet
                                                // labels are taken from it.
                                                includedRows.Add(i + addMatrix);
                                            }
                                            else
                                            {
                                                if (TravelStart.addressIsDestination)
                                                {
                                                    list.Add("start" + includedRows.Count.ToString(), ResultConvert.Y.ToString().Replace(",", ".") + "," + ResultConvert.X.ToString().Replace(",", "."));
                                                    if (includedRows.Count == 0)
                                                    { list.Add("destination" + includedRows.Count.ToString(), resultD.Y.ToString().Replace(",", ".") + "," + resultD.X.ToString().Replace(",", ".")); }
                                                    includedRows.Add(i + addMatrix);
                                                }
                                                else
                                                {
                                                    // Without a fixed address, every row is both a start
                                                    // and a destination, which gives a full N x N
                                                    // matrix.
                                                    list.Add("start" + includedRows.Count.ToString(), ResultConvert.Y.ToString().Replace(",", ".") + "," + ResultConvert.X.ToString().Replace(",", "."));
                                                    list.Add("destination" + includedRows.Count.ToString(), ResultConvert.Y.ToString().Replace(",", ".") + "," + ResultConvert.X.ToString().Replace(",", "."));
                                                    includedRows.Add(i + addMatrix);
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (GeoStart == null && X != null)
                        {
                            Geocodes++;
                            // Value2 arrays are 1-based. The check below keeps i + addMatrix
                            // within the array's first dimension.
                            for (int i = 0; i <= X.GetLength(0) && i <= sRows; i++)
                            {
                                if (X.GetLength(0) >= i + addMatrix)
                                {
                                    if (X[i + addMatrix, 1] != null)
                                    {
                                        if (Security.RegistrationCheck.getServiceCode.EndsWith("9") && dTasks.Count + Routes >= 1000)
                                        {
                                            System.Windows.Forms.MessageBox.Show("The trial version only allows 1000 routing requests, only the first 1000 rows will be routed.", "Maximum reached", System.Windows.Forms.MessageBoxButtons.OK);
                                            break;
                                        }
                                        double Xd = 0;
                                        double Yd = 0;
                                        try
                                        {
                                            if (X[i + addMatrix, 1].GetType() == typeof(string))
                                            {
                                                Xd = Helpers.Functions.StringToDouble((string)X[i + addMatrix, 1]);
                                            }
                                            else
                                            {
                                                Xd = Convert.ToDouble(X[i + addMatrix, 1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                            }
                                            if (Y[i + addMatrix, 1].GetType() == typeof(string))
                                            {
                                                Yd = Helpers.Functions.StringToDouble((string)Y[i + addMatrix, 1]);
                                            }
                                            else
                                            {
                                                Yd = Convert.ToDouble(Y[i + addMatrix, 1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                            }
                                            // A zero in either coordinate is treated as an empty
                                            // cell. Values at or below -2000000 are rejected.
                                            if (Xd != 0 && Yd != 0 && Xd > -2000000 && Yd > -2000000)
                                            {
                                                if (TravelStart.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    double latLong_X;
                                                    double latLong_Y;
                                                    // The RD values are truncated to int before
                                                    // conversion. After the swap, Yd is written first in
                                                    // the "lat,lon" pair.
                                                    Helpers.CoordinateTransform.RDToLatLong((int)Xd, (int)Yd, out latLong_X, out latLong_Y);
                                                    Xd = latLong_Y;
                                                    Yd = latLong_X;
                                                }
                                                if (fixedStart)
                                                {
                                                    if (includedRows.Count == 0)
                                                    { list.Add("start" + includedRows.Count.ToString(), resultD.Y.ToString().Replace(",", ".") + "," + resultD.X.ToString().Replace(",", ".")); }
                                                    list.Add("destination" + includedRows.Count.ToString(), Yd.ToString().Replace(",", ".") + "," + Xd.ToString().Replace(",", "."));
                                                    includedRows.Add(i + addMatrix);
                                                }
                                                else
                                                {
                                                    if (TravelStart.addressIsDestination)
                                                    {
                                                        list.Add("start" + includedRows.Count.ToString(), Yd.ToString().Replace(",", ".") + "," + Xd.ToString().Replace(",", "."));
                                                        if (includedRows.Count == 0)
                                                        { list.Add("destination" + includedRows.Count.ToString(), resultD.Y.ToString().Replace(",", ".") + "," + resultD.X.ToString().Replace(",", ".")); }
                                                        includedRows.Add(i + addMatrix);
                                                    }
                                                    else
                                                    {
                                                        list.Add("start" + includedRows.Count.ToString(), Yd.ToString().Replace(",", ".") + "," + Xd.ToString().Replace(",", "."));
                                                        list.Add("destination" + includedRows.Count.ToString(), Yd.ToString().Replace(",", ".") + "," + Xd.ToString().Replace(",", "."));
                                                        includedRows.Add(i + addMatrix);
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
            }
            catch { }
            // All points go in a single matrix request, so dTasks holds one task.
            dTasks.Add(Helpers.Routing.GetJsonWebResponseHERE(Helpers.Routing.HereCalculateMatrix_token, list));
            if (dTasks.Count > 1 || (dTasks.Count == 1 && dTasks[0] != null))
            {
                Task.WaitAll(dTasks.ToArray());
            }
            int iWSpos = 1;
            string newName = "TravelResult";
            // This picks the first free name: TravelResult, TravelResult2, TravelResult3, and so
            // on.
            while ((from Excel.Worksheet x in _excelApplication.Worksheets
                    where x.Name == newName
                    select x).Any())
            {
                ++iWSpos;
                newName = "TravelResult" + iWSpos.ToString();
            }
            // The new sheet is added after the last sheet of the active workbook.
            Excel.Worksheet workSheet = (Excel.Worksheet)_excelApplication.Worksheets.Add(System.Reflection.Missing.Value, _excelApplication.ActiveWorkbook.Worksheets[_excelApplication.ActiveWorkbook.Worksheets.Count], System.Reflection.Missing.Value, System.Reflection.Missing.Value);
            workSheet.Name = newName;
            workSheet.Activate();
            int a = 1;
            int y = 1;
            // In the full matrix, the time block starts n + 4 rows below the distance title. For n
            // = 3, distances use rows 1–5 and "Time (min)" sits at row 8.
            int addPosB = a + includedRows.Count + 4;
            int subPos = y;
            int icnt = 0;
            // With a fixed start, the output is one distance row and one time row below it, with
            // destinations across the columns.
            if (fixedStart)
            {
                addPosB = a + 1;
                subPos = y;
                workSheet.Cells[a, y] = "From " + TravelStart.address;
                workSheet.Cells[a, y].Font.Bold = true;
            }
            else if (TravelStart.addressIsDestination)
            {
                subPos = y + 1;
                addPosB = a;
                workSheet.Cells[a, y] = "To " + TravelStart.address;
                workSheet.Cells[a, y].Font.Bold = true;
            }
            else
            {
                workSheet.Cells[a, y] = "Distance (km)";
                workSheet.Cells[addPosB, subPos] = "Time (min)";
                workSheet.Cells[a, y].Font.Bold = true;
                workSheet.Cells[addPosB, subPos].Font.Bold = true;
            }
            a = a + 1;
            addPosB = addPosB + 1;
            for (int i = 0; i < includedRows.Count; i++)
            {
                if (TravelStart.addressIsDestination)
                {
                    workSheet.Cells[a, y + 1] = "Distance (km)";
                    workSheet.Cells[a, y + 1].Font.Bold = true;
                    // .Row gives the absolute sheet row number, so labels refer to the source
                    // sheet rather than the selection.
                    workSheet.Cells[i + a + 1, y] = selectionRng.Rows[includedRows[i], System.Type.Missing].Row.ToString();
                    workSheet.Cells[i + a + 1, y].Font.Bold = true;
                }
                else if (fixedStart)
                {
                    workSheet.Cells[a + 1, y] = "Distance (km)";
                    workSheet.Cells[a + 1, y].Font.Bold = true;
                    workSheet.Cells[a, i + y + 1] = selectionRng.Rows[includedRows[i], System.Type.Missing].Row.ToString();
                    workSheet.Cells[a, i + y + 1].Font.Bold = true;
                }
                else
                {

                    workSheet.Cells[a, i + y + 1] = selectionRng.Rows[includedRows[i], System.Type.Missing].Row.ToString();
                    workSheet.Cells[i + a + 1, y] = selectionRng.Rows[includedRows[i], System.Type.Missing].Row.ToString();
                    workSheet.Cells[a, i + y + 1].Font.Bold = true;
                    workSheet.Cells[i + a + 1, y].Font.Bold = true;
                }
                if (TravelStart.addressIsDestination)
                {
                    workSheet.Cells[addPosB, subPos + 1] = "Time (min)";
                    workSheet.Cells[addPosB, subPos + 1].Font.Bold = true;
                }
                else if (fixedStart)
                {
                    workSheet.Cells[addPosB + 1, subPos] = "Time (min)";
                    workSheet.Cells[addPosB + 1, subPos].Font.Bold = true;
                }
                else
                {
                    workSheet.Cells[addPosB, i + subPos + 1] = selectionRng.Rows[includedRows[i], System.Type.Missing].Row.ToString();
                    workSheet.Cells[addPosB, i + subPos + 1].Font.Bold = true;
                    workSheet.Cells[i + addPosB + 1, subPos] = selectionRng.Rows[includedRows[i], System.Type.Missing].Row.ToString();
                    workSheet.Cells[i + addPosB + 1, subPos].Font.Bold = true;
                }
            }
            // These shifts move the result origin past the header row and label column. A result
            // with StartIndex 0 and DestinationIndex 0 lands at row 3, column 2.
            a = a + 1;
            y = y + 1;
            addPosB = addPosB + 1;
            subPos = subPos + 1;
            for (int rw = 0; rw < dTasks.Count; rw++)
            {
                if (dTasks[rw].Result != null)
                {
                    try
                    {
                        Helpers.MatrixCollection collection = new Helpers.MatrixCollection();
                        collection.FromJson(dTasks[rw].Result);
                        foreach (Helpers.MatrixResult result in collection)
                        {
                            // Matrix entries without both indices are skipped.
                            if (result.StartIndex > -1 && result.DestinationIndex > -1)
                            {
                                // Metres become whole kilometres and seconds become whole minutes,
                                // e.g. 12400 m gives 12. A zero or negative value leaves the cell
                                // blank.
                                workSheet.Cells[result.StartIndex + a, result.DestinationIndex + y] = result.Distance > 0 ? Convert.ToInt32((result.Distance / 1000)).ToString() : "";
                                workSheet.Cells[result.StartIndex + addPosB, result.DestinationIndex + subPos] = result.BaseTime > 0 ? Convert.ToInt32((result.BaseTime / 60)).ToString() : "";
                                // icnt counts the filled cells, and that count is reported as
                                // routes used.
                                icnt = icnt + 1;
                            }
                        }

                        workSheet.UsedRange.Columns.AutoFit();
                    }
                    catch { }
                }
            }
            workSheet.Application.WindowState = Excel.XlWindowState.xlNormal;


            TOF.Close();
            TOF.Dispose();
            // Usage is reported only after the sheet has been written.
            Security.RegistrationCheck.getGeocodes(Geocodes);
            Security.RegistrationCheck.getRoutes(icnt);
        }
    }
}
