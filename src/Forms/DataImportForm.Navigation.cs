/*
 * Runs the Next, Back and range-selection actions of a multi-page Excel import wizard. Next checks
 * the controls of the current tab, then either jumps to the page for the chosen location method
 * or, on the finishing step, collects the chosen Excel columns into location and thematic ranges.
 * Back undoes those jumps so both buttons stay in step. The range link hides the form while
 * Excel's range picker is open and stores the picked range in selectionRng, which Next checks on
 * the type page and which also sets the travel start/destination count. Page indices 0 to 4 are
 * the type, coordinates, geocode, region column and options pages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BruTile;
using SharpMap.Data;
using Excel = Microsoft.Office.Interop.Excel;
using GeoAPI.Geometries;
using SharpMap;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Styles;
using System.Net.Sockets;
using ZenreVik.Security;

namespace ZenreVik.Forms
{
    internal partial class DataImportForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Runs in three stages: check the current tab and return early with a message on the first
        /// failure, then either finish or move forward. The Next button's text always reflects what
        /// the next click will do.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // Hides the error labels left by an earlier failed click, so only the message for the
            // current check can show.
            lblLocationError.Visible = false;
            lblOptionsError.Visible = false;
            lblColumnError.Visible = false;
            // The global flag is set to the opposite of the checkbox state on every click, before
            // any check can return early.
            GlobalVar.addNewLayerToMap = !cbAddToMap.Checked;

            // Type page: a range must have been picked with the Select Range link.
            if (wizardPages.SelectedTab == tabType)
            {
                // A range object that has neither columns nor areas counts as no selection, the
                // same as null.
                if (selectionRng == null || (selectionRng.Columns.Count < 1 && selectionRng.Areas.Count < 1))
                {
                    MessageBox.Show("Please select a range in your Excel sheet");
                    return;
                }

                // When choosing destinations for a travel form, the row count must equal the start
                // count that an earlier finish stored in TravelStart.selectionCount. For example,
                // 10 start rows and 8 destination rows block the wizard here.
                if (_TravelForm != null && !_TravelForm.isStartLocation && _TravelForm.TravelStart.selectionCount != selectionRng.Rows.Count)
                {
                    MessageBox.Show("The number of start locations and destinations must be equal");
                    return;
                }

            }
            else if (wizardPages.SelectedTab == tabCoordinates)
            {
                // Hides the add-to-map checkbox as soon as Next is clicked on the coordinates
                // page, even if the checks below then fail.
                cbAddToMap.Visible = false;
                // Index 0 of these combo boxes is treated as no choice, so X and Y need an index
                // of 1 or more. The projection only needs an index of 0 or more.
                if (cbColumnX.SelectedIndex < 1)
                {
                    lblLocationError.Text = "Please select a column with Longitude (X) data";
                    lblLocationError.Visible = true;
                    return;
                }
                else if (cbColumnY.SelectedIndex < 1)
                {
                    lblLocationError.Text = "Please select a column with Latitude (Y) data";
                    lblLocationError.Visible = true;
                    return;
                }
                else if (cbColumnProjection.SelectedIndex < 0)
                {
                    lblLocationError.Text = "Please select a projection";
                    lblLocationError.Visible = true;
                    return;
                }
            }
            else if (wizardPages.SelectedTab == tabGeocode)
            {
                // Geocoding needs a country, either a country column or a single fixed country,
                // plus at least one of zipcode or city. Street and house number are optional.
                if (cbCountry.SelectedIndex < 1)
                {
                    lblColumnError.Text = "Please select a country or country column";
                    lblColumnError.Visible = true;
                    return;
                }
                else if (cbZipcode.SelectedIndex < 1 && cbCity.SelectedIndex < 1)
                {
                    lblColumnError.Text = "Please select a zipcode column or a city column";
                    lblColumnError.Visible = true;
                    return;
                }
            }
            else if (wizardPages.SelectedTab == tabOptions)
            {
                // Pie and bar charts need at least two columns from the multi-select list. Other
                // thematic types use the single-column combo box.
                if (cbThematicType.SelectedIndex < 0)
                {
                    lblOptionsError.Text = "Please select a thematic type";
                    lblOptionsError.Visible = true;
                    return;
                }
                else if (cbThematicType.Text == "Pie Chart" || cbThematicType.Text == "Bar Chart")
                {
                    if (lbThematicColumns.SelectedItems.Count < 2)
                    {
                        lblOptionsError.Text = "Please select at least 2 thematic columns";
                        lblOptionsError.Visible = true;
                        return;
                    }
                }
                else if (cbThematicType.SelectedIndex > 0 || _DataImportType == DataImportType.ThematicMap)
                {
                    // A thematic column is not required when the aggregation text is "count",
                    // compared case-insensitively in the current culture. For example, "Count"
                    // with no column chosen passes this check.
                    if (cbThematicColumn.SelectedIndex < 1 && !cbAggregation.Text.Equals("count", StringComparison.CurrentCultureIgnoreCase) && !(cbThematicType.Text == "Pie Chart") && !(cbThematicType.Text == "Bar Chart"))
                    {
                        lblOptionsError.Text = "Please select a thematic column";
                        lblOptionsError.Visible = true;
                        return;
                    }
                }

                // The aggregation and thematic table choices are required only for the ThematicMap
                // import type. For other types, an empty choice is let through.
                if (cbAggregation.SelectedIndex < 0 && _DataImportType == DataImportType.ThematicMap)
                {
                    lblOptionsError.Text = "Please select a aggregation type";
                    lblOptionsError.Visible = true;
                    return;
                }

                if (cbThematicTable.SelectedIndex < 0 && _DataImportType == DataImportType.ThematicMap)
                {
                    lblOptionsError.Text = "Please select a thematic map";
                    lblOptionsError.Visible = true;
                    return;
                }
            }

            //If Travel form or finish
            if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1 || (wizardPages.SelectedIndex > 0 && (_TravelForm != null || _reverseGeocode)))
            {
                // The Finish path runs on the last page, or on any page after the first when there
                // is a travel form or reverse geocoding. Each location method builds its own list
                // of location columns.
                if (rdbtnGeocode.Checked)
                {
                    // The list is positional: street, house number, zipcode, city, country, with
                    // null filling each slot that has no choice. With only zipcode and city
                    // chosen, the list is [null, null, zip, city, null].
                    List<Microsoft.Office.Interop.Excel.Range> locationColumns = new List<Excel.Range>();
                    if (cbStreet.SelectedItem != null)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbStreet.SelectedItem).Value);
                    else locationColumns.Add(null);

                    if (cbHousenumber.SelectedIndex > 0)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbHousenumber.SelectedItem).Value);
                    else locationColumns.Add(null);

                    if (cbZipcode.SelectedIndex > 0)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbZipcode.SelectedItem).Value);
                    else locationColumns.Add(null);

                    if (cbCity.SelectedIndex > 0)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbCity.SelectedItem).Value);
                    else locationColumns.Add(null);

                    // In single-country mode the country slot stays null, because the country is a
                    // fixed value and not a sheet column.
                    if (rbSingleCountry.Checked)
                    {
                        string defCountry = ((Helpers.Objects.ComboboxItem)cbCountry.SelectedItem).Value.ToString();
                        locationColumns.Add(null);
                    }
                    else if (cbCountry.SelectedIndex > 0)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbCountry.SelectedItem).Value);
                    else locationColumns.Add(null);

                    // For pie and bar charts, all chosen columns are merged into one multi-area
                    // range with Excel's Union. For example, choosing columns B and D gives one
                    // range with two areas. If nothing is chosen in the list, the single combo box
                    // is used instead.
                    Excel.Range ThematicColumn = null;
                    if (cbThematicType.Text == "Pie Chart" || cbThematicType.Text == "Bar Chart")
                    {
                        if (lbThematicColumns.SelectedItems.Count > 0)
                        {
                            foreach (Helpers.Objects.ComboboxItem item in lbThematicColumns.SelectedItems)
                            {
                                if (ThematicColumn == null)
                                    ThematicColumn = (Excel.Range)item.Value;
                                else ThematicColumn = _xlApp.Union(ThematicColumn, (Excel.Range)item.Value);
                            }
                        }
                        else if (cbThematicColumn.SelectedIndex > 0)
                            ThematicColumn = (Excel.Range)((Helpers.Objects.ComboboxItem)cbThematicColumn.SelectedItem).Value;
                    }
                    else if (cbThematicColumn.SelectedIndex > 0)
                        ThematicColumn = (Excel.Range)((Helpers.Objects.ComboboxItem)cbThematicColumn.SelectedItem).Value;

                    // When picking travel start locations, the number of selected rows is stored
                    // for the destination check on the type page, and the method returns without
                    // further work.
                    if (_TravelForm != null)
                    {
                        #region Travel form
                        if (_TravelForm.isStartLocation)
                        {
                            _TravelForm.TravelStart.selectionCount = selectionRng.Rows.Count;
                            return;
                        }
                        #endregion
                    }
                    else
                    {
                        Convert.ToInt32(RegistrationCheck.getServiceCode);
                    }
                }
                else if (rdbtnColumn.Checked)
                {
                    // The region-column method has a single location slot, holding the chosen data
                    // column or null.
                    List<Microsoft.Office.Interop.Excel.Range> locationColumns = new List<Excel.Range>();
                    if (cbDataColumn.SelectedItem != null)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbDataColumn.SelectedItem).Value);
                    else locationColumns.Add(null);

                    Excel.Range ThematicColumn = null;
                    if (cbThematicType.Text == "Pie Chart" || cbThematicType.Text == "Bar Chart")
                    {
                        if (lbThematicColumns.SelectedItems.Count > 0)
                        {
                            foreach (Helpers.Objects.ComboboxItem item in lbThematicColumns.SelectedItems)
                            {
                                if (ThematicColumn == null)
                                    ThematicColumn = (Excel.Range)item.Value;
                                else ThematicColumn = _xlApp.Union(ThematicColumn, (Excel.Range)item.Value);
                            }
                        }
                        else if (cbThematicColumn.SelectedIndex > 0)
                            ThematicColumn = (Excel.Range)((Helpers.Objects.ComboboxItem)cbThematicColumn.SelectedItem).Value;
                    }
                    else if (cbThematicColumn.SelectedIndex > 0)
                        ThematicColumn = (Excel.Range)((Helpers.Objects.ComboboxItem)cbThematicColumn.SelectedItem).Value;
                }
                else
                {
                    //Excel Coordinates
                    List<Microsoft.Office.Interop.Excel.Range> locationColumns = new List<Excel.Range>();
                    // The coordinates method uses two positional slots, X and then Y. The same
                    // index-0-means-none rule applies as in the coordinates page checks.
                    if (cbColumnX.SelectedIndex > 0)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbColumnX.SelectedItem).Value);
                    else locationColumns.Add(null);

                    if (cbColumnY.SelectedIndex > 0)
                        locationColumns.Add((Excel.Range)((Helpers.Objects.ComboboxItem)cbColumnY.SelectedItem).Value);
                    else locationColumns.Add(null);

                    Excel.Range ThematicColumn = null;
                    if (cbThematicType.Text == "Pie Chart" || cbThematicType.Text == "Bar Chart")
                    {
                        if (lbThematicColumns.SelectedItems.Count > 0)
                        {
                            foreach (Helpers.Objects.ComboboxItem item in lbThematicColumns.SelectedItems)
                            {
                                if (ThematicColumn == null)
                                    ThematicColumn = (Excel.Range)item.Value;
                                else ThematicColumn = _xlApp.Union(ThematicColumn, (Excel.Range)item.Value);
                            }
                        }
                        else if (cbThematicColumn.SelectedIndex > 0)
                            ThematicColumn = (Excel.Range)((Helpers.Objects.ComboboxItem)cbThematicColumn.SelectedItem).Value;
                    }
                    else if (cbThematicColumn.SelectedIndex > 0)
                        ThematicColumn = (Excel.Range)((Helpers.Objects.ComboboxItem)cbThematicColumn.SelectedItem).Value;

                    // This is the same travel start handling as in the geocode branch, so each
                    // location method records the start row count.
                    if (_TravelForm != null)
                    {
                        #region Travel form
                        if (_TravelForm.isStartLocation)
                        {
                            _TravelForm.TravelStart.selectionCount = selectionRng.Rows.Count;
                            return;
                        }
                        #endregion
                    }
                }

                // The finish path never falls through to the page navigation below.
                return;
            }
            else
            {
                // From the type page, the wizard jumps straight to the page for the checked
                // method: geocode to 2, region column to 3, and otherwise coordinates to 1.
                if (wizardPages.SelectedIndex == 0)
                {
                    if (rdbtnGeocode.Checked)
                        wizardPages.SelectedIndex = 2;
                    else if (rdbtnColumn.Checked)
                        wizardPages.SelectedIndex = 3;
                    else wizardPages.SelectedIndex = 1;
                }
                else if (wizardPages.SelectedIndex > 0)
                {
                    // Every method page (1, 2 or 3) moves on to the options page, index 4.
                    wizardPages.SelectedIndex = 4;
                }
                else
                    wizardPages.SelectedIndex += 1;


                // Back is shown once the wizard leaves the first page, and btnBack_Click hides it
                // again on return.
                if (wizardPages.SelectedIndex > 0)
                {
                    btnBack.Visible = true;
                }

                //If last page
                if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1)
                {
                    // The options page is the last page here, so Next becomes Finish.
                    btnNext.Text = "Finish";
                    return;
                }
                else if (wizardPages.SelectedIndex > 0)
                {
                    // With a travel form or reverse geocoding, the method page is the last step,
                    // so Finish is shown there and the options page is skipped.
                    if (_TravelForm != null || _reverseGeocode)
                    {
                        btnNext.Text = "Finish";
                        return;
                    }
                }
                btnNext.Text = "Next";
            }
        }

        /// <summary>
        /// After moving back, the Next button text is reset to match the page now shown.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Back mirrors the jumps made by Next: the geocode page (2) and the column page (3)
            // both return to the type page. From the options page (4), geocoding returns to page 2,
            // the region column to page 3 and every other method to page 1.
            if (wizardPages.SelectedIndex == 2)
                wizardPages.SelectedIndex = 0;
            else if (wizardPages.SelectedIndex == 3)
                wizardPages.SelectedIndex = 0;
            else if (wizardPages.SelectedIndex == 4 && !rdbtnGeocode.Checked)
                wizardPages.SelectedIndex = rdbtnColumn.Checked ? 3 : 1;
            else if (wizardPages.SelectedIndex == 4 && rdbtnGeocode.Checked)
                wizardPages.SelectedIndex = 2;
            else
                wizardPages.SelectedIndex -= 1;

            // Back is hidden on the type page, since there is no earlier page.
            if (wizardPages.SelectedIndex == 0)
                btnBack.Visible = false;

            //If last page
            if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1)
            {
                btnNext.Text = "Finish";
                return;
            }
            else if (wizardPages.SelectedIndex == 1)
            {
                // Only the coordinates page with a travel form gets Finish when going back. On the
                // geocode and region column pages, Back always lands on page 0, so this case does
                // not come up for them.
                if (rdbtnCoordinates.Checked && _TravelForm != null)
                {
                    btnNext.Text = "Finish";
                    return;
                }
            }
            btnNext.Text = "Next";
        }

        /// <summary>
        /// Both form positions are saved first, so they can be restored on every exit: cancel,
        /// success or exception.
        /// </summary>
        private void lbtnSelectRange_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            int top = Top;
            int topTravel = 0;
            if (_TravelForm != null)
                topTravel = _TravelForm.Top;

            try
            {
                // Both forms are moved far off screen, so the user can click cells in the workbook
                // while Excel's picker is open.
                this.Top = 5000;
                if (_TravelForm != null)
                    _TravelForm.Top = 5000;

                //select range
                Object oRange =
                    _xlApp.InputBox("Select Range", Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                       Type.Missing, Type.Missing, 8);

                //if no range selected, return
                if (!(oRange is Excel.Range))
                {
                    // Cancelling clears any earlier selection, so the type page check asks for a
                    // range again.
                    selectionRng = null;
                    lbtnSelectRange.Text = "None";
                    this.Top = top;
                    if (_TravelForm != null)
                        _TravelForm.Top = topTravel;
                    return;
                }
                else if (oRange is Excel.Range)
                {
                    // Select fails on a range of a sheet that is not the active one.
                    (oRange as Excel.Range).Worksheet.Activate();
                    (oRange as Excel.Range).Select();

                    // The selection is read back from Excel after Select, so selectionRng is the
                    // range Excel now has selected.
                    selectionRng = _xlApp.Selection as Excel.Range;
                    this.Top = top;
                    if (_TravelForm != null)
                        _TravelForm.Top = topTravel;
                    // The link shows the relative A1 address without dollar signs, for example
                    // B2:D20.
                    lbtnSelectRange.Text = selectionRng.Address[false, false, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing];

                    // Called only after selectionRng holds the new range.
                    getColumnnames();
                }
            }
            catch
            {
                // Any COM or selection error is handled the same way as a cancel: the range is
                // cleared and the form positions are restored.
                selectionRng = null;
                lbtnSelectRange.Text = "None";
                this.Top = top;
                if (_TravelForm != null)
                    _TravelForm.Top = topTravel;
            }
            // Gives focus back to the wizard after Excel had it during the picker.
            this.Focus();
        }
    }
}
