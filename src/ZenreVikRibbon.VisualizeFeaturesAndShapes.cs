/*
 * Turns the results of an add-layer request into layers on the map form's map box.
 * VisualizeFeatures puts in-memory geometries into one new vector layer. VisualizeShape walks the
 * chosen files and branches on their extension: shapefiles get a vector layer plus a label layer
 * that shares its data source, GPX files get a vector layer, and .emp files go to loadProject.
 * Both methods do nothing unless isActivated() is true, give each new layer a name no existing
 * layer uses, and finish by showing the map form under the Excel window, checking the ribbon's map
 * button and refreshing the map.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using DotSpatial.Projections;
using ZenreVik.Forms;
using GeoAPI.Geometries;
using Microsoft.Office.Tools.Ribbon;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering;
using SharpMap.Styles;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        /// <summary>
        /// Builds one vector layer from addLayerResults.features, styled from
        /// addLayerResults.ObjectStyle, and puts it at the front of the map's layer collection.
        /// </summary>
        private void VisualizeFeatures(AddLayerResults addLayerResults)
        {
            if (isActivated())
            {
                string layerName = addLayerResults.layerName;
                int counter = 1;
                // The layer collection's indexer gives null for a name that is not in use, so the
                // loop stops at the first free name.
                while (mapForm.getMapBox().Map.Layers[layerName] != null)
                {
                    counter++;
                    // The counter is appended to the original name, so "Roads" becomes "Roads2"
                    // and then "Roads3".
                    layerName = addLayerResults.layerName + counter.ToString();
                }
                try
                {
                    VectorLayer layer = new VectorLayer(layerName);
                    // The provider starts with an empty collection, and each geometry is wrapped
                    // into a feature row by the provider's own factory before it is added.
                    layer.DataSource = new FeatureProvider(new Collection<IGeometry>());
                    FeatureProvider provider = (FeatureProvider)layer.DataSource;
                    AdjustableArrowCap arrowCap;
                    foreach (IGeometry geometry in addLayerResults.features)
                    {
                        provider.Features.Add(provider.Factory.Create(geometry));
                    }
                    // Lines are drawn with a 5 by 5 arrowhead at their end point, which shows the
                    // direction of line features.
                    arrowCap = new AdjustableArrowCap(5f, 5f);
                    layer.Style.Line.CustomEndCap = arrowCap;
                    layer.Style.Fill = addLayerResults.ObjectStyle.Fill;
                    layer.Style.Outline.Color = addLayerResults.ObjectStyle.Outline.Color;
                    // Point symbols use the same fill as polygons and are drawn 14 units wide.
                    layer.Style.PointColor = addLayerResults.ObjectStyle.Fill;
                    layer.Style.PointSize = 14f;
                    mapForm.getMapBox().Map.Layers.Insert(0, layer);
                }
                catch
                {
                }
                // The map form is shown with the Excel main window as owner, using Excel's window
                // handle. It is only shown when it is not already visible.
                if (!mapForm.Visible)
                {
                    mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
                }
                btnAddMap.Checked = true;
                mapForm.getMapBox().Refresh();
            }
        }

        /// <summary>
        /// Adds one layer per selected file. Each file is handled in its own try block, so a file
        /// that fails to open shows a notification and the loop goes on with the next file.
        /// </summary>
        private void VisualizeShape(AddLayerResults addLayerResults)
        {
            if (isActivated())
            {
                foreach (string fileName in addLayerResults.shapeFiles.FileNames)
                {
                    string extension = Path.GetExtension(fileName).ToLower();
                    // The name used for the layer is the file name without its extension, cut to
                    // at most 100 characters. For example, a 130-character name keeps its first
                    // 100 characters.
                    string baseName = Path.GetFileNameWithoutExtension(fileName).Substring(0, Math.Min(100, Path.GetFileNameWithoutExtension(fileName).Length));
                    string layerName = baseName;
                    // The layer name from the dialog is only used when exactly one file was
                    // chosen. With several files, each layer is named after its own file.
                    if (addLayerResults.shapeFiles.FileNames.Length == 1)
                    {
                        layerName = addLayerResults.layerName;
                    }
                    int counter = 1;
                    while (mapForm.getMapBox().Map.Layers[layerName] != null)
                    {
                        counter++;
                        // On a clash, the numbered name is built from the file's base name. For
                        // example, a single file "a.shp" loaded with the chosen name "Roads",
                        // while "Roads" already exists, becomes "a2".
                        layerName = baseName + counter.ToString();
                    }
                    // Extensions other than .shp, .gpx and .emp match no case, and those files are
                    // skipped without a message.
                    switch (extension)
                    {
                        case ".shp":
                            try
                            {
                                ShapeFile shapeFile = new ShapeFile(fileName, true, true);
                                VectorLayer layer = new VectorLayer(layerName, shapeFile);
                                ProjectionInfo projection = shapeFile.CoordinateSystem;
                                if (projection != null)
                                {
                                    if (projection.Name != null)
                                    {
                                        // A projection read from the file whose name contains
                                        // "amersfoort" or "rd_new" (case-insensitive), and that
                                        // has no EPSG code (0), is replaced with the projection
                                        // for EPSG code 28992.
                                        if (projection.Name.ToLower().Contains("amersfoort") || projection.Name.ToLower().Contains("rd_new"))
                                        {
                                            if (projection.EpsgCode == 0)
                                            {
                                                projection = ProjectionInfo.FromEpsgCode(28992);
                                            }
                                        }
                                    }
                                    // The layer's SRID comes from the projection's authority code,
                                    // and its coordinates are transformed from the file's
                                    // projection into the map projection. When the shapefile has
                                    // no coordinate system, neither is set.
                                    layer.SRID = projection.AuthorityCode;
                                    layer.CoordinateTransformation = mapForm.TransformCoordinates(projection, mapProjection());
                                }
                                layer.Style.Fill = addLayerResults.ObjectStyle.Fill;
                                layer.Style.Outline.Color = addLayerResults.ObjectStyle.Outline.Color;
                                // The label layer reads from the same data source as the vector
                                // layer, takes its text from addLayerResults.labelCol, and copies
                                // the vector layer's SRIDs and transformation so that labels line
                                // up with the shapes.
                                LabelLayer labelLayer = new LabelLayer(layer.LayerName + "_labels");
                                labelLayer.DataSource = layer.DataSource;
                                labelLayer.LabelColumn = addLayerResults.labelCol;
                                labelLayer.Style = new LabelStyle();
                                labelLayer.Style.ForeColor = Color.Black;
                                labelLayer.Style.Font = new Font(new FontFamily("Trebuchet MS"), 12f, FontStyle.Bold);
                                labelLayer.Style.HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Center;
                                labelLayer.Style.VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Middle;
                                labelLayer.Style.Offset = new PointF(1f, 1f);
                                labelLayer.Style.Halo = new Pen(Color.White, 1f);
                                labelLayer.Style.CollisionDetection = true;
                                // Collision detection is on, and the negative buffer lets label
                                // boxes overlap by 2 units before they count as colliding.
                                labelLayer.Style.CollisionBuffer = new SizeF(-2f, -2f);
                                labelLayer.MultipartGeometryBehaviour = LabelLayer.MultipartGeometryBehaviourEnum.CommonCenter;
                                labelLayer.LabelFilter = LabelCollisionDetection.ThoroughCollisionDetection;
                                labelLayer.TextRenderingHint = TextRenderingHint.AntiAlias;
                                labelLayer.SmoothingMode = SmoothingMode.AntiAlias;
                                labelLayer.SRID = layer.SRID;
                                labelLayer.TargetSRID = layer.TargetSRID;
                                if (layer.CoordinateTransformation != null)
                                {
                                    labelLayer.CoordinateTransformation = layer.CoordinateTransformation;
                                }
                                // The label layer starts disabled, so labels stay hidden until
                                // something enables it.
                                labelLayer.Enabled = false;
                                // The label layer is appended at the end of the layer collection,
                                // while the vector layer is inserted at the front.
                                mapForm.getMapBox().Map.Layers.Add(labelLayer);
                                mapForm.getMapBox().Map.Layers.Insert(0, layer);
                                labelLayer.Enabled = false;
                                // The layer is recorded as the thematic layer only when the
                                // thematic type is not "Fixed Color" and only one file was loaded.
                                if (addLayerResults.thematicType != "Fixed Color" && addLayerResults.shapeFiles.FileNames.Count() == 1)
                                {
                                    addLayerResults.thematicLayer = layer;
                                }
                            }
                            catch
                            {
                                using (Notification notification = new Notification("Could not open map " + baseName + ". Please check if the map contains errors and uses the WGS84 projection or has a .prj file.", "Map Error", 3000))
                                {
                                    notification.ShowDialog();
                                }
                            }
                            break;
                        case ".gpx":
                            try
                            {
                                Gpx gpx = new Gpx(fileName);
                                // GPX data is always treated as being in mapForm.epsg4326, and it
                                // is transformed from there into the map projection.
                                gpx.CoordinateSystem = mapForm.epsg4326;
                                VectorLayer layer = new VectorLayer(layerName, gpx);
                                layer.CoordinateTransformation = mapForm.TransformCoordinates(gpx.CoordinateSystem, mapProjection());
                                mapForm.getMapBox().Map.Layers.Insert(0, layer);
                            }
                            catch
                            {
                                using (Notification notification = new Notification("Could not open map " + baseName + ". Please check if the map contains errors, uses the WGS84 projection and contains the GPX 1.1 schema.", "Map Error", 3000))
                                {
                                    notification.ShowDialog();
                                }
                            }
                            break;
                        case ".emp":
                            try
                            {
                                if (fileName.StartsWith("\\"))
                                {
                                    // A file name that starts with a backslash gets one more
                                    // backslash added in front before it is passed to loadProject.
                                    loadProject("\\" + fileName);
                                }
                                else
                                {
                                    loadProject(fileName);
                                }
                            }
                            catch
                            {
                                using (Notification notification = new Notification("Could not open project " + baseName + ".", "Map Error", 3000))
                                {
                                    notification.ShowDialog();
                                }
                            }
                            break;
                    }
                }
                // Runs once, after all files are processed, whether each file succeeded or failed.
                if (!mapForm.Visible)
                {
                    mapForm.Show(new ArbitraryWindow(new IntPtr(_excelApplication.Hwnd)));
                }
                btnAddMap.Checked = true;
                mapForm.getMapBox().Refresh();
            }
        }
    }
}
