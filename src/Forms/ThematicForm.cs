/*
 * Drives a tabbed wizard over an Excel selection: the user picks a worksheet range, chooses how
 * rows are placed (coordinate columns, address geocoding or a region column), then picks thematic
 * styling options. A constructor picks one of three modes: reverse geocoding, a data import type,
 * or choosing locations for a travel calculation form. loadForm shows, hides and fills controls
 * from that mode and from registration data. btnNext_Click checks the current page, then either
 * jumps to a fixed page index or, on the last page, gathers the chosen column ranges;
 * btnBack_Click mirrors those jumps. The chosen range lives in selectionRng, set by loadForm or
 * the range picker, each of which then calls getColumnnames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenreVik.Helpers.Objects;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreVik.Forms
{
    internal partial class ThematicForm : Form
    {
        /// <summary>
        /// Set only by the third constructor. When not null the wizard picks locations for the
        /// travel form: the options page is removed and Next finishes after the location page.
        /// </summary>
        private TravelCalculationForm _TravelForm;
        /// <summary>
        /// Taken from the ribbon; used to read the current selection, to show the range input box
        /// and to Union the pie chart columns.
        /// </summary>
        private Excel.Application _xlApp;

        /// <summary>
        /// The range the wizard works on. It stays null until a range is picked, and the picker
        /// sets it back to null when the input box is cancelled or throws.
        /// </summary>
        internal Excel.Range selectionRng;
        /// <summary>
        /// Set only by the first constructor. When true, loadForm hides the geocode option and
        /// preselects reverse geocode columns, and Next finishes after the first page.
        /// </summary>
        private bool _reverseGeocode;
        /// <summary>
        /// Set only by the second constructor. When it equals ThematicMap, loadForm shows the
        /// region column and aggregation controls and limits the thematic types, and the options
        /// page also requires an aggregation and a thematic table.
        /// </summary>
        internal DataImportType _DataImportType;

        private IContainer components;
        /// <summary>
        /// Navigation uses fixed page indices: from the first page, Next goes to 2 for geocoding, 3
        /// for the region column and 1 for coordinates; from any later page it goes to 4.
        /// </summary>
        private ZenreVik.Controls.WizardPages wizardPages;
        private TabPage tabType;
        private TabPage tabCoordinates;
        private Button btnNext;
        private Panel panel1;
        private LinkLabel lbtnSelectRange;
        private Label label1;
        private RadioButton rdbtnCoordinates;
        private Button btnBack;
        private Label label2;
        private ComboBox cbColumnY;
        private ComboBox cbColumnX;
        private Label lbColumnName2;
        private Label lbColumnName1;
        private Label label3;
        private RadioButton rdbtnGeocode;
        private ComboBox cbColumnProjection;
        private Label label4;
        private TabPage tabOptions;
        private TextBox tbLayername;
        private Label label5;
        internal CheckBox cbColumnHeader;
        private Label label8;
        private GroupBox groupBox1;
        private ComboBox cbThematicColumn;
        private Label lblThematicColumn;
        private ComboBox cbThematicType;
        private Label label6;
        private TabPage tabGeocode;
        private ComboBox cbCountry;
        private Label label13;
        private ComboBox cbCity;
        private Label label12;
        private ComboBox cbZipcode;
        private Label label11;
        private ComboBox cbHousenumber;
        private Label label10;
        private ComboBox cbStreet;
        private Label label7;
        internal CheckBox cbColumnHeaderGeo;
        private Label label9;
        private CheckBox cbRowColor;
        private Label lblLocationError;
        private Label lblOptionsError;
        private Label label14;
        private CheckBox cbCoordsAdd;
        private Label lblColumnError;
        private RadioButton rbMultipleCountry;
        private RadioButton rbSingleCountry;
        private Label label15;
        private CheckBox cbAddressAdd;
        private Panel pnlReverseGeocodeColumns;
        private Label label16;
        /// <summary>
        /// loadForm selects its first four items in reverse geocode mode, so the list must hold at
        /// least four items or SetSelected throws.
        /// </summary>
        private ListBox lbReverseGeocodeColumns;
        private RadioButton rdbtnColumn;
        private TabPage tabColumn;
        private Label lblThematicColumnError;
        private Label label18;
        private ComboBox cbDataColumn;
        private Label label19;
        private ComboBox cbShapeColumn;
        private Label label21;
        private ComboBox cbShapeTable;
        private Label label22;
        internal CheckBox checkBox4;
        private Label label24;
        private Label label20;
        private ComboBox cbThematicTable;
        private Label lblThematicTable;
        private ComboBox cbAggregation;
        private Label lblAggregation;
        private FlowLayoutPanel flowLayoutPanel1;
        /// <summary>
        /// Multi-selection used only for Pie Chart. Next needs at least two selected items, and the
        /// final step unions them into one range.
        /// </summary>
        private ListBox lbThematicColumns;

        /// <summary>
        /// Reverse geocode mode. _xlApp and _parentForm must be set before loadForm, which reads
        /// both.
        /// </summary>
        internal ThematicForm(ZenreVikRibbon parentForm, bool reverseGeocode)
        {
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _reverseGeocode = reverseGeocode;
            loadForm();
        }
        /// <summary>
        /// Data import mode. The other mode fields keep their defaults, so loadForm's travel and
        /// reverse branches are skipped.
        /// </summary>
        internal ThematicForm(ZenreVikRibbon parentForm, DataImportType dataimportType)
        {
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _DataImportType = dataimportType;
            loadForm();
        }
        /// <summary>
        /// Travel mode when TCF is given. With TCF left null this is the plain constructor, and
        /// neither travel nor reverse behaviour applies.
        /// </summary>
        internal ThematicForm(ZenreVikRibbon parentForm, TravelCalculationForm TCF = null)
        {
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _TravelForm = TCF;
            loadForm();
        }

        /// <summary>
        /// Selects a page directly without the checks in btnNext_Click.
        /// </summary>
        internal void setPage(int page)
        {
            wizardPages.SelectedIndex = page;
        }

        /// <summary>
        /// Every branch here reads flags set by the constructor, so it must run after they are
        /// assigned.
        /// </summary>
        private void loadForm()
        {
            tbLayername.Text = _parentForm.newLayerName;

            // Checkbox states carry over from global settings between wizard runs.
            cbCoordsAdd.Checked = GlobalVar.AddCoords;
            cbColumnHeaderGeo.Checked = GlobalVar.ContainsHeaders;
            cbAddressAdd.Checked = GlobalVar.AddAddress;

            // These registration checks only decide whether the add-coordinates and add-address
            // boxes are shown and enabled. Any exception leaves both boxes as the designer set
            // them.
            try
            {
                // Only this branch enables the add-address box, and only while versionOverride is
                // negative.
                if (Security.RegistrationCheck.getUsername.EndsWith("maker.example") && GlobalVar.versionOverride < 0)
                {
                    cbCoordsAdd.Visible = true;
                    cbCoordsAdd.Enabled = true;

                    cbAddressAdd.Visible = true;
                    cbAddressAdd.Enabled = true;
                }
                else if (Security.RegistrationCheck.getUsername.EndsWith("customer-one.example") || Security.RegistrationCheck.getUsername.EndsWith("customer-two.example") || Security.RegistrationCheck.getUsername.ToLower().EndsWith("customer-three.example"))
                {
                    cbCoordsAdd.Visible = true;
                    cbCoordsAdd.Enabled = true;
                }
                else if (Security.RegistrationCheck.getUsername.ToLower().Equals("user@customer-four.example") || Security.RegistrationCheck.getServiceCode.StartsWith("8") || Security.RegistrationCheck.getServiceCode.StartsWith("7"))
                {
                    cbCoordsAdd.Visible = true;
                    cbCoordsAdd.Enabled = true;
                }
                else
                {
                    // Otherwise the box is shown only when the registration allows a positive
                    // number of saved geocodes.
                    if (Security.RegistrationCheck.getMaxSavedGeocodes() > 0)
                    {
                        cbCoordsAdd.Visible = true;
                        cbCoordsAdd.Enabled = true;
                    }
                }
            }
            catch
            { }

            // Removing the options tab lowers TabPages.Count, so the "last page" tests in Next and
            // Back match one page earlier.
            if (_TravelForm != null)
            {
                wizardPages.TabPages.Remove(tabOptions);
                cbCoordsAdd.Visible = false;
                cbAddressAdd.Visible = false;
                cbRowColor.Visible = false;
                this.Text = "Select data";
            }

            if (_reverseGeocode)
            {
                rdbtnGeocode.Visible = false;
                pnlReverseGeocodeColumns.Visible = true;
                // Preselects the first four reverse geocode columns.
                for (int i = 0; i < 4; i++)
                {
                    lbReverseGeocodeColumns.SetSelected(i, true);
                }
            }

            if (_DataImportType == DataImportType.ThematicMap)
            {
                rdbtnColumn.Visible = true;

                cbThematicColumn.Visible = true;
                cbThematicTable.Visible = true;
                cbAggregation.Visible = true;

                lblThematicColumn.Visible = true;
                lblThematicTable.Visible = true;
                lblAggregation.Visible = true;
            }

            // Prefills the wizard from whatever is already selected in Excel, so the user can skip
            // the range picker.
            if (_xlApp.Selection != null)
            {
                selectionRng = _xlApp.Selection;

                if (selectionRng.Cells[1, 2] != null)
                {
                    // A selection counts only with more than one column or more than one area. For
                    // example, A1:C10 shows "A1:C10" on the link and loads its columns, while
                    // A1:A10 is ignored.
                    if (selectionRng.Columns.Count > 1 || selectionRng.Areas.Count > 1)
                    {
                        lbtnSelectRange.Text = selectionRng.get_AddressLocal(false, false, Excel.XlReferenceStyle.xlA1, null, null);
                        getColumnnames();
                    }
                }
            }

            // Together the two comparisons mean the service code is exactly 10. That level forces
            // single-country geocoding and locks the country choices. A non-numeric code throws
            // here, since these conversions sit outside the try block.
            if (Convert.ToInt32(Security.RegistrationCheck.getServiceCode) >= 10 && Convert.ToInt32(Security.RegistrationCheck.getServiceCode) <= 10)
            {
                rbSingleCountry.Checked = true;
                rbSingleCountry.Enabled = false;
                rbMultipleCountry.Enabled = false;
                cbCountry.Enabled = false;
            }
            else if (Convert.ToInt32(Security.RegistrationCheck.getServiceCode) < 10)
            {
                rdbtnGeocode.Enabled = false;
                rdbtnCoordinates.Checked = true;
            }

            // Index 0, LatLong, is preselected at the end of loadForm.
            cbColumnProjection.Items.AddRange(new object[] { "LatLong (WGS84)", "Netherlands National System (RD)", "Pop Visualisation (Google)" });

            // Index 0 differs by mode: "Individual Colors" for ThematicMap, "Fixed Color"
            // otherwise. Next requires a thematic column when the index is above 0 or the mode is
            // ThematicMap, so "Fixed Color" is the only type that can go without one.
            if (_DataImportType == DataImportType.ThematicMap)
            {
                cbThematicType.Items.AddRange(new object[] { "Individual Colors", "Range Colors" });
            }
            else
            {
                cbThematicType.Items.AddRange(new object[] { "Fixed Color", "Individual Colors", "Range Colors", "Range Sizes", "Pie Chart", "Heatmap" });
            }

            cbThematicType.SelectedIndex = 0;
            cbColumnProjection.SelectedIndex = 0;
        }

        /// <summary>
        /// Checks the current page first; any failed check returns before navigation. On the last
        /// page it gathers the column ranges, otherwise it moves to another page.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // Errors from an earlier click are hidden so only the current page's message shows.
            lblLocationError.Visible = false;
            lblOptionsError.Visible = false;
            lblColumnError.Visible = false;

            if (wizardPages.SelectedTab == tabType)
            {
                // The same rule as loadForm: at least two columns or two areas. A missing range
                // and a single-column, single-area range are both rejected.
                if (selectionRng == null || (selectionRng.Columns.Count < 2 && selectionRng.Areas.Count < 2))
                {
                    MessageBox.Show("Please select a range in your Excel sheet");
                    return;
                }
                else if (_TravelForm != null)
                {
                    // When picking destinations, the row count must match the start selection,
                    // whose count was stored when the start wizard finished.
                    if (!_TravelForm.isStartLocation)
                    {
                        if (_TravelForm.TravelStart.selectionCount != selectionRng.Rows.Count)
                        {
                            MessageBox.Show("The number of start locations and destinations must be equal");
                            return;
                        }
                    }
                }
            }
            else if (wizardPages.SelectedTab == tabCoordinates)
            {
                // Index 0 counts as no column here and in the final step, so real columns start at
                // index 1.
                if (cbColumnX.SelectedIndex < 1)
                {
                    lblLocationError.Text = "Please select a column with Longitude (X) data";
                    lblLocationError.Visible = true;
                    return;
                }
                if (cbColumnY.SelectedIndex < 1)
                {
                    lblLocationError.Text = "Please select a column with Latitude (Y) data";
                    lblLocationError.Visible = true;
                    return;
                }
                if (cbColumnProjection.SelectedIndex < 0)
                {
                    lblLocationError.Text = "Please select a projection";
                    lblLocationError.Visible = true;
                    return;
                }
            }
            else if (wizardPages.SelectedTab == tabGeocode)
            {
                // A country or country column is required even when the country combo box is
                // disabled.
                if (cbCountry.SelectedIndex < 1)
                {
                    lblColumnError.Text = "Please select a country or country column";
                    lblColumnError.Visible = true;
                    return;
                }
                // Either a zipcode or a city column is enough; the street and house number are
                // optional.
                if (cbZipcode.SelectedIndex < 1 && cbCity.SelectedIndex < 1)
                {
                    lblColumnError.Text = "Please select a zipcode column or a city column";
                    lblColumnError.Visible = true;
                    return;
                }
            }

            else if (wizardPages.SelectedTab == tabOptions)
            {
                if (this.cbThematicType.SelectedIndex < 0)
                {
                    this.lblOptionsError.Text = "Please select a thematic type";
                    this.lblOptionsError.Visible = true;
                    return;
                }
                if (this.cbThematicType.Text == "Pie Chart" && lbThematicColumns.SelectedItems.Count < 2)
                {
                    lblOptionsError.Text = "Please select at least 2 thematic columns";
                    lblOptionsError.Visible = true;
                    return;
                }
                // A thematic column is required for every type but the first, and always in
                // ThematicMap mode. Count aggregation and Pie Chart are exempt. For example,
                // "Range Colors" with no column fails unless the aggregation is "count".
                if (this.cbThematicType.SelectedIndex > 0 || _DataImportType == DataImportType.ThematicMap)
                {
                    if (this.cbThematicColumn.SelectedIndex < 1 && !this.cbAggregation.Text.Equals("count", StringComparison.CurrentCultureIgnoreCase) && cbThematicType.Text != "Pie Chart")
                    {
                        this.lblOptionsError.Text = "Please select a thematic column";
                        this.lblOptionsError.Visible = true;
                        return;
                    }
                }
                if (this.cbAggregation.SelectedIndex < 0 && _DataImportType == DataImportType.ThematicMap)
                {
                    this.lblOptionsError.Text = "Please select a aggregation type";
                    this.lblOptionsError.Visible = true;
                    return;
                }
                if (this.cbThematicTable.SelectedIndex < 0 && _DataImportType == DataImportType.ThematicMap)
                {
                    this.lblOptionsError.Text = "Please select a thematic map";
                    this.lblOptionsError.Visible = true;
                    return;
                }
            }

            // Finish happens on the last tab, or on any page past the first in travel or reverse
            // mode, since those modes have nothing after the location page.
            if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1 || (wizardPages.SelectedIndex > 0 && (_TravelForm != null || _reverseGeocode)))
            {
                if (rdbtnGeocode.Checked)
                {
                    // Slots follow a fixed order: street, house number, zipcode, city, country. A
                    // null fills each unchosen slot so the positions never shift.
                    List<Excel.Range> geocodeColumns = new List<Excel.Range>();

                    // Street is taken whenever any item is selected, index 0 included, unlike the
                    // other columns, which need an index above 0.
                    if (cbStreet.SelectedItem != null)
                        geocodeColumns.Add((Excel.Range)((ComboboxItem)cbStreet.SelectedItem).Value);
                    else
                        geocodeColumns.Add(null);

                    if (this.cbHousenumber.SelectedIndex > 0)
                        geocodeColumns.Add((Excel.Range)((ComboboxItem)cbHousenumber.SelectedItem).Value);
                    else
                        geocodeColumns.Add(null);

                    if (this.cbZipcode.SelectedIndex > 0)
                        geocodeColumns.Add((Excel.Range)((ComboboxItem)cbZipcode.SelectedItem).Value);
                    else
                        geocodeColumns.Add(null);

                    if (this.cbCity.SelectedIndex > 0)
                        geocodeColumns.Add((Excel.Range)((ComboboxItem)cbCity.SelectedItem).Value);
                    else
                        geocodeColumns.Add(null);



                    // In single-country mode the country slot stays null, and the country comes
                    // from the combo box value instead.
                    if (rbSingleCountry.Checked)
                    {
                        string country = ((ComboboxItem)cbCountry.SelectedItem).Value.ToString();
                        geocodeColumns.Add(null);
                    }
                    else
                    {
                        if (this.cbCountry.SelectedIndex > 0)
                            geocodeColumns.Add((Excel.Range)((ComboboxItem)cbCountry.SelectedItem).Value);
                        else
                            geocodeColumns.Add(null);
                    }

                    // For Pie Chart the selected columns are joined with Union, so two chosen
                    // columns become one range with two areas. Other types use the single thematic
                    // column, if one was chosen.
                    Excel.Range thematicColumn = null;
                    if (cbThematicType.Text == "Pie Chart" && lbThematicColumns.SelectedItems.Count > 0)
                    {
                        foreach (ComboboxItem selectedItem in lbThematicColumns.SelectedItems)
                        {
                            if (thematicColumn == null)
                            {
                                thematicColumn = (Excel.Range)selectedItem.Value;
                            }
                            else
                            {
                                thematicColumn = _xlApp.Union(thematicColumn, (Excel.Range)selectedItem.Value);
                            }
                        }
                    }
                    else if (this.cbThematicColumn.SelectedIndex > 0)
                    {
                        thematicColumn = (Excel.Range)((ComboboxItem)this.cbThematicColumn.SelectedItem).Value;
                    }

                    if (_TravelForm != null)
                    {
                        // Finishing the start location step stores its row count for the
                        // destination check in the first-page validation, then returns.
                        if (_TravelForm.isStartLocation)
                        {
                            _TravelForm.TravelStart.selectionCount = selectionRng.Rows.Count;
                            return;
                        }
                    }
                    else
                    {
                        // Outside travel mode, a service code other than 10 ends the click here.
                        if (Convert.ToInt32(Security.RegistrationCheck.getServiceCode) != 10)
                        {
                            return;
                        }
                    }
                }
                else if (rdbtnColumn.Checked)
                {
                    // Region column mode collects one data column, or null when nothing is
                    // selected.
                    List<Excel.Range> columns = new List<Excel.Range>();

                    if (cbDataColumn.SelectedItem != null)
                        columns.Add((Excel.Range)((ComboboxItem)cbDataColumn.SelectedItem).Value);
                    else
                        columns.Add(null);

                    Excel.Range thematicColumn = null;
                    if (cbThematicType.Text == "Pie Chart" && lbThematicColumns.SelectedItems.Count > 0)
                    {
                        foreach (ComboboxItem selectedItem in lbThematicColumns.SelectedItems)
                        {
                            if (thematicColumn == null)
                            {
                                thematicColumn = (Excel.Range)selectedItem.Value;
                            }
                            else
                            {
                                thematicColumn = _xlApp.Union(thematicColumn, (Excel.Range)selectedItem.Value);
                            }
                        }
                    }
                    else if (this.cbThematicColumn.SelectedIndex > 0)
                    {
                        thematicColumn = (Excel.Range)((ComboboxItem)this.cbThematicColumn.SelectedItem).Value;
                    }
                }
                else
                {
                    // Coordinate mode stores X then Y, with null for a column left at index 0.
                    List<Excel.Range> coordinateColumns = new List<Excel.Range>();

                    if (cbColumnX.SelectedIndex > 0)
                        coordinateColumns.Add((Excel.Range)((ComboboxItem)cbColumnX.SelectedItem).Value);
                    else
                        coordinateColumns.Add(null);
                    if (cbColumnY.SelectedIndex > 0)
                        coordinateColumns.Add((Excel.Range)((ComboboxItem)cbColumnY.SelectedItem).Value);
                    else
                        coordinateColumns.Add(null);

                    Excel.Range thematicColumn = null;
                    if (cbThematicType.Text == "Pie Chart" && lbThematicColumns.SelectedItems.Count > 0)
                    {
                        foreach (ComboboxItem selectedItem in lbThematicColumns.SelectedItems)
                        {
                            if (thematicColumn == null)
                            {
                                thematicColumn = (Excel.Range)selectedItem.Value;
                            }
                            else
                            {
                                thematicColumn = _xlApp.Union(thematicColumn, (Excel.Range)selectedItem.Value);
                            }
                        }
                    }
                    else if (this.cbThematicColumn.SelectedIndex > 0)
                    {
                        thematicColumn = (Excel.Range)((ComboboxItem)this.cbThematicColumn.SelectedItem).Value;
                    }

                    if (_TravelForm != null)
                    {
                        if (_TravelForm.isStartLocation)
                        {
                            _TravelForm.TravelStart.selectionCount = selectionRng.Rows.Count;
                            return;
                        }
                    }
                }
            }
            else
            {
                // From the first page the target depends on the location option. From any later
                // page the next stop is the options page at index 4.
                if (wizardPages.SelectedIndex == 0)
                {
                    if (rdbtnGeocode.Checked)
                        wizardPages.SelectedIndex = 2;
                    else if (rdbtnColumn.Checked)
                        wizardPages.SelectedIndex = 3;
                    else
                        wizardPages.SelectedIndex = 1;
                }
                else if (wizardPages.SelectedIndex > 0)
                {
                    // Because we have 2 options now, wiith each option the next page is different
                    // If wizardPages.SelectedIndex > 0, we're always on the last page and we need to go to options, so page 4
                    wizardPages.SelectedIndex = 4;
                }
                else
                {
                    wizardPages.SelectedIndex = wizardPages.SelectedIndex + 1;
                }

                // Back is shown on every page after the first.
                if (wizardPages.SelectedIndex > 0)
                    btnBack.Visible = true;

                // The caption becomes Finish on the last tab, and in travel or reverse mode on any
                // later page, which matches the finish test at the top of this branch.
                if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1)
                    btnNext.Text = "Finish";
                else if (wizardPages.SelectedIndex > 0)
                {
                    if (_TravelForm != null || _reverseGeocode)
                        btnNext.Text = "Finish";
                    else
                        btnNext.Text = "Next";
                }
                else
                    btnNext.Text = "Next";
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Back mirrors the jumps in Next. The geocode and column pages return to the type
            // page. Options returns to page 2 when geocoding is checked, to page 3 for the region
            // column, otherwise to page 1.
            if (wizardPages.SelectedIndex == 2)
                wizardPages.SelectedIndex = 0;
            else if (wizardPages.SelectedIndex == 3)
                wizardPages.SelectedIndex = 0;
            else if (wizardPages.SelectedIndex == 4 && !rdbtnGeocode.Checked)
                wizardPages.SelectedIndex = rdbtnColumn.Checked ? 3 : 1;
            else if (wizardPages.SelectedIndex == 4 && rdbtnGeocode.Checked)
                wizardPages.SelectedIndex = 2;
            else
                wizardPages.SelectedIndex = wizardPages.SelectedIndex - 1;

            // No page comes before the first, so Back is hidden there.
            if (wizardPages.SelectedIndex == 0)
                btnBack.Visible = false;

            // Besides the last tab, only the coordinates page in travel mode shows Finish after
            // going back.
            if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1)
                btnNext.Text = "Finish";
            else if (wizardPages.SelectedIndex == 1 && rdbtnCoordinates.Checked && _TravelForm != null)
                btnNext.Text = "Finish";
            else
                btnNext.Text = "Next";
        }

        /// <summary>
        /// Lets the user pick a range with Excel's own input box, then refreshes the link text and
        /// column lists.
        /// </summary>
        private void lbtnSelectRange_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The current positions are saved so the forms can be moved back after picking.
            int top = Top;
            int tftop = 0;
            if (_TravelForm != null)
            {
                tftop = _TravelForm.Top;
            }

            try
            {
                // Moving this form, and the travel form if present, far down clears the view of
                // the sheet while the user selects cells.
                Top = 5000;
                if (_TravelForm != null)
                {
                    _TravelForm.Top = 5000;
                }
                // A type of 8 makes InputBox return a Range. Cancelling returns a non-range value,
                // handled by the next check.
                object inputResult = _xlApp.InputBox("Select Range", Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 8);

                // On cancel the selection is cleared, the link reads "None" and the forms return
                // to their saved positions.
                if (!(inputResult is Excel.Range))
                {
                    selectionRng = null;
                    lbtnSelectRange.Text = "None";
                    Top = top;
                    if (_TravelForm != null)
                    {
                        _TravelForm.Top = tftop;
                    }
                }
                else if (inputResult is Excel.Range)
                {
                    selectionRng = (Excel.Range)inputResult;

                    Top = top;
                    if (_TravelForm != null)
                    {
                        _TravelForm.Top = tftop;
                    }

                    // The link shows the picked range's local A1 address without absolute markers,
                    // for example A1:C10.
                    lbtnSelectRange.Text = selectionRng.get_AddressLocal(false, false, Excel.XlReferenceStyle.xlA1, null, null);

                    getColumnnames();
                }
            }
            catch
            {
                // On any exception the selection is cleared and this form returns to its saved
                // position.
                selectionRng = null;
                lbtnSelectRange.Text = "None";
                Top = top;
            }
            // Focus returns to the wizard after the Excel input box closes.
            this.Focus();
        }
    }
}
