/*
 * Hosts a SharpMap map box in a form tied to the Excel ribbon: the constructor takes the ribbon
 * and its Excel application, sets Web Mercator as the map projection, and adds a scale bar and a
 * disclaimer decoration. On mouse hover, the map layers are hit-tested under a small box around
 * the cursor. The first enabled ExcelLayer with hits gets a temporary "Selection" layer in
 * inverted colours, and in some cases the matching worksheet row is selected in Excel. Closing the
 * form usually only hides it and tells the ribbon to untoggle its map button. Helper overloads
 * build DotSpatial coordinate transformations from ESRI strings or ready-made projections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Reflection;

using BruTile;
using BruTile.Cache;
using BruTile.Web;

using SharpMap;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Decoration;
using SharpMap.Data;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using SharpMap.Utilities;

using DotSpatial.Projections;

using Excel = Microsoft.Office.Interop.Excel;

using GeoAPI.Geometries;

using ZenreVik.Helpers;
using ZenreVik.Forms;

namespace ZenreVik.Forms
{
    internal partial class MapForm : Form
    {
        #region Attributes

        private string _assemblyPath = "";
        /// <summary>
        /// Cursor position in form client coordinates, updated on each hover that finds layers on
        /// the map.
        /// </summary>
        private Point lastPoint;
        private const double tolerance = 5.0;
        private Excel.Application _xlApp;

        internal ProjectionInfo mapProjection;
        Tracer tracer = new Tracer();

        /// <summary>
        /// Compared as plain text in the hover handler ("Pan", "Polygon"). It starts as "Pan" to
        /// match the map box tool set in the constructor.
        /// </summary>
        string activeTool = "Pan";

        // Forms
        private TableInfoForm tableInfoForm = new TableInfoForm();

        /// <summary>
        /// Shared projection objects; mapProjection is assigned one of these by reference rather
        /// than a fresh instance.
        /// </summary>
        internal ProjectionInfo epsg4326 = ProjectionInfo.FromEpsgCode(4326);
        internal ProjectionInfo epsg28992 = ProjectionInfo.FromEpsgCode(28992);
        /// <summary>
        /// Built from EPSG 3857 like the next field, so both describe Web Mercator.
        /// </summary>
        internal ProjectionInfo epsg900913 = ProjectionInfo.FromEpsgCode(3857);
        internal ProjectionInfo epsg3857 = ProjectionInfo.FromEpsgCode(3857);

        private string activeRoutingType = "car";
        private string activeRoutingUnit = "minutes";

        private MouseButtons buttonClicked;
        private Coordinate newCenter { get; set; }
        private Coordinate prevCenter { get; set; }

        private double newZoom { get; set; }
        private double prevZoom { get; set; }

        private DistanceForm measureForm;

        internal ZenreVikRibbon ERibbon;

        // Controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.TextBox infoBox;
        private System.Windows.Forms.Button btnPan;
        private System.Windows.Forms.Button btnZoomIn;
        private System.Windows.Forms.Button btnZoomOut;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripMap;
        private System.Windows.Forms.ToolStripMenuItem viewAllLayersToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hideDistanceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem imageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pDFToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem previousViewtoolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem copyToClipboardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem modifySizeToolStripMenuItem;
        internal SharpMap.Forms.MapBox mapBox1;
        private System.Windows.Forms.ToolStripMenuItem modifyZoomToolStripMenuItem;
        private System.Windows.Forms.Button btnMeasure;
        private System.Windows.Forms.Button btnZoomInBox;

        #endregion

        #region Constructors

        /// <summary>
        /// Requires a non-null ribbon, because its Excel application is read straight away and the
        /// ribbon is called back when the form closes.
        /// </summary>
        internal MapForm(ZenreVikRibbon parent)
        {
            InitializeComponent();

            // Setup the form
            this.Text = "ZenreVik";
            ERibbon = parent;
            _xlApp = ERibbon._excelApplication;

            // mapProjection and epsg900913 now refer to the same object, so the datum assignment
            // below also changes epsg900913.
            mapProjection = epsg900913;
            // Gives the Web Mercator projection the WGS 1984 datum. Layers are reprojected against
            // this when hovering.
            mapProjection.GeographicInfo.Datum = KnownCoordinateSystems.Geographic.World.WGS1984.GeographicInfo.Datum;

            // Setup the mapbox
            mapBox1.ActiveTool = SharpMap.Forms.MapBox.Tools.Pan;
            // Both the map box and the form use the hand cursor built from the icon resource,
            // matching the default Pan tool.
            mapBox1.Cursor = new Cursor(ZenreVik.Properties.Resources.hand_ico_25.Handle);
            this.Cursor = this.mapBox1.Cursor;
            mapBox1.BackColor = Color.White;

            // Setup the scalebar
            Map map = mapBox1.Map;

            // Decorations added to map.Decorations are drawn over the map on every render.
            SharpMap.Rendering.Decoration.ScaleBar.ScaleBar scalebar = new SharpMap.Rendering.Decoration.ScaleBar.ScaleBar();

            // Sets the scale bar to two ticks and hides the verbal scale text, so only the bar
            // with its labels is drawn.
            scalebar.MapUnit = 1;
            scalebar.NumTicks = 2;
            scalebar.ShowVerbalScale = false;
            scalebar.BarColor1 = System.Drawing.Color.Black;
            map.Decorations.Add(scalebar);

            // Setup the disclaimer
            SharpMap.Rendering.Decoration.Disclaimer disclaimer = new Disclaimer();
            // Anchors the disclaimer in the bottom-left corner.
            disclaimer.Anchor = SharpMap.Rendering.Decoration.MapDecorationAnchor.LeftBottom;
            disclaimer.Font = new Font("Arial", 8, FontStyle.Italic);
            disclaimer.Text = "";
            // Alpha 128 of 255 gives a roughly half-transparent white band behind the disclaimer
            // text. With the border colour transparent, zero margin and zero width, no frame is
            // drawn.
            disclaimer.BackgroundColor = Color.FromArgb(128, Color.White);
            disclaimer.BorderColor = Color.Transparent;
            disclaimer.BorderMargin = new System.Drawing.Size(0, 0);
            disclaimer.BorderWidth = 0;
            disclaimer.Enabled = true;
            map.Decorations.Add(disclaimer);
            // Redraws so that both decorations appear without waiting for the first map
            // interaction.
            mapBox1.Refresh();
        }

        /// <summary>
        /// Only stores the path; nothing else in this form reads it.
        /// </summary>
        internal void LoadMapControl(string assemblyPath)
        {
            _assemblyPath = assemblyPath;
        }

        #endregion

        #region FormBase Implementation

        /// <summary>
        /// A close by the user or by code is turned into a hide, so the same instance and its
        /// layers survive and can be shown again. A close from Application.Exit or a Windows
        /// shutdown goes through.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Hide the form instead of closing it, unless the application or Windows is shutting down
            if (e.CloseReason != CloseReason.ApplicationExitCall &&
                e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
                Visible = false;
            }

            // Runs in both cases, so the ribbon's map button is switched off whether the form was
            // hidden or really closed.
            ERibbon.ToggleBtnMap(false);
        }

        #endregion

        #region Public Access

        /// <summary>
        /// Returns the live control, so callers can add layers or change the view directly.
        /// </summary>
        internal SharpMap.Forms.MapBox getMapBox()
        {
            return mapBox1;
        }

        internal void setMapSize(Size newSize)
        {
            mapBox1.Size = newSize;
        }

        /// <summary>
        /// Routes the map box's query-start event to the click handler. The subscription is made
        /// when the form loads, not in the constructor.
        /// </summary>
        private void MapUserControl_Load(object sender, EventArgs e)
        {
            // handle query event here
            mapBox1.MapQueryStarted += MapUserControl_MouseClick;
        }

        // Coordinate Transformation two pre defined epsg system
        internal CoordinateTransformation TransformCoordinates(string proj4From, string proj4To)
        {
            // Parse Projection
            ProjectionInfo projectionFrom = new ProjectionInfo();
            // Both strings are parsed with ParseEsriString, so they must be in the ESRI projection
            // text format that DotSpatial understands.
            ProjectionInfo projectionTo = new ProjectionInfo();
            projectionFrom.ParseEsriString(proj4From);
            projectionTo.ParseEsriString(proj4To);

            // The result only pairs source and target; no points are transformed here. Callers
            // such as the hover handler later read Source to reproject query boxes.
            return new CoordinateTransformation
            {
                Source = projectionFrom,
                Target = projectionTo
            };
        }

        // Coordiante Transformation a defined projection with a epsg system
        internal CoordinateTransformation TransformCoordinates(ProjectionInfo projectionFrom, string proj4To)
        {
            // Parse Projection
            ProjectionInfo projectionTo = new ProjectionInfo();
            // Only the target is parsed. The given source object is used as it is, by reference.
            projectionTo.ParseEsriString(proj4To);

            return new CoordinateTransformation
            {
                Source = projectionFrom,
                Target = projectionTo
            };
        }

        // Coordiante Transformation a epsg with a defined projection
        internal CoordinateTransformation TransformCoordinates(string proj4From, ProjectionInfo projectionTo)
        {
            // Parse Projection
            ProjectionInfo projectionFrom = new ProjectionInfo();
            // Mirror of the previous overload: the source is parsed from text and the target is
            // taken as given.
            projectionFrom.ParseEsriString(proj4From);

            return new CoordinateTransformation
            {
                Source = projectionFrom,
                Target = projectionTo
            };
        }

        // Coordiante Transformation with 2 predefined projections
        internal CoordinateTransformation TransformCoordinates(ProjectionInfo projectionFrom, ProjectionInfo projectionTo)
        {
            // No parsing; both projections are stored by reference in the new transformation.
            return new CoordinateTransformation
            {
                Source = projectionFrom,
                Target = projectionTo
            };
        }

        #endregion

        #region Map Mouse Events

        // Display layer information on mouse hover
        private void MapUserControl_MouseHover(object sender, EventArgs e)
        {
            // Every failure in this handler is logged only with its message. The hover then ends
            // without highlighting and without re-arming hover tracking.
            try
            {
                bool refreshMap = false;
                // The half-size of the hit box in pixels. With the cursor at (100,50), the corners
                // are (95,45) and (105,55), so a 10×10 pixel box is queried.
                int markerWidth = 5;
                int markerHeight = 5;

                // Positions come from the form's client area, not from the map box, and are then
                // used as map image coordinates.
                int mouseX = this.PointToClient(Cursor.Position).X;
                int mouseY = this.PointToClient(Cursor.Position).Y;

                Point markerPoint = this.PointToClient(Cursor.Position);

                // Set hand icon when selection was not free
                if (activeTool == "Pan")
                {
                    if (this.Cursor.Handle != ZenreVik.Properties.Resources.hand_ico_25.Handle ||
                        this.Cursor.Handle != ZenreVik.Properties.Resources.grab_icon_25.Handle)
                    {
                        mapBox1.Cursor = new Cursor(ZenreVik.Properties.Resources.hand_ico_25.Handle);
                        this.Cursor = this.mapBox1.Cursor;
                    }
                }

                // Polygon mode leaves the handler at once. This skips hit-testing and also the
                // hover re-arm at the end.
                if (activeTool == "Polygon")
                {
                    return;
                }

                if (mapBox1.Map.Layers.Count > 0)
                {
                    // Remove overlay on previous data
                    bool hasSelectionLayer = false;

                    // Records the position even when nothing is hit.
                    this.lastPoint = this.PointToClient(Cursor.Position);

                    Point point1 = new Point(mouseX - markerWidth,
                                             mouseY - markerHeight);

                    Point point2 = new Point(mouseX + markerWidth,
                                             mouseY + markerHeight);

                    // The pixel corners become world coordinates in the map's projection
                    // (mapProjection); each layer's query box is reprojected from these.
                    Coordinate c1 = mapBox1.Map.ImageToWorld(point1);
                    Coordinate c2 = mapBox1.Map.ImageToWorld(point2);

                    ExcelLayer overlayLayer = null;

                    // Check if the set found a intersected with previous set.
                    ILayer prevOverlayLayer = mapBox1.Map.GetLayerByName("Selection");

                    // Any earlier highlight is removed first, so at most one "Selection" layer is
                    // on the map after this hover. hasSelectionLayer records that one was removed,
                    // which later decides whether Excel is driven.
                    if (prevOverlayLayer != null)
                    {
                        // Determine if the map has already shown a layer, the remove and refresh the map
                        if (prevOverlayLayer is VectorLayer)
                        {
                            mapBox1.Map.Layers.RemoveLayer(prevOverlayLayer);
                            hasSelectionLayer = true;
                            refreshMap = true;
                        }
                        else if (prevOverlayLayer is ExcelLayer)
                        {
                            overlayLayer = prevOverlayLayer as ExcelLayer;
                            if (overlayLayer != null)
                            {
                                mapBox1.Map.Layers.RemoveLayer(overlayLayer);
                                hasSelectionLayer = true;
                                refreshMap = true;
                            }
                        }
                    }

                    // Hides the info box on every hover that reaches this point, whether or not a
                    // hit is found.
                    infoBox.Visible = false;

                    // Copy the layers before iterating
                    ILayer[] localLayerArray = new ILayer[mapBox1.Map.Layers.Count];

                    // Iterates over a snapshot because a new Selection layer may be added to
                    // Map.Layers inside the loop. Enumerating the live collection while it changes
                    // would throw.
                    mapBox1.Map.Layers.CopyTo(localLayerArray, 0);

                    // Request layer info
                    foreach (ILayer layer in localLayerArray)
                    {
                        // Exact type comparison: only layers whose runtime type is ExcelLayer
                        // itself are queried, not subclasses.
                        if (layer.GetType() == typeof(ExcelLayer))
                        {
                            ExcelLayer excelLayer = (ExcelLayer)layer;

                            if (excelLayer == null)
                            {
                                continue;
                            }

                            // Dont search in marker layer or disabled layers
                            if (excelLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase) || !excelLayer.Enabled)
                            {
                                continue;
                            }

                            // Convert pixel coorinates to world coordinates
                            double[] outEnvelopePoint = new[] { c1.X, c1.Y };
                            // ReprojectPoints overwrites the array in place, going from the map
                            // projection into the layer's source projection. The query box is then
                            // expressed in the same coordinates as the layer's data. The null
                            // argument means no Z values, and 0,1 means one point starting at
                            // index 0.
                            DotSpatial.Projections.Reproject.ReprojectPoints(outEnvelopePoint, null, mapProjection, excelLayer.CoordinateTransformation.Source, 0, 1);
                            // New variables keep c1 and c2 in map coordinates for the next layer.
                            Coordinate q1 = new Coordinate(outEnvelopePoint[0], outEnvelopePoint[1]);

                            outEnvelopePoint = new[] { c2.X, c2.Y };
                            DotSpatial.Projections.Reproject.ReprojectPoints(outEnvelopePoint, null, mapProjection, excelLayer.CoordinateTransformation.Source, 0, 1);
                            Coordinate q2 = new Coordinate(outEnvelopePoint[0], outEnvelopePoint[1]);

                            // The Envelope constructor takes the two reprojected corners in either
                            // order, so the box stays valid even if the reprojection swaps axis
                            // directions.
                            Envelope envelopeQuery = new GeoAPI.Geometries.Envelope(q1, q2);
                            SharpMap.Data.FeatureDataSet ds = new FeatureDataSet();

                            // Fills ds with one table of features whose geometry intersects the
                            // box. The check below treats an empty result as no hit.
                            excelLayer.DataSource.ExecuteIntersectionQuery(envelopeQuery, ds);

                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Don't highlight search results
                                if (!excelLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // The overlay is named "Selection" so the next hover can find
                                    // and remove it. The same name makes the loop skip it.
                                    overlayLayer = new ExcelLayer("Selection");

                                    // Replace with new search info
                                    overlayLayer.DataSource = new SharpMap.Data.Providers.FeatureProvider(ds.Tables[0]);
                                    // The overlay shares the source layer's Excel window, workbook
                                    // and transformation, so it draws in the same place as the
                                    // features it highlights.
                                    overlayLayer.ExcelWindow = excelLayer.ExcelWindow;
                                    overlayLayer.ExcelWorkBook = excelLayer.ExcelWorkBook;

                                    // Set layer settings
                                    VectorStyle sourceStyle = excelLayer.Style as VectorStyle;

                                    // XOR with 16777215 (0xFFFFFF) flips the red, green and blue
                                    // bits and keeps alpha. For example, opaque red 0xFFFF0000
                                    // becomes 0xFF00FFFF, opaque cyan. The foreground must be a
                                    // SolidBrush, or the cast throws into the outer catch.
                                    if (excelLayer.Style.PointSymbolizer != null && excelLayer.Style.PointSymbolizer is CharacterPointSymbolizer)
                                    {
                                        overlayLayer.Style.PointSymbolizer = sourceStyle.PointSymbolizer.Copy();
                                        ((CharacterPointSymbolizer)overlayLayer.Style.PointSymbolizer).Foreground = new SolidBrush(Color.FromArgb(((SolidBrush)((CharacterPointSymbolizer)overlayLayer.Style.PointSymbolizer).Foreground).Color.ToArgb() ^ 16777215));
                                    }
                                    else
                                    {
                                        // For the default vector style, the fill and point colour
                                        // must both be SolidBrushes for the casts to work; they
                                        // get the same colour inversion as above.
                                        overlayLayer.Style.PointSize = sourceStyle.PointSize;
                                        overlayLayer.Style.Fill = new SolidBrush(System.Drawing.Color.FromArgb(((SolidBrush)sourceStyle.Fill).Color.ToArgb() ^ 16777215));
                                        overlayLayer.Style.PointColor = new SolidBrush(System.Drawing.Color.FromArgb(((SolidBrush)sourceStyle.PointColor).Color.ToArgb() ^ 16777215));
                                    }

                                    overlayLayer.CoordinateTransformation = excelLayer.CoordinateTransformation;

                                    // Refresh with new ouline
                                    mapBox1.Map.Layers.Add(overlayLayer);

                                    // The worksheet row is selected only when an older highlight
                                    // was removed on this same hover. A hover that creates the
                                    // first highlight changes nothing in Excel.
                                    if (hasSelectionLayer)
                                    {
                                        try
                                        {
                                            Excel._Worksheet ws = excelLayer.ExcelWorkSheet;
                                            // The "Range" field of the first hit row is read as a
                                            // worksheet row number, and the whole of that row is
                                            // selected.
                                            Excel.Range excelRange = ws.Rows[Convert.ToInt32(ds.Tables[0].Rows[0]["Range"]), Type.Missing].EntireRow;
                                            ws.Activate();

                                            // The flag is set before Select, so anything that
                                            // reacts to the selection change already sees it as
                                            // true.
                                            ERibbon.MapSelectionClick = true;
                                            excelRange.Select();
                                        }
                                        catch (Exception xlEx)
                                        {
                                            // An Excel failure is logged under its own label and
                                            // does not undo the highlight that was already added.
                                            tracer.ErrorLog("MapUserControl_MouseHover FindSelection", xlEx.Message);
                                        }
                                        
                                    }

                                    // Redraws here only for non-search layers. For a "Search
                                    // Results" hit, the loop still stops, but no new overlay is
                                    // added or drawn.
                                    mapBox1.Refresh();
                                }


                                // Clearing refreshMap stops a second redraw below. The break makes
                                // the first layer with hits, in layer order, the only one
                                // considered.
                                refreshMap = false;
                                break;
                            }
                        }
                    }


                    // Refresh if not the set to the MarkerLayer
                    if (refreshMap)
                    {
                        // Reached only when an old highlight was removed and no layer got a hit.
                        // This redraw makes the removed highlight disappear.
                        mapBox1.Refresh();
                    }
                }

                // Re-arm hover tracking while the map has layers
                if (mapBox1.Map.Layers.Count > 0)
                {
                    // Skipped when the map has no layers, and never reached after the Polygon
                    // early return or an exception.
                    MouseInput.ResetMouseHover(mapBox1.Handle);
                }
            }
            catch (Exception mouseHoverEx)
            {
                // The label tells these errors apart from the Excel-selection errors logged inside
                // the loop.
                tracer.ErrorLog("MapUserControl_MouseHover", mouseHoverEx.Message);
            }
        }

        #endregion
    }
}
