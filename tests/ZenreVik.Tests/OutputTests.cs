/*
 * Drives the add-in's output commands end to end by clicking ribbon buttons on a fresh AddIn, then
 * checks what reaches disk or the screen: saved map images, PDFs, a printed page, project files,
 * an exported shapefile, a text export handed to another application, and a statistics grid. Each
 * test first adds a points layer. Before each click that opens a file dialog, a path is queued
 * with MapKit.FileDialog. Before each click that shows a form, a handler is registered with
 * MapKit.OnForm. The failure cases aim at a file inside the path MapKit.Temp("") returns and
 * expect a notice that names the full path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using ZenreVik.Forms;
using Xunit;

namespace ZenreVik.Tests
{
    public class OutputTests
    {
        /// <summary>
        /// Adds the default layer named "points" and returns it; most tests call it only to put
        /// data on the map.
        /// </summary>
        static ExcelLayer Points(AddIn addIn) => MapKit.Points(addIn, "points");

        /// <summary>
        /// Returns the decoded image, or whatever was assigned before AddIn.Pump stopped calling
        /// the lambda.
        /// </summary>
        static Bitmap Load(string file)
        {
            Bitmap image = null;
            // The lambda reports success only once the file opens with FileShare.None and decodes
            // to a non-empty bitmap; any failure, such as the add-in still holding the file, is
            // caught and reported as false. The bytes are copied into a MemoryStream that is left
            // open because a Bitmap built from a stream needs that stream for its lifetime; the
            // copy lets the file handle close at once.
            AddIn.Pump(() => { try { using (FileStream f = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None)) { MemoryStream m = new MemoryStream(); f.CopyTo(m); image = new Bitmap(m); return image.Width > 0; } } catch { return false; } });
            return image;
        }

        [Fact]
        public void J26_SaveMapImage_WritesTheMapAndTwiceItsSize()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                Points(addIn);
                // The live map in the map form; its Size is the on-screen size that the plain save
                // must reproduce.
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                string png = MapKit.Temp(".png"), jpg = MapKit.Temp(".jpg");
                // The queued PNG path is what the save dialog opened by the next click returns.
                MapKit.FileDialog(png);
                addIn.Ribbon.btnSaveImage.PerformClick();
                using (Bitmap saved = Load(png))
                using (Bitmap shown = MapKit.Render(addIn))
                {
                    Assert.Equal(map.Size, saved.Size);
                    // Samples a 10 by 10 grid: i % 10 picks the column tenth and i / 10 the row
                    // tenth, so i = 23 checks the pixel at 3/10 of the width and 2/10 of the
                    // height. Exact colour equality is tested only on the lossless PNG; the JPEG
                    // below is checked by size alone.
                    for (int i = 0; i < 100; i++)
                        Assert.Equal(shown.GetPixel(shown.Width * (i % 10) / 10, shown.Height * (i / 10) / 10), saved.GetPixel(saved.Width * (i % 10) / 10, saved.Height * (i / 10) / 10));
                }
                // The second save uses the 2x button, so the written image must have twice the
                // map's width and height.
                MapKit.FileDialog(jpg);
                addIn.Ribbon.btnSaveImage_2x.PerformClick();
                using (Bitmap saved = Load(jpg))
                    Assert.Equal(new Size(map.Size.Width * 2, map.Size.Height * 2), saved.Size);
            }
        }

        [Fact]
        public void J26_SaveMapImageThatCannotBeWrittenIsReported()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                Points(addIn);
                // The target is map.png inside the path MapKit.Temp("") returns, which the save is
                // expected not to manage to write.
                string png = Path.Combine(MapKit.Temp(""), "map.png");
                MapKit.FileDialog(png);
                addIn.Ribbon.btnSaveImage.PerformClick();
                // Waits until the user notice shows exactly this message, full path included.
                AddIn.Pump(() => User.Notice() == "Could not save the image " + png + ".");
                // Closes the newest Notification so it does not stay open after the AddIn is
                // disposed.
                Application.OpenForms.OfType<Forms.Notification>().Last().Close();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J27_Pdf_HoldsTheMapOnAnA4Page(bool layered)
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                Points(addIn);
                string pdf = MapKit.Temp(".pdf");
                MapKit.FileDialog(pdf);
                // Record.Exception captures anything the click throws. The assertion message
                // refers to opening the written PDF, so a Win32Exception is tolerated; any other
                // exception fails the test.
                Exception viewer = Record.Exception(() => (layered ? addIn.Ribbon.btnPDF_Layered_2x : addIn.Ribbon.btnPDF_Regular_2x).PerformClick());
                Assert.True(viewer == null || viewer is Win32Exception, "opening the PDF: " + viewer);
                // Code page 28591 is ISO-8859-1, which maps every byte to one char, so binary PDF
                // streams read without decoding errors and the textual markers stay searchable.
                string text = File.ReadAllText(pdf, System.Text.Encoding.GetEncoding(28591));
                Assert.StartsWith("%PDF", text);
                // 842 by 595 points is A4 in landscape (297 by 210 mm at 72 points per inch).
                Assert.Matches(@"/MediaBox\s*\[\s*0 0 842 595\s*\]", text);
                int layers = addIn.Ribbon.mapForm.getMapBox().Map.Layers.Count(l => l.Enabled);
                // Soft masks are themselves image objects referenced through /SMask, so
                // subtracting them leaves the visible images. The layered export must hold one per
                // enabled layer plus two more: 3 enabled layers give 5. The regular export must
                // hold a single image.
                Assert.Equal(layered ? layers + 2 : 1, Regex.Matches(text, @"/Subtype\s*/Image").Count - Regex.Matches(text, @"/SMask\s+\d+").Count);
            }
        }

        [Fact]
        public void J28_Print_DrawsTheMapOnThePage()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                Points(addIn);
                // The page drawing goes into this bitmap, which starts fully transparent; the
                // corner check at the end relies on that.
                Bitmap page = new Bitmap(1000, 800);
                // Registered before the click. When the form titled "Print" appears, the handler
                // renders one page into the bitmap and then cancels the dialog, so nothing reaches
                // a printer.
                MapKit.OnForm<Form>(f =>
                {
                    // Reads the dialog's PrintDocument through the form's private "owner" field.
                    PrintDocument document = ((PrintDialog)f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f)).Document;
                    // Takes the PrintDocument's private PrintPageEventHandler field, the delegate
                    // behind its PrintPage event, so the add-in's page handler can be called
                    // directly without a printer.
                    PrintPageEventHandler print = (PrintPageEventHandler)typeof(PrintDocument).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(x => x.FieldType == typeof(PrintPageEventHandler)).GetValue(document);
                    using (Graphics g = Graphics.FromImage(page))
                        print(document, new PrintPageEventArgs(g, new Rectangle(0, 0, 1000, 800), new Rectangle(0, 0, 1000, 800), null));
                    f.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
                }, f => f.Text == "Print");
                addIn.Ribbon.btnPrint.PerformClick();
                using (Bitmap shown = MapKit.Render(addIn))
                {
                    for (int i = 0; i < 100; i++)
                    {
                        // The map is expected at offset 100,100 on an 800-high page, so at most
                        // 700 rows of the render are sampled. A 900-high render is sampled down to
                        // y = 630.
                        int x = shown.Width * (i % 10) / 10, y = Math.Min(shown.Height, 700) * (i / 10) / 10;
                        Assert.Equal(shown.GetPixel(x, y), page.GetPixel(100 + x, 100 + y));
                    }
                    // The point 50,50 lies in the margin above and to the left of the map, so it
                    // must keep the bitmap's initial zero alpha.
                    Assert.Equal(0, page.GetPixel(50, 50).A);
                }
            }
        }

        [Fact]
        public void J29_SaveProjectThatCannotBeWrittenIsReported()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                Points(addIn);
                string emp = Path.Combine(MapKit.Temp(""), "Project.emp"), notice = null;
                MapKit.FileDialog(emp);
                // The handler matches only notices starting with "Could not save project", keeps
                // their text for the assertion, and closes them.
                MapKit.OnForm<Forms.Notification>(f => { notice = f.Controls[0].Text; f.Close(); }, f => f.Controls[0].Text.StartsWith("Could not save project"));
                addIn.Ribbon.btnSaveProject.PerformClick();
                Assert.Equal("Could not save project " + emp + ".", notice);
            }
        }

        [Fact]
        public void J29_SaveAndReopenProject_BringsTheLayersBack()
        {
            // One project path is used by both sessions below.
            string emp = MapKit.Temp(".emp");
            string[] names;
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                ExcelLayer points = Points(addIn);
                // Theming adds a separate layer, "points Range Colors", beside the plain points
                // layer; both are waited for after reopening.
                MapKit.Theme<ExcelLayer>(addIn, points, "Range Colors", null, "Value");
                MapKit.Shapefile(addIn);
                // The "Selection" layer is left out of the names that the later comparisons use.
                names = map.Layers.Select(l => l.LayerName).Where(n => n != "Selection").ToArray();
                MapKit.FileDialog(emp);
                addIn.Ribbon.btnSaveProject.PerformClick();
                Assert.True(new FileInfo(emp).Length > 0);

                // Reopening in the same session: the same path is queued, the "Close Layers"
                // question is answered Yes, and Add Map Layer loads the project.
                MapKit.FileDialog(emp);
                MapKit.OnForm<Form>(f => f.Controls.OfType<Button>().First(b => b.Text == "Yes").PerformClick(), f => f.Text == "Close Layers");
                addIn.Ribbon.btnAddMapLayer.PerformClick();
                // Layers arrive after the click returns, so each is waited for by name.
                ExcelLayer back = MapKit.WaitLayer<ExcelLayer>(addIn, "points");
                ExcelLayer themed = MapKit.WaitLayer<ExcelLayer>(addIn, "points Range Colors");
                Assert.Equal(names.OrderBy(n => n), map.Layers.Select(l => l.LayerName).OrderBy(n => n));
                // Row counts show that the data itself came back, not just the layer names: 4
                // points and 3 cities.
                Assert.Equal(4, MapKit.Rows(back.DataSource).Rows.Count);
                Assert.IsType<SharpMap.Rendering.Thematics.RangeTheme>(themed.Theme);
                Assert.Equal(3, MapKit.Rows(((VectorLayer)map.Layers["cities"]).DataSource).Rows.Count);
            }
            // Opened in a new session, the project's layers are all listed in the Layers pane.
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                // The window is shown before loading so the Layers pane can list the layers once
                // they arrive.
                addIn.Window.Show();
                MapKit.FileDialog(emp);
                addIn.Ribbon.btnAddMapLayer.PerformClick();
                MapKit.WaitLayer<ExcelLayer>(addIn, "points Range Colors");
                addIn.Ribbon.btnShowLayers.PerformClick();
                // Expects one Layers pane entry for each saved layer.
                Assert.Equal(names.Length, MapWindowTests.Listed(addIn).flpLayers.Controls.Count);
            }
        }

        /// <summary>
        /// Five places whose Visitors sum to 400, with minimum 38, maximum 120 and mean 80; the
        /// statistics test expects exactly these numbers.
        /// </summary>
        const string Places = "Name,City,X,Y,Visitors\nRijksmuseum,Amsterdam,4.8852,52.36,120\nDomtoren,Utrecht,5.1214,52.0907,64\n" +
            "Markthal,Rotterdam,4.4866,51.92,93\nMartinitoren,Groningen,6.5683,53.2193,38\nVrijthof,Maastricht,5.6889,50.8489,85";

        [Fact]
        public void J30_ExportShapefile_ReadsBackTheLayer()
        {
            using (AddIn addIn = new AddIn(Places, serviceCode: 40))
            {
                MapKit.Points(addIn, "places");
                string shp = MapKit.Temp(".shp");
                // The handler picks the layer, queues the target path, and clicks Export....
                MapKit.OnForm<ExportShapeForm>(f =>
                {
                    f.cbLayers.SelectedItem = "places";
                    MapKit.FileDialog(shp);
                    // Closes the message box titled "Export" that follows the export, so the
                    // export click can return.
                    MapKit.OnForm<Form>(m => m.Close(), m => m.Text == "Export" && m.GetType().Name.Contains("MessageBox"));
                    f.Controls.OfType<Button>().First(b => b.Text == "Export...").PerformClick();
                    // If the export left the form open without an OK result, the handler closes it
                    // so the ribbon click returns.
                    if (f.DialogResult != DialogResult.OK)
                        f.Close();
                });
                addIn.Ribbon.btnExportShape.PerformClick();
                Assert.True(File.Exists(Path.ChangeExtension(shp, ".shx")) && File.Exists(Path.ChangeExtension(shp, ".dbf")));
                FeatureDataTable back = MapKit.Rows(new ShapeFile(shp));
                Assert.Equal("Name,City,X,Y,Visitors", string.Join(",", back.Columns.Cast<System.Data.DataColumn>()));
                // Each row read back is joined into CSV with invariant culture, so 4.8852 keeps
                // its dot. Both sides are sorted, so row order does not matter, and the X and Y
                // attributes must survive as ordinary columns.
                Assert.Equal(Places.Split('\n').Skip(1).OrderBy(l => l), back.Rows.Cast<FeatureDataRow>()
                    .Select(r => string.Join(",", r.ItemArray.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))).OrderBy(l => l));
                FeatureDataRow first = back.Rows.Cast<FeatureDataRow>().Single(r => (string)r["Name"] == "Rijksmuseum");
                // Geometry is stored in the map's projection and must lie within 5 units of where
                // MapKit.Expected places those degrees.
                Assert.True(MapKit.Expected(addIn, 4.8852, 52.36).Distance(first.Geometry.Coordinate) < 5, first.Geometry.ToString());
            }
        }

        [Fact]
        public void J31_MapInfo_GetsTheRowsAndTheMapBasic()
        {
            using (AddIn addIn = new AddIn(serviceCode: 40))
            {
                Points(addIn);
                addIn.Ribbon.btnMapInfo.PerformClick();
                // The application instance is held in a private ribbon field, which is read
                // through reflection.
                FieldInfo field = typeof(ZenreVikRibbon).GetField("_mapinfoinstance", BindingFlags.Instance | BindingFlags.NonPublic);
                // Polls until the field holds an instance that has received the statement showing
                // the button pad; only then are the export file and statements read.
                AddIn.Pump(() => field.GetValue(addIn.Ribbon) is MapInfo.MapInfoApplication mi && mi.Statements.Contains("Alter ButtonPad ID 4 Show"));
                MapInfo.MapInfoApplication mapInfo = (MapInfo.MapInfoApplication)field.GetValue(addIn.Ribbon);
                // ApplicationBase normally ends with a separator, so GetDirectoryName returns the
                // base folder itself: "C:\app\bin\" gives "C:\app\bin".
                string export = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ApplicationBase), "MIexport.txt");
                string[] lines = File.ReadAllLines(export);
                Assert.Equal("x;y;a;b;c;d;e;f;g;h;i", lines[0]);
                // One header line plus the four point rows.
                Assert.Equal(5, lines.Length);
                // x and y lead each row and appear again among the lettered columns.
                Assert.Contains("4.8852;52.36;Rijksmuseum;Museumstraat;1;1071 XX;Amsterdam;Netherlands;4.8852;52.36;120", lines);
                Assert.True(mapInfo.Visible);
                // Delimiter 59 is the character code of ';', matching the separator in the export
                // file.
                Assert.Contains(mapInfo.Statements, st => st.StartsWith("Register Table \"" + export + "\" TYPE ASCII Delimiter 59"));
                Assert.Contains("Update MIexport Set Obj = CreatePoint(x,y)", mapInfo.Statements);
            }
        }

        [Fact]
        public void J35_Statistics_SummariseTheMapData()
        {
            using (AddIn addIn = new AddIn(Places, serviceCode: 40))
            {
                MapKit.Theme<ExcelLayer>(addIn, MapKit.Points(addIn, "places"), "Range Colors", null, "Visitors");
                addIn.Ribbon.btnCalcStats.PerformClick();
                StatisticsForm form = Application.OpenForms.OfType<StatisticsForm>().Single();
                try
                {
                    // Each grid row is flattened into its cell values joined by '|', with empty
                    // strings for null cells.
                    string[] rows = form.dgvStatistics.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture)))).ToArray();
                    Assert.Contains("places|Features|5||||", rows);
                    // Count 5, sum 400, minimum 38, maximum 120, mean 80, all taken from Places.
                    Assert.Contains("places|Visitors|5|400|38|120|80", rows);
                    Assert.Contains("places Range Colors|Visitors|5|400|38|120|80", rows);
                    // Neither layer may have a statistics row whose column is named Range.
                    Assert.DoesNotContain(rows, r => r.StartsWith("places") && r.Contains("|Range|"));
                }
                finally { form.Close(); }
            }
        }
    }
}
