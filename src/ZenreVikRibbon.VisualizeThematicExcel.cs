/*
 * Builds a thematic point layer from an Excel selection that is already mapped as a base layer,
 * and adds it to the map with a label layer above it. The selection's visible cells are walked
 * block by block. Each sheet row that has a base feature gives one point at that feature's
 * centroid, carrying a "Thematic" value read from the chosen columns. That value is text for
 * Individual Colors, a number for Range Sizes, Range Colors and Heatmap, or an array of numbers
 * for Pie and Bar Chart, and the numeric kinds also gather a minimum and maximum. Those limits and
 * the collected values then shape the theme set on the new layer, which copies the base layer's
 * workbook links and applies the chosen projection.
 */
using Cyotek.Windows.Forms;
using ZenreVik.Forms;
using ZenreVik.Helpers;
using Expander;
using GeoAPI.Geometries;
using GeoJSON.Net.Feature;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using SharpMap;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Reads from addLayerResults the selection, the thematic columns (as sheet column
        /// numbers), the thematic type, the styles and the projection, and takes the base layer
        /// from thematicLayer. Nothing is returned; the result is two layers added to mapForm's
        /// map. Layers are added only in the last steps, so an exception before them leaves the map
        /// unchanged.
        /// </summary>
        private void VisualizeThematicExcel(AddLayerResults addLayerResults)
        {
            SharpMap.Map map = mapForm.getMapBox().Map;
            // Running limits over every numeric value, or over every row's value sum for charts.
            // They keep these starting values when no row gives a number, so min is then above
            // max.
            double min = double.MaxValue;
            double max = double.MinValue;
            // The used range's last column and row cap both the column and row loops.
            int lastUsedColumn = addLayerResults.selectionRng.Worksheet.UsedRange.Column + addLayerResults.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
            int lastUsedRow = addLayerResults.selectionRng.Worksheet.UsedRange.Row + addLayerResults.selectionRng.Worksheet.UsedRange.Rows.Count - 1;
            // Reset for each visible block below; 2 means the block's first row is a header and is
            // skipped.
            int startRow = 2;
            // Maps each distinct Individual Colors value to its style. It starts with the styles
            // passed in sThemeStyles, where the first entry wins for a repeated key, and the row
            // loop adds one for every new value. An error while copying is swallowed, so the loop
            // simply starts with fewer styles.
            Dictionary<string, SharpMap.Styles.IStyle> stylesThemeList = new Dictionary<string, SharpMap.Styles.IStyle>();
            try
            {

                if (addLayerResults.sThemeStyles is object  && addLayerResults.sThemeStyles.Count > 0)
                {
                    foreach (var themeStyle in addLayerResults.sThemeStyles)
                    {
                        if (!stylesThemeList.ContainsKey(themeStyle.Key))
                        {
                            stylesThemeList.Add(themeStyle.Key, themeStyle.Value);
                        }

                    }
                }
            }
            catch
            {
            }

            // These casts throw InvalidCastException unless the base layer is an ExcelLayer whose
            // data source is a FeatureProvider holding a FeatureDataTable.
            SharpMap.Layers.ExcelLayer tLayer = (ExcelLayer)addLayerResults.thematicLayer;
            var fdt = (FeatureDataTable)((FeatureProvider)tLayer.DataSource).Features;
            // Clone copies the columns and keys of the base table but none of its rows, so dt
            // starts empty with the same schema and gets one new row per mapped sheet row.
            var dt = fdt.Clone();
            // The type of the added Thematic column follows the thematic type. A type matching
            // none of these adds no column, and no branch below writes a value for it.
            if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase))
            {
                dt.Columns.Add("Thematic", typeof(string));
            }
            else if (addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
            {
                dt.Columns.Add("Thematic", typeof(double));
            }
            else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
            {
                dt.Columns.Add("Thematic", typeof(double[]));
            }
            // Keyed by absolute sheet row. A row reached twice, for example through areas side by
            // side on the same rows, is taken once: the row loop skips a row already in dt.
            dt.PrimaryKey = new DataColumn[] { dt.Columns["Range"] };
            // Holds either one Value2 result (an object[,] for several cells, a scalar for one
            // cell) or, for charts, a list with one Value2 per area of the union of thematic
            // columns.
            dynamic valueRng = null;
            bool unionCells = false;
            Excel.Range unionRng = null;
            // Only the first two areas are compared, and Areas is 1-based. Areas starting in the
            // same column are stacked blocks and are read one by one. Areas starting on the same
            // row, such as A2:A20 and D2:D20, sit side by side, and their values are gathered once
            // across all of them. Areas that share neither stay on the per-block path.
            if (addLayerResults.selectionRng.Areas.Count > 1)
            {
                if (addLayerResults.selectionRng.Areas[1].Cells[1, 1].Column == addLayerResults.selectionRng.Areas[2].Cells[1, 1].Column)
                {
                }
                else if (addLayerResults.selectionRng.Areas[1].Cells[1, 1].Row == addLayerResults.selectionRng.Areas[2].Cells[1, 1].Row)
                {
                    unionCells = true;
                }
            }
            if (unionCells)
            {
                // Builds one union of every selected column whose sheet column number is in
                // ThematicData, across all areas, before any row is read.
                foreach (Excel.Range result in addLayerResults.selectionRng.Areas)
                {
                    // The whole area's columns are gathered, hidden rows included, so the values
                    // line up with sheet rows; the row loop below skips filtered or hidden rows.
                    foreach (Excel.Range area in result.Areas)
                    {
                        for (int column = 1; column <= area.Columns.Count && column <= lastUsedColumn; column++)
                        {
                            Excel.Range bCol = area.Columns[column];
                            // column counts within the area, but bCol.Column is the sheet column:
                            // in area C2:E20, column 2 is D, so 4 is looked up in ThematicData.
                            if (addLayerResults.ThematicData.Any(v => v == bCol.Column))
                            {
                                if (unionRng == null)
                                    unionRng = bCol;
                                else
                                    unionRng = addLayerResults.selectionRng.Application.Union(unionRng, bCol);
                            }
                        }
                    }
                }
                if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
                {
                    // For a multi-area range Value2 holds the first area only, and the row lookup
                    // reads column 1 of it, so the leftmost thematic column of the first area
                    // supplies every row's value.
                    valueRng = unionRng.Value2;
                }
                else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
                {
                    // One entry per union area, in union order; an area with three columns adds
                    // three numbers to every row's array.
                    valueRng = new List<object>();
                    foreach (Excel.Range rng in unionRng.Areas)
                    {
                        ((List<object>)valueRng).Add(rng.Value2);
                    }
                }
            }
            // SpecialCells keeps only visible cells, so a filter or hidden rows split one selected
            // area into several blocks, and each block is handled in turn.
            foreach (Excel.Range result in addLayerResults.selectionRng.Areas)
            {
                foreach (Excel.Range area in result.SpecialCells(XlCellType.xlCellTypeVisible).Areas)
                {
                    // On the per-block path, values come only from this block's thematic columns,
                    // so the value arrays line up with the block's own rows.
                    if (!unionCells)
                    {
                        // Cleared so that a block lacking thematic columns does not reuse the
                        // previous block's values.
                        valueRng = null;
                        unionRng = null;

                        for (int column = 1; column <= area.Columns.Count && column <= lastUsedColumn; column++)
                        {
                            Excel.Range bCol = area.Columns[column];
                            if (addLayerResults.ThematicData.Any(v => v == bCol.Column))
                            {
                                if (unionRng == null)
                                    unionRng = bCol;
                                else
                                    unionRng = addLayerResults.selectionRng.Application.Union(unionRng, bCol);
                            }
                        }
                        // Same choice of value shape as in the union path, but made again for each
                        // block.
                        if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // A block without a thematic column gives no values.
                            valueRng = unionRng?.Value2;
                        }
                        else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // An empty list still gives each row of the block an empty array
                            // below.
                            valueRng = new List<object>();
                            if (unionRng != null)
                                foreach (Excel.Range rng in unionRng.Areas)
                                {
                                    ((List<object>)valueRng).Add(rng.Value2);
                                }
                        }
                    }
                    // The header is skipped only when the block starts on row 1 of the selection's
                    // first column and headers are on. Example: selection A1:C20 with headers
                    // gives a first block at $A$1 and startRow 2; a later block at $A$8, or any
                    // block when headers are off, starts at 1.
                    startRow = 2;
                    if (area.Cells[1, 1].Address != addLayerResults.selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address)
                    {
                        startRow = 1;
                    }
                    else if (!addLayerResults.ContainsHeaders)
                    {
                        startRow = 1;
                    }
                    // Block height; row runs over positions 1 to rows inside the block.
                    int rows = area.Rows.Count;
                    // Relative A1 text of the block, such as "A2:C20", stored on each of its rows.
                    string address = area.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                    // Sheet row of the first data row; id + row - startRow turns a block position
                    // into a sheet row. Example: block A5:C9 with startRow 1 gives id 5, and row 3
                    // maps to sheet row 5 + 3 - 1 = 7.
                    int id = area.Rows[startRow].EntireRow.Row;
                    for (int row = startRow; row <= rows && row <= lastUsedRow; row++)
                    {
                        // Looks up the base feature by absolute sheet row number. A sheet row with
                        // no base feature, or one an earlier area already gave, gets no new point.
                        var mapRow = (FeatureDataRow)((System.Data.DataTable)fdt).Rows.Find(id + row - startRow);
                        if (mapRow is object && ((System.Data.DataTable)dt).Rows.Find(id + row - startRow) == null)
                        {
                            FeatureDataRow newRow = dt.NewRow();
                            newRow.BeginEdit();
                            // Block position as text, which the label layer shows; in block A5:C9,
                            // sheet row 7 is labelled "3" while Range holds 7.
                            newRow["name"] = row.ToString();
                            // Sheet row number, the primary key that the duplicate check above
                            // tests.
                            newRow["Range"] = id + row - startRow;
                            newRow["RangeString"] = address;


                            // The point stands at the centroid of the base feature, so base
                            // polygons and lines are also shown as points.
                            newRow.Geometry = new NetTopologySuite.Geometries.Point(mapRow.Geometry.Centroid.X, mapRow.Geometry.Centroid.Y);
                            // Starts as the whole value set; the indexing below narrows it to this
                            // row's cell.
                            var field = valueRng;
                            // Only the single-value types read field. Charts read valueRng
                            // directly below, so field is null for them, as it is when no thematic
                            // values were read.
                            if (field is object  && !(addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase)))
                            {
                                try
                                {
                                    // Indexes the 1-based Value2 array, whose first row is
                                    // unionRng's first row, by the sheet row, first column. A single
                                    // cell gives a scalar, which is used as it is. If indexing
                                    // fails, field keeps the value it had.
                                    if (field is object[,])
                                        field = ((object[,])field)[id + row - startRow - unionRng.Row + 1, 1];
                                }
                                catch
                                {
                                    try
                                    {
                                        field = valueRng;
                                    }
                                    catch { field = ""; }
                                }
                            }
                            else field = null;
                            // Text is trimmed, and an empty or missing cell becomes "", which is a
                            // category of its own with its own style.
                            if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string valueS = "";
                                if (field != null)
                                {
                                    valueS = Convert.ToString(field).Trim();
                                }
                                newRow["Thematic"] = valueS;
                                // A new value takes the palette brush at the current list size.
                                // With two styles passed in, the first new value gets color index
                                // 2. The base layer's point symbolizer must be a
                                // CharacterPointSymbolizer; it is cloned, so the glyph stays and
                                // only its color changes.
                                if (!stylesThemeList.ContainsKey(valueS))
                                {
                                    var v = new SharpMap.Styles.VectorStyle();
                                    CharacterPointSymbolizer symbolizer = (CharacterPointSymbolizer)tLayer.Style.PointSymbolizer.Clone();
                                    v.PointColor = Functions.GetNextColorBrush(stylesThemeList.Count);
                                    symbolizer.Foreground = v.PointColor;
                                    v.PointSymbolizer = symbolizer;
                                    stylesThemeList.Add(valueS, v);
                                }
                            }
                            else if (addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // A missing value leaves Thematic as DBNull and min and max
                                // untouched.
                                double value = 0;
                                if (field is object )
                                {
                                    // Strings go through Functions.StringToDouble; other cell
                                    // values, such as doubles from Value2, are converted with the
                                    // invariant culture.
                                    if (field.GetType().Equals(typeof(System.String)))
                                    {
                                        value = Functions.StringToDouble((string)field);
                                    }
                                    else
                                        value = Convert.ToDouble(field, CultureInfo.InvariantCulture.NumberFormat);
                                    // Any value below -2,000,000 is counted as 0, both in the
                                    // stored value and in the limits.
                                    if (value < -2000000)
                                    {
                                        value = 0;
                                    }
                                    min = Math.Min(min, value);
                                    max = Math.Max(max, value);
                                    newRow["Thematic"] = value;
                                }
                            }
                            else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
                            {
                                List<double> valueList = new List<double>();
                                // Walks valueRng, one entry per union area; each entry adds one
                                // number per column for this row.
                                foreach (dynamic areaValues in (System.Collections.IEnumerable)valueRng)
                                {
                                    int arraySize = 1;
                                    // An area of one cell gives a scalar, not an array.
                                    if (areaValues.GetType().IsArray)
                                    {
                                        // GetUpperBound(1) of the 1-based array is the area's
                                        // column count, so each column in the area gives one value
                                        // for this row. Its first row is unionRng's first row.
                                        arraySize = areaValues.GetUpperBound(1);
                                        // Example: with unionRng starting on sheet row 2, sheet
                                        // row 7 reads array row 7 - 2 + 1 = 6.
                                        int dataRow = id + row - startRow - unionRng.Row + 1;
                                        for (int i = 1; i <= arraySize; i++)
                                        {
                                            // An empty cell is null, so the GetType call throws
                                            // and the catch stores 0, as it also does for a row
                                            // outside the array's bounds.
                                            try
                                            {
                                                if (areaValues[dataRow, i].GetType().Equals(typeof(string)))
                                                {
                                                    valueList.Add(Functions.StringToDouble(areaValues[dataRow, i]));
                                                }
                                                else
                                                    valueList.Add(Convert.ToDouble(areaValues[dataRow, i], CultureInfo.InvariantCulture.NumberFormat));
                                            }
                                            catch
                                            {
                                                valueList.Add(0);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A single-cell area gives the same scalar to every row,
                                        // or 0 when that cell is empty.
                                        try
                                        {
                                            if (areaValues.GetType().Equals(typeof(System.String)))
                                            {
                                                valueList.Add(Functions.StringToDouble(areaValues));
                                            }
                                            else valueList.Add(Convert.ToDouble(areaValues, CultureInfo.InvariantCulture.NumberFormat));
                                        }
                                        catch
                                        {
                                            valueList.Add(0);
                                        }
                                    }
                                }
                                // The limits use the sum of the row's values; for 2, 3 and 5 the
                                // sum 10 is compared. These limits set the chart sizes below.
                                double[] value = valueList.ToArray();
                                min = Math.Min(min, value.Sum());
                                max = Math.Max(max, value.Sum());
                                newRow["Thematic"] = value;
                            }
                            newRow.EndEdit();
                            dt.Rows.Add(newRow);
                        }
                    }
                }
            }
            // The new provider is built on dt, so it holds only the generated points, not the base
            // features.
            FeatureProvider fp = new FeatureProvider(dt);
            // Finds an unused name: "Sites Range Colors" if free, else "Sites Range Colors1",
            // "Sites Range Colors2" and so on. Any error in the lookup ends the search and keeps
            // the last name tried.
            string layerName = tLayer.LayerName + " " + addLayerResults.thematicType;
            try
            {
                int i = 0;
                while (mapForm.getMapBox().Map.Layers[layerName] is object)
                {
                    i++;
                    layerName = tLayer.LayerName + " " + addLayerResults.thematicType + i.ToString();
                }
            }
            catch { }
            // Styling starts from the style passed in; its symbolizer is cloned, so changes to
            // this layer do not reach that style's symbolizer.
            ExcelLayer excelLayer = new ExcelLayer(layerName);
            excelLayer.baseLayer = tLayer;
            excelLayer.DataSource = fp;
            excelLayer.SRID = map.SRID;
            excelLayer.TargetSRID = map.SRID;
            excelLayer.Style.PointColor = addLayerResults.ObjectStyle.PointColor;
            excelLayer.Style.PointSize = addLayerResults.ObjectStyle.PointSize;
            excelLayer.Style.PointSymbolizer = (CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer.Clone();
            // "LatLong (WGS84)" and "Netherlands National System (RD)" both mark the points as
            // EPSG:4326 and transform them to the map projection, unless the map uses
            // mapForm.epsg28992, in which case no transform is set. "Pop Visualisation (Google)"
            // marks them as 3857, transformed from mapForm.epsg900913. Any other projection keeps
            // the map SRID with no transform.
            if ((addLayerResults.projection.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase))
               && mapForm.mapProjection != mapForm.epsg28992)
            {
                excelLayer.SRID = 4326;
                excelLayer.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg4326, mapProjection());
            }
            else if (addLayerResults.projection.Equals("Pop Visualisation (Google)", StringComparison.CurrentCultureIgnoreCase))
            {
                excelLayer.SRID = 3857;
                excelLayer.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg900913, mapProjection());
            }
            excelLayer.ExcelWorkSheet = tLayer.ExcelWorkSheet;
            excelLayer.ExcelWorkBook = tLayer.ExcelWorkBook;
            excelLayer.ExcelWindow = tLayer.ExcelWindow;
            excelLayer.ExcelWorkBookID = tLayer.ExcelWorkBookID;
            excelLayer.ExcelWorkSheetID = tLayer.ExcelWorkSheetID;
            excelLayer.ExcelWindowID = tLayer.ExcelWindowID;
            excelLayer.FirstRowTitle = addLayerResults.ContainsHeaders;
            excelLayer.GeoType = addLayerResults.geoType;
            excelLayer.rng = tLayer.rng;
            excelLayer.projection = addLayerResults.projection;
            excelLayer.thematicType = addLayerResults.thematicType;
            excelLayer.thematicColumn = addLayerResults.ThematicData;
            excelLayer.colorRed = addLayerResults.colorRed;
            excelLayer.CountryCode = addLayerResults.CountryCode;
            excelLayer.labelColumn = addLayerResults.labelCol;
            // s is the layer's own style object, so changes to it show on the layer. It is also
            // passed as the default style to the unique-values, range, pie and bar themes.
            var s = excelLayer.Style;
            s.PointColor = addLayerResults.ObjectStyle.PointColor;
            s.EnableOutline = true;
            s.Outline.Color = Color.White;
            s.Outline.Width = 1;

            if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase))
            {
                // Rows whose Thematic text has no entry in stylesThemeList are drawn with s.
                UniqueValuesTheme<string> uvt = new UniqueValuesTheme<string>("Thematic", stylesThemeList, s);
                excelLayer.Theme = uvt;
            }
            else if (addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase))
            {
                // Point size grows from 5 at min to 20 at max along the Thematic value, in the
                // layer's point color.
                VectorStyle normalStyle = new VectorStyle();
                VectorStyle maxStyle = new VectorStyle();
                normalStyle.PointColor = s.PointColor;
                maxStyle.PointColor = s.PointColor;
                normalStyle.PointSize = 5;
                maxStyle.PointSize = 20;
                // Equal limits would give a zero-width range. Widening by 1 avoids it: if every
                // value is 4, the range becomes 4 to 5 and all points draw at size 5.
                if (min == max) max = max + 1;
                GradientTheme theme = new GradientTheme("Thematic", min, max, normalStyle, maxStyle);
                excelLayer.Theme = theme;
            }
            else if (addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
            {
                Dictionary<double, SharpMap.Styles.IStyle> vstyle = new Dictionary<double, SharpMap.Styles.IStyle>();
                // Splits the range into five classes starting at min. Example: min 0 and max 100
                // give division 20 and breaks 0, 20, 40, 60 and 80 for dark green, yellow green,
                // yellow, dark orange and red. A division above 10 is rounded, so 12.4 becomes 12,
                // while 7.5 stays as it is.
                double division = (max - min) / 5;
                if (division > 10)
                    division = Math.Round(division);

                SharpMap.Styles.VectorStyle v = new SharpMap.Styles.VectorStyle();
                v.PointColor = new SolidBrush(Color.FromArgb(140, Color.DarkGreen));
                v.Fill = new SolidBrush(Color.FromArgb(140, Color.DarkGreen));
                CharacterPointSymbolizer symbol = (CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer.Clone();
                symbol.Foreground = v.PointColor;
                v.PointSymbolizer = symbol;
                // The lowest break is added in every case.
                vstyle.Add(min, v);
                // Only one break is kept when max equals min, since further breaks would repeat
                // the key min and Add would throw. The same holds when no value was numeric and
                // min is still above max.
                if (max > min)
                {
                    v = new SharpMap.Styles.VectorStyle();
                    v.PointColor = new SolidBrush(Color.FromArgb(140, Color.YellowGreen));
                    v.Fill = new SolidBrush(Color.FromArgb(140, Color.YellowGreen));
                    symbol = (CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer.Clone();
                    symbol.Foreground = v.PointColor;
                    v.PointSymbolizer = symbol;
                    vstyle.Add(min + division, v);
                    v = new SharpMap.Styles.VectorStyle();
                    v.PointColor = new SolidBrush(Color.FromArgb(140, Color.Yellow));
                    v.Fill = new SolidBrush(Color.FromArgb(140, Color.Yellow));
                    symbol = (CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer.Clone();
                    symbol.Foreground = v.PointColor;
                    v.PointSymbolizer = symbol;
                    vstyle.Add(min + division * 2, v);
                    v = new SharpMap.Styles.VectorStyle();
                    v.PointColor = new SolidBrush(Color.FromArgb(140, Color.DarkOrange));
                    v.Fill = new SolidBrush(Color.FromArgb(140, Color.DarkOrange));
                    symbol = (CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer.Clone();
                    symbol.Foreground = v.PointColor;
                    v.PointSymbolizer = symbol;
                    vstyle.Add(min + division * 3, v);
                    v = new SharpMap.Styles.VectorStyle();
                    v.PointColor = new SolidBrush(Color.FromArgb(140, Color.Red));
                    v.Fill = new SolidBrush(Color.FromArgb(140, Color.Red));
                    symbol = (CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer.Clone();
                    symbol.Foreground = v.PointColor;
                    v.PointSymbolizer = symbol;
                    vstyle.Add(min + division * 4, v);
                }
                // The fallback style matches the lowest class: dark green at alpha 140 with the
                // same cloned glyph.
                s.PointColor = new SolidBrush(Color.FromArgb(140, Color.DarkGreen));
                s.Fill = new SolidBrush(Color.FromArgb(140, Color.DarkGreen));
                symbol = (CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer.Clone();
                symbol.Foreground = s.PointColor;
                s.PointSymbolizer = symbol;
                RangeTheme rt = new RangeTheme("Thematic", vstyle, s);
                // Class styles passed in dThemeStyles replace the five computed ones, while s
                // stays the fallback and the computed limits still apply.
                if (addLayerResults.dThemeStyles is object  && addLayerResults.dThemeStyles.Count > 0)
                {
                    rt = new RangeTheme("Thematic", addLayerResults.dThemeStyles,s);
                }
                rt.Min = min;
                rt.Max = max;
                excelLayer.Style = s;
                excelLayer.Theme = rt;
            }
            else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase))
            {
                // Size classes are keyed by row sums: size 10 at min, and 30 at max when the sums
                // differ.
                Dictionary<double, SharpMap.Styles.IStyle> vstyle = new Dictionary<double, SharpMap.Styles.IStyle>();
                SharpMap.Styles.VectorStyle v = new SharpMap.Styles.VectorStyle();
                v.PointSize = 10;
                vstyle.Add(min, v);
                if (max > min)
                {
                    v = new SharpMap.Styles.VectorStyle();
                    v.PointSize = 30;
                    vstyle.Add(max, v);
                }
                PieTheme rt = new PieTheme("Thematic", vstyle, s);
                rt.Min = min;
                rt.Max = max;
                // The theme's DpiX comes from the map box's screen graphics, which are disposed
                // right after.
                using (Graphics graphics = mapForm.getMapBox().CreateGraphics())
                    rt.DpiX = graphics.DpiX;
                // Series colors are keyed by name. Names passed in sThemeColors come first, with
                // the first entry winning, then each new thematic column gets a palette color.
                rt.PieColors = new Dictionary<string, Color>();
                if (addLayerResults.sThemeColors is object  && addLayerResults.sThemeColors.Count > 0)
                {
                    foreach (var themeColor in addLayerResults.sThemeColors)
                    {
                        if (!rt.PieColors.ContainsKey(themeColor.Key))
                        {
                            rt.PieColors.Add(themeColor.Key, themeColor.Value);
                        }
                    }
                }
                // Scans only the first row of each area, since the row loop breaks after one pass.
                // A thematic column whose first cell in the area is empty gets no color here. c
                // counts within the area and is capped by the number of used columns.
                if (_excelApplication.ActiveSheet is object )
                {
                    int totalColumns = _excelApplication.ActiveSheet.UsedRange.Columns.Count;
                    foreach (Excel.Range area in addLayerResults.selectionRng.Areas)
                    {
                        foreach (Excel.Range row in area.Rows)
                        {
                            for (int c = 1; c <= row.Cells.Count && c <= totalColumns; c++)
                            {
                                try
                                {
                                    // The series name comes from the column's row-1 text when
                                    // headers are on, else from the area's top cell. Without
                                    // headers, or when both are empty, it is the column letters:
                                    // "$C$1" split on '$' gives "C". An error on any cell is
                                    // swallowed, and that column is skipped.
                                    if (addLayerResults.ThematicData.Any(col => col == row.Cells[c].Column))
                                    {
                                        if (row.Cells[c].Value2 != null)
                                        {
                                            Excel.Range areaColumn = area.Columns[c];
                                            Excel.Range sheetColumn = row.Cells[c].EntireColumn;
                                            string seriesName;
                                            if (addLayerResults.ContainsHeaders)
                                            {
                                                if (sheetColumn != null && sheetColumn.Cells[1].Value2 != null)
                                                {
                                                    if (sheetColumn.Cells[1].Value2 is string)
                                                    {
                                                        seriesName = sheetColumn.Cells[1].Value2;
                                                    }
                                                    else
                                                    {
                                                        seriesName = Convert.ToString(sheetColumn.Cells[1].Value2);
                                                    }
                                                }
                                                else if (areaColumn != null && areaColumn.Cells[1].Value2 != null)
                                                {
                                                    if (areaColumn.Cells[1].Value2 is string)
                                                    {
                                                        seriesName = areaColumn.Cells[1].Value2;
                                                    }
                                                    else
                                                    {
                                                        seriesName = Convert.ToString(areaColumn.Cells[1].Value2);
                                                    }
                                                }
                                                else
                                                {
                                                    seriesName = sheetColumn.Cells[1].Address;
                                                    seriesName = seriesName.Split('$')[1];
                                                }
                                            }
                                            else
                                            {
                                                seriesName = sheetColumn.Cells[1].Address;
                                                seriesName = seriesName.Split('$')[1];
                                            }
                                            if (!rt.PieColors.ContainsKey(seriesName))
                                            {
                                                // New names take the palette color at the current
                                                // count, so colors follow first-seen order, with
                                                // alpha 130.
                                                rt.PieColors.Add(seriesName, Color.FromArgb(130, Functions.GetNextColor(rt.PieColors.Count)));
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                            break;
                        }
                    }
                }
                excelLayer.Theme = rt;
            }
            else if (addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
            {
                // Bar sizes work like the pie sizes: 20 at min, and 40 at max when the sums
                // differ.
                Dictionary<double, SharpMap.Styles.IStyle> vstyle = new Dictionary<double, SharpMap.Styles.IStyle>();
                SharpMap.Styles.VectorStyle v = new SharpMap.Styles.VectorStyle();
                v.PointSize = 20;
                vstyle.Add(min, v);
                if (max > min)
                {
                    v = new SharpMap.Styles.VectorStyle();
                    v.PointSize = 40;
                    vstyle.Add(max, v);
                }
                BarTheme rt = new BarTheme("Thematic", vstyle, s);
                rt.Min = min;
                rt.Max = max;
                using (Graphics graphics = mapForm.getMapBox().CreateGraphics())
                    rt.DpiX = graphics.DpiX;
                rt.PieColors = new Dictionary<string, Color>();
                if (addLayerResults.sThemeColors is object  && addLayerResults.sThemeColors.Count > 0)
                {
                    foreach (var themeColor in addLayerResults.sThemeColors)
                    {
                        if (!rt.PieColors.ContainsKey(themeColor.Key))
                        {
                            rt.PieColors.Add(themeColor.Key, themeColor.Value);
                        }
                    }
                }
                // Same series naming and coloring as the pie branch; only the alpha differs, 200
                // instead of 130.
                if (_excelApplication.ActiveSheet is object )
                {
                    int totalColumns = _excelApplication.ActiveSheet.UsedRange.Columns.Count;
                    foreach (Excel.Range area in addLayerResults.selectionRng.Areas)
                    {
                        foreach (Excel.Range row in area.Rows)
                        {
                            for (int c = 1; c <= row.Cells.Count && c <= totalColumns; c++)
                            {
                                try
                                {
                                    if (addLayerResults.ThematicData.Any(col => col == row.Cells[c].Column))
                                    {
                                        if (row.Cells[c].Value2 != null)
                                        {
                                            Excel.Range areaColumn = area.Columns[c];
                                            Excel.Range sheetColumn = row.Cells[c].EntireColumn;
                                            string seriesName;
                                            if (addLayerResults.ContainsHeaders)
                                            {
                                                if (sheetColumn != null && sheetColumn.Cells[1].Value2 != null)
                                                {
                                                    if (sheetColumn.Cells[1].Value2 is string)
                                                    {
                                                        seriesName = sheetColumn.Cells[1].Value2;
                                                    }
                                                    else
                                                    {
                                                        seriesName = Convert.ToString(sheetColumn.Cells[1].Value2);
                                                    }
                                                }
                                                else if (areaColumn != null && areaColumn.Cells[1].Value2 != null)
                                                {
                                                    if (areaColumn.Cells[1].Value2 is string)
                                                    {
                                                        seriesName = areaColumn.Cells[1].Value2;
                                                    }
                                                    else
                                                    {
                                                        seriesName = Convert.ToString(areaColumn.Cells[1].Value2);
                                                    }
                                                }
                                                else
                                                {
                                                    seriesName = sheetColumn.Cells[1].Address;
                                                    seriesName = seriesName.Split('$')[1];
                                                }
                                            }
                                            else
                                            {
                                                seriesName = sheetColumn.Cells[1].Address;
                                                seriesName = seriesName.Split('$')[1];
                                            }
                                            if (!rt.PieColors.ContainsKey(seriesName))
                                            {
                                                rt.PieColors.Add(seriesName, Color.FromArgb(200, Functions.GetNextColor(rt.PieColors.Count)));
                                            }
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                            break;
                        }
                    }
                }
                excelLayer.Theme = rt;
            }
            excelLayer.LayerModified += layer_LayerModified;

            LabelLayer _labelLayer;
            // Named after the point layer plus "_labels" and reading the same provider, so it
            // labels the same points.
            _labelLayer = new LabelLayer(excelLayer.LayerName + "_labels");
            _labelLayer.DataSource = excelLayer.DataSource;
            _labelLayer.LabelColumn = "name";//actually the row number
            _labelLayer.Style = new LabelStyle();
            // A font passed in brings its color with it; otherwise labels are black bold Trebuchet
            // MS at 12.
            if (addLayerResults.labelFont != null)
            {
                _labelLayer.Style.Font = addLayerResults.labelFont;
                _labelLayer.Style.ForeColor = addLayerResults.labelColor;
            }
            else
            {
                _labelLayer.Style.ForeColor = Color.Black;
                _labelLayer.Style.Font = new System.Drawing.Font(new FontFamily("Trebuchet MS"), 12, FontStyle.Bold);
            }
            // Labels sit to the right of the point, offset by 5, with a white halo. Thorough
            // collision detection drops labels that overlap.
            _labelLayer.Style.HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Left;
            _labelLayer.Style.VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Middle;
            _labelLayer.Style.Offset = new PointF(5f, 1f);
            _labelLayer.Style.Halo = new Pen(Color.White, 1);
            _labelLayer.Style.CollisionDetection = true;
            _labelLayer.Style.CollisionBuffer = new SizeF(-2f, -2f);
            _labelLayer.LabelFilter = SharpMap.Rendering.LabelCollisionDetection.ThoroughCollisionDetection;
            _labelLayer.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            _labelLayer.SmoothingMode = SmoothingMode.AntiAlias;
            // The label layer takes the same SRIDs and transform as the point layer, so labels
            // land on their points.
            _labelLayer.SRID = excelLayer.SRID;
            _labelLayer.TargetSRID = excelLayer.TargetSRID;
            if (excelLayer.CoordinateTransformation is object )
            {
                _labelLayer.CoordinateTransformation = excelLayer.CoordinateTransformation;
            }
            // The label layer goes in first, then the point layer is inserted just before it. The
            // labels therefore come later in the layer list and are drawn above the points.
            map.Layers.Add(_labelLayer);

            map.Layers.Insert(map.Layers.Count - 1, excelLayer);
            // Labels start enabled only when requested and a label column other than blank or
            // "None" was chosen. Even then they show the name column.
            _labelLayer.Enabled = addLayerResults.labelVisible && addLayerResults.labelCol != null && addLayerResults.labelCol.Trim().Length > 0 && addLayerResults.labelCol != "None";
            // Zooms to the new points only when allowed and fewer than three layers exist after
            // these two were added, meaning at most one layer was on the map before.
            if (GlobalVar.allowMapPositionChange && map.Layers.Count < 3) map.ZoomToBox(excelLayer.Envelope);
        }

    }
}
