/*
 * Builds a heatmap layer from an Excel selection whose rows already have geometries in an
 * Excel-backed map layer. Each visible selected sheet row that has a base feature becomes a point
 * at that feature's centroid. The point carries a Thematic value: read from the chosen thematic
 * columns, or 1 under count aggregation. Thematic columns are gathered into one Excel range per
 * visible block, or once for the whole selection when its first two areas share a top row but not
 * a left column. The points go into a new FeatureProvider on a uniquely named HeatMapLayer, which
 * takes optional stored settings and a projection-based coordinate transformation before it is
 * added to the map.
 */
#pragma warning disable CA1416

#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Microsoft.Office.Tools.Ribbon;
using System.Reflection;
using System.Windows.Forms;
using DotSpatial.Projections;
using SharpMap.Rendering.Decoration.ScaleBar;
using SharpMap;
using SharpMap.Layers;
using SharpMap.Styles;
using SharpMap.Data.Providers;
using GeoAPI.Geometries;
using GeoAPI;
using BruTile.Predefined;
using BruTile.Web;
using BruTile;
using System.Drawing;
using System.Globalization;
using ZenreVik.Forms;
using System.Drawing.Imaging;
using ZenreVik.Helpers;
using GeoJSON.Net.Geometry;
using NetTopologySuite.Geometries;
using System.Data;
using Newtonsoft.Json;
using System.Net.Http;
using System.Web.Services.Description;
using System.Data.SQLite;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime.InteropServices.ComTypes;

#endregion

namespace ZenreVik
{
    /// <summary>
    /// Ribbon item
    /// </summary>
    public partial class ZenreVikRibbon
    {
        private void VisualizeHeatmap(AddLayerResults addLayerResults)
        {
            SharpMap.Map map = mapForm.getMapBox().Map;
            double min = double.MaxValue;
            double max = double.MinValue;
            // Absolute last column and last row of the used range. For a used range of B3:F20,
            // lastUsedColumn is 2 + 5 - 1 = 6 and rowCount is 3 + 18 - 1 = 20.
            int lastUsedColumn = addLayerResults.selectionRng.Worksheet.UsedRange.Column + addLayerResults.selectionRng.Worksheet.UsedRange.Columns.Count - 1;
            int rowCount = addLayerResults.selectionRng.Worksheet.UsedRange.Row + addLayerResults.selectionRng.Worksheet.UsedRange.Rows.Count - 1;

            // Only a starting value; every visible block sets its own startRow further down.
            int startRow = 2;
            Dictionary<string, SharpMap.Styles.IStyle> Styles = new Dictionary<string, IStyle>();

            // The base layer must be an ExcelLayer backed by a FeatureProvider, or these casts
            // throw InvalidCastException. Its table is searched by sheet row below to find each
            // row's geometry.
            ExcelLayer eLayer = (ExcelLayer)addLayerResults.thematicLayer;
            SharpMap.Data.FeatureDataTable fdt = (SharpMap.Data.FeatureDataTable)((FeatureProvider)eLayer.DataSource).Features;
            // ft takes fdt's columns plus a double Thematic column. It receives one point row per
            // matched sheet row.
            SharpMap.Data.FeatureDataTable ft = fdt.Clone();
            ft.Columns.Add("Thematic", typeof(double));
            // Rows are keyed by sheet row. A sheet row that areas side by side give again is
            // skipped in the row loop, so Rows.Add never sees it twice.
            ft.PrimaryKey = new DataColumn[] { ft.Columns["Range"] };

            // Holds either null, a scalar, a 1-based object[,] from Value2, or, for chart types, a
            // List with one Value2 per area.
            dynamic thematicData = null;

            bool areasSideBySide = false;
            Microsoft.Office.Interop.Excel.Range thematicUnion = null;

            // Only the top-left cells of the first two areas are compared. With a single area the
            // selection is always handled block by block.
            if (addLayerResults.selectionRng.Areas.Count > 1)
            {
                // Areas starting on different rows are stacked, so each visible block gathers its
                // own thematic columns in the loop below.
                if (addLayerResults.selectionRng.Areas[1].Cells[1, 1].Row != addLayerResults.selectionRng.Areas[2].Cells[1, 1].Row)
                {
                }
                else if (addLayerResults.selectionRng.Areas[1].Cells[1, 1].Column != addLayerResults.selectionRng.Areas[2].Cells[1, 1].Column)
                {
                    // Equal top rows with different left columns mean the areas sit side by side.
                    // The thematic columns are then read once, across all areas, before the row
                    // loop.
                    areasSideBySide = true;
                }
            }

            if (areasSideBySide && addLayerResults.ThematicData != null)
            {

                foreach (Microsoft.Office.Interop.Excel.Range areas in addLayerResults.selectionRng.Areas)
                {
                    // A column joins the union only when its sheet column number appears in
                    // ThematicData. Matches from several areas are merged with Application.Union.
                    for (int x = 1; x <= areas.Columns.Count && x <= lastUsedColumn; x++)
                    {
                        Microsoft.Office.Interop.Excel.Range ColumnCell = areas.Columns[x];
                        if (addLayerResults.ThematicData.Any(c => c.Equals(ColumnCell.Column)))
                        {
                            if (thematicUnion == null)
                            {
                                thematicUnion = ColumnCell;
                            }
                            else
                            {
                                thematicUnion = addLayerResults.selectionRng.Application.Union(thematicUnion, ColumnCell);
                            }
                        }
                    }
                }

                // For these three types the union's raw Value2 is used directly. A heatmap under
                // count aggregation leaves thematicData null, because every row then scores 1
                // regardless.
                if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase)
                   || addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase)
                   || addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
                {
                    thematicData = thematicUnion?.Value2;
                }
                else if (addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase) && addLayerResults.Aggregation.Equals("value", StringComparison.CurrentCultureIgnoreCase))
                {
                    thematicData = thematicUnion?.Value2;
                }
                else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Chart types keep each area of the union as a separate entry, one Value2 per
                    // area.
                    thematicData = new List<dynamic>();
                    foreach (Microsoft.Office.Interop.Excel.Range areas in thematicUnion.Areas)
                    {
                        thematicData.Add(areas.Value2);
                    }
                }
            }


            foreach (Microsoft.Office.Interop.Excel.Range allArea in addLayerResults.selectionRng.Areas)
            {
                // SpecialCells with xlCellTypeVisible splits an area around hidden or filtered
                // rows. Each resulting block is read on its own, so hidden rows never become
                // points.
                foreach (Microsoft.Office.Interop.Excel.Range visibleArea in allArea.SpecialCells(Microsoft.Office.Interop.Excel.XlCellType.xlCellTypeVisible).Areas)
                { 
                    if (!areasSideBySide)
                    {
                        // Reset for every block, so values gathered for one block are never
                        // indexed with another block's rows.
                        thematicData = null;
                        thematicUnion = null;
                        if (addLayerResults.ThematicData != null)
                        {
                            for (int x = 1; x <= visibleArea.Columns.Count && x <= lastUsedColumn; x++)
                            {
                                Microsoft.Office.Interop.Excel.Range ColumnCell = visibleArea.Columns[x];
                                if (addLayerResults.ThematicData.Any(c => c.Equals(ColumnCell.Column)))
                                {
                                    if (thematicUnion == null)
                                    {
                                        thematicUnion = ColumnCell;
                                    }
                                    else
                                    {
                                        thematicUnion = addLayerResults.selectionRng.Application.Union(thematicUnion, ColumnCell);
                                    }
                                }
                            }
                        }
                        if (addLayerResults.thematicType.Equals("Individual Colors", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Sizes", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Range Colors", StringComparison.CurrentCultureIgnoreCase))
                        {
                            thematicData = thematicUnion?.Value2;
                        }
                        else if (addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase) && addLayerResults.Aggregation.Equals("value", StringComparison.CurrentCultureIgnoreCase))
                        {
                            thematicData = thematicUnion?.Value2;
                        }
                        else if (addLayerResults.thematicType.Equals("Pie Chart", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.thematicType.Equals("Bar Chart", StringComparison.CurrentCultureIgnoreCase))
                        {
                            thematicData = new List<dynamic>();
                            foreach (Microsoft.Office.Interop.Excel.Range areas in thematicUnion.Areas)
                            {
                                thematicData.Add(areas.Value2);
                            }
                        }
                    }

                    startRow = 2;
                    // startRow is 2 only when the block begins on row 1 of the selection's first
                    // column and the selection has headers. Any other block, such as the second
                    // block after a filter, starts on its first row.
                    if (visibleArea.Cells[1, 1].Address != addLayerResults.selectionRng.Cells[1, 1].EntireColumn.Cells[1, 1].Address) startRow = 1;
                    else if (!addLayerResults.ContainsHeaders) startRow = 1;

                    int r = visibleArea.Rows.Count;
                    // Relative A1 address of the block, for example "A2:C10", stored on every
                    // point taken from it.
                    string rangeString = visibleArea.Address[false, false, Microsoft.Office.Interop.Excel.XlReferenceStyle.xlA1];
                    // Sheet row of the first data row in this block. Keys are rowNumber + i -
                    // startRow. For A1:A10 with headers, startRow is 2 and rowNumber is
                    // 2, so i = 2..10 gives rows 2..10. For A5:A8 they are 1 and 5, so i = 1..4
                    // gives rows 5..8.
                    int rowNumber = visibleArea.Rows[startRow, Type.Missing].EntireRow.Row;

                    // The used range's last row caps i, so a whole-column selection stops near the
                    // used rows.
                    for (int i = startRow; i <= r && i <= rowCount; i++)
                    {
                        // Sheet rows that have no feature in the base layer are skipped. So are
                        // rows already added to ft.
                        var thematicRow = (SharpMap.Data.FeatureDataRow)fdt.Rows.Find(rowNumber + i - startRow);
                        if (thematicRow != null && ft.Rows.Find(rowNumber + i - startRow) == null)
                        {

                            SharpMap.Data.FeatureDataRow tr = ft.NewRow();
                            tr.BeginEdit();
                            // name is the position inside the block, not the sheet row. Range
                            // holds the sheet row.
                            tr["name"] = i.ToString();
                            tr["Range"] = rowNumber + i - startRow;
                            tr["RangeString"] = rangeString;
                            // Whatever the base geometry, the heatmap point is its centroid.
                            tr.Geometry = new NetTopologySuite.Geometries.Point(thematicRow.Geometry.Centroid.X, thematicRow.Geometry.Centroid.Y);

                            object dataValue;
                            double tValue = 0;
                            if (addLayerResults.Aggregation.Equals("value", StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (thematicData != null)
                                {

                                    try
                                    {
                                        // Value2 of a multi-cell range is a 1-based
                                        // two-dimensional array whose first row is the first row of
                                        // thematicUnion (the block, or the whole area when areas sit
                                        // side by side), so the sheet row picks the matching row. A
                                        // single cell yields a scalar instead.
                                        if (thematicData is object[,])
                                        {
                                            // For a union of C1:C10, sheet row 5 reads index 5 - 1
                                            // + 1 = 5. For C5:C8, sheet row 6 reads index 2. Only
                                            // the union's first column is read.
                                            dataValue = thematicData[rowNumber + i - startRow - thematicUnion.Row + 1, 1];
                                        }
                                        else
                                        {
                                            dataValue = thematicData;
                                        }
                                    }
                                    catch
                                    {
                                        // If indexing fails, the whole thematicData value is taken
                                        // as the cell value.
                                        try
                                        {
                                            dataValue = thematicData;
                                        }
                                        catch
                                        {
                                            dataValue = "";
                                        }

                                    }

                                }
                                else
                                {
                                    dataValue = null;
                                }

                                // An empty cell, or a block without the thematic column, comes back
                                // as null and counts as 0. Text goes through the shared parser, and
                                // other values convert with the invariant culture.
                                if (dataValue == null)
                                {
                                    tValue = 0;
                                }
                                else if (dataValue.GetType() == typeof(string))
                                {
                                    tValue = Helpers.Functions.StringToDouble((string)dataValue);
                                }
                                else
                                {
                                    tValue = Convert.ToDouble(dataValue, CultureInfo.InvariantCulture.NumberFormat);
                                }
                                //Filter really low values
                                if (tValue < -2000000)
                                {
                                    // For example, -2500000 becomes 0, while -2000000 is kept.
                                    tValue = 0;
                                }

                            }
                            else if (addLayerResults.Aggregation.Equals("count", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Count aggregation gives every point a weight of 1. Under any
                                // aggregation other than value or count, tValue stays 0.
                                tValue = 1;
                            }
                            min = Math.Min(min, tValue);
                            max = Math.Max(max, tValue);

                            tr["Thematic"] = tValue;
                            tr.EndEdit();
                            // The row is added only after EndEdit. The primary key on Range would
                            // reject a second row for the same sheet row.
                            ft.Rows.Add(tr);

                        }
                    }
                }
            }
            FeatureProvider tfp = new FeatureProvider(ft);

            // A taken name gets a growing number appended, e.g. "Sales Heatmap", then "Sales
            // Heatmap1", "Sales Heatmap2". If the Layers lookup throws, the name reached so far is
            // used.
            string layername = eLayer.LayerName + " Heatmap";
            try
            {
                int nameSuffix = 0;
                while (mapForm.getMapBox().Map.Layers[layername] != null)
                {
                    nameSuffix++;
                    layername = eLayer.LayerName + " Heatmap" + nameSuffix.ToString();
                }
            }
            catch
            {

            }

            HeatMapLayer layer = new HeatMapLayer(layername);
            layer.baseLayer = eLayer;
            layer.DataSource = tfp;
            layer.singleLayer = true;
            // 128 is the default transparency; a stored Transparency setting below replaces it.
            layer.Transparency = 128;
            layer.TargetSRID = map.SRID;
            if (addLayerResults.ThematicData != null)
            {
                // Thematic column numbers joined with "|", with non-positive entries left blank.
                // For example, 3, 0, 5 gives "3||5".
                layer.thematicColumn = string.Join("|", addLayerResults.ThematicData.Select(p => p > 0 ? p.ToString() : ""));
            }
            layer.aggregation = addLayerResults.Aggregation;
           
            // Stored settings override the defaults only for keys that are present. Values go
            // through Convert.ToBoolean or Convert.ToInt32, so an unparsable value throws.
            if (addLayerResults.sLayerSettings != null)
            {
                if(addLayerResults.sLayerSettings.ContainsKey("Gradient")) { layer.Gradient = Convert.ToBoolean(addLayerResults.sLayerSettings["Gradient"]); }
                if (addLayerResults.sLayerSettings.ContainsKey("colorAll")) { layer.colorAll = Convert.ToBoolean(addLayerResults.sLayerSettings["colorAll"]); }
                if (addLayerResults.sLayerSettings.ContainsKey("showDifference")) { layer.showDifference = Convert.ToBoolean(addLayerResults.sLayerSettings["showDifference"]); }
                if (addLayerResults.sLayerSettings.ContainsKey("customSearchRadius")) { layer.customSearchRadius = Convert.ToBoolean(addLayerResults.sLayerSettings["customSearchRadius"]); }
                if (addLayerResults.sLayerSettings.ContainsKey("customRadius")) { layer.customRadius = Convert.ToInt32(addLayerResults.sLayerSettings["customRadius"]); }
                if (addLayerResults.sLayerSettings.ContainsKey("Transparency")) { layer.Transparency = Convert.ToInt32(addLayerResults.sLayerSettings["Transparency"]); }
                if (addLayerResults.sLayerSettings.ContainsKey("Visible")) { layer.Enabled = Convert.ToBoolean(addLayerResults.sLayerSettings["Visible"]); }
            }

            if (addLayerResults.projection.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) || addLayerResults.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase))
            {
                // With the map in EPSG:28992 the layer takes the map's SRID and gets no
                // transformation. Otherwise the points are treated as EPSG:4326 and transformed
                // into the map projection.
                if (mapForm.mapProjection == mapForm.epsg28992)
                {
                    layer.SRID = map.SRID;
                }
                else
                {
                    layer.SRID = 4326;
                    layer.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg4326, mapProjection());
                }

            }
            else if (addLayerResults.projection.Equals("Pop Visualisation (Google)", StringComparison.CurrentCultureIgnoreCase))
            {
                // Google-style coordinates are tagged 3857 and transformed from the 900913
                // definition into the map projection. Any other projection string sets no SRID or
                // transformation.
                layer.SRID = 3857;
                layer.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg900913, mapProjection());
            }



            map.Layers.Add(layer);

            // Count is taken after the add, so the map zooms to the new layer only when it was the
            // map's first layer and global settings allow position changes.
            if (GlobalVar.allowMapPositionChange && map.Layers.Count < 2)
            {
                map.ZoomToBox(layer.Envelope);
            }
        }

    }
}
#pragma warning restore CA1416
