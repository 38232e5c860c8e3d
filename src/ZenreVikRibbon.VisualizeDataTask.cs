/*
 * Turns an Excel selection into map features, based on the chosen geometry type: X/Y coordinate
 * columns, WKT text, geocoded addresses, or values matched against a shapefile column. Every
 * branch fills one FeatureDataTable keyed on the sheet row number and stored in the returned
 * options. A LayerScope passes the ribbon, the selection results, the options and the map to
 * per-row closures, which Parallel.For runs over each visible block of cells. The geocode branch
 * differs: it reads finished geocode results one by one, writes them into new worksheet columns
 * and adds rows to the table itself. At the end, usage counts are reported to RegistrationCheck.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;
using ZenreVik.Forms;
using ZenreVik.Helpers;
using ZenreVik.Security;
using GeoAPI.Features;
using SharpMap;
using SharpMap.Data;
using SharpMap.Layers;
using Point = NetTopologySuite.Geometries.Point;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// Returns the options with fdt holding whatever rows the chosen branch produced.
        /// Cancellation is checked only between areas or geocode tasks, so a cancelled run still
        /// reaches the usage reporting and returns a partial table. Any exception inside the try is
        /// logged, and the method then returns null.
        /// </summary>
        private global::ZenreVik.ZenreVikRibbon.VisualizeDataOptions VisualizeDataTask(AddLayerResults addLayerResults, CancellationToken ct)
        {
            // These copies decide which output columns the geocode branch writes. The usage
            // reporting at the end reads GlobalVar.AddCoords itself, not this copy.
            bool addCoords = GlobalVar.AddCoords;
            bool addAddress = GlobalVar.AddAddress;
            // The country code and service number are passed to rc.CheckValidGeoResult for each
            // geocode result. A failed conversion here happens before the try block, so it reaches
            // the caller instead of being logged.
            string country = rc.getCountryISOCode;
            int num = Convert.ToInt32(RegistrationCheck.getServiceCode);
            // Only the geocode branch increments this. At the end it is reported as geocodes, and
            // table rows beyond it are reported as plots.
            int geocodeCount = 0;
            ZenreVikRibbon.VisualizeDataOptions visualizeDataOptions = null;
            try
            {
                visualizeDataOptions = new ZenreVikRibbon.VisualizeDataOptions();
                // The map from the map form is shared with the row closures through LayerScope.
                Map map = mapForm.getMapBox().Map;
                // lastUsedColumn and lastUsedRow are the used range's last column and row; they bound the column
                // scans and row loops.
                int lastUsedColumn = addLayerResults.selectionRng.Worksheet.UsedRange.Column + addLayerResults.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
                // Example: a used range of B3:F12 gives lastUsedColumn = 2 + 5 - 1 = 6 and
                // lastUsedRow = 3 + 10 - 1 = 12.
                int lastUsedRow = addLayerResults.selectionRng.Worksheet.UsedRange.Row + addLayerResults.selectionRng.Worksheet.UsedRange.Rows.Count - 1;
                // The default of 2 skips a header row. Each visible block sets it again before its
                // rows are processed.
                int iStartRow = 2;
                // Range holds the sheet row a feature came from and is the primary key. Adding a
                // second row with the same sheet row number raises a constraint exception.
                global::SharpMap.Data.FeatureDataTable featureDataTable = new FeatureDataTable();
                featureDataTable.Columns.Add("name", typeof(string));
                featureDataTable.Columns.Add("Range", typeof(int));
                featureDataTable.Columns.Add("RangeString", typeof(string));
                featureDataTable.PrimaryKey = new global::System.Data.DataColumn[]
                {
                    featureDataTable.Columns["Range"]
                };
                // The table is attached to the options before any branch runs, so closures that
                // reach it through layerScope and the geocode loop all add to the same table.
                visualizeDataOptions.fdt = featureDataTable;
                // One LayerScope is shared by every block. Its iStartRow is overwritten before
                // each block's Parallel.For starts.
                LayerScope layerScope = new LayerScope { ribbon = this, addLayerResults = addLayerResults, visualizeDataOptions = visualizeDataOptions, map = map };
                bool areasSideBySide = false;

                #region Areas side by side

                // areasSideBySide is set when the first two areas start on the same row but in different
                // columns, for example A1:A10 and C1:C10 picked with Ctrl. In that case the data
                // columns are gathered from every area before the main loop, because X and Y can
                // sit in different areas.
                if (addLayerResults.selectionRng.Areas.Count > 1)
                {
                    // Excel interop indexing is 1-based, so Areas[1] and Cells[1, 1] are the first
                    // area and its top-left cell.
                    dynamic firstCell = addLayerResults.selectionRng.Areas[1].Cells[1, 1];
                    if (firstCell.Row == addLayerResults.selectionRng.Areas[2].Cells[1, 1].Row)
                    {
                        if (firstCell.Column != addLayerResults.selectionRng.Areas[2].Cells[1, 1].Column)
                        {
                            areasSideBySide = true;
                        }
                    }
                }

                #endregion Areas side by side

                #region Coordinates

                // Names are compared ignoring case under the current culture. A geoType that
                // matches no branch leaves the table empty, and the method still reports usage and
                // returns the empty options.
                if (addLayerResults.geoType.Equals("coordinates", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Nothing has been written to the sheet yet, so these give the same values as
                    // the first computation.
                    lastUsedColumn = addLayerResults.selectionRng.Worksheet.UsedRange.Column + addLayerResults.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
                    lastUsedRow = addLayerResults.selectionRng.Worksheet.UsedRange.Row + addLayerResults.selectionRng.Worksheet.UsedRange.Rows.Count - 1;
                    // A multi-cell column's Value2 is a 1-based object[,]; a single cell gives a
                    // plain value. The last column seen with the matching sheet column number
                    // wins.
                    object Xdata = null;
                    object Ydata = null;
                    if (areasSideBySide)
                    {
                        foreach (Range area in addLayerResults.selectionRng.Areas)
                        {
                            // SpecialCells with xlCellTypeVisible splits the area into its visible
                            // blocks, so rows hidden by a filter are skipped. Excel raises a COM
                            // exception when an area has no visible cells; the outer catch handles
                            // it and the method returns null.
                            foreach (Range visibleArea in area.SpecialCells(XlCellType.xlCellTypeVisible, Type.Missing).Areas)
                            {
                                // Columns[i] is relative to the block, while column.Column is the
                                // absolute sheet column compared with XData and YData.
                                for (int i = 1; i <= visibleArea.Columns.Count && i <= lastUsedColumn; i++)
                                {
                                    Range column = (Range)visibleArea.Columns[i, Type.Missing];
                                    if (addLayerResults.XData == column.Column)
                                    {
                                        Xdata = column.Value2;
                                    }
                                    if (addLayerResults.YData == column.Column)
                                    {
                                        Ydata = column.Value2;
                                    }
                                }
                            }
                        }
                    }
                    // Side-by-side selections have already filled Xdata and Ydata from every area,
                    // so this loop only works out row positions for each block.
                    foreach (Range area in addLayerResults.selectionRng.Areas)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            break;
                        }
                        foreach (Range visibleArea in area.SpecialCells(XlCellType.xlCellTypeVisible, Type.Missing).Areas)
                        {
                            // Xdata and Ydata are not cleared between blocks. A block that lacks
                            // the X or Y column keeps the values found in an earlier block.
                            if (!areasSideBySide)
                            {
                                for (int j = 1; j <= visibleArea.Columns.Count && j <= lastUsedColumn; j++)
                                {
                                    Range column = (Range)visibleArea.Columns[j, Type.Missing];
                                    if (addLayerResults.XData == column.Column)
                                    {
                                        Xdata = column.Value2;
                                    }
                                    if (addLayerResults.YData == column.Column)
                                    {
                                        Ydata = column.Value2;
                                    }
                                }
                            }
                            // Only a block whose first cell is row 1 of the selection's first
                            // column, in a sheet that has headers, starts at row 2. Example: with
                            // headers, a block starting at B1 starts at 2, and a filtered block
                            // starting at B5 starts at 1.
                            iStartRow = 2;
                            if (visibleArea.Cells[1, 1].Address != addLayerResults.selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address)
                            {
                                iStartRow = 1;
                            }
                            else if (!addLayerResults.ContainsHeaders)
                            {
                                iStartRow = 1;
                            }
                            // This block-relative row count bounds the loop together with
                            // lastUsedRow.
                            int xDataLength = visibleArea.Rows.Count;
                            string rangeAddress = visibleArea.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                            // This is the absolute sheet row of the block's first data row. For
                            // B1:B20 with headers it is 2; for B5:B9 it is 5.
                            int rangeStartRow = visibleArea.Rows[iStartRow, Type.Missing].EntireRow.Row;
                            // A block with no X or Y column found produces no rows.
                            if (Xdata != null && Ydata != null)
                            {
                                layerScope.iStartRow = iStartRow;
                                RowScope rowScope = new RowScope { xDataLength = xDataLength, rangeStartRow = rangeStartRow, rangeAddress = rangeAddress, callbackScope = new CallbackScope { Xdata = Xdata, Ydata = Ydata, layerScope = layerScope } };
                                // Parallel.For's upper bound is exclusive, hence the +1. Example:
                                // a 100-row block with lastUsedRow = 60 runs i from 2 to 60. The
                                // order of rows is not fixed.
                                Parallel.For(iStartRow, Math.Min(xDataLength, lastUsedRow) + 1, delegate (int i)
                                {
                                    try
                                    {
                                        // AddRow runs at the same time on pool threads. A failing
                                        // row is logged and the remaining rows go on.
                                        rowScope.AddRow(i);
                                    }
                                    catch (Exception ex)
                                    {
                                        tracer.ErrorLog("SpecialCells double.TryParse", ex.Message);
                                    }
                                    try
                                    {
                                        // This releases the wrapper for the block's cell in row i,
                                        // first column, and forces a collection. Any failure is
                                        // ignored.
                                        Marshal.FinalReleaseComObject(visibleArea.Cells[i, 1]);
                                        GC.Collect();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                });
                            }
                        }
                    }
                }

                #endregion Coordinates

                #region WKT

                else if (addLayerResults.geoType.Equals("wkt", StringComparison.CurrentCultureIgnoreCase))
                {
                    lastUsedColumn = addLayerResults.selectionRng.Worksheet.UsedRange.Column + addLayerResults.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
                    lastUsedRow = addLayerResults.selectionRng.Worksheet.UsedRange.Row + addLayerResults.selectionRng.Worksheet.UsedRange.Rows.Count - 1;
                    // WKTdata takes the same shape as Xdata: an object[,] for many cells or a
                    // plain value for one.
                    object WKTdata = null;
                    if (areasSideBySide)
                    {
                        foreach (Range area in addLayerResults.selectionRng.Areas)
                        {
                            foreach (Range visibleArea in area.SpecialCells(XlCellType.xlCellTypeVisible, Type.Missing).Areas)
                            {
                                for (int k = 1; k <= visibleArea.Columns.Count && k <= lastUsedColumn; k++)
                                {
                                    Range column = (Range)visibleArea.Columns[k, Type.Missing];
                                    if (addLayerResults.WKTData == column.Column)
                                    {
                                        WKTdata = column.Value2;
                                    }
                                }
                            }
                        }
                    }
                    foreach (Range area in addLayerResults.selectionRng.Areas)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            break;
                        }
                        foreach (Range visibleArea in area.SpecialCells(XlCellType.xlCellTypeVisible, Type.Missing).Areas)
                        {
                            // As in the coordinates branch, the WKT column found in an earlier
                            // block carries over when a block lacks it.
                            if (!areasSideBySide)
                            {
                                for (int l = 1; l <= visibleArea.Columns.Count && l <= lastUsedColumn; l++)
                                {
                                    Range column = (Range)visibleArea.Columns[l, Type.Missing];
                                    if (addLayerResults.WKTData == column.Column)
                                    {
                                        WKTdata = column.Value2;
                                    }
                                }
                            }
                            // The start row follows the same rule as in the coordinates branch.
                            iStartRow = 2;
                            if (visibleArea.Cells[1, 1].Address != addLayerResults.selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address)
                            {
                                iStartRow = 1;
                            }
                            else if (!addLayerResults.ContainsHeaders)
                            {
                                iStartRow = 1;
                            }
                            int wktDataLength = visibleArea.Rows.Count;
                            string rangeAddress = visibleArea.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                            int rangeStartRow = visibleArea.Rows[iStartRow, Type.Missing].EntireRow.Row;
                            // Unlike the coordinates branch, rows are processed even when no WKT
                            // column was found; TaskScope then carries a null WKTdata.
                            layerScope.iStartRow = iStartRow;
                            WktRowClosure wktRow = new WktRowClosure { wktDataLength = wktDataLength, rangeStartRow = rangeStartRow, rangeAddress = rangeAddress, taskScope = new TaskScope { WKTdata = WKTdata, layerScope = layerScope } };
                            // The bound is Math.Min(wktDataLength, lastUsedRow) inclusive, with
                            // each failing row logged and the rest continuing.
                            Parallel.For(iStartRow, Math.Min(wktDataLength, lastUsedRow) + 1, delegate (int i)
                            {
                                try
                                {
                                    wktRow.AddWktRow(i);
                                }
                                catch (Exception ex)
                                {
                                    tracer.ErrorLog("SpecialCells double.TryParse", ex.Message);
                                }
                                try
                                {
                                    Marshal.FinalReleaseComObject(visibleArea.Cells[i, 1]);
                                    GC.Collect();
                                }
                                catch (Exception)
                                {
                                }
                            });
                        }
                    }
                }

                #endregion WKT

                #region Address

                else if (addLayerResults.geoType.Equals("geocode", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Output columns start just past the used range found before any headers were
                    // written. resultWidth makes room for a Result column and coordsWidth for X and Y. Example:
                    // lastUsedColumn = 6 with all options on gives Result in column 7, X in 8, Y in 9, and
                    // Street through Country in 10 to 14; with Result off, X moves to 7.
                    int resultWidth = 0;
                    int coordsWidth = 0;
                    // The colorRed option adds a Result column that holds the match level or "No
                    // Match".
                    if (addLayerResults.colorRed)
                    {
                        resultWidth = 1;
                    }
                    if (addCoords)
                    {
                        coordsWidth = 2;
                    }
                    // Header labels are written to sheet row 1, and only when the data has
                    // headers.
                    if (addLayerResults.ContainsHeaders && addLayerResults.colorRed)
                    {
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 1] = "Result";
                    }
                    if (addLayerResults.ContainsHeaders && addCoords)
                    {
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 1 + resultWidth] = "X";
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 2 + resultWidth] = "Y";
                    }
                    if (addLayerResults.ContainsHeaders && addAddress)
                    {
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 1 + resultWidth + coordsWidth] = "Street";
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 2 + resultWidth + coordsWidth] = "Housenumber";
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 3 + resultWidth + coordsWidth] = "Zipcode";
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 4 + resultWidth + coordsWidth] = "City";
                        addLayerResults.selectionRng.Worksheet.Cells[1, lastUsedColumn + 5 + resultWidth + coordsWidth] = "Country";
                    }
                    // GeocodeData returns the geocode tasks along with eRows. eRows[taskIndex]
                    // belongs to the task at the same index: Item1 is the sheet row that output is
                    // written to and that becomes the Range key, and Item2 is stored as
                    // RangeString.
                    GeocodeDataSet geocodeDataSet = GeocodeData(addLayerResults, ct, null);
                    dynamic dTasks = geocodeDataSet.dTasks;
                    List<Tuple<int, string>> eRows = geocodeDataSet.eRows;
                    // Results are handled in task order, one at a time, on this thread.
                    for (int taskIndex = 0; taskIndex < dTasks.Count; taskIndex++)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            break;
                        }
                        // A null result marks the row "No Match" through the else branch at the
                        // end of this loop.
                        if (dTasks[taskIndex].Result != null)
                        {
                            try
                            {
                                GeocodeResult geocodeResult = new GeocodeResult();
                                // An XPathDocument result is parsed as XML; any other result is
                                // parsed as JSON.
                                if (dTasks[taskIndex].Result is XPathDocument)
                                {
                                    geocodeResult.FromXPath(dTasks[taskIndex].Result);
                                }
                                else
                                {
                                    geocodeResult.FromJson(dTasks[taskIndex].Result);
                                }
                                // Results that rc.CheckValidGeoResult rejects for this country and
                                // service number never reach the table or the output columns. They
                                // only get "No Match" when colorRed is set.
                                if (rc.CheckValidGeoResult(geocodeResult.country, country, num))
                                {
                                    FeatureDataRow featureDataRow = null;
                                    if (GlobalVar.addNewLayerToMap)
                                    {
                                        featureDataRow = visualizeDataOptions.fdt.NewRow();
                                        featureDataRow.BeginEdit();
                                        // RD input on a map whose projection is not EPSG:28992 is
                                        // converted to latitude/longitude, and the Point takes
                                        // longitude as X. The int casts drop fractions, so
                                        // 155000.7 becomes 155000.
                                        if (addLayerResults.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase) && mapForm.mapProjection != mapForm.epsg28992)
                                        {
                                            CoordinateTransform.RDToLatLong((int)geocodeResult.X, (int)geocodeResult.Y, out double latitude, out double longitude);
                                            featureDataRow.Geometry = new Point(longitude, latitude);
                                        }
                                        else if (addLayerResults.projection.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) && mapForm.mapProjection == mapForm.epsg28992)
                                        {
                                            // For WGS84 input on an RD map, Y is passed as
                                            // latitude and X as longitude. Any other combination
                                            // keeps the coordinates as they are.
                                            CoordinateTransform.LatLongToRD(geocodeResult.Y, geocodeResult.X, out double distanceX, out double distanceY);
                                            featureDataRow.Geometry = new Point(distanceX, distanceY);
                                        }
                                        else
                                        {
                                            featureDataRow.Geometry = new Point(geocodeResult.X, geocodeResult.Y);
                                        }
                                    }
                                    if (addLayerResults.colorRed)
                                    {
                                        // The match level is lowercased, then title-cased in the
                                        // current culture, so "EXACT" becomes "Exact".
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1] = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(geocodeResult.MatchLevel.ToLower());
                                    }
                                    if (addCoords)
                                    {
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1 + resultWidth] = geocodeResult.X;
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 2 + resultWidth] = geocodeResult.Y;
                                    }
                                    if (addAddress)
                                    {
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1 + resultWidth + coordsWidth] = geocodeResult.street;
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 2 + resultWidth + coordsWidth] = geocodeResult.housenr;
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 3 + resultWidth + coordsWidth] = geocodeResult.zipcode;
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 4 + resultWidth + coordsWidth] = geocodeResult.city;
                                        addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 5 + resultWidth + coordsWidth] = geocodeResult.country;
                                    }
                                    if (GlobalVar.addNewLayerToMap)
                                    {
                                        // name is the task index as text, and Range is the sheet
                                        // row, which is the primary key.
                                        featureDataRow["name"] = taskIndex.ToString();
                                        featureDataRow["Range"] = eRows[taskIndex].Item1;
                                        featureDataRow["RangeString"] = eRows[taskIndex].Item2;
                                        // EndEdit commits the values set since BeginEdit; the row
                                        // is only added to the table further down.
                                        featureDataRow.EndEdit();
                                    }
                                    try
                                    {
                                        if (GlobalVar.addNewLayerToMap)
                                        {
                                            // A point at exactly (0, 0) counts as no match and is
                                            // not added. Only the "Spectrum" geocoder, compared
                                            // case-sensitively, still counts such attempts.
                                            if (featureDataRow.Geometry.Centroid.X == 0.0 && featureDataRow.Geometry.Centroid.Y == 0.0)
                                            {
                                                if (eRows[taskIndex] != null && addLayerResults.colorRed)
                                                {
                                                    addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1] = "No Match";
                                                }
                                                if (GlobalVar.Geocoder.Equals("Spectrum"))
                                                {
                                                    geocodeCount++;
                                                }
                                            }
                                            else
                                            {
                                                // A duplicate sheet row in Range throws here. The
                                                // empty catch below swallows that, so the row is
                                                // neither added nor counted.
                                                visualizeDataOptions.fdt.Rows.Add(featureDataRow);
                                                geocodeCount++;
                                            }
                                        }
                                        else if (geocodeResult.X == 0.0 && geocodeResult.Y == 0.0)
                                        {
                                            if (eRows[taskIndex] != null && addLayerResults.colorRed)
                                            {
                                                addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1] = "No Match";
                                            }
                                            if (GlobalVar.Geocoder.Equals("Spectrum"))
                                            {
                                                geocodeCount++;
                                            }
                                        }
                                        else
                                        {
                                            geocodeCount++;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (eRows[taskIndex] != null && addLayerResults.colorRed)
                                {
                                    addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1] = "No Match";
                                }
                            }
                            catch (global::System.Exception ex)
                            {
                                // A parse or write failure for one result is logged, and that row
                                // is marked "No Match" when colorRed is set.
                                tracer.ErrorLog("VisualizeData GeocodeResult", ex.Message);
                                if (eRows[taskIndex] != null && addLayerResults.colorRed)
                                {
                                    addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1] = "No Match";
                                }
                            }
                        }
                        else if (eRows[taskIndex] != null && addLayerResults.colorRed)
                        {
                            addLayerResults.selectionRng.Worksheet.Cells[eRows[taskIndex].Item1, lastUsedColumn + 1] = "No Match";
                        }
                    }
                }

                #endregion Address

                #region Column

                else if (addLayerResults.geoType.Equals("column", StringComparison.CurrentCultureIgnoreCase))
                {
                    // This separate table with ID and name keys is built only in this branch.
                    FeatureDataTable fdt = new FeatureDataTable();
                    fdt.Columns.Add("ID", typeof(int));
                    fdt.Columns.Add("name", typeof(string));
                    fdt.PrimaryKey = new global::System.Data.DataColumn[]
                    {
                        fdt.Columns["ID"]
                    };
                    // The layer is looked up by shapeLayer and must be a VectorLayer backed by a
                    // ShapeFile. Otherwise a cast exception reaches the outer catch and the method
                    // returns null.
                    VectorLayer vectorLayer = (VectorLayer)mapForm.getMapBox().Map.Layers[addLayerResults.shapeLayer];
                    global::SharpMap.Data.Providers.ShapeFile shapeFile = (global::SharpMap.Data.Providers.ShapeFile)vectorLayer.DataSource;
                    FeatureDataSet featureDataSet = new FeatureDataSet();
                    // Querying with the shapefile's full extents loads every feature into
                    // Tables[0].
                    shapeFile.ExecuteIntersectionQuery(shapeFile.GetExtents(), featureDataSet, null);
                    // Each feature's name becomes its value in the chosen shapefile column, and its
                    // geometry is taken into the map projection.
                    if (!featureDataSet.Tables[0].Columns.Contains("name"))
                        featureDataSet.Tables[0].Columns.Add("name", typeof(string));
                    // The lock on featureDataSet means the loop bodies run one at a time, even
                    // though Parallel.ForEach schedules them across threads.
                    Parallel.ForEach<IFeature>(featureDataSet.Tables[0].AsEnumerable<IFeature>(), delegate (IFeature row, ParallelLoopState state, long l)
                    {
                        lock (featureDataSet)
                        {
                            ((FeatureDataRow)row)["name"] = ((FeatureDataRow)row)[addLayerResults.shapeColumn];
                            // Geometries are moved into the layer's target projection only when
                            // the layer has a coordinate transformation.
                            if (vectorLayer.CoordinateTransformation != null)
                                ((FeatureDataRow)row).Geometry = DotSpatial.Projections.GeometryTransform.TransformGeometry(((FeatureDataRow)row).Geometry, vectorLayer.CoordinateTransformation.Source, vectorLayer.CoordinateTransformation.Target, vectorLayer.CoordinateTransformation.TargetFactory);
                        }
                    });
                    // IEFDT lazily enumerates the shapefile rows. SelectionScope uses it to look
                    // up the feature for each match value.
                    IEnumerable<FeatureDataRow> IEFDT = featureDataSet.Tables[0].Rows.Cast<FeatureDataRow>();
                    dynamic Matchdata = null;
                    if (areasSideBySide)
                    {
                        foreach (Range area in addLayerResults.selectionRng.Areas)
                        {
                            // Here the match column is read from the whole area, hidden rows
                            // included, unlike the X/Y and WKT columns, which come from visible
                            // blocks only.
                            for (int m = 1; m <= area.Columns.Count && m <= lastUsedColumn; m++)
                            {
                                Range column = (Range)area.Columns[m, Type.Missing];
                                if (addLayerResults.shapeMatchData == column.Column)
                                {
                                    Matchdata = column.Value2;
                                }
                            }
                        }
                    }
                    foreach (Range area in addLayerResults.selectionRng.Areas)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            break;
                        }
                        foreach (Range visibleArea in area.SpecialCells(XlCellType.xlCellTypeVisible, Type.Missing).Areas)
                        {
                            if (!areasSideBySide)
                            {
                                for (int n = 1; n <= area.Columns.Count && n <= lastUsedColumn; n++)
                                {
                                    Range column = (Range)area.Columns[n, Type.Missing];
                                    if (addLayerResults.shapeMatchData == column.Column)
                                    {
                                        Matchdata = column.Value2;
                                    }
                                }
                            }
                            // The used range's last column and row are re-read for every visible area in this
                            // branch.
                            lastUsedColumn = addLayerResults.selectionRng.Worksheet.UsedRange.Column + addLayerResults.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
                            lastUsedRow = addLayerResults.selectionRng.Worksheet.UsedRange.Row + addLayerResults.selectionRng.Worksheet.UsedRange.Rows.Count - 1;
                            iStartRow = 2;
                            // The start row is based on the area's first cell, not the visible
                            // block's. Every block of an area that begins at row 1 with headers
                            // therefore starts at 2.
                            if (area.Cells[1, 1].Address != addLayerResults.selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address)
                            {
                                iStartRow = 1;
                            }
                            else if (!addLayerResults.ContainsHeaders)
                            {
                                iStartRow = 1;
                            }
                            // matchCount is the number of match values. A multi-cell column gives an
                            // object[,] whose GetLength(0) is its row count, for example 50. A
                            // single cell gives a scalar, so GetLength fails and matchCount is 1. With
                            // no match column matchCount stays 0 and the loop below does nothing.
                            int matchCount = 0;
                            if (Matchdata != null)
                            {
                                try
                                {
                                    matchCount = Matchdata.GetLength(0);
                                }
                                catch
                                {
                                    matchCount = 1;
                                }
                            }
                            string rangeAddress = visibleArea.Address[false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
                            // The first data row is still taken from the visible block, at the
                            // area-based iStartRow.
                            int rangeStartRow = visibleArea.Rows[iStartRow, Type.Missing].EntireRow.Row;
                            layerScope.iStartRow = iStartRow;
                            MatchRowClosure matchRow = new MatchRowClosure { rangeStartRow = rangeStartRow, rangeAddress = rangeAddress, selectionScope = new SelectionScope { Matchdata = Matchdata, IEFDT = IEFDT, layerScope = layerScope } };
                            // Example: 50 match values with lastUsedRow = 40 processes i from 2 to
                            // 40.
                            Parallel.For(iStartRow, Math.Min(matchCount, lastUsedRow) + 1, delegate (int i)
                            {
                                try
                                {
                                    matchRow.AddMatchedRow(i);
                                }
                                catch (Exception ex)
                                {
                                    tracer.ErrorLog("SpecialCells double.TryParse", ex.Message);
                                }
                                try
                                {
                                    Marshal.FinalReleaseComObject(visibleArea.Cells[i, 1]);
                                    GC.Collect();
                                }
                                catch (Exception)
                                {
                                }
                            });
                        }
                    }
                }

                #endregion Column

                // Geocodes are reported as saved when coordinates are written back to the sheet,
                // and as plain geocodes otherwise. The count is zero outside the geocode branch.
                if (GlobalVar.AddCoords)
                {
                    RegistrationCheck.getSavedGeocodes(geocodeCount);
                }
                else
                {
                    RegistrationCheck.getGeocodes(geocodeCount);
                }
                // Table rows beyond the geocode count are reported as plots. Example: 120 rows
                // from the coordinates branch gives 120 plots. In the geocode branch, 80 added
                // rows with 85 counted Spectrum attempts gives -5, and nothing is reported.
                int num9 = visualizeDataOptions.fdt.Rows.Count - geocodeCount;
                if (num9 > 0)
                {
                    RegistrationCheck.getPlots(num9);
                }
                // After a cancellation, this still returns the rows gathered so far.
                return visualizeDataOptions;
            }
            catch (Exception ex)
            {
                // Values already written to the worksheet by the geocode branch stay there when
                // this path returns null.
                tracer.ErrorLog("VisualizeData", ex.Message);
            }
            return null;
        }
    }
}
