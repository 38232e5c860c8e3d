/*
 * Drives the map's selection, drawing, isochrone and query tools the way a user would. A ribbon
 * button picks the tool, then mouse events are raised directly on the MapBox at pixel positions
 * worked out from longitude and latitude. World reprojects a point from EPSG:4326 into the map's
 * projection, Pixel turns that into an image point, and Mouse raises the event there. Each test
 * then reads layers back by name and checks the rows left selected in Excel.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Ribbon;
using SharpMap.Data.Providers;
using SharpMap.Forms;
using SharpMap.Layers;
using Xunit;

namespace ZenreVik.Tests
{
    public class ToolTests
    {
        /// <summary>
        /// Longitude comes first in each pair, as World expects. The first two pairs are the points
        /// the selection and isochrone tests aim at.
        /// </summary>
        static readonly double[][] Sample = { new[] { 4.8852, 52.36 }, new[] { 5.1214, 52.0907 }, new[] { 4.4866, 51.92 }, new[] { 6.5683, 53.2193 } };

        internal static MapBox Box(AddIn addIn) => addIn.Ribbon.mapForm.getMapBox();

        internal static GeoAPI.Geometries.Coordinate World(AddIn addIn, double lon, double lat)
        {
            // ReprojectPoints changes this interleaved x,y array in place: one point starting at
            // index 0, with no z values.
            double[] xy = { lon, lat };
            DotSpatial.Projections.Reproject.ReprojectPoints(xy, null, addIn.Ribbon.mapForm.epsg4326, addIn.Ribbon.mapForm.mapProjection, 0, 1);
            return new GeoAPI.Geometries.Coordinate(xy[0], xy[1]);
        }

        /// <summary>
        /// Rounded to the nearest pixel because mouse events take whole coordinates.
        /// </summary>
        internal static Point Pixel(AddIn addIn, double lon, double lat) => Point.Round(Box(addIn).Map.WorldToImage(World(addIn, lon, lat)));

        /// <summary>A user's mouse on the map: "d"own, "u"p, "c"lick or double click ("2") at p.</summary>
        internal static void Mouse(AddIn addIn, string what, Point p)
        {
            MapBox box = Box(addIn);
            // The screen cursor is moved to the same spot so it agrees with the event's position.
            Cursor.Position = addIn.Ribbon.mapForm.PointToScreen(p);
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
            // A double click is sent as a press with click count 1 followed by a press with count
            // 2. No mouse-up follows either press.
            if (what == "d" || what == "2") User.Call(box, "OnMouseDown", e);
            if (what == "2") User.Call(box, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0));
            if (what == "u") User.Call(box, "OnMouseUp", e);
            if (what == "c") User.Call(box, "OnMouseClick", e);
        }

        /// <summary>
        /// Flattens every area of the Excel selection into row numbers in area order, without
        /// sorting, so selecting A2:C3 gives {2, 3}.
        /// </summary>
        internal static int[] SelectedRows(AddIn addIn) =>
            ((Range)addIn.Excel.Selection).Areas.Cast<Range>().SelectMany(a => Enumerable.Range(a.Row, a.Rows.Count)).ToArray();

        static GeoAPI.Geometries.IGeometry[] Shapes(ILayer layer) =>
            ((FeatureProvider)((VectorLayer)layer).DataSource).Features.Rows.Cast<SharpMap.Data.FeatureDataRow>().Select(r => r.Geometry).ToArray();

        /// <summary>
        /// ExcelLayer is tested first because its provider is reached without the VectorLayer cast.
        /// </summary>
        static int Features(ILayer layer) => layer is ExcelLayer e ? ((FeatureProvider)e.DataSource).Features.Rows.Count : ((FeatureProvider)((VectorLayer)layer).DataSource).Features.Rows.Count;

        [Theory]
        [InlineData("box")]
        [InlineData("polygon")]
        [InlineData("circle")]
        public void J22_SelectionToolsSelectRowsAndMakeSelectionLayer(string tool)
        {
            using (AddIn addIn = new AddIn(serviceCode: 42))
            {
                MapKit.Points(addIn);
                // The first point lies left of and above the second (smaller longitude, larger
                // latitude). Each tool below is aimed to take in both points.
                Point ams = Pixel(addIn, Sample[0][0], Sample[0][1]), utr = Pixel(addIn, Sample[1][0], Sample[1][1]);
                if (tool == "box")
                {
                    addIn.Ribbon.btnSelectionType_SelectBox.PerformClick();
                    // The drag runs from 5 pixels up-left of the first point to 5 pixels
                    // down-right of the second, enclosing both.
                    Mouse(addIn, "d", new Point(ams.X - 5, ams.Y - 5));
                    Mouse(addIn, "u", new Point(utr.X + 5, utr.Y + 5));
                }
                else if (tool == "polygon")
                {
                    addIn.Ribbon.btnSelectionType_SelectPoly.PerformClick();
                    // Traces the same rectangle as the box case clockwise on screen. The last
                    // corner comes with the double click.
                    Mouse(addIn, "d", new Point(ams.X - 5, ams.Y - 5));
                    Mouse(addIn, "d", new Point(utr.X + 5, ams.Y - 5));
                    Mouse(addIn, "d", new Point(utr.X + 5, utr.Y + 5));
                    Mouse(addIn, "2", new Point(ams.X - 5, utr.Y + 5));
                }
                else
                {
                    // The radius unit and value are set before the tool is chosen. The test
                    // expects a 50-kilometer circle around the first point to reach exactly the
                    // two expected points.
                    addIn.Ribbon.ddDrivetime.PerformSelect(addIn.Ribbon.ddDrivetime.Items.First(i => i.Label == "Kilometers"));
                    addIn.Ribbon.ebDrivetime.PerformTextChange("50");
                    addIn.Ribbon.btnSelectionType_SelectCircle.PerformClick();
                    Mouse(addIn, "c", ams);
                }
                // Both checks expect exactly the two enclosed points: two features in the
                // Selection layer and sheet rows 2 and 3 selected.
                Assert.Equal(2, Features(Box(addIn).Map.GetLayerByName("Selection")));
                Assert.Equal(new[] { 2, 3 }, SelectedRows(addIn));
            }
        }
    
        [Theory]
        [InlineData("points", 1, "Point")]
        [InlineData("rectangles", 1, "Polygon")]
        [InlineData("lines", 1, "LineString")]
        [InlineData("circles", 3, "Polygon")]
        [InlineData("isochrone", 3, "Polygon")]
        public void J23_DrawingToolsPutShapesInDrawingLayer(string tool, int count, string kind)
        {
            using (AddIn addIn = new AddIn(serviceCode: 42))
            {
                // Any tool name not matched earlier falls through to the car isochrone button.
                RibbonButton item = tool == "points" ? addIn.Ribbon.btnDrawingType_Points : tool == "rectangles" ? addIn.Ribbon.btnDrawingType_Rectangles
                    : tool == "lines" ? addIn.Ribbon.btnDrawingType_Lines : tool == "circles" ? addIn.Ribbon.btnDrawingType_Circles : addIn.Ribbon.btnDrawingType_IsochroneCar;
                // Only the map is opened and no data is loaded, so the drawing layer holds just
                // what the mouse makes.
                addIn.Ribbon.btnAddMap.PerformClick();
                item.PerformClick();
                // Value 2 and amount 3 matter only for the circle and isochrone cases, which
                // expect three shapes.
                addIn.Ribbon.ebDrawingValue.PerformTextChange("2");
                addIn.Ribbon.ebDrawingAmount.PerformTextChange("3");
                Point p = new Point(300, 200);
                if (tool == "points" || tool == "circles" || tool == "isochrone")
                    Mouse(addIn, "c", p);
                else if (tool == "rectangles")
                {
                    Mouse(addIn, "d", p);
                    Mouse(addIn, "u", new Point(350, 260));
                }
                else
                {
                    Mouse(addIn, "d", p);
                    Mouse(addIn, "d", new Point(350, 260));
                    // Two presses and the double click give the line three vertices, which the
                    // check below counts.
                    Mouse(addIn, "2", new Point(420, 240));
                }
                GeoAPI.Geometries.IGeometry[] drawn = Shapes(Box(addIn).Map.GetLayerByName("DrawingLayer"));
                Assert.Equal(count, drawn.Length);
                // EndsWith lets multi-part kinds pass too, such as MultiPolygon for Polygon.
                Assert.All(drawn, g => Assert.EndsWith(kind, g.GeometryType));
                if (tool == "lines")
                    Assert.Equal(3, drawn[0].Coordinates.Length);
                // The expected ratios match three bands of equal step listed outermost first.
                // Radii 2, 4 and 6 give areas in proportion 36−16=20, 16−4=12 and 4, so the ratios
                // are 5 and 3, checked to one decimal.
                if (drawn.Length == 3)
                {
                    Assert.Equal(5, drawn[0].Area / drawn[2].Area, 1);
                    Assert.Equal(3, drawn[1].Area / drawn[2].Area, 1);
                }
            }
        }
    
        [Theory]
        [InlineData("car", 42, "45", 1)]
        [InlineData("transit", 42, "90", 12)]
        [InlineData("car", 50, "45", 1)]
        [InlineData("car", 12, "45", 1)]
        public void J24_IsochroneToolMakesIsochroneLayerAndSelectsRowsInside(string mode, int tier, string minutes, int areas)
        {
            // The same car case runs under three service codes and expects one area each time,
            // while transit at 90 minutes expects twelve.
            using (AddIn addIn = new AddIn(serviceCode: tier))
            {
                MapKit.Points(addIn);
                addIn.Ribbon.ebDrivetime.PerformTextChange(minutes);
                (mode == "car" ? addIn.Ribbon.btnSelectionType_SelectIsochrone : addIn.Ribbon.btnSelectionType_SelectIsochroneTransit).PerformClick();
                // The click lands on the second sample point, which the isochrone envelope must
                // then contain.
                Mouse(addIn, "c", Pixel(addIn, Sample[1][0], Sample[1][1]));
                SharpMap.Map map = Box(addIn).Map;
                VectorLayer isochrone = (VectorLayer)map.GetLayerByName("IsochroneLayer");
                Assert.Equal(areas, Shapes(isochrone).Length);
                // Checks that the isochrone's whole bounding box lies inside the map's current
                // view.
                Assert.True(map.Envelope.Contains(isochrone.Envelope));
                Assert.True(isochrone.Envelope.Contains(World(addIn, Sample[1][0], Sample[1][1])));
                Assert.Equal(new[] { 2, 3 }, SelectedRows(addIn));
                Assert.Equal(2, Features(map.GetLayerByName("Selection")));
            }
        }
    
        /// <summary>
        /// Joins every cell of the grid's table, row after row, with '|'. A table with one row per
        /// attribute then yields the pair name|value side by side, such as NAME|Utrecht.
        /// </summary>
        static string Shown(Form form) => string.Join("|", ((System.Data.DataTable)User.Get<DataGridView>(form, "dataGridView1").DataSource).Rows.Cast<System.Data.DataRow>().SelectMany(r => r.ItemArray));

        [Theory]
        [InlineData("cities")]
        [InlineData("Kadaster DKK")]
        public void J25_QueryClickShowsFeatureInfo(string layer)
        {
            using (AddIn addIn = new AddIn(serviceCode: 10))
            {
                // The click below goes to the centre of the box, so this test relies on the
                // location search leaving the address at the middle of the view.
                addIn.Ribbon.ebLocation.Text = "Domplein 29 Utrecht";
                addIn.Ribbon.btnFindLocation.PerformClick();
                if (layer == "cities")
                    User.OpenFile(() => addIn.Ribbon.btnAddMapLayer.PerformClick(), System.IO.Path.GetFullPath(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../data/cities.shp")));
                else
                    addIn.Ribbon.btnBaseMap.PerformSelect(addIn.Ribbon.btnBaseMap.Items.First(i => i.Label == layer));
                addIn.Ribbon.btnSelectionType_Selectobject.PerformClick();
                Mouse(addIn, "c", new Point(Box(addIn).Width / 2, Box(addIn).Height / 2));
                // Last() takes the most recently opened info form. It is closed at the end so it
                // does not linger into other tests.
                Forms.TableInfoForm info = System.Windows.Forms.Application.OpenForms.OfType<Forms.TableInfoForm>().Last();
                Assert.Equal(layer, info.Text);
                Assert.Contains(layer == "cities" ? "NAME|Utrecht" : "kadastraleGemeenteWaarde|Utrecht", Shown(info));
                // Only the base-map layer is expected to put the clicked feature into the
                // Selection layer.
                if (layer != "cities")
                    Assert.Equal(1, Features(Box(addIn).Map.GetLayerByName("Selection")));
                info.Close();
            }
        }
    }
}
