/*
 * Tests the geometry and styling rules the map relies on. The hand-written RD/WGS84 conversions
 * are checked against the projection library, and Web Mercator against its closed formula. Range,
 * pie and bar themes are checked for how they choose a style and scale symbol size between
 * thresholds, the heat map for its kernel grid, and a saved project for restoring layer
 * visibility, per-value colours and the view. Theme and heat-map tests build their own tables and
 * map; the conversion and project tests open an AddIn to use its map form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DotSpatial.Projections;
using GeoAPI.Geometries;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Thematics;
using SharpMap.Styles;
using ZenreVik.Helpers;
using Xunit;

namespace ZenreVik.Tests
{
    public class RuleTests
    {
        [Fact]
        public void CoordinateConversions_RdWgs84AndWebMercator_AgreeWithTheProjections()
        {
            double x, y, lat, lon;
            // The RD system's reference point, which maps to 155000, 463000.
            CoordinateTransform.LatLongToRD(52.15517440, 5.38720621, out x, out y);
            Assert.Equal(155000, x, 2);
            Assert.Equal(463000, y, 2);
            using (AddIn addIn = new AddIn(serviceCode: 20))
            {
                Forms.MapForm form = addIn.Ribbon.mapForm;
                IGeometryFactory factory = form.getMapBox().Map.Factory;
                var toMercator = form.TransformCoordinates(form.epsg4326, form.epsg900913);
                var rdToWgs = form.TransformCoordinates(form.epsg28992, form.epsg4326);
                // Each pair is longitude then latitude, while LatLongToRD takes latitude first.
                foreach (double[] p in new[] { new[] { 4.8852, 52.36 }, new[] { 6.5683, 53.2193 }, new[] { 3.6, 51.45 }, new[] { 5.7, 50.85 } })
                {
                    Coordinate rd = MapKit.Expected(addIn, p[0], p[1], form.epsg28992);
                    CoordinateTransform.LatLongToRD(p[1], p[0], out x, out y);
                    // The hand-written conversion must land within 2 metres of the projection
                    // library's result.
                    Assert.True(rd.Distance(new Coordinate(x, y)) < 2, "RD of " + p[0] + "," + p[1] + ": " + x + "," + y + " instead of " + rd);
                    // RDToLatLong takes whole metres; truncating loses under a metre, well inside
                    // 4 decimals of a degree (about 11 m).
                    CoordinateTransform.RDToLatLong((int)rd.X, (int)rd.Y, out lat, out lon);
                    Assert.Equal(p[1], lat, 4);
                    Assert.Equal(p[0], lon, 4);
                    IGeometry back = GeometryTransform.TransformGeometry(factory.CreatePoint(new Coordinate(rd.X, rd.Y)), rdToWgs.Source, rdToWgs.Target, null);
                    Assert.Equal(p[0], back.Coordinate.X, 4);
                    Assert.Equal(p[1], back.Coordinate.Y, 4);
                    IGeometry merc = GeometryTransform.TransformGeometry(factory.CreatePoint(new Coordinate(p[0], p[1])), toMercator.Source, toMercator.Target, null);
                    // Spherical Mercator with R = 6378137: x = R·λ and y = R·ln tan(π/4 + φ/2).
                    // Longitude 4.8852 gives x of about 543,808 m.
                    Assert.Equal(6378137 * p[0] * Math.PI / 180, merc.Coordinate.X, 2);
                    Assert.Equal(6378137 * Math.Log(Math.Tan(Math.PI / 4 + p[1] * Math.PI / 360)), merc.Coordinate.Y, 2);
                }
            }
        }

        static VectorStyle Sized(float size) => new VectorStyle { PointSize = size };

        /// <summary>
        /// A null value is stored as DBNull, which is what the themes see for a missing value.
        /// </summary>
        static FeatureDataRow Feature(FeatureDataTable table, object value)
        {
            FeatureDataRow row = table.NewRow();
            row["Thematic"] = value ?? DBNull.Value;
            return row;
        }

        [Fact]
        public void ThemeBands_PickTheBandAndInterpolateTheSize()
        {
            VectorStyle fallback = Sized(1);
            VectorStyle[] bands = { Sized(2), Sized(3), Sized(4), Sized(5), Sized(6) };
            // The thresholds are given out of order; UniqueValues comes back sorted.
            RangeTheme range = new RangeTheme("Thematic", new Dictionary<double, IStyle> { { 75, bands[3] }, { 0, bands[0] }, { 25, bands[1] }, { 100, bands[4] }, { 50, bands[2] } }, fallback);
            FeatureDataTable numbers = new FeatureDataTable();
            numbers.Columns.Add("Thematic", typeof(double));
            // Values below the lowest threshold and missing values get the fallback style. Other
            // values take the band of the highest threshold at or below them, so 49.9 falls in the
            // 25 band and 1000 in the top band.
            Assert.Same(fallback, range.GetStyle(Feature(numbers, -1d)));
            Assert.Same(fallback, range.GetStyle(Feature(numbers, null)));
            Assert.Same(bands[0], range.GetStyle(Feature(numbers, 0d)));
            Assert.Same(bands[1], range.GetStyle(Feature(numbers, 49.9)));
            Assert.Same(bands[2], range.GetStyle(Feature(numbers, 50d)));
            Assert.Same(bands[4], range.GetStyle(Feature(numbers, 1000d)));
            Assert.Equal(new[] { 0d, 25, 50, 75, 100 }, range.UniqueValues);

            // Sums between 40 and 400 are sized linearly from 10 to 30 points.
            PieTheme pie = new PieTheme("Thematic", new Dictionary<double, IStyle> { { 40, Sized(10) }, { 400, Sized(30) } }, fallback) { DpiX = 96 };
            pie.PieColors = new Dictionary<string, Color> { { "a", Color.Red }, { "b", Color.Blue } };
            FeatureDataTable series = new FeatureDataTable();
            series.Columns.Add("Thematic", typeof(double[]));
            // A sum of 30 is below the first threshold, so the fallback style is used.
            Assert.Same(fallback, pie.GetStyle(Feature(series, new[] { 10d, 20 })));
            // A sum of 220 is halfway, giving 20 points; at 96 dpi that is 26.67, rounded to 27,
            // plus 2 gives a 29-pixel symbol width.
            Assert.Equal(Convert.ToInt32(20 * 96 / 72f) + 2, ((VectorStyle)pie.GetStyle(Feature(series, new[] { 100d, 120 }))).Symbol.Width);
            // A sum of 800 is capped at 30 points: 40 plus 2 gives 42 pixels.
            Assert.Equal(Convert.ToInt32(30 * 96 / 72f) + 2, ((VectorStyle)pie.GetStyle(Feature(series, new[] { 300d, 500 }))).Symbol.Width);
            Assert.Equal(20, ((VectorStyle)pie.GetStyle(220d)).PointSize, 3);

            BarTheme bar = new BarTheme("Thematic", new Dictionary<double, IStyle> { { 40, Sized(20) }, { 400, Sized(40) } }, fallback) { Min = 40, Max = 400, DpiX = 96, PieColors = pie.PieColors };
            Assert.Equal(Convert.ToInt32(30 * 96 / 72f) + 2, ((VectorStyle)bar.GetStyle(Feature(series, new[] { 100d, 120 }))).Symbol.Height);
            Assert.Equal(20, ((VectorStyle)bar.GetStyle(40d)).PointSize);
            // 130 is a quarter of the way from 40 to 400, so the size is 20 + 0.25 × 20 = 25.
            Assert.Equal(25, ((VectorStyle)bar.GetStyle(130d)).PointSize, 3);
            Assert.Equal(40, ((VectorStyle)bar.GetStyle(400d)).PointSize);
            // Below Min the fallback style is returned.
            Assert.Same(fallback, bar.GetStyle(39d));

            // With a third threshold a sum of 70 is sized toward the next one (100), not the top.
            pie.SetStyle(100, Sized(16));
            bar.SetStyle(100, Sized(26));
            // 70 is halfway between 40 and 100, so the size is 10 + 0.5 × (16 − 10) = 13; the bar
            // gives 20 + 0.5 × 6 = 23.
            Assert.Equal(13, ((VectorStyle)pie.GetStyle(70d)).PointSize, 3);
            Assert.Equal(Convert.ToInt32(13 * 96 / 72f) + 2, ((VectorStyle)pie.GetStyle(Feature(series, new[] { 30d, 40 }))).Symbol.Width);
            // The plain array overload sums its values too: 30 + 40 = 70.
            Assert.Equal(Convert.ToInt32(13 * 96 / 72f) + 2, ((VectorStyle)pie.GetStyle(new[] { 30d, 40 })).Symbol.Width);
            Assert.Equal(23, ((VectorStyle)bar.GetStyle(70d)).PointSize, 3);
            Assert.Equal(Convert.ToInt32(23 * 96 / 72f) + 2, ((VectorStyle)bar.GetStyle(Feature(series, new[] { 30d, 40 }))).Symbol.Height);
            Assert.Equal(Convert.ToInt32(23 * 96 / 72f) + 2, ((VectorStyle)bar.GetStyle(new[] { 30d, 40 })).Symbol.Height);

            // The fixed 50x50 pie fills its own 50x50 symbol, left rim included.
            Assert.NotEqual(0, ((Bitmap)new Thematics.ThematicPieTheme().GetPieStyle(null).Symbol).GetPixel(2, 25).A);
        }

        [Fact]
        public void HeatMapGrid_PeaksAtThePointAndFollowsTheKernel()
        {
            // 200 pixels across a zoom of 2000 makes 10 units per pixel, and the origin sits at
            // pixel 100,100.
            SharpMap.Map map = new SharpMap.Map(new Size(200, 200)) { Center = new Coordinate(0, 0), Zoom = 2000 };
            FeatureDataTable table = new FeatureDataTable();
            table.Columns.Add("thematic", typeof(double));
            // Each entry is x, y and weight; 2000 copies of one point stack up at pixel 40,130.
            foreach (double[] p in new[] { new[] { 0d, 0, 3 }, new[] { 600d, 0, 1 } }.Concat(Enumerable.Repeat(new[] { -600d, -300, 1 }, 2000)))
            {
                FeatureDataRow row = table.NewRow();
                row.Geometry = map.Factory.CreatePoint(new Coordinate(p[0], p[1]));
                row["thematic"] = p[2];
                table.AddRow(row);
            }
            HeatMapLayer heat = new HeatMapLayer("Heat", new FeatureProvider(table)) { singleLayer = true, Transparency = 128 };
            map.Layers.Add(heat);
            // Rendering computes the grid; the returned image is not needed.
            map.GetMap().Dispose();
            Assert.Equal(250, heat.SearchRadius);
            Assert.Equal(3, heat.GridValues[100, 100], 6);
            // Quartic kernel, weight × (1 − (d/r)²)²: pixel 110 is 100 units away, so 3 × 0.84² =
            // 2.1168.
            Assert.Equal(3 * Math.Pow(1 - Math.Pow(100 / 250d, 2), 2), heat.GridValues[110, 100], 6);
            // Pixel 127 is 270 units away, beyond the 250 radius, so its value is 0.
            Assert.Equal(0, heat.GridValues[127, 100]);
            Assert.Equal(1, heat.GridValues[160, 100], 6);
            Assert.Equal(2000, heat.GridValues[40, 130], 6);
            Assert.Equal(2000, heat.GridMax, 6);
        }

        [Fact]
        public void Project_SaveAndReopen_KeepsVisibilityColoursAndView()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                ExcelLayer points = MapKit.Points(addIn, "points");
                // The "Individual Colors" theme on City adds a themed layer, "points Individual
                // Colors".
                ExcelLayer themed = MapKit.Theme<ExcelLayer>(addIn, points, "Individual Colors", null, "City");
                VectorLayer cities = MapKit.Shapefile(addIn);
                ((UniqueValuesTheme<string>)themed.Theme).SetStyle("Utrecht", new VectorStyle { PointColor = new SolidBrush(Color.Magenta), PointSymbolizer = ((VectorStyle)((UniqueValuesTheme<string>)themed.Theme).GetStyle("Utrecht")).PointSymbolizer });
                // The plain layers are disabled so the restored visibility can be checked.
                points.Enabled = false;
                cities.Enabled = false;
                // The view is centred on x = 550000.
                map.ZoomToBox(new Envelope(500000, 600000, 6800000, 6900000));
                double zoom = map.Zoom;
                string emp = MapKit.Temp(".emp");
                MapKit.FileDialog(emp);
                addIn.Ribbon.btnSaveProject.PerformClick();
                // The view is moved away before reopening, so only the project can restore it.
                map.ZoomToBox(new Envelope(0, 1000, 0, 1000));

                MapKit.FileDialog(emp);
                MapKit.OnForm<System.Windows.Forms.Form>(f => f.Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == "Yes").PerformClick(), f => f.Text == "Close Layers");
                addIn.Ribbon.btnAddMapLayer.PerformClick();
                ExcelLayer back = MapKit.WaitLayer<ExcelLayer>(addIn, "points Individual Colors");
                // The view is restored after loading, so the test waits for the zoom to come back.
                AddIn.Pump(() => Math.Abs(map.Zoom - zoom) < 1);
                Assert.Equal(550000, map.Center.X, 0);
                Assert.False(map.Layers["points"].Enabled);
                Assert.False(map.Layers["cities"].Enabled);
                // The themed layer must stay enabled while the layers it was built from stay
                // disabled.
                Assert.True(back.Enabled);
                Assert.Equal(Color.Magenta.ToArgb(), ((SolidBrush)((VectorStyle)((UniqueValuesTheme<string>)back.Theme).GetStyle("Utrecht")).PointColor).Color.ToArgb());
            }
        }
    }
}
