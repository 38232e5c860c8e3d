/*
 * Runs the travel-order, travel-matrix and drive-time forms end to end on sheets built from CSV
 * text. Each modal dialog is filled from a callback, and the results are read back from Excel
 * cells. Order opens the order or matrix form, runs the shared data wizard through PickData, sets
 * the options and calculates. Results land on a TravelResult sheet or on the data sheet itself.
 * Other tests drive the wizard's range box by hand to cover a sheet without headers, too few
 * destinations and a cancelled pick.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using ZenreVik.Forms;
using Xunit;

namespace ZenreVik.Tests
{
    public class TravelTests
    {
        /// <summary>
        /// A header plus four stops with X as longitude and Y as latitude, which puts the stops in
        /// sheet rows 2 to 5. That is why row labels and next-stop values in the tests run from 2
        /// to 5.
        /// </summary>
        const string Stops = "Name,X,Y\nRijksmuseum,4.8852,52.36\nMarkthal,4.4866,51.92\nMartinitoren,6.5683,53.2193\nDomtoren,5.1214,52.0907\n";

        static object Cell(Worksheet sheet, int row, int column) => sheet.Cells[row, column].Value2;

        /// <summary>
        /// Both ends are included: Column(sheet, 1, 1, 5) reads A1 through A5.
        /// </summary>
        static object[] Column(Worksheet sheet, int column, int from, int to) => Enumerable.Range(from, to - from + 1).Select(r => Cell(sheet, r, column)).ToArray();

        /// <summary>The data wizard opened by a travel form's button, finished on the coordinates page (after pick, if given).</summary>
        static void PickData(Button button, System.Action<AddLayerForm> pick = null) => User.Modal<AddLayerForm>(() => button.PerformClick(), form =>
        {
            User.Click(form, "btnNext_Click");
            User.Click(form, "btnNext_Click");
            pick?.Invoke(form);
            User.Click(form, "btnNext_Click");
        });

        static Worksheet Order(AddIn addIn, string mode, bool newSheet = true, bool lastIsEnd = false, string fromAddress = null)
        {
            // Mode is compared only with "matrix"; any other value opens the travel-order form.
            // Both buttons open the same form type, so one driver serves both.
            User.Modal<TravelOrderForm>(() => (mode == "matrix" ? addIn.Ribbon.btnCalcTravelMatrix : addIn.Ribbon.btnCalcTravelOrder).PerformClick(), form =>
            {
                PickData(form.btnData);
                form.cbNewSheet.Checked = newSheet;
                form.cbLastIsEnd.Checked = lastIsEnd;
                if (fromAddress != null)
                {
                    form.tbAddress.Text = fromAddress;
                    form.rbFromAddress.Checked = true;
                }
                form.btnCalculate.PerformClick();
            });
            // With newSheet off, the results are read back from the data sheet itself.
            return newSheet ? (Worksheet)addIn.Excel.Worksheets["TravelResult"] : addIn.Sheet;
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void J32_TravelOrderWritesOrderNextStopDistanceTime(bool newSheet, bool lastIsEnd)
        {
            using (AddIn addIn = new AddIn(Stops, 42))
            {
                Worksheet sheet = Order(addIn, "Order", newSheet, lastIsEnd);
                // Without lastIsEnd, the order goes Rijksmuseum, Domtoren, Markthal, Martinitoren.
                // With it, the expected rows equal the input order, and Domtoren stays last as the
                // fixed end.
                Assert.Equal(lastIsEnd ? new object[] { "Name", "Rijksmuseum", "Markthal", "Martinitoren", "Domtoren" } : new object[] { "Name", "Rijksmuseum", "Domtoren", "Markthal", "Martinitoren" }, Column(sheet, 1, 1, 5));
                Assert.Equal(new object[] { "Order", 1.0, 2.0, 3.0, 4.0 }, Column(sheet, 4, 1, 5));
                if (newSheet && !lastIsEnd)
                {
                    // Next stop holds the stop's input row, not its sorted row. Rijksmuseum points
                    // to 5, Domtoren's input row; Domtoren points to 3, Markthal's input row; the
                    // last stop has none.
                    Assert.Equal(new object[] { "Next stop", 5.0, 3.0, 4.0, null }, Column(sheet, 5, 1, 5));
                    Assert.Equal(new object[] { "Distance", "Time" }, new[] { Cell(sheet, 1, 6), Cell(sheet, 1, 7) });
                    // Here distance is in metres and time in seconds. A time between distance/13.9
                    // and distance/13.8 seconds means roughly 13.8 to 13.9 m/s, about 50 km/h.
                    Assert.InRange((double)Cell(sheet, 2, 6), 33000, 35000);
                    Assert.InRange((double)Cell(sheet, 2, 7), 33000 / 13.9, 35000 / 13.8);
                }
            }
        }

        [Fact]
        public void J32_TravelOrderStartsAtTheFirstRowWithCoordinates()
        {
            // The first data row has no coordinates. Substring drops the header of Stops, so the
            // four stops follow as rows 3 to 6.
            using (AddIn addIn = new AddIn("Name,X,Y\nNowhere,,\n" + Stops.Substring(Stops.IndexOf('\n') + 1), 42))
            {
                Worksheet sheet = Order(addIn, "Order");
                // The coordinate-less row is not among the first five rows, and Rijksmuseum still
                // starts the order.
                Assert.Equal(new object[] { "Name", "Rijksmuseum", "Domtoren", "Markthal", "Martinitoren" }, Column(sheet, 1, 1, 5));
                Assert.Equal(new object[] { "Order", 1.0, 2.0, 3.0, 4.0 }, Column(sheet, 4, 1, 5));
            }
        }

        [Fact]
        public void J32_TravelOrderSortsASheetWithoutHeaderRow()
        {
            // Without a header every line is data. Domtoren sits in row 1 and is left out by the
            // range chosen below.
            using (AddIn addIn = new AddIn("Domtoren,5.1214,52.0907\nRijksmuseum,4.8852,52.36\nMartinitoren,6.5683,53.2193\nMarkthal,4.4866,51.92\n", 42))
            {
                User.Modal<TravelOrderForm>(() => addIn.Ribbon.btnCalcTravelOrder.PerformClick(), form =>
                {
                    User.Modal<AddLayerForm>(() => form.btnData.PerformClick(), data =>
                    {
                        // The link handler is called with null sender and arguments to open the
                        // range box. The last argument picks the form whose title is Input.
                        User.Modal<Form>(() => User.Call(data, "lbtnSelectRange_LinkClicked", null, null), box =>
                        {
                            // A2:C4 covers only Rijksmuseum, Martinitoren and Markthal, so three
                            // stops are ordered.
                            box.Controls.OfType<TextBox>().First().Text = "A2:C4";
                            box.Controls.OfType<Button>().First().PerformClick();
                        }, box => box.Text == "Input");
                        User.Get<CheckBox>(data, "cbColumnHeader").Checked = false;
                        User.Click(data, "btnNext_Click");
                        MapKit.Press(User.Get<CheckBox>(data, "rdbtnCoordinates"));
                        // Index n matches sheet column n here: 2 and 3 are B and C, just as 4 and
                        // 5 are D and E in Destinations.
                        User.Get<ComboBox>(data, "cbColumnX").SelectedIndex = 2;
                        User.Get<ComboBox>(data, "cbColumnY").SelectedIndex = 3;
                        User.Click(data, "btnNext_Click");
                    });
                    form.cbNewSheet.Checked = false;
                    form.btnCalculate.PerformClick();
                });
                // ContainsHeaders is global state, and unchecking the header box may have cleared
                // it, so it is set back to true for the later tests.
                GlobalVar.ContainsHeaders = true;
                // Domtoren, outside the range, ends up last with no order, and the three ordered
                // stops move above it.
                Assert.Equal(new object[] { "Rijksmuseum", "Markthal", "Martinitoren", "Domtoren" }, Column(addIn.Sheet, 1, 1, 4));
                Assert.Equal(new object[] { 1.0, 2.0, 3.0, null }, Column(addIn.Sheet, 4, 1, 4));
            }
        }

        [Fact]
        public void J33_TravelMatrixSheetHasDistanceAndTimeBlocks()
        {
            using (AddIn addIn = new AddIn(Stops, 42))
            {
                Worksheet sheet = Order(addIn, "matrix");
                // Each block labels stops by their sheet rows 2 to 5, both down column A and along
                // the block's second row. The time block repeats that layout starting at row 9.
                object[] rows = { 2.0, 3.0, 4.0, 5.0 };
                Assert.Equal(new object[] { "Distance (km)", null }.Concat(rows), Column(sheet, 1, 1, 6));
                Assert.Equal(rows, Enumerable.Range(2, 4).Select(c => Cell(sheet, 2, c)));
                Assert.Equal(new object[] { "Time (min)", null }.Concat(rows), Column(sheet, 1, 9, 14));
                Assert.Equal(rows, Enumerable.Range(2, 4).Select(c => Cell(sheet, 10, c)));
                // The diagonal is empty because C3 would be stop 2 to itself. E3 (2 to 5) and B6
                // (5 to 2) are both 34 km, and E11 gives 41 min for the same pair.
                Assert.Null(Cell(sheet, 3, 2));
                Assert.Equal(34.0, Cell(sheet, 3, 5));
                Assert.Equal(34.0, Cell(sheet, 6, 2));
                Assert.Equal(41.0, Cell(sheet, 11, 5));
            }
        }

        [Fact]
        public void J33_TravelMatrixFromAnAddressStartsAtItsFirstMatch()
        {
            using (AddIn addIn = new AddIn(Stops, 10))
            {
                // With an address start, A1 holds a From title with the address, and the distance
                // row moves to row 3 with the address's distances.
                Worksheet sheet = Order(addIn, "matrix", fromAddress: "Stationsplein 1");
                // PDOK lists Stationsplein 1 in Amsterdam first (then Rotterdam, Arnhem): 2 km to the Rijksmuseum
                Assert.Equal(new object[] { "From Stationsplein 1", "Distance (km)", 2.0 }, new[] { Cell(sheet, 1, 1), Cell(sheet, 3, 1), Cell(sheet, 3, 2) });
            }
        }

        [Fact]
        public void J33_TravelMatrixFromAddressSkipsAnEmptyFirstRow()
        {
            using (AddIn addIn = new AddIn("Name,X,Y\nNowhere,,\n" + Stops.Substring(Stops.IndexOf('\n') + 1), 42))
            {
                Worksheet sheet = Order(addIn, "matrix", fromAddress: "Damrak 1 Amsterdam");
                // The labels skip the empty data row, so the stops are sheet rows 3 to 6. Row 3
                // gives the address's distances to them in that order: 2, 58, 146 and 35 km.
                Assert.Equal(new object[] { null, 3.0, 4.0, 5.0, 6.0 }, Enumerable.Range(1, 5).Select(c => Cell(sheet, 2, c)));
                Assert.Equal(new object[] { "Distance (km)", 2.0, 58.0, 146.0, 35.0 }, Enumerable.Range(1, 5).Select(c => Cell(sheet, 3, c)));
            }
        }

        /// <summary>
        /// Each row is one trip from X,Y to ToX,ToY.
        /// </summary>
        const string Trips = "Name,X,Y,ToX,ToY\nA,4.8852,52.36,5.1214,52.0907\nB,4.4866,51.92,6.5683,53.2193\n";

        /// <summary>
        /// Points the wizard's coordinate columns at D and E, the destination columns of Trips.
        /// </summary>
        static void Destinations(AddLayerForm form)
        {
            User.Get<ComboBox>(form, "cbColumnX").SelectedIndex = 4;
            User.Get<ComboBox>(form, "cbColumnY").SelectedIndex = 5;
        }

        [Fact]
        public void J34_DriveTimesPerStartAndDestinationRow()
        {
            using (AddIn addIn = new AddIn(Trips, 42))
            {
                User.Modal<TravelCalculationForm>(() => addIn.Ribbon.btnCalcDrivetimes.PerformClick(), form =>
                {
                    PickData(form.btnStart);
                    PickData(form.btnDestination, Destinations);
                    form.btnCalculate.PerformClick();
                });
                Worksheet sheet = (Worksheet)addIn.Excel.Worksheets["TravelResult"];
                Assert.Equal(new object[] { "Start", "Destination", "Distance (km)", "Time (min)" }, Enumerable.Range(1, 4).Select(c => Cell(sheet, 1, c)));
                // Start and Destination hold the trip's sheet row, which is 2 for trip A.
                Assert.Equal(new object[] { 2.0, 2.0 }, new[] { Cell(sheet, 2, 1), Cell(sheet, 2, 2) });
                // This sheet uses kilometres and minutes. Trip B's time must equal distance/50*60
                // to the nearest whole minute, an average of 50 km/h.
                Assert.InRange((double)Cell(sheet, 2, 3), 33, 35);
                Assert.InRange((double)Cell(sheet, 3, 3), 195, 210);
                Assert.Equal((double)Cell(sheet, 3, 3) / 50 * 60, (double)Cell(sheet, 3, 4), 0);
            }
        }

        [Fact]
        public void DriveTimesRefuseFewerDestinationsThanStarts()
        {
            using (AddIn addIn = new AddIn(Trips, 42))
            {
                string error = null;
                User.Modal<TravelCalculationForm>(() => addIn.Ribbon.btnCalcDrivetimes.PerformClick(), form =>
                {
                    PickData(form.btnStart);
                    User.Modal<AddLayerForm>(() => form.btnDestination.PerformClick(), data =>
                    {
                        User.Modal<Form>(() => User.Call(data, "lbtnSelectRange_LinkClicked", null, null), box =>
                        {
                            // A1:E2 takes the header and one trip, which gives one destination
                            // against two starts.
                            box.Controls.OfType<TextBox>().First().Text = "A1:E2";
                            box.Controls.OfType<Button>().First().PerformClick();
                        }, box => box.Text == "Input");
                        User.Click(data, "btnNext_Click");
                        // The error label is read while the wizard is still open, before its
                        // callback returns.
                        error = User.Get<Label>(data, "lblLayerTypeError").Text;
                    });
                    Assert.False(form.btnCalculate.Enabled);
                });
                Assert.Equal("The number of start locations and destinations must be equal", error);
            }
        }

        [Fact]
        public void CancelledRangePickBringsTheTravelFormBack()
        {
            using (AddIn addIn = new AddIn(Trips, 42))
            {
                int top = 0, after = 0;
                User.Modal<TravelCalculationForm>(() => addIn.Ribbon.btnCalcDrivetimes.PerformClick(), form =>
                {
                    // Closing the Input box without a range must leave the travel form where it
                    // was, so its Top is recorded before and after the wizard.
                    top = form.Top;
                    User.Modal<AddLayerForm>(() => form.btnStart.PerformClick(), data =>
                        User.Modal<Form>(() => User.Call(data, "lbtnSelectRange_LinkClicked", null, null), box => box.Close(), box => box.Text == "Input"));
                    after = form.Top;
                });
                Assert.Equal(top, after);
            }
        }
    }
}
