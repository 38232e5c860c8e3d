/*
 * Drives the map window, its toolbar, the Layers task pane, and selection between sheet and map
 * the way a user would. It clicks buttons, calls protected On… handlers by reflection to stand in
 * for mouse and click input, and answers dialogs through ModalWatch. Most tests build an AddIn,
 * add point layers with MapKit, and then check the SharpMap Map's zoom, center, envelope and layer
 * list against values worked out from pixel sizes and drag offsets. Listed returns the Layers
 * panel and also asserts that its items mirror the map's layers, so every call to it doubles as a
 * check. Rows reads back which sheet rows a layer's features came from.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GeoAPI.Geometries;
using SharpMap.Forms;
using SharpMap.Layers;
using Xunit;

namespace ZenreVik.Tests
{
    public class MapWindowTests
    {
        /// <summary>
        /// All tests reach the MapBox through the ribbon's map form.
        /// </summary>
        internal static MapBox Box(AddIn addIn) => addIn.Ribbon.mapForm.getMapBox();

        /// <summary>The ribbon's Layers pane lists every map layer, top first; Selection, label and watermark items hidden.</summary>
        internal static Controls.MapLayersControl Listed(AddIn addIn)
        {
            Controls.MapLayersControl panel = addIn.Ribbon.mapLayersControl;
            // Map.Layers runs from bottom to top, so the list is reversed to match a pane that
            // shows the top layer first. The layer named Selection, label layers and watermark
            // layers are expected to have hidden items; all other layers are expected to have
            // visible ones.
            Assert.Equal(Box(addIn).Map.Layers.AsEnumerable().Reverse().Select(l => l.LayerName + (l.LayerName == "Selection" || l is LabelLayer || l is WatermarkLayer ? " hidden" : "")),
                panel.flpLayers.Controls.OfType<Controls.MapLayerItemControl>().Select(i => i.Layer.LayerName + (i.Visible ? "" : " hidden")));
            return panel;
        }

        // What a user's mouse does on a control: the control's own On<What> handler.
        internal static void Mouse(Control c, string what, int x, int y, int clicks = 1)
        {
            // Selects the overload that takes MouseEventArgs, such as OnMouseDown, and invokes it
            // with the left button at control coordinates (x, y); the real cursor and OS input are
            // never involved.
            typeof(Control).GetMethod("On" + what, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(MouseEventArgs) }, null)
                .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, clicks, x, y, 0) });
        }

        static void Drag(Control c, int x1, int y1, int x2, int y2)
        {
            // Down, one move, then up: a single-step drag, which is enough for both pan and box
            // zoom to act on.
            Mouse(c, "MouseDown", x1, y1);
            Mouse(c, "MouseMove", x2, y2);
            Mouse(c, "MouseUp", x2, y2);
        }

        /// <summary>
        /// The toolbar button is looked up by control name among the MapBox's direct children, and
        /// the cast fails if that control is not a Button.
        /// </summary>
        static void Press(MapBox box, string button) => ((Button)box.Controls[button]).PerformClick();

        [Fact]
        public void J4_MapWindowToggles()
        {
            using (AddIn addIn = new AddIn())
            {
                addIn.Ribbon.btnAddMap.PerformClick();
                Forms.MapForm form = addIn.Ribbon.mapForm;
                Assert.True(form.Visible);
                Assert.True(addIn.Ribbon.btnAddMap.Checked);
                Assert.True(Box(addIn).Visible);

                form.Close();
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);
                Assert.False(addIn.Ribbon.btnAddMap.Checked);

                addIn.Ribbon.btnAddMap.PerformClick();
                Assert.Same(form, addIn.Ribbon.mapForm);
                Assert.True(form.Visible);
                addIn.Ribbon.btnAddMap.PerformClick();
                Assert.False(form.Visible);
            }
        }

        [Fact]
        public void J5_PanZoomAndViews()
        {
            using (AddIn addIn = new AddIn())
            {
                ExcelLayer points = MapKit.Points(addIn, "Points");
                MapBox box = Box(addIn);
                SharpMap.Map map = box.Map;
                // Fixes a known starting zoom; in SharpMap, Zoom is the map's width in world
                // units, so the ratios below can be derived from it.
                map.ZoomToBox(new Envelope(0, 1000, 0, 1000));
                box.Refresh();
                double zoom = map.Zoom;

                Press(box, "btnZoomIn");
                // Zoom in divides the world width by 1.5, and zoom out multiplies it back to the
                // starting value.
                Assert.Equal(zoom / 1.5, map.Zoom, 6);
                Press(box, "btnZoomOut");
                Assert.Equal(zoom, map.Zoom, 6);

                Press(box, "btnPan");
                Coordinate center = new Coordinate(map.Center.X, map.Center.Y);
                double pixel = map.PixelWidth;
                // The drag moves 100 px left and 50 px up. The view follows the content, so the
                // center moves +100 pixels in X and, because screen Y grows downward, −50 pixels
                // in world Y.
                Drag(box, 300, 300, 200, 250);
                Assert.Equal(center.X + 100 * pixel, map.Center.X, 6);
                Assert.Equal(center.Y - 50 * pixel, map.Center.Y, 6);

                Coordinate beforeBox = new Coordinate(map.Center.X, map.Center.Y);
                Press(box, "btnZoomInBox");
                Drag(box, 100, 100, 300, 200);
                // The box runs from x 100 to 300, which is 200 px, so the new width is the old
                // width × 200 / map width; for example, on an 800 px map the zoom becomes a
                // quarter of its old value.
                Assert.Equal(zoom / map.Size.Width * 200, map.Zoom, 6);

                ContextMenuStrip menu = box.ContextMenuStrip;
                // Previous view undoes only the box zoom: the zoom returns to its first value and
                // the center returns to where the pan left it.
                menu.Items["previousViewtoolStripMenuItem"].PerformClick();
                Assert.Equal(zoom, map.Zoom, 6);
                Assert.Equal(beforeBox, map.Center);

                // The view at this point does not cover the points, so View all layers has to
                // widen it to their envelope.
                Assert.False(map.Envelope.Contains(points.Envelope));
                menu.Items["viewAllLayersToolStripMenuItem"].PerformClick();
                Assert.True(map.Envelope.Contains(points.Envelope));
            }
        }

        [Fact]
        public void J6_MeasureShowsDistance()
        {
            using (AddIn addIn = new AddIn())
            {
                addIn.Ribbon.btnAddMap.PerformClick();
                MapBox box = Box(addIn);
                // An 8000-unit view makes each pixel long enough that the 300 px measurement is
                // shown in kilometres while the 50 px one stays in metres.
                box.Map.ZoomToBox(new Envelope(0, 8000, 0, 8000));
                box.Refresh();
                Press(box, "btnMeasure");
                // Measuring opens a DistanceForm owned by the map form; Single fails if there is
                // none or more than one.
                Forms.DistanceForm distance = Application.OpenForms.OfType<Forms.DistanceForm>().Single(f => f.Owner == addIn.Ribbon.mapForm);
                Control label = distance.Controls["lblDistance"];
                Assert.True(distance.Visible);
                // The reading starts at zero, formatted with the current culture's N2.
                Assert.Equal(0.ToString("N2") + " meter", label.Text);

                // Expected distance per pixel; for example, 8000 units across 800 px gives a
                // PixelWidth of 10, and this gives about 6.21.
                double pixel = box.Map.PixelWidth / 1.609347219;
                // The first press anchors the line, and moving 50 px to the right updates the live
                // reading.
                Mouse(box, "MouseDown", 100, 300);
                Mouse(box, "MouseMove", 150, 300);
                Assert.Equal((50 * pixel).ToString("N2") + " meter", label.Text);
                Mouse(box, "MouseDown", 400, 300);
                Mouse(box, "MouseDown", 400, 300, 2);
                Assert.Equal((300 * pixel / 1000).ToString("N2") + " kilometer", label.Text);
                distance.Close();
            }
        }

        [Fact]
        public void J7_LayersPanel()
        {
            using (AddIn addIn = new AddIn())
            {
                addIn.Window.Show();
                MapKit.FileDialog(MapKit.Data("cities.shp"));
                addIn.Ribbon.btnAddMapLayer.PerformClick();
                addIn.Ribbon.btnShowLayers.PerformClick();
                // Listed first checks the pane against the map; the item at index 1 is the one
                // expanded and then deleted.
                Control opened = Listed(addIn).flpLayers.Controls[1];
                ((Button)opened.Controls.Find("btnToggle", true).Last()).PerformClick();
                ((Button)opened.Controls.Find("btnDelete", true).Last()).PerformClick();
                // Deleting that single item leaves the map with no layers at all.
                Assert.Empty(Box(addIn).Map.Layers);

                ExcelLayer points = MapKit.Points(addIn, "Points");
                SharpMap.Map map = Box(addIn).Map;
                Microsoft.Office.Tools.CustomTaskPane pane = Globals.ThisAddIn.CustomTaskPanes.Single(p => p.Title == "Layers");
                Controls.MapLayersControl panel = addIn.Ribbon.mapLayersControl;
                Assert.True(pane.Visible);
                Assert.True(addIn.Ribbon.btnShowLayers.Checked);
                Assert.Same(panel, pane.Control.Controls[0]);
                // Only visible items count, so a layer with no visible item gives null instead of
                // throwing.
                Controls.MapLayerItemControl Item(ILayer layer) => panel.flpLayers.Controls.OfType<Controls.MapLayerItemControl>().SingleOrDefault(i => i.Visible && i.Layer == layer);
                // Find searches nested controls and takes the last match for the name.
                Control Find(ILayer layer, string name) => Item(layer).Controls.Find(name, true).Last();
                Assert.Equal("Points", Find(points, "lblName").Text);

                ((CheckBox)Find(points, "cbVisible")).Checked = false;
                Assert.False(points.Enabled);
                ((CheckBox)Find(points, "cbVisible")).Checked = true;
                Assert.True(points.Enabled);

                ExcelLayer second = MapKit.Points(addIn, "Second");
                Assert.NotNull(Item(second));
                // Rename answers are given in order: "Second" is already in use and is expected to
                // be refused with an Invalid name message, then "Cities" is accepted.
                Queue<string> names = new Queue<string>(new[] { "Second", "Cities" });
                using (ModalWatch watch = new ModalWatch(f =>
                {
                    TextBox box = f.Controls.OfType<TextBox>().SingleOrDefault();
                    // Only a prompt with one TextBox gets an answer; a plain message is just
                    // recorded and closed by the watch.
                    if (box != null) { box.Text = names.Dequeue(); ModalWatch.Click(f, "OK"); }
                }))
                {
                    Raise(Find(points, "lblName"), "OnClick");
                    Assert.Contains(watch.Seen, t => t.StartsWith("Invalid name"));
                }
                Assert.Equal("Cities", points.LayerName);
                Assert.Equal("Cities", Find(points, "lblName").Text);
                // The layer's label companion is renamed with it, to the new name plus "_labels".
                Assert.NotNull(map.Layers["Cities_labels"]);

                // points starts below second in Map.Layers. DragEventArgs takes screen
                // coordinates, so the drop lands 5 px inside second's item, converted to screen.
                Assert.True(map.Layers.IndexOf(points) < map.Layers.IndexOf(second));
                System.Drawing.Point drop = panel.flpLayers.PointToScreen(Item(second).Location + new System.Drawing.Size(5, 5));
                panel.flpLayers.GetType().GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(panel.flpLayers, new object[] { new DragEventArgs(new DataObject(Item(points)), 0, drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.Move) });
                Assert.True(map.Layers.IndexOf(points) > map.Layers.IndexOf(second));

                // A 10×10 view does not contain the points, so the extents button has to widen it.
                map.ZoomToBox(new Envelope(0, 10, 0, 10));
                ((Button)Find(points, "btnToggle")).PerformClick();
                Control content = Find(points, "ContentControlThematic");
                ((Button)content.Controls["btnZoomExtends"]).PerformClick();
                Assert.True(map.Envelope.Contains(points.Envelope));
                // The expected zoom is the larger of the layer's width and its height scaled to
                // the map's aspect, plus 10%; for example, a 100×50 layer on a 400×300 map gives
                // max(100, 66.7) × 1.1 = 110.
                Assert.Equal(System.Math.Max(points.Envelope.Width, points.Envelope.Height * map.Size.Width / map.Size.Height) * 1.1, map.Zoom, 6);

                ((Button)content.Controls["btnDelete"]).PerformClick();
                // Deleting removes the layer together with its labels and its panel item, while
                // the other layer's item stays.
                Assert.Null(map.Layers["Cities"]);
                Assert.Null(map.Layers["Cities_labels"]);
                Assert.Null(Item(points));
                Assert.NotNull(Item(second));

                // The ribbon button toggles the same pane off and back on.
                addIn.Ribbon.btnShowLayers.PerformClick();
                Assert.False(pane.Visible);
                addIn.Ribbon.btnShowLayers.PerformClick();
                Assert.True(pane.Visible);
            }
        }

        [Fact]
        public void J7_LegendValueEditRefusesText()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                addIn.Window.Show();
                ExcelLayer points = MapKit.Points(addIn);
                ExcelLayer ranged = MapKit.Theme<ExcelLayer>(addIn, points, "Range Colors", null, "Value");
                addIn.Ribbon.btnHeatMap.PerformClick();
                HeatMapLayer heat = (HeatMapLayer)Box(addIn).Map.Layers["Heatmap"];
                MapKit.Render(addIn).Dispose();
                addIn.Ribbon.btnShowLayers.PerformClick();
                // Pumps messages until the value buttons exist and the heat map has computed its
                // colour stops, because both appear only after rendering.
                AddIn.Pump(() => Listed(addIn).flpLayers.Controls.Find("btnValue", true).Length > 0 && heat.InflectionColors.Count > 0);
                // The range breaks and heat-map stops are copied first, so the check after the
                // edits can show that nothing changed.
                double[] breaks = ((SharpMap.Rendering.Thematics.RangeTheme)ranged.Theme).UniqueValues, stops = heat.InflectionColors.Keys.ToArray();
                foreach (ILayer layer in new ILayer[] { ranged, heat })
                {
                    Control item = Listed(addIn).flpLayers.Controls.OfType<Controls.MapLayerItemControl>().Single(i => i.Layer == layer);
                    ((Button)item.Controls.Find("btnToggle", true).Last()).PerformClick();
                    // Every value prompt receives "abc" and OK; each layer must then show the
                    // Modify thematic value refusal.
                    using (ModalWatch watch = new ModalWatch(f => { TextBox box = f.Controls.OfType<TextBox>().SingleOrDefault(); if (box != null) { box.Text = "abc"; ModalWatch.Click(f, "OK"); } }))
                    {
                        ((Button)item.Controls.Find("btnValue", true).Last()).PerformClick();
                        Assert.Contains(watch.Seen, t => t.StartsWith("Modify thematic value"));
                    }
                }
                // The non-numeric input changed neither the range breaks nor the heat-map stops.
                Assert.Equal(breaks, ((SharpMap.Rendering.Thematics.RangeTheme)ranged.Theme).UniqueValues);
                Assert.Equal(stops, heat.InflectionColors.Keys);
            }
        }

        /// <summary>
        /// Returns the sorted int values of the Range column from a layer's features, which the
        /// tests compare with sheet row numbers. It assumes an ExcelLayer backed by a
        /// FeatureProvider.
        /// </summary>
        static int[] Rows(ILayer layer) =>
            ((SharpMap.Data.Providers.FeatureProvider)((ExcelLayer)layer).DataSource).Features.Rows.Cast<System.Data.DataRow>().Select(r => (int)r["Range"]).OrderBy(r => r).ToArray();

        [Fact]
        public void J20_SelectionFollowsSheetAndMap()
        {
            using (AddIn addIn = new AddIn())
            {
                ExcelLayer points = MapKit.Points(addIn, "Points");
                MapBox box = Box(addIn);
                // Selecting sheet rows 2–3 should put exactly those rows' features into the
                // Selection layer.
                addIn.Sheet.Range["B2", "B3"].EntireRow.Select();
                Assert.Equal(new[] { 2, 3 }, Rows(box.Map.Layers["Selection"]));

                Forms.MapForm form = addIn.Ribbon.mapForm;
                // The form is shrunk, and messages are pumped until the MapBox has taken the
                // smaller size, so the centering below uses the final size.
                form.SetBounds(0, 0, 400, 300);
                AddIn.Pump(() => box.Width < 500);
                // Centering on the envelope's top-right corner puts the feature there under the
                // middle of the box, where the cursor is placed next.
                box.Map.Center = new Coordinate(points.Envelope.MaxX, points.Envelope.MaxY);
                box.Refresh();
                Cursor.Position = box.PointToScreen(new System.Drawing.Point(box.Width / 2, box.Height / 2));
                Raise(box, "OnMouseHover");
                Raise(box, "OnMouseHover");
                Assert.Equal(new[] { 5 }, Rows(box.Map.Layers["Selection"]));
                // Picking on the map also selects exactly sheet row 5 in Excel.
                Microsoft.Office.Interop.Excel.Range selected = addIn.Excel.Selection;
                Assert.Equal(5, selected.Row);
                Assert.Equal(1, selected.Rows.Count);
            }
        }

        [Fact]
        public void J20_SelectionBelowBlankTopRows()
        {
            // Two blank lines above the sample push the data down, so selected rows 6–7 must map
            // to features whose Range is 6 and 7.
            using (AddIn addIn = new AddIn("\n\n" + AddIn.Sample))
            {
                MapKit.Points(addIn, "Points");
                addIn.Sheet.Range["B6", "B7"].EntireRow.Select();
                Assert.Equal(new[] { 6, 7 }, Rows(Box(addIn).Map.Layers["Selection"]));
            }
        }

        [Fact]
        public void J21_WorkbookCloseRemovesItsLayers()
        {
            using (AddIn addIn = new AddIn())
            {
                ExcelLayer points = MapKit.Points(addIn, "Points");
                SharpMap.Map map = Box(addIn).Map;
                Microsoft.Office.Interop.Excel.Workbook first = addIn.Excel.ActiveWorkbook;
                // A uniquely named temporary CSV opens a second workbook, so the first is not the
                // last one open.
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zv" + System.Guid.NewGuid().ToString("N") + ".csv");
                System.IO.File.WriteAllText(path, AddIn.Sample);
                addIn.Excel.Workbooks.Open(path);

                using (ModalWatch watch = new ModalWatch())
                {
                    // The watch closes the Close Workbook prompt without answering, the close is
                    // refused, and the workbook's layer and task pane stay.
                    Assert.False(first.Close());
                    Assert.Contains(watch.Seen, t => t.StartsWith("Close Workbook"));
                }
                Assert.Same(points, map.Layers["Points"]);
                Assert.Contains(Globals.ThisAddIn.CustomTaskPanes, p => p.Window == first.Windows[1]);

                // Answering Yes lets the close go ahead, which removes that workbook's layers and
                // its pane.
                using (new ModalWatch(f => ModalWatch.Click(f, "Yes")))
                    Assert.True(first.Close());
                Assert.Null(map.Layers["Points"]);
                Assert.Null(map.Layers["Points_labels"]);
                Assert.DoesNotContain(Globals.ThisAddIn.CustomTaskPanes, p => p.Window == first.Windows[1]);

                ExcelLayer other = MapKit.Points(addIn, "Other");
                using (ModalWatch watch = new ModalWatch())
                {
                    // The remaining workbook closes without any prompt, and every ExcelLayer and
                    // task pane goes with it.
                    Assert.True(addIn.Excel.ActiveWorkbook.Close());
                    Assert.Empty(watch.Seen);
                }
                Assert.Empty(map.Layers.OfType<ExcelLayer>());
                Assert.Empty(Globals.ThisAddIn.CustomTaskPanes);
            }
        }

        /// <summary>
        /// Invokes a protected handler that takes plain EventArgs, such as OnClick or OnMouseHover,
        /// passing EventArgs.Empty.
        /// </summary>
        static void Raise(Control c, string handler) =>
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(System.EventArgs) }, null).Invoke(c, new object[] { System.EventArgs.Empty });
    }
}
