/*
 * Mirrors the Excel cell selection onto the map and handles the ribbon's map export and
 * layer-loading commands. When the selection changes, the handler finds the Excel-backed layer for
 * the active workbook and sheet. It copies that layer's features for the visible selected rows
 * into a temporary "Selection" layer with inverted colours, then zooms the map to it. The
 * MapSelectionClick flag and the map box held by mapForm are the state these handlers share. The
 * ribbon handlers save the map image on a worker thread, copy it to the clipboard or printer, and
 * add shapefile, GPX or project layers to the map.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using BruTile.Web;
using Excel = Microsoft.Office.Interop.Excel;
using ZenreVik.Helpers;
using SharpMap;
using SharpMap.Styles;
using SharpMap.Layers;
using SharpMap.Forms;
using SharpMap.Rendering.Thematics;
using SharpMap.Data.Providers;
using SharpMap.Data;
using DotSpatial.Projections;
using System.IO.Compression;
using ZenreVik.Forms;

namespace ZenreVik
{
    public partial class ZenreVikRibbon
    {

        #region WorkSheetEvents

        /// <summary>
        /// Rebuilds the selection highlight on every Excel selection change. At most one
        /// "Selection" layer exists after each call, because the previous one is removed before a
        /// new one is added under the same name.
        /// </summary>
        private void _excelApplication_SheetSelectionChange(object Sh, Excel.Range Target)
        {
            if (!MapSelectionClick)
            {
                FeatureDataTable dt = new FeatureDataTable();
                FeatureDataRow dr;
                dt.Columns.Add("name", typeof(string));
                dt.Columns.Add("Range", typeof(Int32));
                dt.Columns.Add("RangeString", typeof(string));
                dt.Columns.Add("WorkBook", typeof(string));
                dt.Columns.Add("WorkSheet", typeof(Excel.Worksheet));
                // The layer list is copied before the old selection layer is removed, so the loop
                // below iterates this snapshot and not the live collection it later adds to.
                ILayer[] layers = new ILayer[mapForm.getMapBox().Map.Layers.Count];
                mapForm.getMapBox().Map.Layers.CopyTo(layers, 0);
                ILayer oldSelectionLayer;
                //Clear old Selection layers
                ExcelLayer lyr = null;
                // Only the layer named "Selection" is looked up, so only one old highlight is
                // removed per call, whether it is a plain VectorLayer or an ExcelLayer.
                oldSelectionLayer = mapForm.getMapBox().Map.GetLayerByName("Selection");
                if (oldSelectionLayer != null)
                {
                    if (oldSelectionLayer is VectorLayer)
                    {
                        mapForm.getMapBox().Map.Layers.RemoveLayer(oldSelectionLayer);
                    }
                    else if (oldSelectionLayer is ExcelLayer)
                    {
                        lyr = oldSelectionLayer as ExcelLayer;
                        if (lyr != null)
                        {
                            mapForm.getMapBox().Map.Layers.RemoveLayer(lyr);
                        }
                    }
                }

                // These ids are compared against the workbook and sheet ids stored on each
                // ExcelLayer, to find the layers built from the sheet where the selection
                // happened; the out flag is ignored.
                long WorkSheetID = ObjectIDGen.GetId(_excelApplication.ActiveSheet, out bool b);
                long WorkBookID = ObjectIDGen.GetId(_excelApplication.ActiveWorkbook, out b);
                long WindowID = ObjectIDGen.GetId(_excelApplication.ActiveWindow, out b);
                // Walks the layers from last to first. Because the table is shared and the loop
                // breaks at the first layer that yields rows, only that layer's features end up
                // highlighted.
                foreach (ILayer layer in layers.Reverse<ILayer>())
                {
                    // An exact type comparison, so subclasses of ExcelLayer are not matched here;
                    // the "Search Results" layer is excluded by name below.
                    if (layer.GetType() == typeof(ExcelLayer))
                    {
                        ExcelLayer l = (ExcelLayer)layer;
                        if (l != null && !l.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase))
                        {
                                if(l.ExcelWorkBookID == WorkBookID && l.ExcelWorkSheetID == WorkSheetID)
                            {
                                foreach (Excel.Range r in Target.Rows)
                                {
                                    // This stops once the row number passes the used range's last
                                    // row, so selecting whole columns does not walk every row of
                                    // the sheet.
                                    if (r.Row > _excelApplication.ActiveSheet.UsedRange.Row + _excelApplication.ActiveSheet.UsedRange.Rows.Count - 1)
                                        break;
                                    // Rows hidden by filtering or by hand are skipped, so only
                                    // rows the user can see are highlighted.
                                    Excel.Range C = r.EntireRow;
                                    if (C.Hidden == false)
                                    {
                                        FeatureProvider ti = (FeatureProvider)l.DataSource;
                                        if (ti != null && ti.Features != null && ti.Features.Rows.Count > 0)
                                        {
                                            // Find looks the row up by the table's primary key,
                                            // which must hold the sheet row number. For example,
                                            // selecting row 7 returns the feature keyed 7. Without
                                            // a primary key, DataTable.Find throws.
                                            FeatureDataRow feature = (FeatureDataRow)ti.Features.Rows.Find(C.Row);
                                            if (feature != null)
                                            {
                                                dr = dt.NewRow();
                                                dr.ItemArray = feature.ItemArray;
                                                dr.Geometry = feature.Geometry;
                                                dt.Rows.Add(dr);
                                            }
                                        }
                                    }
                                }

                                if (dt.Rows.Count > 0)
                                {
                                    // Given the fixed name "Selection" so that the next call finds
                                    // and removes it at the top of this handler.
                                    lyr = new ExcelLayer("Selection");
                                    lyr.DataSource = new FeatureProvider(dt);
                                    lyr.ExcelWindow = l.ExcelWindow;
                                    lyr.ExcelWorkBook = l.ExcelWorkBook;
                                    //Alter Color Selection here
                                    VectorStyle s = l.Style;
                                    // XOR with 0xffffff inverts the RGB channels and leaves alpha
                                    // alone. For example, opaque red 0xFFFF0000 becomes cyan
                                    // 0xFF00FFFF. The cast requires the
                                    // source layer's Fill and PointColor to be SolidBrush.
                                    lyr.Style.Fill = new SolidBrush(Color.FromArgb(((SolidBrush)s.Fill).Color.ToArgb() ^ 0xffffff));
                                    // Point symbols get the same RGB inversion as the fill, so
                                    // highlighted points contrast with the source layer's points
                                    // too.
                                    lyr.Style.PointColor = new SolidBrush(Color.FromArgb(((SolidBrush)s.PointColor).Color.ToArgb() ^ 0xffffff));

                                    if (l.CoordinateTransformation != null)
                                    {
                                        // Reprojects from the source layer's coordinate system to
                                        // the map's current projection, so the highlight lands on
                                        // the same spot as the source features.
                                        lyr.CoordinateTransformation = mapForm.TransformCoordinates(l.CoordinateTransformation.Source, mapProjection());
                                    }
                                    mapForm.getMapBox().Map.Layers.Add(lyr);
                                    mapForm.getMapBox().Map.ZoomToBox(lyr.Envelope);

                                    // Zoom is the visible map width in map units. A single
                                    // selected point has an empty envelope and would give zero
                                    // width, so it is raised to 500. Otherwise the width is
                                    // widened by 10%, e.g. 2000 becomes 2200, to leave a margin
                                    // around the selection.
                                    if (mapForm.getMapBox().Map.Zoom < 500)
                                    {
                                        mapForm.getMapBox().Map.Zoom = 500;
                                    }
                                    else
                                    {
                                        mapForm.getMapBox().Map.Zoom = mapForm.getMapBox().Map.Zoom * 1.1;
                                    }
                                    mapForm.getMapBox().Refresh();
                                    mapForm.getMapBox().RaiseZoomHandler();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            MapSelectionClick = false;
        }

        #endregion WorksheetEvents

        #region Control Events

        /// <summary>
        /// Renders the map at a multiple of its on-screen size and writes it to a file on a worker
        /// thread. The plain button keeps the factor 1; the 2x, 4x and 8x buttons are told apart by
        /// reference to the sender.
        /// </summary>
        internal void btnSaveImage_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {

                int exportFactor = 1;
                if (sender == this.btnSaveImage_2x)
                {
                    exportFactor = 2;

                }

                else if (sender == this.btnSaveImage_4x)
                {
                    exportFactor = 4;
                }

                else if (sender == this.btnSaveImage_8x)
                {
                    exportFactor = 8;
                }

                // Jpeg stays the format for any extension the switch does not list. For example,
                // "map.jpeg" is saved as JPEG, but through the plain Save call, because the
                // quality branch below matches only ".jpg".
                System.Drawing.Imaging.ImageFormat format = System.Drawing.Imaging.ImageFormat.Jpeg;
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Filter = "Images(*.jpg;*.png;*.gif;*.bmp)|*.jpg;*.png;*.gif;*.bmp|Bitmap Image (.bmp)|*.bmp|Gif Image (.gif)|*.gif|JPEG Image (.jpg)|*.jpg|Png Image (.png)|*.png";
                saveFileDialog1.RestoreDirectory = true;
                saveFileDialog1.FileName = "MapExport.jpg";

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    string ext = Path.GetExtension(saveFileDialog1.FileName).ToLower();
                    switch (ext)
                    {
                        case ".png":
                            format = System.Drawing.Imaging.ImageFormat.Png;
                            break;
                        case ".jpg":
                            format = System.Drawing.Imaging.ImageFormat.Jpeg;
                            break;
                        case ".bmp":
                            format = System.Drawing.Imaging.ImageFormat.Bmp;
                            break;
                        case ".gif":
                            format = System.Drawing.Imaging.ImageFormat.Gif;
                            break;
                    }

                    // The lambda captures the dialog, ext, format and exportFactor. The handler
                    // returns right away, and the file appears once rendering and saving finish.
                    Thread exportThread = new Thread(() =>
                    {
                        // A background thread does not keep the process alive, so closing Excel
                        // does not wait for an export still in progress.
                        Thread.CurrentThread.IsBackground = true;
                        Bitmap bitmap = MapFunctions.getLargeMap(mapForm.getMapBox(), exportFactor);
                        try
                        {
                            if (bitmap != null)
                            {
                                if (ext == ".jpg") {
                                    // Quality 100 is the highest setting the JPEG encoder accepts;
                                    // this branch is the only one that passes encoder parameters.
                                    long Quality = 100;
                                    EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Quality);
                                    ImageCodecInfo jpegCodec = ZenreVik.Helpers.Functions.GetEncoderInfo("image/jpeg");
                                    EncoderParameters encoderParams = new EncoderParameters(1);
                                    encoderParams.Param[0] = qualityParam;
                                    bitmap.Save(saveFileDialog1.FileName, jpegCodec, encoderParams);
                                }
                                else {
                                    bitmap.Save(saveFileDialog1.FileName, format);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // A failed Save is reported on the ribbon's thread; left unhandled on
                            // this thread it would end the host process.
                            tracer.Warn("btnSaveImage_Click", ex.Message);
                            // Post runs the notification on the synchronization context held in
                            // mUiContext, not on this worker thread.
                            mUiContext.Post(o => new Notification("Could not save the image " + saveFileDialog1.FileName + ".", "Map Error", 3000).Show(), null);
                        }
                        finally
                        {
                            if (bitmap != null)
                            {
                                // Runs after both a successful and a failed save, so the possibly
                                // very large bitmap (8x the map size in each direction) is
                                // released either way.
                                bitmap.Dispose();
                            }
                        }
                    });
                    exportThread.Start();
                }

            }

        }

        /// <summary>
        /// Switches the selection tool to the type of the clicked menu button. If the tool is
        /// active, it is first unchecked and clicked so the old type is turned off. The ribbon
        /// button then takes the chosen button's label and image and is clicked again with Checked
        /// true to start the new type. The sender must be a RibbonButton or the cast throws.
        /// </summary>
        internal void btnSelectionType_Change(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                if (btnSelectionType.Checked)
                {
                    btnSelectionType.Checked = false;
                    btnSelectionType_Click(sender, e);
                }


                RibbonButton r = (RibbonButton)sender;
                btnSelectionType.Label = r.Label;
                btnSelectionType.Image = r.Image;
                btnSelectionType.Checked = true;
                btnSelectionType_Click(sender, e);
            }
        }


        private void btnAddMapLayer_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = "ZenreVik Project, Shapefile, GPX(*.emp;*.shp;*.gpx)|*.emp;*.shp;*.gpx";
                openFileDialog1.RestoreDirectory = true;
                // Multiselect is off, so FileNames holds one entry and the loop below runs once.
                openFileDialog1.Multiselect = false;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    foreach (String file in openFileDialog1.FileNames)
                    {
                        string ext = Path.GetExtension(file).ToLower();
                        string FilePath = Path.GetFileNameWithoutExtension(file);
                        String layerName = FilePath;
                        // Makes the layer name unique by appending a counter that starts at 2. For
                        // example, with "roads" taken the name tries "roads2", then "roads3", and
                        // so on.
                        int i = 1;
                        while (mapForm.getMapBox().Map.Layers[layerName] != null)
                        {
                            i++;
                            layerName = FilePath + i;
                        }
                        switch (ext)
                        {
                            case ".shp":
                                try
                                {
                                    ShapeFile sf = new ShapeFile(file, true, true);
                                    VectorLayer v = new VectorLayer(layerName, sf);
                                    v.CoordinateTransformation = mapForm.TransformCoordinates(sf.CoordinateSystem, this.mapProjection());
                                    v.Style.Fill = new SolidBrush(Color.FromArgb(140,Color.Black));
                                    // Draws the shapefile's "name" column from the same data
                                    // source; the label layer shares the vector layer's SRID and
                                    // transformation so labels sit on the shapes.
                                    LabelLayer l = new LabelLayer(v.LayerName + "_labels");
                                    l.DataSource = v.DataSource;
                                    l.LabelColumn = "name";
                                    l.Style = new LabelStyle();
                                    l.Style.ForeColor = Color.Black;
                                    l.Style.Font = new Font(new FontFamily("Trebuchet MS"), 12f, FontStyle.Bold);
                                    l.Style.HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center;
                                    l.Style.VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Middle;
                                    l.Style.Offset = new PointF(1f, 1f);
                                    l.Style.Halo = new Pen(Color.White, 1f);
                                    l.Style.CollisionDetection = true;
                                    l.Style.CollisionBuffer = new SizeF(-2f, -2f);

                                    l.MultipartGeometryBehaviour = SharpMap.Layers.LabelLayer.MultipartGeometryBehaviourEnum.CommonCenter;
                                    l.LabelFilter = new SharpMap.Rendering.LabelCollisionDetection.LabelFilterMethod(SharpMap.Rendering.LabelCollisionDetection.ThoroughCollisionDetection);

                                    l.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                                    l.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                    l.SRID = v.SRID;
                                    l.TargetSRID = v.TargetSRID;
                                    if (v.CoordinateTransformation != null)
                                    {
                                        l.CoordinateTransformation = v.CoordinateTransformation;
                                    }
                                    // The label layer goes to the end of the collection, above
                                    // everything, while the shapes are inserted at index 0 and
                                    // drawn first; labels start disabled until turned on.
                                    l.Enabled = false;
                                    mapForm.getMapBox().Map.Layers.Add(l);
                                    mapForm.getMapBox().Map.Layers.Insert(0, v);
                                    l.Enabled = false;
                                }
                                catch
                                {
                                    using (Notification alert = new Notification("Could not open map " + FilePath + ". Please check if the map contains errors and uses the WGS84 projection", "Map Error", 3000))
                                    {
                                        alert.ShowDialog();
                                    }
                                }
                                break;
                            
                            case ".gpx":
                                try
                                {
                                    Gpx gpx = new Gpx(file);
                                    // GPX files are always treated as EPSG:4326 here, whatever the
                                    // file declares, before being transformed to the map
                                    // projection.
                                    gpx.CoordinateSystem = mapForm.epsg4326;
                                    VectorLayer v = new VectorLayer(layerName, gpx);
                                    v.CoordinateTransformation = mapForm.TransformCoordinates(gpx.CoordinateSystem, this.mapProjection());
                                    mapForm.getMapBox().Map.Layers.Insert(0, v);
                                }
                                catch
                                {
                                    using (Notification alert = new Notification("Could not open map " + FilePath + ". Please check if the map contains errors, uses the WGS84 projection and contains the GPX 1.1 schema.", "Map Error", 3000))
                                    {
                                        alert.ShowDialog();
                                    }
                                }
                                break;

                            case ".emp":
                                try
                                {
                                    // Declining returns from the whole handler, so the map form is
                                    // not shown or refreshed and the button state below stays as
                                    // it was.
                                    if (mapForm.getMapBox().Map.Layers.Count > 0 && MessageBox.Show("All map open layers will be closed before loading the project. Would you like to continue?", "Close Layers", MessageBoxButtons.YesNo) != DialogResult.Yes)
                                    {
                                        return;
                                    }
                                    // A path that begins with one backslash gets a second one. For
                                    // example, "\server\share\p.emp" is passed on as
                                    // "\\server\share\p.emp".
                                    if (file.StartsWith(@"\"))
                                    {
                                        loadProject(@"\" + file);
                                    }
                                    else
                                    {
                                        loadProject(file);
                                    }
                                }
                                catch
                                {
                                    using (Notification alert = new Notification("Could not open project " + FilePath + ".", "Map Error", 3000))
                                    {
                                        alert.ShowDialog();
                                    }
                                }
                                break;
                        }

                    }
                    if (!mapForm.Visible)
                    {
                        // The Excel main window handle becomes the owner of the map form, so the
                        // form is shown as owned by Excel's window.
                        mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
                    }
                    btnAddMap.Checked = true;
                    mapForm.getMapBox().Refresh();
                }
            }
        }

        /// <summary>
        /// GetMap renders the current view to a new image; the using block disposes that image
        /// after it is placed on the clipboard.
        /// </summary>
        internal void btnClipboard_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                using (Image bmp = mapForm.getMapBox().Map.GetMap())
                {
                    System.Windows.Forms.Clipboard.SetImage(bmp);
                }
            }
        }

        /// <summary>
        /// PrintPage never sets HasMorePages, so each print job produces exactly one page with the
        /// current map view.
        /// </summary>
        private void btnPrint_Click(object sender, RibbonControlEventArgs e)
        {
            if (isActivated())
            {
                System.Drawing.Printing.PrintDocument thisPrintDocument = new System.Drawing.Printing.PrintDocument();
                PrintDialog thisPrintDialog = new PrintDialog();
                thisPrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(PrintPage);
                thisPrintDialog.Document = thisPrintDocument;
                if (thisPrintDialog.ShowDialog() == DialogResult.OK)
                {
                    thisPrintDocument.Print();
                }
            }
        }

        private void PrintPage(object o, System.Drawing.Printing.PrintPageEventArgs e)
        {
            if (isActivated())
            {
                using (Image bmp = mapForm.getMapBox().Map.GetMap())
                {

                    // Print graphics default to hundredths of an inch, so this places the map's
                    // top-left corner one inch from the page's top and left edges.
                    System.Drawing.Point ulCorner = new System.Drawing.Point(100, 100);
                    e.Graphics.DrawImage(bmp, ulCorner);
                }
            }
        }


        #endregion

    }

}
