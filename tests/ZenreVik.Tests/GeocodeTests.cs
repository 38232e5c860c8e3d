/*
 * Drives the geocoding features through their dialogs and ribbon buttons, then checks what lands
 * on the sheet and on the map. User gives the tests reflection access to private fields and
 * handlers. Its Modal method answers a modal form from a WinForms timer that ticks inside the
 * form's own message loop, while the code that opened the form is still blocked. Each test builds
 * a fresh AddIn with its own CSV and service tier. Results are read back as cell values, feature
 * rows of named map layers, or the text of the last Notification form.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharpMap.Layers;
using Xunit;

namespace ZenreVik.Tests
{
    /// <summary>What a user does in the add-in's windows: private fields, clicks, modal dialogs.</summary>
    internal static class User
    {
        /// <summary>
        /// Public and non-public, instance and static, so the tests can reach the designer's
        /// private controls and private event handlers.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        internal static T Get<T>(object o, string name) => (T)o.GetType().GetField(name, All).GetValue(o);

        /// <summary>
        /// Picks the first method with this name and argument count. Argument types are not
        /// compared, so among same-arity overloads the first one returned wins.
        /// </summary>
        internal static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(o, args);

        /// <summary>
        /// Event handlers take (sender, EventArgs), so a null sender and empty args are enough to
        /// run a Click handler.
        /// </summary>
        internal static void Click(object form, string handler) => Call(form, handler, null, EventArgs.Empty);

        /// <summary>Runs start (which shows a modal T) and acts on T once it shows; the dialog is closed afterwards.</summary>
        internal static void Modal<T>(Action start, Action<T> act, Func<T, bool> when = null) where T : Form
        {
            Exception error = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (when == null || when(f)));
                if (form == null)
                    return;
                timer.Stop();
                // An exception thrown inside a Tick handler would escape into the message loop
                // rather than the test. It is kept here and rethrown, wrapped with the dialog
                // type's name, after start() returns.
                try { act(form); } catch (Exception x) { error = x; }
                // Closing the form ends ShowDialog, so start() can return even when act did not
                // dismiss the dialog.
                if (!form.IsDisposed && form.Visible)
                    form.Close();
            };
            timer.Start();
            try { start(); } finally { timer.Dispose(); }
            if (error != null)
                throw new Exception("in " + typeof(T).Name, error);
        }

        /// <summary>Runs start and answers its file dialog (under Mono a form of its own) with path.</summary>
        internal static void OpenFile(Action start, string path) => Modal<Form>(start, f =>
        {
            // The editable combo box that is not the directory combo is the file-name field.
            f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType().Name != "DirComboBox").Text = path;
            f.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
        }, f => f.GetType().FullName.Contains("CommonDialog"));

        internal static string Notice() =>
            Application.OpenForms.OfType<Forms.Notification>().Select(f => f.Controls[0].Text).LastOrDefault();
    }

    public class GeocodeTests
    {
        /// <summary>
        /// Three addresses. The third must come back as "No Match" (row 4), so only two features
        /// are expected on the map.
        /// </summary>
        const string Addresses = "Name,Street,Housenumber,Zipcode,City,Country\n" +
            "Dam,Damrak,1,1012 LG,Amsterdam,Netherlands\nDom,Domplein,29,3512 JE,Utrecht,Netherlands\nNone,Nergensweg,9,9999 ZZ,Atlantis,Netherlands\n";

        /// <summary>
        /// Reads Value2 with 1-based row and column, so numbers come back as double (1.0, not 1).
        /// </summary>
        internal static object Cell(AddIn addIn, int row, int column) => addIn.Sheet.Cells[row, column].Value2;

        [Fact]
        public void J11_GeocodeWizardMakesLayerAndWritesColumns()
        {
            // Service code 80.
            using (AddIn addIn = new AddIn(Addresses, 80))
            {
                User.Modal<Forms.AddLayerForm>(() => addIn.Ribbon.btnExcelData.PerformClick(), form =>
                {
                    User.Get<CheckBox>(form, "cbCoordsAdd").Checked = true;
                    User.Get<CheckBox>(form, "cbAddressAdd").Checked = true;
                    // Up to four Next clicks; the loop stops early once the wizard has closed
                    // itself.
                    for (int i = 0; i < 4 && !form.IsDisposed; i++)
                        User.Click(form, "btnNext_Click");
                });
                // Waits for column G of row 4, the last row's Result cell, so all three rows have
                // been written before anything is read.
                AddIn.Pump(() => Cell(addIn, 4, 7) != null, 10000);
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                ExcelLayer layer = (ExcelLayer)map.GetLayerByName("layer");
                AddIn.Pump(() => layer.DataSource != null, 10000);
                SharpMap.Data.FeatureDataTable found = ((SharpMap.Data.Providers.FeatureProvider)layer.DataSource).Features;
                Assert.Equal(2, found.Rows.Count);
                Assert.Equal(new GeoAPI.Geometries.Coordinate(4.89702, 52.37601), ((SharpMap.Data.FeatureDataRow)found.Rows[0]).Geometry.Coordinate);
                // New columns start at G (7), just after the six input columns A to F, and run for
                // eight columns to N. Row 3, column 13 (M) is the City of the second address. The
                // country is written back as "NLD", not as the sheet's "Netherlands".
                Assert.Equal(new object[] { "Result", "X", "Y", "Street", "Housenumber", "Zipcode", "City", "Country" }, Enumerable.Range(7, 8).Select(c => Cell(addIn, 1, c)));
                Assert.Equal(new object[] { "Housenumber", 4.89702, 52.37601, "Damrak", 1.0, "1012 LG", "Amsterdam", "NLD" }, Enumerable.Range(7, 8).Select(c => Cell(addIn, 2, c)));
                Assert.Equal("Utrecht", Cell(addIn, 3, 13));
                Assert.Equal("No Match", Cell(addIn, 4, 7));
                // These GlobalVar flags are static and outlive this AddIn, so they are turned back
                // off for later tests.
                GlobalVar.AddCoords = GlobalVar.AddAddress = false;
            }
        }

        [Fact]
        public void J19_ReverseGeocodeWritesChosenFieldsPerRow()
        {
            // Uses Sample's nine columns A to I, so the two chosen fields land in J (10) and K
            // (11).
            using (AddIn addIn = new AddIn())
            {
                User.Modal<Forms.AddLayerForm>(() => addIn.Ribbon.btnReverseGeocode.PerformClick(), form =>
                {
                    ListBox fields = User.Get<ListBox>(form, "lbReverseGeocodeColumns");
                    // Clears the list's default selection so only Street and City are written.
                    fields.ClearSelected();
                    fields.SetSelected(fields.Items.IndexOf("Street"), true);
                    fields.SetSelected(fields.Items.IndexOf("City"), true);
                    for (int i = 0; i < 3 && !form.IsDisposed; i++)
                        User.Click(form, "btnNext_Click");
                });
                Assert.Equal(new object[] { "Street", "City" }, new[] { Cell(addIn, 1, 10), Cell(addIn, 1, 11) });
                // Rows 4 and 5 expect "Coolsingel" and "Grote Markt", not the sheet's own Street
                // values. This shows the street comes back from the service rather than being
                // copied.
                Assert.Equal(new object[] { "Museumstraat", "Domplein", "Coolsingel", "Grote Markt" }, Enumerable.Range(2, 4).Select(r => Cell(addIn, r, 10)));
                Assert.Equal(new object[] { "Amsterdam", "Utrecht", "Rotterdam", "Groningen" }, Enumerable.Range(2, 4).Select(r => Cell(addIn, r, 11)));
            }
        }

        [Theory]
        [InlineData(10, "PDOK", "Damrak 1 Amsterdam", 4.89702, 52.37601, null)]
        [InlineData(15, "PDOK", "Nergensweg 9", 0, 0, "Could not find a result for: \n Nergensweg 9")]
        [InlineData(20, "Here", "Damrak 1 Amsterdam", 0, 0, "Your license does not allow results outside ")]
        [InlineData(50, "Spectrum", "Domplein 29", 5.1214, 52.0907, null)]
        [InlineData(80, "Here", "Stationshal 12 Utrecht", 5.1101, 52.0894, null)]
        [InlineData(80, "Here", "Nergensweg 9", 0, 0, "Could not find a result for: \n Nergensweg 9")]
        [InlineData(80, "Here", "", 0, 0, "Could not find a result for: \n ")]
        public void J18_FindLocationByTheTiersGeocoder(int tier, string geocoder, string text, double lon, double lat, string notice)
        {
            using (AddIn addIn = new AddIn(serviceCode: tier))
            {
                Assert.Equal(geocoder, GlobalVar.Geocoder);
                addIn.Ribbon.ebLocation.Text = text;
                addIn.Ribbon.btnFindLocation.PerformClick();
                SharpMap.Map map = addIn.Ribbon.mapForm.getMapBox().Map;
                ExcelLayer layer = map.GetLayerByName("Search Results") as ExcelLayer;
                Assert.Equal(notice, notice == null ? null : User.Notice());
                Assert.Equal(notice == null, layer != null);
                if (layer != null)
                {
                    // One feature, centred within 5 map units of the point ToolTests.World gives
                    // for lon/lat. The search also sets the zoom to 500 (to 3 decimals) and
                    // centres the map on the result.
                    Assert.Single(((SharpMap.Data.Providers.FeatureProvider)layer.DataSource).Features.Rows);
                    Assert.True(layer.Envelope.Centre.Distance(ToolTests.World(addIn, lon, lat)) < 5);
                    Assert.Equal(500, map.Zoom, 3);
                    Assert.True(map.Center.Distance(layer.Envelope.Centre) < 1);
                }
            }
        }

        [Theory]
        [InlineData("NLD", "", 10, true)]
        [InlineData("NL", "", 10, true)]
        [InlineData("DEU", "", 10, false)]
        [InlineData("NLD", "nld", 20, true)]
        [InlineData("NLD", "", 20, false)]
        [InlineData("DEU", "", 50, true)]
        [InlineData("DEU", "", 89, true)]
        [InlineData(null, "", 80, false)]
        public void GeoResultsAreKeptToTheLicencedCountry(string result, string licence, int tier, bool valid)
        {
            Assert.Equal(valid, new Security.RegistrationCheck().CheckValidGeoResult(result, licence, tier));
        }

        [Theory]
        [InlineData("x\n", "n", "lblLayerTypeError", "Please select a range in your Excel sheet")]
        [InlineData("Street,City\nDamrak 1,Amsterdam\n", "nnn", "lblColumnError", "Please select a country or country column")]
        [InlineData("Street,Country\nDamrak,Netherlands\n", "nnn", "lblColumnError", "Please select a zipcode column or a city column")]
        [InlineData("Name,X\nA,4.9\n", "ncn", "lblLocationError", "Please select a column with Latitude (Y) data")]
        public void WizardNamesTheMissingChoice(string csv, string steps, string label, string message)
        {
            using (AddIn addIn = new AddIn(csv, 80))
            {
                User.Modal<Forms.AddLayerForm>(() => addIn.Ribbon.btnExcelData.PerformClick(), form =>
                {
                    foreach (char step in steps)
                        if (step == 'n') User.Click(form, "btnNext_Click");
                        else User.Call(User.Get<CheckBox>(form, "rdbtnCoordinates"), "OnClick", EventArgs.Empty);
                    // Checks both the text and visibility of the label for the step that failed.
                    Assert.Equal(message, User.Get<Label>(form, label).Text);
                    Assert.True(User.Get<Label>(form, label).Visible);
                });
            }
        }
    }
}
