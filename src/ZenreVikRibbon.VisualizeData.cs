/*
 * Turns the results of the add-layer and data-import forms into layers on the map window. Both
 * close handlers show the map form owned by Excel, dispose the add-layer form and hand the results
 * to a visualizing method. VisualizeData gives the layer a unique name, then either draws shape
 * files directly or builds an ExcelLayer whose points load on a background task. The continuation
 * of that task runs on m_ui and calls VisualizeExcel, which sets the data source, projection,
 * point symbol and a companion "_labels" layer, then applies heatmap or thematic styling. The
 * methods share mapForm, addLayerForm, newLayerName and GlobalVar.addNewLayerToMap.
 */
using Brush = System.Drawing.Brush;
using Color = System.Drawing.Color;
using Color16 = System.Drawing.Color;
using DataTable = System.Data.DataTable;
using GeoAPI.Features;
using GeoAPI.Geometries;
using Icons = ZenreVik.Properties.Resources;
using ListSortDirection = System.ComponentModel.ListSortDirection;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;
using XlWindowState = Microsoft.Office.Interop.Excel.XlWindowState;
using System;
using Microsoft.CSharp;
using Microsoft.Office.Tools.Ribbon;
using System.CodeDom.Compiler;
using System.Data;
using System.Xml.Serialization;
using System.Linq;
using System.Reflection.Emit;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using BruTile;
using Expander;
using GeoAPI;
using SharpMap;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Rendering;
using ZenreVik.Forms;
using ZenreVik.Helpers;
using SharpMap.Styles;
using SharpMap.Utilities;
using SMRendering = SharpMap.Rendering;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// Chooses the next step from the type of addLayerResults.thematicLayer: an ExcelLayer gets
        /// heatmap or thematic Excel styling, a VectorLayer gets shape styling, and anything else,
        /// null included, goes through a full VisualizeData load.
        /// </summary>
        internal void closeThematicForm(AddLayerResults addLayerResults)
        {
            // The map form is shown with the Excel main window as its owner, wrapped from its
            // Hwnd.
            if (!mapForm.Visible)
                mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
            btnAddMap.Checked = true;

            // The form is disposed and cleared before the layer is built, so addLayerForm is null from here
            // on.
            addLayerForm.Close();
            addLayerForm.Dispose();
            addLayerForm = null;

            // A layer already on the map is themed as it is; new data is loaded first.
            if (addLayerResults.thematicLayer is ExcelLayer)
            {
                // The comparison ignores case, so "heatmap" also selects the heatmap path.
                if (addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase))
                    VisualizeHeatmap(addLayerResults);
                else
                    VisualizeThematicExcel(addLayerResults);
            }
            else if (addLayerResults.thematicLayer is VectorLayer)
                VisualizeThematicShape(addLayerResults);
            else
                VisualizeData(addLayerResults);
        }

        /// <summary>
        /// The map is opened only when GlobalVar.addNewLayerToMap is set, but the form is always
        /// disposed and VisualizeData always runs; its continuation checks the flag again.
        /// </summary>
        internal void closeDataImportForm(AddLayerResults addLayerResults)
        {
            if (GlobalVar.addNewLayerToMap)
            {
                if (!mapOpened)
                {
                    btnShowLayers.Checked = true;
                    // Calls the click handler directly with null sender and arguments; mapOpened
                    // keeps this from running a second time.
                    btnShowLayers_Click(null, null);
                    mapOpened = true;
                }

                if (!mapForm.Visible)
                    mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
                btnAddMap.Checked = true;
            }
            addLayerForm.Close();
            addLayerForm.Dispose();
            addLayerForm = null;

            VisualizeData(addLayerResults);
        }

        /// <summary>
        /// With waitForFinish set, the caller blocks until the background load ends, and only on
        /// the Excel path.
        /// </summary>
        internal void VisualizeData(AddLayerResults addLayerResults, bool waitForFinish = false)
        {
            newLayerName = addLayerResults.layerName;
            try
            {
                // Appends a counter until the name is free: if "Sales" and "Sales 1" exist, the
                // loop ends at "Sales 2". Each try starts from the base name, and any exception
                // from the lookup is swallowed, keeping the name reached so far.
                int count = 0;
                while (mapForm.getMapBox().Map.Layers[newLayerName] != null)
                {
                    count++;
                    newLayerName = addLayerResults.layerName + " " + count.ToString();
                }
            }
            catch { }

            // Writes the unique name back so the later steps and the label layer name use it.
            addLayerResults.layerName = newLayerName;

            Map map = mapForm.getMapBox().Map;

            // Shape files load synchronously; thematic styling follows unless the type is "Fixed
            // Color".
            if (addLayerResults.shapeFiles != null)
            {
                VisualizeShape(addLayerResults);
                if (addLayerResults.thematicLayer != null && !addLayerResults.thematicType.Equals("Fixed Color", StringComparison.CurrentCultureIgnoreCase))
                    VisualizeThematicShape(addLayerResults);
            }
            else
            {
                // The layer keeps the workbook, worksheet and window both as objects and as ids
                // from ObjectIDGen; the out flag from GetId is not used.
                ExcelLayer eLayer = new ExcelLayer(addLayerResults.layerName);
                eLayer.ExcelWorkSheet = addLayerResults.selectionRng.Worksheet;
                eLayer.ExcelWorkBook = _excelApplication.ActiveWorkbook;
                eLayer.ExcelWindow = _excelApplication.ActiveWindow;
                bool added;
                eLayer.ExcelWorkBookID = ObjectIDGen.GetId(_excelApplication.ActiveWorkbook, out added);
                eLayer.ExcelWorkSheetID = ObjectIDGen.GetId(addLayerResults.selectionRng.Worksheet, out added);
                eLayer.ExcelWindowID = ObjectIDGen.GetId(_excelApplication.ActiveWindow, out added);
                eLayer.Style = addLayerResults.ObjectStyle;
                // The continuation checks this token again after the task ends, so a cancel that
                // arrives after loading has finished still discards the result.
                eLayer.VisualizeDataToken = new CancellationTokenSource();
                // Points load off the UI thread. The continuation runs on m_ui, so map changes
                // happen there. It always runs: a failed load, or one cancelled from the layers
                // panel, takes the clean-up branch and leaves the map.
                eLayer.VisualizeDataTask = Task.Factory.StartNew(() => VisualizeDataTask(addLayerResults, eLayer.VisualizeDataToken.Token))
                .ContinueWith((task) =>
                {
                    // Success needs a task that is neither cancelled nor faulted, a non-null
                    // result and no cancel request on the layer's token.
                    if (!task.IsCanceled && !task.IsFaulted && task.Result != null && !eLayer.VisualizeDataToken.IsCancellationRequested)
                    {
                        // If GlobalVar.addNewLayerToMap was cleared during the load, the loaded
                        // data is dropped and the layer is removed and disposed.
                        if (GlobalVar.addNewLayerToMap)
                        {
                            VisualizeExcel(addLayerResults, eLayer, task.Result);
                            // Set before styling because the heatmap and thematic methods read the
                            // layer from addLayerResults.thematicLayer, as closeThematicForm does.
                            addLayerResults.thematicLayer = eLayer;
                            if (addLayerResults.thematicType.Equals("Heatmap", StringComparison.CurrentCultureIgnoreCase))
                                VisualizeHeatmap(addLayerResults);
                            else if (!addLayerResults.thematicType.Equals("Fixed Color", StringComparison.CurrentCultureIgnoreCase))
                                VisualizeThematicExcel(addLayerResults);
                        }
                        else
                        {
                            map.Layers.RemoveLayer(eLayer);
                            eLayer.VisualizeDataTask = null;
                            eLayer.Dispose();
                            eLayer = null;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The label layer is found by name; any exception during this clean-up
                            // is ignored.
                            if (map.Layers[eLayer.LayerName + "_labels"] != null)
                                map.Layers.RemoveLayer(map.Layers[eLayer.LayerName + "_labels"]);
                            map.Layers.RemoveLayer(eLayer);
                            mapForm.getMapBox().Refresh();
                        }
                        catch { }
                    }
                }
                   , CancellationToken.None, TaskContinuationOptions.None, m_ui);
                // The empty layer goes in now, one below the top: with 3 layers it lands at index
                // 2, with none at 0. VisualizeExcel later removes it and reinserts it under its
                // label layer.
                map.Layers.Insert(Math.Max(map.Layers.Count - 1, 0), eLayer);
                // Wait for the visualization to finish if requested
                if (waitForFinish && eLayer != null && eLayer.VisualizeDataTask != null)
                {
                    Task t = eLayer.VisualizeDataTask;
                    if (t != null && !t.IsCanceled && !t.IsCompleted && !t.IsFaulted)
                    {
                        // Wait takes the layer's token, so a cancel ends the wait with an
                        // OperationCanceledException.
                        t.Wait(eLayer.VisualizeDataToken.Token);
                    }
                }
            }
            // Restores the Excel window to normal on both the shape and the Excel path.
            _excelApplication.Application.WindowState = XlWindowState.xlNormal;
        }

        /// <summary>
        /// Runs on m_ui once the points have loaded; fills the layer from visualizeDataOptions.fdt
        /// and adds its label layer.
        /// </summary>
        private void VisualizeExcel(AddLayerResults addLayerResults, ExcelLayer eLayer, VisualizeDataOptions visualizeDataOptions)
        {

            Map map = mapForm.getMapBox().Map;

            eLayer.DataSource = new FeatureProvider(visualizeDataOptions.fdt);
            eLayer.SRID = map.SRID;
            eLayer.TargetSRID = map.SRID;
            // Only non-"column" geo types are reprojected. WGS84 or RD data on an epsg28992 map
            // keeps the map SRID with no transform. Otherwise WGS84 and RD get SRID 4326 with a
            // transform from epsg4326, and the Google option gets 3857 from epsg900913. Any other
            // name keeps the map SRID.
            if (!addLayerResults.geoType.Equals("column", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!(addLayerResults.projection.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) ||
                   addLayerResults.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase))
                   || mapForm.mapProjection != mapForm.epsg28992)
                {
                    if (addLayerResults.projection.Equals("LatLong (WGS84)", StringComparison.CurrentCultureIgnoreCase) ||
                       addLayerResults.projection.Equals("Netherlands National System (RD)", StringComparison.CurrentCultureIgnoreCase))
                    {
                        eLayer.SRID = 4326;
                        eLayer.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg4326, mapProjection());
                    }
                    else if (addLayerResults.projection.Equals("Pop Visualisation (Google)", StringComparison.CurrentCultureIgnoreCase))
                    {
                        eLayer.SRID = 3857;
                        eLayer.CoordinateTransformation = mapForm.TransformCoordinates(mapForm.epsg900913, mapProjection());
                    }
                }
            }
            eLayer.FirstRowTitle = addLayerResults.ContainsHeaders;
            eLayer.GeoType = addLayerResults.geoType;
            eLayer.rng = addLayerResults.selectionRng;
            eLayer.projection = addLayerResults.projection;
            // Starts as "Fixed Color"; the caller may apply thematic styling afterwards.
            eLayer.thematicType = "Fixed Color";
            eLayer.colorRed = addLayerResults.colorRed;
            eLayer.CountryCode = addLayerResults.CountryCode;
            eLayer.labelColumn = addLayerResults.labelCol;
            eLayer.AddLayerResult = addLayerResults;
            // Saved layer settings can set visibility through Convert.ToBoolean on the "Visible"
            // entry.
            if (addLayerResults.sLayerSettings != null && addLayerResults.sLayerSettings.ContainsKey("Visible"))
                eLayer.Enabled = Convert.ToBoolean(addLayerResults.sLayerSettings["Visible"]);
            SharpMap.Styles.VectorStyle eLayerStyle = eLayer.Style;
            eLayerStyle.PointColor = addLayerResults.ObjectStyle.PointColor;
            eLayerStyle.EnableOutline = false;
            eLayerStyle.Outline.Color = Color.White;
            eLayerStyle.Outline.Width = 1;

            // The cast requires ObjectStyle's point symbolizer to be a CharacterPointSymbolizer.
            // The new symbolizer copies its character and font family, but takes the layer's point
            // size and PointColor.
            var cps = (SMRendering.Symbolizer.CharacterPointSymbolizer)addLayerResults.ObjectStyle.PointSymbolizer;
            SMRendering.Symbolizer.CharacterPointSymbolizer cn = new SMRendering.Symbolizer.CharacterPointSymbolizer();
            cn.CharacterIndex = cps.CharacterIndex;
            cn.Font = new Font(cps.Font.FontFamily, eLayerStyle.PointSize, FontStyle.Regular);
            cn.Foreground = eLayerStyle.PointColor;
            cn.HaloEnabled = cps.HaloEnabled;
            // With the halo on, it is 1 wide and uses the point colour inverted and passed through
            // BlackWhite, which needs PointColor to be a SolidBrush. With it off, a 0.1 halo in
            // the point colour is used.
            cn.Halo = cn.HaloEnabled ? 1 : 0.1f;
            cn.HaloBrush = cn.HaloEnabled ? new SolidBrush(Functions.BlackWhite(Functions.InvertColor(((SolidBrush)eLayerStyle.PointColor).Color))) : eLayerStyle.PointColor;
            eLayerStyle.PointSymbolizer = cn;
            eLayer.LayerModified += new Layer.LayerModifiedHandler(layer_LayerModified);

            // The label layer shares the point layer's data source, reads the "name" column and
            // copies its SRIDs and any transform, so labels fall on the points.
            LabelLayer labelLayer = new LabelLayer(eLayer.LayerName + "_labels");
            labelLayer.DataSource = eLayer.DataSource;
            labelLayer.LabelColumn = "name";
            labelLayer.Style = new LabelStyle();
            if (addLayerResults.labelFont != null)
            {
                labelLayer.Style.Font = addLayerResults.labelFont;
                labelLayer.Style.ForeColor = addLayerResults.labelColor;
            }
            else
            {
                labelLayer.Style.ForeColor = Color.Black;
                labelLayer.Style.Font = new Font(new FontFamily("Trebuchet MS"), 12, FontStyle.Bold);
            }
            labelLayer.Style.HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Left;
            labelLayer.Style.VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Middle;
            labelLayer.Style.Offset = new PointF(5, 1);
            labelLayer.Style.Halo = new Pen(Color.White, 1);
            labelLayer.Style.CollisionDetection = true;
            // The negative buffer shrinks each label's collision box, so labels may sit slightly
            // closer before they count as overlapping.
            labelLayer.Style.CollisionBuffer = new SizeF(-2, -2);
            labelLayer.LabelFilter = SharpMap.Rendering.LabelCollisionDetection.ThoroughCollisionDetection;

            labelLayer.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            labelLayer.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            labelLayer.SRID = eLayer.SRID;
            labelLayer.TargetSRID = eLayer.TargetSRID;
            if (eLayer.CoordinateTransformation != null)
                labelLayer.CoordinateTransformation = eLayer.CoordinateTransformation;
            // Replaced further down once the layers are reordered, where labelVisible is also
            // required.
            labelLayer.Enabled = addLayerResults.labelCol != null && addLayerResults.labelCol.Trim().Length > 0 && addLayerResults.labelCol != "None";

            // Removing and reinserting puts the points directly under their labels: [base, points]
            // becomes [base], then [base, labels], then [base, points, labels]. Clearing
            // VisualizeDataTask marks the load as done.
            map.Layers.RemoveLayer(eLayer);
            eLayer.VisualizeDataTask = null;
            map.Layers.Add(labelLayer);
            map.Layers.Insert(map.Layers.Count - 1, eLayer);

            labelLayer.Enabled = addLayerResults.labelVisible && addLayerResults.labelCol != null && addLayerResults.labelCol.Trim().Length > 0 && addLayerResults.labelCol != "None";
            // Zooms only when allowed and fewer than three layers exist. A zoom under 10 is raised
            // to 100, then the view is widened by 10%, so a zoom of 50 becomes 55.
            if (GlobalVar.allowMapPositionChange && map.Layers.Count<3)
            {
                map.ZoomToBox(eLayer.Envelope);
                if (map.Zoom < 10)
                    map.Zoom = 100;
                map.Zoom = map.Zoom * 1.1;
            }
        }
    }
}
