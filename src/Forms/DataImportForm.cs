/*
 * Sets up the opening state of a wizard dialog that imports data from the current Excel workbook,
 * choosing which pages, options and choice lists the user sees. All three constructors run the
 * same sequence: designer setup, copying the Excel application and ribbon from the parent, storing
 * their one mode argument, then loadForm. loadForm reads saved global defaults and licence details
 * from RegistrationCheck to show or enable checkboxes, and tailors the pages for travel,
 * reverse-geocode or thematic-map use. It then picks a starting cell range whose address and
 * column names fill the range link and column lists, and setPage lets a caller jump straight to a
 * wizard page.
 */
using ZenreVik.Controls;
using ZenreVik.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using SharpMap;
using Microsoft.Office.Interop.Excel;
using System.Windows;

namespace ZenreVik.Forms
{
    internal partial class DataImportForm : Form
    {
        /// <summary>
        /// Set only by the travel constructor; when it is non-null, loadForm removes the options
        /// page, hides the write-back and row-colour checkboxes and changes the caption.
        /// </summary>
        private TravelCalculationForm _TravelForm;
        private Microsoft.Office.Interop.Excel.Application _xlApp;
        /// <summary>
        /// The Excel range the import reads; loadForm sets it from the current selection or the
        /// sheet's used range, and being internal it can be read or replaced by other classes in
        /// the assembly.
        /// </summary>
        internal Microsoft.Office.Interop.Excel.Range selectionRng;
        /// <summary>
        /// Set only by the reverse-geocode constructor; when true, loadForm hides the geocode
        /// option and shows the list of reverse-geocode columns.
        /// </summary>
        private bool _reverseGeocode = false;
        /// <summary>
        /// Keeps its default value unless the DataImportType constructor sets it; ThematicMap
        /// reveals the column-based controls and narrows the thematic types offered.
        /// </summary>
        internal DataImportType _DataImportType;
        private System.ComponentModel.IContainer components;
        private WizardPages wizardPages;
        private System.Windows.Forms.TabPage tabType;
        private System.Windows.Forms.TabPage tabCoordinates;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.LinkLabel lbtnSelectRange;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton rdbtnCoordinates;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cbColumnY;
        private System.Windows.Forms.ComboBox cbColumnX;
        private System.Windows.Forms.Label lbColumnName2;
        private System.Windows.Forms.Label lbColumnName1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton rdbtnGeocode;
        private System.Windows.Forms.ComboBox cbColumnProjection;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TabPage tabOptions;
        private System.Windows.Forms.TextBox tbLayername;
        private System.Windows.Forms.Label label5;
        internal System.Windows.Forms.CheckBox cbColumnHeader;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cbThematicColumn;
        private System.Windows.Forms.Label lblThematicColumn;
        private System.Windows.Forms.ComboBox cbThematicType;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TabPage tabGeocode;
        private System.Windows.Forms.ComboBox cbCountry;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ComboBox cbCity;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cbZipcode;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox cbHousenumber;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cbStreet;
        private System.Windows.Forms.Label label7;
        internal System.Windows.Forms.CheckBox cbColumnHeaderGeo;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox cbRowColor;
        private System.Windows.Forms.Label lblLocationError;
        private System.Windows.Forms.Label lblOptionsError;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.CheckBox cbCoordsAdd;
        private System.Windows.Forms.Label lblColumnError;
        private System.Windows.Forms.RadioButton rbMultipleCountry;
        private System.Windows.Forms.RadioButton rbSingleCountry;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.CheckBox cbAddressAdd;
        private System.Windows.Forms.Panel pnlReverseGeocodeColumns;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.ListBox lbReverseGeocodeColumns;
        private System.Windows.Forms.RadioButton rdbtnColumn;
        private System.Windows.Forms.TabPage tabColumn;
        private System.Windows.Forms.Label lblThematicColumnError;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.ComboBox cbDataColumn;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.ComboBox cbShapeColumn;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.ComboBox cbShapeTable;
        private System.Windows.Forms.Label label22;
        internal System.Windows.Forms.CheckBox checkBox4;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox cbThematicTable;
        private System.Windows.Forms.Label lblThematicTable;
        private System.Windows.Forms.ComboBox cbAggregation;
        private System.Windows.Forms.Label lblAggregation;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.ListBox lbThematicColumns;
        private System.Windows.Forms.CheckBox cbAddToMap;

        internal DataImportForm(ZenreVikRibbon parentForm, bool reverseGeocode)
        {
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _reverseGeocode = reverseGeocode;
            // loadForm must run after _xlApp and the mode field are assigned, because it reads
            // both while building the pages.
            loadForm();
        }

        internal DataImportForm(ZenreVikRibbon parentForm, DataImportType dataimportType)
        {
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _DataImportType = dataimportType;
            loadForm();
        }

        /// <summary>
        /// TCF defaults to null, so a call passing only the parent resolves to this overload and
        /// gives a plain import with no travel form.
        /// </summary>
        internal DataImportForm(ZenreVikRibbon parentForm, TravelCalculationForm TCF = null)
        {
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _TravelForm = TCF;
            loadForm();
        }

        internal void setPage(int page)
        {
            // page is a zero-based tab index; in travel mode loadForm has already removed
            // tabOptions, so every page after it sits one index lower.
            wizardPages.SelectedIndex = page;
        }

        private void loadForm()
        {
            tbLayername.Text = _parentForm.newLayerName;
            cbCoordsAdd.Checked = GlobalVar.AddCoords;
            cbColumnHeaderGeo.Checked = GlobalVar.ContainsHeaders;
            cbAddressAdd.Checked = GlobalVar.AddAddress;

            // Any exception while reading licence details is swallowed, leaving the write-back
            // checkboxes as the designer set them.
            try
            {
                // Only the first matching branch runs; the first one unlocks every extra checkbox,
                // and each later one unlocks a smaller set.
                if (RegistrationCheck.getUsername.EndsWith("vendor.example") && GlobalVar.versionOverride < 0)
                {
                    cbCoordsAdd.Visible = true;
                    cbCoordsAdd.Enabled = true;
                    cbAddressAdd.Visible = true;
                    cbAddressAdd.Enabled = true;
                    cbAddToMap.Visible = true;
                }
                else if (RegistrationCheck.getUsername.EndsWith("customer-one.example") || RegistrationCheck.getUsername.EndsWith("customer-two.example") || RegistrationCheck.getUsername.ToLower().EndsWith("customer-three.example"))
                {
                    cbCoordsAdd.Visible = true;
                    cbCoordsAdd.Enabled = true;
                }
                else if (RegistrationCheck.getUsername.ToLower().Equals("user@customer-four.example") || RegistrationCheck.getServiceCode.StartsWith("8") || RegistrationCheck.getServiceCode.StartsWith("7"))
                {
                    cbCoordsAdd.Visible = true;
                    cbCoordsAdd.Enabled = true;
                    cbAddToMap.Visible = true;
                }
                else if (RegistrationCheck.getMaxSavedGeocodes() > 0)
                {
                    cbCoordsAdd.Visible = true;
                    cbCoordsAdd.Enabled = true;
                }
            }
            catch { }

            if (_TravelForm != null)
            {
                wizardPages.TabPages.Remove(tabOptions);
                cbCoordsAdd.Visible = false;
                cbAddressAdd.Visible = false;
                cbRowColor.Visible = false;
                Text = "Select data";
            }
            if (_reverseGeocode)
            {
                rdbtnGeocode.Visible = false;
                pnlReverseGeocodeColumns.Visible = true;
                // Preselects the first four entries of lbReverseGeocodeColumns; SetSelected throws
                // if the list holds fewer than four items.
                for (int a = 0; a < 4; a++)
                {
                    lbReverseGeocodeColumns.SetSelected(a, true);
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
            //Column sets
            cbColumnProjection.Items.AddRange(new object[] { "LatLong (WGS84)", "Netherlands National System (RD)", "Pop Visualisation (Google)" });
            // Index 0 makes LatLong (WGS84) the default projection.
            cbColumnProjection.SelectedIndex = 0;
            // Uses the current selection, or the active sheet's used range when Excel reports no
            // selection.
            selectionRng = _xlApp.Selection != null ? _xlApp.Selection : _xlApp.ActiveSheet.UsedRange;
            if (selectionRng != null)
            {
                // Selecting the range makes Excel highlight the same cells the form reports.
                selectionRng.Select();
                // A range counts as usable when it has more than one row, that is, a header plus
                // at least one data row. Its A1 address is written without dollar signs, for
                // example A1:D20, to label the link, and getColumnnames then fills the column
                // lists.
                if ((selectionRng.Columns.Count > 0 || selectionRng.Areas.Count > 1) && selectionRng.Rows.Count > 1)
                {
                    lbtnSelectRange.Text = selectionRng.Address[false, false, XlReferenceStyle.xlA1];
                    getColumnnames();
                }
                else
                {
                    // A single-row selection is replaced by the whole used range. This fallback
                    // fills the link and column lists only when the range spans more than one
                    // column or area; otherwise both stay empty.
                    selectionRng = _xlApp.ActiveSheet.UsedRange;
                    selectionRng.Select();
                    if (selectionRng.Cells[1, 2] != null)
                    {
                        if (selectionRng.Columns.Count > 1 || selectionRng.Areas.Count > 1)
                        {
                            lbtnSelectRange.Text = selectionRng.Address[false, false, XlReferenceStyle.xlA1];
                            getColumnnames();
                        }
                    }
                }
            }

            // Only a service code of exactly 10 passes this test; it fixes geocoding to a single
            // country and locks the country controls, while codes below 10 disable geocoding and
            // force coordinate import. These conversions sit outside the try above, so a
            // non-numeric code raises its exception out of loadForm.
            if (Convert.ToInt32(RegistrationCheck.getServiceCode) >= 10 && Convert.ToInt32(RegistrationCheck.getServiceCode) <= 10)
            {
                rbSingleCountry.Checked = true;
                rbSingleCountry.Enabled = false;
                rbMultipleCountry.Enabled = false;
                cbCountry.Enabled = false;
            }
            else if (Convert.ToInt32(RegistrationCheck.getServiceCode) < 10)
            {
                rdbtnGeocode.Enabled = false;
                rdbtnCoordinates.Checked = true;
            }
            // Thematic-map imports offer only the two per-value colour schemes, while other
            // imports list seven types starting with Fixed Color; index 0 selects the first entry
            // either way.
            if (_DataImportType == DataImportType.ThematicMap)
            {
                cbThematicType.Items.AddRange(new object[] { "Individual Colors", "Range Colors" });
            }
            else
            {
                cbThematicType.Items.AddRange(new object[] { "Fixed Color", "Individual Colors", "Range Colors", "Range Sizes", "Pie Chart", "Bar Chart", "Heatmap" });
            }
            cbThematicType.SelectedIndex = 0;
        }
    }
}
