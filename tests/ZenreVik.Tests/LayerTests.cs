/*
 * Adds layers to the map through the add-in's wizards and checks where their features land, how
 * they are styled, and how they change the rendered image. MapKit holds the shared steps. Wizard
 * and Thematic click through AddLayerForm inside User.Modal and then wait for the named layer with
 * WaitLayer. Rows pulls every feature from a provider. OnMap and Expected bring a feature and a
 * lon/lat pair into the map's projection, so they can be compared in map units. Several tests
 * render the map twice, with and without a layer, and compare pixels. Sheet rows are tied back to
 * Sample through each feature's "Range" column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using ZenreVik.Forms;
using Xunit;

namespace ZenreVik.Tests
{
    /// <summary>Shared steps of the layer and output tests: modal dialogs, the wizard's result, map checks.</summary>
    internal static class MapKit
    {
        /// <summary>
        /// Three directories up from the test binary, into the "data" folder, where cities.shp is
        /// read.
        /// </summary>
        internal static string Data(string file) => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "data", file));

        internal static string Temp(string ext) => Path.Combine(Path.GetTempPath(), "zv" + Guid.NewGuid().ToString("N") + ext);

        /// <summary>Runs act on the first shown form of type T (or matching when) once it is open.</summary>
        internal static void OnForm<T>(Action<T> act, Func<T, bool> when = null) where T : Form
        {
            Timer timer = new Timer { Interval = 50 };
            DateTime end = DateTime.Now.AddSeconds(15);
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (when == null || when(f)));
                if (form == null && DateTime.Now < end) return;
                timer.Stop();
                // The timer stops and disposes itself on the same tick, whether act runs or not.
                timer.Dispose();
                if (form != null) act(form);
            };
            timer.Start();
        }

        /// <summary>Answers the next Open/Save file dialog (under Mono a form of its own) with path.</summary>
        internal static void FileDialog(string path)
        {
            OnForm<Form>(f =>
            {
                // Fills the file-name combo box, the editable one that is not the directory combo.
                f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown && !(c.GetType().Name == "DirComboBox")).Text = path;
                // The dialog's title must be "Save As" or "Open", so other Mono forms are not
                // touched.
                f.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            }, f => f.GetType().FullName.Contains("CommonDialog") && (f.Text == "Save As" || f.Text == "Open"));
        }

        /// <summary>
        /// Calls the control's protected OnClick, as a real click would, without needing a visible
        /// or focused control.
        /// </summary>
        internal static void Press(Control c) => User.Call(c, "OnClick", EventArgs.Empty);

        /// <summary>Picks the entry shown as text in one of the wizard's combo or list boxes.</summary>
        internal static void Choose(Form form, string list, string text)
        {
            ListControl c = User.Get<ListControl>(form, list);
            // Matches by each item's ToString text. ComboBox and ListBox are told apart because
            // their Items collections have different types.
            IEnumerable<object> items = c is ComboBox ? ((ComboBox)c).Items.Cast<object>() : ((ListBox)c).Items.Cast<object>();
            int i = items.Select(x => x.ToString()).ToList().IndexOf(text);
            Assert.True(i > -1, text + " is not in " + list);
            // On a ListBox this adds to the current selection rather than replacing it.
            if (c is ListBox) ((ListBox)c).SetSelected(i, true); else c.SelectedIndex = i;
        }

        /// <summary>btnExcelData's wizard: the layer named, set run on each tab shown, then Next, until it finishes.</summary>
        internal static T Wizard<T>(AddIn addIn, string name, Action<AddLayerForm, string> set = null) where T : class, ILayer
        {
            User.Modal<AddLayerForm>(() => addIn.Ribbon.btnExcelData.PerformClick(), f =>
            {
                TabControl pages = User.Get<TabControl>(f, "wizardPages");
                for (int i = 0; i < 8 && f.Visible; i++)
                {
                    User.Get<TextBox>(f, "tbLayername").Text = name;
                    TabPage shown = pages.SelectedTab;
                    // Finds the name of the tab by reflection: the private instance field whose
                    // value is the shown TabPage, such as "tabCoordinates". That is the string set
                    // receives.
                    set?.Invoke(f, f.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).First(x => x.GetValue(f) == shown).Name);
                    // A location type button moves on by itself.
                    if (f.Visible && pages.SelectedTab == shown)
                        User.Get<Button>(f, "btnNext").PerformClick();
                }
            });
            // WaitLayer fails after 10 seconds if the layer never appears.
            return WaitLayer<T>(addIn, name);
        }

        /// <summary>The wizard on the sheet's guessed X and Y columns.</summary>
        internal static ExcelLayer Points(AddIn addIn, string name = "layer") => Wizard<ExcelLayer>(addIn, name);

        /// <summary>The wizard's shapefile option on cities.shp.</summary>
        internal static VectorLayer Shapefile(AddIn addIn) => Wizard<VectorLayer>(addIn, "cities", (f, tab) =>
        {
            // Opens the file only while the label still reads "None". Later rounds on the same tab
            // then do not ask for the shapefile again.
            if (tab == "tabLayerType" && User.Get<Label>(f, "lbtnShapeFile").Text == "None")
                User.OpenFile(() => Press(User.Get<CheckBox>(f, "rbLayerFromShape")), Data("cities.shp"));
        });

        /// <summary>btnThematic's wizard: first sets the opening tabs, then Next up to the thematic tab, its type, aggregation and columns, and Finish.</summary>
        internal static void Thematic(AddIn addIn, Action<AddLayerForm> first, string type, string aggregation, params string[] columns)
        {
            // first runs before any Next click, so it can choose the target layer on the opening
            // tab.
            User.Modal<AddLayerForm>(() => addIn.Ribbon.btnThematic.PerformClick(), f =>
            {
                first(f);
                TabControl pages = User.Get<TabControl>(f, "wizardPages");
                // Stops on the last tab, within at most four Next clicks.
                for (int i = 0; i < 4 && pages.SelectedIndex != pages.TabCount - 1; i++)
                    User.Get<Button>(f, "btnNext").PerformClick();
                Press(User.Get<FlowLayoutPanel>(f, "flpThematicType").Controls.OfType<CheckBox>().Single(t => t.Text == type));
                if (aggregation != null)
                    Choose(f, "cbAggregation", aggregation);
                foreach (string column in columns)
                    Choose(f, type.EndsWith("Chart") ? "lbThematicColumns" : "cbThematicColumn", column);
                User.Get<Button>(f, "btnNext").PerformClick();
                // The last Next must close the wizard; otherwise the test fails here.
                Assert.False(f.Visible, "the wizard did not finish");
            });
        }

        /// <summary>btnThematic's wizard on a layer already on the map.</summary>
        internal static T Theme<T>(AddIn addIn, ILayer layer, string type, string aggregation, params string[] columns) where T : class, ILayer
        {
            Thematic(addIn, f => { Press(User.Get<CheckBox>(f, "tbThematicLayerExisting")); Choose(f, "cbThematicLayer", layer.LayerName); }, type, aggregation, columns);
            // The themed layer is named "<layer> <type>", for example "layer Range Colors".
            T themed = WaitLayer<T>(addIn, layer.LayerName + " " + type);
            // No "<layer> 1" may exist. A copy of the source layer would get that name, so this
            // shows the existing layer was themed rather than re-added.
            Assert.Null(addIn.Ribbon.mapForm.getMapBox().Map.Layers[layer.LayerName + " 1"]);
            return themed;
        }

        internal static T WaitLayer<T>(AddIn addIn, string name) where T : class, ILayer
        {
            SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
            // The wait ends only when the layer has type T and, for an ExcelLayer, its
            // VisualizeDataTask is null. Features are read only after that work has finished.
            AddIn.Pump(() => map.Layers[name] is T && !(map.Layers[name] is ExcelLayer && ((ExcelLayer)map.Layers[name]).VisualizeDataTask != null), 10000);
            return (T)map.Layers[name];
        }

        internal static FeatureDataTable Rows(IProvider source)
        {
            FeatureDataSet ds = new FeatureDataSet();
            // Querying over the provider's full extents returns every feature. The result is taken
            // from the first table of the data set.
            source.ExecuteIntersectionQuery(source.GetExtents(), ds);
            return ds.Tables[0];
        }

        /// <summary>A geometry as it lies on the map (the layer's transformation applied).</summary>
        internal static IGeometry OnMap(ILayer layer, IGeometry g)
        {
            var t = ((Layer)layer).CoordinateTransformation;
            // A layer with no CoordinateTransformation already lies in map coordinates, so its
            // geometry is returned unchanged.
            return t == null ? g : GeometryTransform.TransformGeometry(g, t.Source, t.Target, null);
        }

        /// <summary>lon/lat in the map's projection.</summary>
        internal static Coordinate Expected(AddIn addIn, double lon, double lat, ProjectionInfo to = null)
        {
            double[] xy = { lon, lat };
            // Reprojects the single point in place, from EPSG:4326 lon/lat to the target. With
            // addIn null, the target must be passed in to.
            Reproject.ReprojectPoints(xy, null, ProjectionInfo.FromEpsgCode(4326), to ?? addIn.Ribbon.mapForm.mapProjection, 0, 1);
            return new Coordinate(xy[0], xy[1]);
        }

        /// <summary>
        /// The caller owns the returned bitmap and must dispose it.
        /// </summary>
        internal static Bitmap Render(AddIn addIn) => (Bitmap)addIn.Ribbon.mapForm.getMapBox().Map.GetMap();

        /// <summary>
        /// Uses the invariant culture, so "4.8852" parses the same on any machine.
        /// </summary>
        internal static double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        internal static string S(double d) => d.ToString(CultureInfo.InvariantCulture);
    }

    public class LayerTests
    {
        /// <summary>
        /// AddIn.Sample's data rows, split into cells. Index i is sheet row i + 2, which is why a
        /// feature's "Range" minus 2 finds its row.
        /// </summary>
        static readonly string[][] Sample = AddIn.Sample.Trim().Split('\n').Skip(1).Select(l => l.Split(',')).ToArray();

        [Theory]
        [InlineData("LatLong (WGS84)", 20)]
        [InlineData("Netherlands National System (RD)", 20)]
        [InlineData("LatLong (WGS84)", 10)]
        public void J9_ExcelRowsByXY_LandWhereTheyBelong(string projection, int serviceCode)
        {
            string csv = AddIn.Sample;
            // For RD, each "X,Y" text in the CSV is replaced by RD coordinates rounded to whole
            // metres. The first row's "4.8852,52.3600" becomes its EPSG:28992 pair.
            if (projection.Contains("RD"))
                foreach (string[] row in Sample)
                {
                    Coordinate rd = MapKit.Expected(null, MapKit.D(row[6]), MapKit.D(row[7]), ProjectionInfo.FromEpsgCode(28992));
                    csv = csv.Replace(row[6] + "," + row[7], MapKit.S(Math.Round(rd.X)) + "," + MapKit.S(Math.Round(rd.Y)));
                }
            using (AddIn addIn = new AddIn(csv, serviceCode))
            {
                ExcelLayer layer = MapKit.Wizard<ExcelLayer>(addIn, "points", (f, tab) => { if (tab == "tabCoordinates") MapKit.Choose(f, "cbColumnProjection", projection); });
                FeatureDataTable rows = MapKit.Rows(layer.DataSource);
                Assert.Equal(4, rows.Rows.Count);
                foreach (FeatureDataRow row in rows.Rows)
                {
                    string[] cells = Sample[(int)row["Range"] - 2];
                    Coordinate want = MapKit.Expected(addIn, MapKit.D(cells[6]), MapKit.D(cells[7]));
                    Coordinate got = MapKit.OnMap(layer, row.Geometry).Coordinate;
                    // Each feature must land within 5 map units of its row's lon/lat, reprojected
                    // into the map.
                    Assert.True(want.Distance(got) < 5, cells[0] + ": " + got + " instead of " + want);
                }
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                // With labels off, only the point symbols differ between the two renders.
                map.Layers["points_labels"].Enabled = false;
                using (Bitmap shown = (Bitmap)map.GetMap())
                {
                    layer.Enabled = false;
                    using (Bitmap hidden = (Bitmap)map.GetMap())
                        foreach (FeatureDataRow row in rows.Rows)
                        {
                            System.Drawing.Point p = System.Drawing.Point.Round(map.WorldToImage(MapKit.OnMap(layer, row.Geometry).Coordinate));
                            // Scans a 9×9 square around each point. i % 9 - 4 and i / 9 - 4 run
                            // from -4 to 4, so i = 0 is offset (-4, -4) and i = 80 is (4, 4). At
                            // least one pixel must change when the layer is hidden.
                            Assert.Contains(Enumerable.Range(0, 81), i => hidden.GetPixel(p.X + i % 9 - 4, p.Y + i / 9 - 4) != shown.GetPixel(p.X + i % 9 - 4, p.Y + i / 9 - 4));
                        }
                }
            }
        }

        [Fact]
        public void J9_PickFromEmptyColumnA_PlacesThePointsOfTheLastColumns()
        {
            // Column A is empty, with Name, X and Y in B to D, and the coordinates in rounded RD
            // metres.
            string csv = ",Name,X,Y\n";
            foreach (string[] row in Sample)
            {
                Coordinate rd = MapKit.Expected(null, MapKit.D(row[6]), MapKit.D(row[7]), ProjectionInfo.FromEpsgCode(28992));
                csv += "," + row[0] + "," + MapKit.S(Math.Round(rd.X)) + "," + MapKit.S(Math.Round(rd.Y)) + "\n";
            }
            using (AddIn addIn = new AddIn(csv))
            {
                // Selects the header and four data rows, including the empty column A.
                addIn.Sheet.Range["A1:D5"].Select();
                ExcelLayer layer = MapKit.Wizard<ExcelLayer>(addIn, "points", (f, tab) =>
                {
                    if (tab != "tabCoordinates") return;
                    // On the coordinates tab, the wizard must already show column Y and the RD
                    // projection, before anything is chosen.
                    Assert.Equal("Y", User.Get<ComboBox>(f, "cbColumnY").Text);
                    Assert.Equal("Netherlands National System (RD)", User.Get<ComboBox>(f, "cbColumnProjection").Text);
                });
                Assert.Equal(4, MapKit.Rows(layer.DataSource).Rows.Count);
            }
        }

        [Fact]
        public void WizardFrameLiesOnTheFormEdge()
        {
            using (AddIn addIn = new AddIn())
                User.Modal<AddLayerForm>(() => addIn.Ribbon.btnExcelData.PerformClick(), f =>
                {
                    using (Bitmap b = new Bitmap(f.Width, f.Height))
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        // A repaint of a small strip of the form's own surface, left of the pages.
                        User.Call(f, "OnPaint", new PaintEventArgs(g, new Rectangle(2, 100, 2, 50)));
                        // After the paint, the leftmost column at y = 120 is black and the pixel
                        // at x = 2 is not. So the black edge lies on x = 0 alone.
                        Assert.Equal(Color.Black.ToArgb(), b.GetPixel(0, 120).ToArgb());
                        Assert.NotEqual(Color.Black.ToArgb(), b.GetPixel(2, 120).ToArgb());
                    }
                });
        }

        [Theory]
        [InlineData("LatLong (WGS84)")]
        [InlineData("Netherlands National System (RD)")]
        public void J10_WktColumn_GivesTheGeometries(string projection)
        {
            // A closed four-point ring, one point and a two-point line, all as lon/lat pairs.
            double[][] shapes = { new[] { 4.86, 52.35, 4.87, 52.36, 4.88, 52.35, 4.86, 52.35 }, new[] { 5.1214, 52.0907 }, new[] { 4.9, 52.3, 5.1, 52.1 } };
            Func<double[], string> wkt = c => string.Join(", ", Enumerable.Range(0, c.Length / 2).Select(i =>
            {
                // In the RD case, each pair is reprojected into EPSG:28992 before it is written as
                // WKT.
                Coordinate p = projection.Contains("RD") ? MapKit.Expected(null, c[2 * i], c[2 * i + 1], ProjectionInfo.FromEpsgCode(28992)) : new Coordinate(c[2 * i], c[2 * i + 1]);
                return MapKit.S(p.X) + " " + MapKit.S(p.Y);
            }));
            // The polygon and linestring are quoted because their WKT contains commas. The point's
            // single pair has none.
            string csv = "Name,Shape\nPark,\"POLYGON ((" + wkt(shapes[0]) + "))\"\nDom,POINT (" + wkt(shapes[1]) + ")\nRoad,\"LINESTRING (" + wkt(shapes[2]) + ")\"\n";
            using (AddIn addIn = new AddIn(csv, 43))
            {
                ExcelLayer layer = MapKit.Wizard<ExcelLayer>(addIn, "shapes", (f, tab) =>
                {
                    if (tab == "tabType")
                        MapKit.Press(User.Get<CheckBox>(f, "rdbtnWKT"));
                    else if (tab == "tabCoordinates")
                    {
                        MapKit.Choose(f, "cbColumnX", "Shape");
                        MapKit.Choose(f, "cbColumnProjection", projection);
                    }
                });
                // Sorting by Range puts the features back in sheet order: polygon, point, line.
                FeatureDataRow[] rows = MapKit.Rows(layer.DataSource).Rows.Cast<FeatureDataRow>().OrderBy(r => (int)r["Range"]).ToArray();
                Assert.Equal(new[] { "Polygon", "Point", "LineString" }, rows.Select(r => r.Geometry.GeometryType));
                for (int i = 0; i < 3; i++)
                {
                    IGeometry onMap = MapKit.OnMap(layer, rows[i].Geometry);
                    Coordinate first = MapKit.Expected(addIn, shapes[i][0], shapes[i][1]);
                    Assert.True(first.Distance(onMap.Coordinates[0]) < 5, rows[i].Geometry.GeometryType + " at " + onMap.Coordinates[0]);
                    // The vertex count must match the input, for example 8 numbers / 2 = 4 for the
                    // closed ring.
                    Assert.Equal(shapes[i].Length / 2, onMap.NumPoints);
                }
            }
        }

        static string Pick(AddIn addIn, string label)
        {
            // Selects the gallery item by its label. The return value is the text of the map's
            // last Disclaimer decoration, which is the credit line.
            addIn.Ribbon.btnBaseMap.PerformSelect(addIn.Ribbon.btnBaseMap.Items.First(i => i.Label == label));
            return addIn.Ribbon.mapForm.getMapBox().Map.Decorations.OfType<SharpMap.Rendering.Decoration.Disclaimer>().Last().Text;
        }

        static Color Mostly(AddIn addIn)
        {
            using (Bitmap map = MapKit.Render(addIn))
                return Enumerable.Range(0, 400).Select(i => map.GetPixel(map.Width * (i % 20) / 20, map.Height * (i / 20) / 20)).GroupBy(c => c.ToArgb()).OrderByDescending(g => g.Count()).First().First();
        }

        [Fact]
        public void J8_BaseMapsAndOverlays_ChangeBackgroundAndCredits()
        {
            string year = DateTime.Now.Year.ToString();
            using (AddIn addIn = new AddIn(serviceCode: 42))
            {
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                map.ZoomToBox(new Envelope(358297, 819431, 6569869, 7089956));
                Assert.Equal("© Here " + year, Pick(addIn, "Roads Night"));
                Assert.Equal("Roads Night", map.BackgroundLayer.Last().LayerName);
                Assert.Equal(Color.FromArgb(40, 45, 60).ToArgb(), Mostly(addIn).ToArgb());
                Assert.Equal("© Here " + year, Pick(addIn, "Aerial"));
                Assert.Equal(Color.FromArgb(104, 122, 88).ToArgb(), Mostly(addIn).ToArgb());
                Assert.Equal("© OSM  " + year, Pick(addIn, "OpenStreetMap (OSM)"));
                Assert.Equal("OpenStreetMap (OSM)", map.BackgroundLayer.Last().LayerName);
                Assert.Equal("© PDOK  " + year, Pick(addIn, "PDOK BRT Grijs"));
                Assert.Equal(3857, map.SRID);
                Assert.Equal(Color.FromArgb(222, 222, 222).ToArgb(), Mostly(addIn).ToArgb());
                // Picking "Traffic" once turns the Traffic layer on and adds its credit. Picking
                // it again turns it off and drops the credit.
                Assert.Equal("© PDOK  " + year + ", © Here Traffic" + year, Pick(addIn, "Traffic"));
                Assert.True(map.Layers["Traffic"].Enabled);
                Assert.Equal("© PDOK  " + year, Pick(addIn, "Traffic"));
                Assert.False(map.Layers["Traffic"].Enabled);
                Pick(addIn, "Kadaster DKK");
                Assert.NotNull(map.Layers["Kadaster DKK"]);
                // "Blank" leaves no background layer and no credit text, so the render is mostly
                // white.
                Assert.Equal("", Pick(addIn, "Blank"));
                Assert.Empty(map.BackgroundLayer);
                Assert.Equal(Color.White.ToArgb(), Mostly(addIn).ToArgb());
            }
            using (AddIn addIn = new AddIn(serviceCode: 10))
            {
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                // At service code 10 the map starts in EPSG:28992 and keeps it for the PDOK base
                // maps.
                Assert.Equal(28992, map.SRID);
                Assert.Equal("© PDOK  " + year, Pick(addIn, "PDOK BRT"));
                Assert.Equal("PDOK BRT", map.BackgroundLayer.Single().LayerName);
                map.ZoomToBox(new Envelope(0, 300000, 300000, 620000));
                Assert.Same(addIn.Ribbon.mapForm.epsg28992, addIn.Ribbon.mapForm.mapProjection);
                Assert.Equal("© PDOK  " + year, Pick(addIn, "PDOK Luchtfoto"));
                Assert.Equal(Color.FromArgb(104, 122, 88).ToArgb(), Mostly(addIn).ToArgb());
                Assert.Equal(28992, map.SRID);
            }
        }

        [Fact]
        public void J12_ExcelColumnJoinedToShapefile_GivesMatchedShapes()
        {
            // Row 3's "utrecht " differs from a capitalised name in case and has a trailing space.
            // It must still be matched, while row 4 (Groningen) gets no shape.
            using (AddIn addIn = new AddIn("Name,City\nA,Amsterdam\nB,utrecht \nC,Groningen\n", 40))
            {
                MapKit.Shapefile(addIn);
                ExcelLayer joined = MapKit.Wizard<ExcelLayer>(addIn, "joined", (f, tab) =>
                {
                    if (tab == "tabType")
                        MapKit.Press(User.Get<CheckBox>(f, "rdbtnColumn"));
                    else if (tab == "tabColumn")
                    {
                        MapKit.Choose(f, "cbDataColumn", "City");
                        MapKit.Choose(f, "cbShapeTable", "cities");
                        MapKit.Choose(f, "cbShapeColumn", "NAME");
                    }
                });
                FeatureDataRow[] rows = MapKit.Rows(joined.DataSource).Rows.Cast<FeatureDataRow>().OrderBy(r => (int)r["Range"]).ToArray();
                Assert.Equal(new[] { 2, 3 }, rows.Select(r => (int)r["Range"]));
                Assert.All(rows, r => Assert.EndsWith("Polygon", r.Geometry.GeometryType));
                // The matched shapes' centroids must lie within 1000 map units of the expected
                // city points.
                Assert.True(MapKit.Expected(addIn, 4.8852, 52.36).Distance(MapKit.OnMap(joined, rows[0].Geometry).Centroid.Coordinate) < 1000);
                Assert.True(MapKit.Expected(addIn, 5.1214, 52.0907).Distance(MapKit.OnMap(joined, rows[1].Geometry).Centroid.Coordinate) < 1000);
            }
        }

        [Theory]
        [InlineData(".shp")]
        [InlineData(".gpx")]
        public void J13_MapFileViaAddMapLayer_GivesVectorLayer(string ext)
        {
            string file = MapKit.Data("cities.shp");
            if (ext == ".gpx")
            {
                file = MapKit.Temp(".gpx");
                // Two waypoints and a one-segment track make three features, the same count the
                // shapefile test expects.
                File.WriteAllText(file, "<gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><wpt lat=\"52.36\" lon=\"4.8852\"><name>Rijksmuseum</name></wpt><wpt lat=\"52.0907\" lon=\"5.1214\"><name>Dom</name></wpt>" +
                    "<trk><name>A2</name><trkseg><trkpt lat=\"52.36\" lon=\"4.8852\"/><trkpt lat=\"52.0907\" lon=\"5.1214\"/></trkseg></trk></gpx>");
            }
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                // The answer is armed first, because PerformClick blocks in the file dialog until
                // it is answered.
                MapKit.FileDialog(file);
                addIn.Ribbon.btnAddMapLayer.PerformClick();
                // The layer takes the file's name without its extension.
                VectorLayer layer = MapKit.WaitLayer<VectorLayer>(addIn, Path.GetFileNameWithoutExtension(file));
                FeatureDataTable rows = MapKit.Rows(layer.DataSource);
                Assert.Equal(3, rows.Rows.Count);
                IGeometry first = MapKit.OnMap(layer, ((FeatureDataRow)rows.Rows[0]).Geometry);
                Assert.True(MapKit.Expected(addIn, 4.8852, 52.36).Distance(first.Centroid.Coordinate) < 1000, first.ToString());
                Assert.True(addIn.Ribbon.mapForm.Visible);

                addIn.Ribbon.btnShowLayers.PerformClick();
                Controls.MapLayersControl panel = MapWindowTests.Listed(addIn);
                if (ext == ".shp")
                {
                    SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                    LabelLayer labels = (LabelLayer)map.Layers["cities_labels"];
                    map.ZoomToBox(layer.Envelope);
                    ComboBox column = (ComboBox)panel.flpLayers.Controls[1].Controls.Find("cbLabelColumn", true).Single();
                    int y = (int)map.WorldToImage(first.Centroid.Coordinate).Y;
                    using (Bitmap plain = MapKit.Render(addIn))
                    {
                        // Choosing POP in the layer's label-column box must turn on
                        // "cities_labels" with that column. Some pixel on the first feature's
                        // image row must then differ from the plain render.
                        column.SelectedIndex = column.FindStringExact("POP");
                        Assert.True(labels.Enabled && labels.LabelColumn == "POP", labels.LabelColumn);
                        using (Bitmap labelled = MapKit.Render(addIn))
                            Assert.Contains(Enumerable.Range(0, plain.Width), x => plain.GetPixel(x, y) != labelled.GetPixel(x, y));
                    }
                }
            }
        }

        [Fact]
        public void J13_AddMapLayerDialogListsShapefiles()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                string[] listed = null;
                User.Modal<Form>(() => addIn.Ribbon.btnAddMapLayer.PerformClick(), f =>
                {
                    // Typing a directory into the file-name box and pressing Open moves the dialog
                    // into that directory rather than choosing a file.
                    f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType().Name != "DirComboBox").Text = Path.GetDirectoryName(MapKit.Data("cities.shp"));
                    f.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                    ListView files = f.Controls.OfType<ListView>().Single();
                    // The listing fills in afterwards, so the test waits up to 5 seconds for
                    // items.
                    AddIn.Pump(() => files.Items.Count > 0, 5000);
                    listed = files.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                }, f => f.GetType().FullName.Contains("CommonDialog"));
                Assert.Contains("cities.shp", listed);
            }
        }

        static float Size(SharpMap.Styles.IStyle style)
        {
            var v = (SharpMap.Styles.VectorStyle)style;
            // A style with a Symbol is sized by the symbol's height; otherwise by PointSize.
            return v.Symbol != null ? v.Symbol.Height : v.PointSize;
        }

        [Fact]
        public void J14_ThematicMapsOnExcelData_StyleEachRowByValue()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                ExcelLayer points = MapKit.Points(addIn);
                foreach (string type in new[] { "Individual Colors", "Range Colors", "Range Sizes", "Pie Chart", "Bar Chart" })
                {
                    // Individual Colors themes by City; the chart types use Housenumber and Value;
                    // the other types use Value.
                    ExcelLayer themed = MapKit.Theme<ExcelLayer>(addIn, points, type, null, type == "Individual Colors" ? new[] { "City" } : type.EndsWith("Chart") ? new[] { "Housenumber", "Value" } : new[] { "Value" });
                    FeatureDataRow[] rows = MapKit.Rows(themed.DataSource).Rows.Cast<FeatureDataRow>().OrderBy(r => (int)r["Range"]).ToArray();
                    Assert.Equal(4, rows.Length);
                    Assert.True(MapKit.Expected(addIn, 4.8852, 52.36).Distance(MapKit.OnMap(themed, rows[0].Geometry).Coordinate) < 5, type);
                    var styles = rows.Select(r => themed.Theme.GetStyle(r)).ToArray();
                    if (type == "Individual Colors")
                        Assert.Equal(4, styles.Select(st => ((SolidBrush)((SharpMap.Styles.VectorStyle)st).PointColor).Color).Distinct().Count());
                    else if (type == "Range Colors")
                        Assert.NotEqual(((SolidBrush)((SharpMap.Styles.VectorStyle)styles[0]).PointColor).Color, ((SolidBrush)((SharpMap.Styles.VectorStyle)styles[3]).PointColor).Color);
                    else
                    {
                        if (type.EndsWith("Chart"))
                            Assert.Equal(new[] { "Housenumber", "Value" }, ((dynamic)themed.Theme).PieColors.Keys);
                        // Index 2 (Markthal: Value 93, Housenumber 298) must draw larger than
                        // index 3 (Martinitoren: 38 and 1).
                        Assert.True(Size(styles[2]) > Size(styles[3]), type + ": " + Size(styles[2]) + " <= " + Size(styles[3]));
                    }
                }
            }
        }

        /// <summary>
        /// Reads each feature's "Thematic" value as a double, in sheet-row order.
        /// </summary>
        static double[] Values(ILayer layer) => MapKit.Rows((IProvider)((dynamic)layer).DataSource).Rows.Cast<FeatureDataRow>().OrderBy(r => (int)r["Range"]).Select(r => (double)r["Thematic"]).ToArray();

        [Fact]
        public void J14_ThematicMapsOnAreasOfTheSheet_TakeEachRowOnceWithItsValue()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                // Two areas side by side: A (Name) and G to I (X, Y, Value). One layer is built
                // over both.
                addIn.Sheet.Range["A1:A5,G1:I5"].Select();
                ExcelLayer side = MapKit.Points(addIn, "side");
                Assert.Equal(new[] { 120d, 64d, 93d, 38d }, Values(MapKit.Theme<ExcelLayer>(addIn, side, "Range Colors", null, "Value")));
                // Hiding row 3 (Domtoren, 64) drops it from the themes made afterwards, as the
                // three-value results show.
                addIn.Sheet.Range["A3"].EntireRow.Hidden = true;
                Assert.Equal(new[] { 120d, 93d, 38d }, Values(MapKit.Theme<HeatMapLayer>(addIn, side, "Heatmap", "Value", "Value")));
                Assert.Equal(new[] { 120d, 93d, 38d }, Values(MapKit.Theme<ExcelLayer>(addIn, side, "Range Sizes", null, "Value")));
                addIn.Sheet.Range["A3"].EntireRow.Hidden = false;

                addIn.Sheet.Range["B1:I5"].Select();
                ExcelLayer pie = MapKit.Theme<ExcelLayer>(addIn, MapKit.Points(addIn, "part"), "Pie Chart", null, "Housenumber", "Value");
                Assert.Equal(new[] { "Housenumber", "Value" }, ((dynamic)pie.Theme).PieColors.Keys);

                // These areas are stacked. The second area, rows 4 and 5, stops at H and so has no
                // Value cell. Those rows get 0 in the heat map and DBNull in Range Colors.
                addIn.Sheet.Range["A1:I3,A4:H5"].Select();
                ExcelLayer stacked = MapKit.Points(addIn, "stacked");
                Assert.Equal(new[] { 120d, 64d, 0d, 0d }, Values(MapKit.Theme<HeatMapLayer>(addIn, stacked, "Heatmap", "Value", "Value")));
                Assert.Equal(new object[] { 120d, 64d, DBNull.Value, DBNull.Value }, MapKit.Rows(MapKit.Theme<ExcelLayer>(addIn, stacked, "Range Colors", null, "Value").DataSource).Rows.Cast<FeatureDataRow>().OrderBy(r => (int)r["Range"]).Select(r => r["Thematic"]));
            }
        }

        [Fact]
        public void J15_ThematicMapsOnShapefile_FromOwnFieldAndFromSheetPoints()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                Action<AddLayerForm> shapefile = f =>
                {
                    // Starts a new layer from cities.shp and themes it by the shapefile's own POP
                    // field.
                    MapKit.Press(User.Get<CheckBox>(f, "tbThematicLayerNew"));
                    User.Get<Button>(f, "btnNext").PerformClick();
                    User.OpenFile(() => MapKit.Press(User.Get<CheckBox>(f, "rbLayerFromShape")), MapKit.Data("cities.shp"));
                    MapKit.Choose(f, "cbLayerTypeThematicData", "The shapefile's own data");
                };
                MapKit.Thematic(addIn, shapefile, "Range Colors", null, "POP");
                ThematicShapeLayer own = MapKit.WaitLayer<ThematicShapeLayer>(addIn, "cities Range Colors");
                FeatureDataRow[] rows = MapKit.Rows(own.DataSource).Rows.Cast<FeatureDataRow>().OrderBy(r => (double)r["Thematic"]).ToArray();
                // Sorting by value gives the three cities' POP numbers, and the lowest and highest
                // get different fill colours.
                Assert.Equal(new[] { 361924d, 655468d, 872680d }, rows.Select(r => (double)r["Thematic"]));
                Assert.NotEqual(((SolidBrush)((SharpMap.Styles.VectorStyle)own.Theme.GetStyle(rows[0])).Fill).Color, ((SolidBrush)((SharpMap.Styles.VectorStyle)own.Theme.GetStyle(rows[2])).Fill).Color);
                Assert.True(MapKit.Expected(addIn, 4.8852, 52.36).Distance(rows[2].Geometry.Centroid.Coordinate) < 1000);

                MapKit.Points(addIn);
                MapKit.Thematic(addIn, f =>
                {
                    MapKit.Press(User.Get<CheckBox>(f, "tbThematicLayerExisting"));
                    MapKit.Choose(f, "cbThematicLayer", "cities");
                    MapKit.Choose(f, "cbThematicLayerData", "Data of another layer");
                    MapKit.Choose(f, "cbThematicLayerDataSource", "layer");
                }, "Range Sizes", "Sum", "Housenumber");
                ThematicShapeLayer existing = MapKit.WaitLayer<ThematicShapeLayer>(addIn, "cities Range Sizes");
                // The sums of Housenumber per city shape come out as 1, 21 and 298.
                Assert.Equal(new[] { 1d, 21d, 298d }, MapKit.Rows(existing.DataSource).Rows.Cast<FeatureDataRow>().Select(r => (double)r["Thematic"]).OrderBy(v => v));
                Assert.Null(addIn.Ribbon.mapForm.getMapBox().Map.Layers["cities 1"]);

                MapKit.Thematic(addIn, f =>
                {
                    shapefile(f);
                    MapKit.Choose(f, "cbLayerTypeThematicData", "Data of an Excel layer");
                    MapKit.Choose(f, "cbLayerTypeThematicDataSource", "layer");
                }, "Range Sizes", "Sum", "Value");
                // A second shapefile layer is named "cities 1" because "cities" already exists.
                // Its theme sums Value from "layer".
                ThematicShapeLayer summed = MapKit.WaitLayer<ThematicShapeLayer>(addIn, "cities 1 Range Sizes");
                Assert.Equal(new[] { 64d, 93d, 120d }, MapKit.Rows(summed.DataSource).Rows.Cast<FeatureDataRow>().Select(r => (double)r["Thematic"]).OrderBy(v => v));
            }
        }

        [Fact]
        public void J15_ShapefileThemedBySheetAreasSideBySide_TakesEachRowOnce()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                MapKit.Shapefile(addIn);
                addIn.Sheet.Range["A1:A5,C1:C5,G1:I5"].Select();
                MapKit.Points(addIn, "side");
                Action<AddLayerForm> existing = f =>
                {
                    MapKit.Press(User.Get<CheckBox>(f, "tbThematicLayerExisting"));
                    MapKit.Choose(f, "cbThematicLayer", "cities");
                    MapKit.Choose(f, "cbThematicLayerData", "Data of another layer");
                    MapKit.Choose(f, "cbThematicLayerDataSource", "side");
                };
                MapKit.Thematic(addIn, existing, "Range Sizes", "Count");
                // "Count" with no column gives one point for each of the three city shapes.
                Assert.Equal(new[] { 1d, 1d, 1d }, MapKit.Rows(MapKit.WaitLayer<ThematicShapeLayer>(addIn, "cities Range Sizes").DataSource).Rows.Cast<FeatureDataRow>().Select(r => (double)r["Thematic"]));
                addIn.Sheet.Range["A3"].EntireRow.Hidden = true;
                MapKit.Thematic(addIn, existing, "Pie Chart", "Sum", "Housenumber", "Value");
                ThematicShapeLayer pie = MapKit.WaitLayer<ThematicShapeLayer>(addIn, "cities Pie Chart");
                // Each pie value joins its sums as text. One city shows "" once row 3 is hidden;
                // the others read "1 120" and "298 93". Sorting by length and then by text fixes
                // the order.
                Assert.Equal(new[] { "", "1 120", "298 93" }, MapKit.Rows(pie.DataSource).Rows.Cast<FeatureDataRow>().Select(r => r["Thematic"] is double[] ? string.Join(" ", (double[])r["Thematic"]) : "").OrderBy(v => v.Length).ThenBy(v => v));
                Assert.Equal(new[] { "Housenumber", "Value" }, ((dynamic)pie.Theme).PieColors.Keys);
                MapKit.Render(addIn).Dispose();
                addIn.Sheet.Range["A3"].EntireRow.Hidden = false;

                addIn.Sheet.Range["A1:I3,A4:H5"].Select();
                MapKit.Points(addIn, "stacked");
                MapKit.Thematic(addIn, f => { existing(f); MapKit.Choose(f, "cbThematicLayerDataSource", "stacked"); }, "Range Sizes", "Sum", "Value");
                // The name already exists, so the new theme is named "cities Range Sizes1". Row 4
                // has no Value cell, so one city sums to 0.
                Assert.Equal(new[] { 0d, 64d, 120d }, MapKit.Rows(MapKit.WaitLayer<ThematicShapeLayer>(addIn, "cities Range Sizes1").DataSource).Rows.Cast<FeatureDataRow>().Select(r => (double)r["Thematic"]).OrderBy(v => v));
            }
        }

        static Point Pixel(AddIn addIn, double lon, double lat)
        {
            PointF p = addIn.Ribbon.mapForm.getMapBox().Map.WorldToImage(MapKit.Expected(addIn, lon, lat));
            // The map pixel of a lon/lat pair, rounded to the nearest whole pixel.
            return new Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }

        [Fact]
        public void J16_HeatMap_PeaksAtThePoints()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                ExcelLayer points = MapKit.Points(addIn);
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                map.ZoomToBox(new Envelope(358297, 819431, 6569869, 7089956));
                addIn.Ribbon.btnHeatMap.PerformClick();
                HeatMapLayer heat = (HeatMapLayer)map.Layers["Heatmap"];
                using (Bitmap shown = MapKit.Render(addIn))
                foreach (string[] row in Sample)
                {
                    Point p = Pixel(addIn, MapKit.D(row[6]), MapKit.D(row[7]));
                    heat.Enabled = false;
                    using (Bitmap hidden = MapKit.Render(addIn))
                        Assert.NotEqual(hidden.GetPixel(p.X, p.Y), shown.GetPixel(p.X, p.Y));
                    heat.Enabled = true;
                    // Without weights, the grid is 1 (to 3 decimals) on each point. 20 pixels to
                    // the right it lies strictly between 0 and 1, and at pixel (5, 5) it is 0.
                    Assert.Equal(1, heat.GridValues[p.X, p.Y], 3);
                    Assert.True(heat.GridValues[p.X + 20, p.Y] < 1 && heat.GridValues[p.X + 20, p.Y] > 0);
                }
                Assert.Equal(0, heat.GridValues[5, 5]);

                // Weighting by Value sets the peak at each point to its own Value: 120 in
                // Amsterdam and 38 in Groningen.
                HeatMapLayer weighted = MapKit.Theme<HeatMapLayer>(addIn, points, "Heatmap", "Value", "Value");
                MapKit.Render(addIn).Dispose();
                Point amsterdam = Pixel(addIn, 4.8852, 52.36), groningen = Pixel(addIn, 6.5683, 53.2193);
                Assert.Equal(120, weighted.GridValues[amsterdam.X, amsterdam.Y], 3);
                Assert.Equal(38, weighted.GridValues[groningen.X, groningen.Y], 3);
            }
        }

        [Fact]
        public void J17_Clustering_DrawsKMeansClusters()
        {
            string csv = "Name,X,Y\n";
            // Three points around each of two centres. X moves by -0.1, 0 and +0.1, and Y by
            // -0.06, +0.12 and -0.06, so the offsets average to 0. For example, i = 0 around
            // (4.88, 52.36) gives (4.78, 52.30).
            foreach (double[] c in new[] { new[] { 4.88, 52.36 }, new[] { 5.69, 50.85 } })
                for (int i = 0; i < 3; i++)
                    csv += "P" + i + "," + MapKit.S(c[0] + 0.1 * (i - 1)) + "," + MapKit.S(c[1] + (i == 1 ? 0.12 : -0.06)) + "\n";
            using (AddIn addIn = new AddIn(csv, 40))
            {
                MapKit.Points(addIn);
                addIn.Ribbon.mapForm.getMapBox().Map.ZoomToBox(new Envelope(358297, 819431, 6569869, 7089956));
                Point[] centres = { Pixel(addIn, 4.88, 52.36), Pixel(addIn, 5.69, 50.85) };
                // Probes the pixel 9 to the left of each centre, plus the pixel halfway between
                // the two centres.
                Func<Color[]> probe = () => { using (Bitmap map = MapKit.Render(addIn)) return centres.Select(c => map.GetPixel(c.X - 9, c.Y)).Concat(new[] { map.GetPixel((centres[0].X + centres[1].X) / 2, (centres[0].Y + centres[1].Y) / 2) }).ToArray(); };
                Color[] before = probe();
                addIn.Ribbon.btnClustering.PerformClick();
                Assert.IsType<ClusterLayer>(addIn.Ribbon.mapForm.getMapBox().Map.Layers["Cluster"]);
                Color[] after = probe();
                Assert.Equal(Color.Red.ToArgb(), after[0].ToArgb());
                Assert.Equal(Color.Red.ToArgb(), after[1].ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), before[0].ToArgb());
                // The midpoint pixel must be the same before and after clustering, while both
                // centre probes turn red.
                Assert.Equal(before[2], after[2]);
                // A second click on btnClustering removes the "Cluster" layer.
                addIn.Ribbon.btnClustering.PerformClick();
                Assert.Null(addIn.Ribbon.mapForm.getMapBox().Map.Layers["Cluster"]);
            }
        }
    }
}
