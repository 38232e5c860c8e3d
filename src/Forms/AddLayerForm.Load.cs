/*
 * Prepares the add-layer wizard when it opens. It restores saved checkbox defaults and turns
 * options on or off from the registration data: username, service code and geocode credits. It
 * adapts the pages for travel, reverse-geocode and thematic-map use, and lists the workbook's
 * sheets. It turns the current Excel selection into a usable data range in
 * addLayerResult.selectionRng, and falls back to existing map layers when no range is left. The
 * steps run in order: the range is settled before the layer fallback, the default point and area
 * style is built before startFunctions is cleared, and any automatic page advance comes last.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Excel;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Symbolizer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace ZenreVik.Forms
{
    internal partial class AddLayerForm : Form
    {
        private void loadForm()
        {
            // Initial values come from the parent form (the proposed layer name) and from
            // GlobalVar, so the checkboxes reopen as they were last set.
            btnClose.FlatAppearance.BorderSize = 0;
            tbLayername.Text = _parentForm.newLayerName;
            cbCoordsAdd.Checked = GlobalVar.AddCoords;
            cbColumnHeaderGeo.Checked = GlobalVar.ContainsHeaders;
            cbAddressAdd.Checked = GlobalVar.AddAddress;

            // Convert.ToInt32 throws on a non-numeric service code. The empty catch then skips the
            // rest of this block and keeps whatever enabled, visible and tooltip state was already
            // set.
            try
            {
                // ZenreVik Coordinate Checkbox Validations
                if (ZenreVik.Security.RegistrationCheck.getUsername.EndsWith("vendor.example") && GlobalVar.versionOverride < 0)
                {
                    // The else-if chain takes only the first matching account rule. Each rule
                    // enables coordinate export; some also reveal extra controls. When no rule
                    // matches, the last one falls back to the remaining saved-geocode credits.
                    cbCoordsAdd.Enabled = true;
                    cbAddressAdd.Visible = true;
                    cbAddressAdd.Enabled = true;
                    cbAddToMap.Visible = true;
                    rdbtnWKT.Enabled = true;
                }
                else if (ZenreVik.Security.RegistrationCheck.getUsername.EndsWith("partner-one.example") || ZenreVik.Security.RegistrationCheck.getUsername.EndsWith("partner-two.example") || ZenreVik.Security.RegistrationCheck.getUsername.ToLower().EndsWith("partner-three.example"))
                {
                    cbCoordsAdd.Enabled = true;
                }
                else if (ZenreVik.Security.RegistrationCheck.getUsername.ToLower().Equals("user@partner-four.example") || (ZenreVik.Security.RegistrationCheck.getServiceCode.StartsWith("8") || (ZenreVik.Security.RegistrationCheck.getServiceCode.StartsWith("7"))))
                {
                    cbCoordsAdd.Enabled = true;
                    cbAddToMap.Visible = true;
                }
                else if (ZenreVik.Security.RegistrationCheck.getMaxSavedGeocodes() > 0)
                    cbCoordsAdd.Enabled = true;

                // Reached with the checkbox still disabled only when no rule above enabled it, so
                // the tooltip explains why export is unavailable.
                if (cbCoordsAdd.Enabled == false)
                    toolTip1.SetToolTip(cbCoordsAdd, "Currently you don't have export geocode credits available. Please contact us (info@vendor.example) to order new credits.");

                // Service-code bands gate features. Below 30 (except code 10), both thematic maps
                // and shape layers are disabled. From 30 to 39, thematic maps stay on, but shape
                // layers and the bar, pie and heat types are off.
                if (Convert.ToInt32(ZenreVik.Security.RegistrationCheck.getServiceCode) < 30)
                {
                    // ConditionalCompareObjectEqual uses Visual Basic comparison rules between the
                    // code and the number 10. A code of "10" therefore counts as equal and keeps
                    // its default controls.
                    if (!Operators.ConditionalCompareObjectEqual(ZenreVik.Security.RegistrationCheck.getServiceCode, 10, false))
                    {
                        cbCreateThematic.Enabled = false;
                        rbLayerFromShape.Enabled = false;
                        toolTip1.SetToolTip(cbCreateThematic, "This function is available in the Standard and Pro edition.");
                        toolTip1.SetToolTip(rbLayerFromShape, "This function is available in the Pro edition.");
                    }
                }
                else if (Convert.ToInt32(ZenreVik.Security.RegistrationCheck.getServiceCode) < 40)
                {
                    if (!Operators.ConditionalCompareObjectEqual(ZenreVik.Security.RegistrationCheck.getServiceCode, 10, false))
                    {
                        cbCreateThematic.Enabled = true;
                        rbLayerFromShape.Enabled = false;
                        tbThematicType_Bar.Enabled = false;
                        tbThematicType_Pie.Enabled = false;
                        tbThematicType_Heat.Enabled = false;
                        toolTip1.SetToolTip(rbLayerFromShape, "This function is available in the Pro edition.");
                        toolTip1.SetToolTip(tbThematicType_Bar, "This function is available in the Pro edition.");
                        toolTip1.SetToolTip(tbThematicType_Pie, "This function is available in the Pro edition.");
                        toolTip1.SetToolTip(tbThematicType_Heat, "This function is available in the Pro edition.");
                    }
                }

                if(Convert.ToInt32(ZenreVik.Security.RegistrationCheck.getServiceCode) < 43)
                {
                    // This repeats the first account condition above. Accounts matching it keep
                    // the WKT option even with a code below 43; all others lose it.
                    if(!ZenreVik.Security.RegistrationCheck.getUsername.EndsWith("vendor.example") || GlobalVar.versionOverride >= 0)
                    {
                        rdbtnWKT.Enabled = false;
                        toolTip1.SetToolTip(rdbtnWKT, "This function is available in the Advanced edition.");
                    }
                }


            }
            catch
            {
            }

            // The non-short-circuit | evaluates both fields. When either travel form is set, the
            // dialog acts only as a data picker: it drops the options tab, hides the export
            // checkboxes, hides the shape source and retitles itself.
            if (_TravelForm != null | _TravelOrderForm != null)
            {
                wizardPages.TabPages.Remove(tabOptions);
                cbCoordsAdd.Visible = false;
                cbAddressAdd.Visible = false;
                cbRowColor.Visible = false;
                this.Text = "Select data";
                label17.Text = "Data source";
                label23.Text = "Select which Excel data to use.";
                rbLayerFromShape.Visible = false;
                rbLayerFromSheet.Visible = true;
            }

            // In reverse-geocode mode the column panel replaces the geocode choice. The loop
            // preselects the first four list entries, so the list must hold at least four items.
            if (_reverseGeocode)
            {
                rdbtnGeocode.Visible = false;
                pnlReverseGeocodeColumns.Visible = true;
                for (var ireverse = 0; ireverse < 4; ireverse++)
                    lbReverseGeocodeColumns.SetSelected(ireverse, true);
            }

            // In thematic mode, the thematic column controls replace the table and aggregation
            // controls, and Individual Colors is preselected. In any other mode, the thematic page
            // is removed from the wizard.
            if (_DataImportType == AddLayerForm.DataImportType.ThematicMap)
            {
                // Selection/Areatype boxes
                rdbtnColumn.Visible = false;
                cbThematicColumn.Visible = true;
                pnlThematicColumn.Visible = true;

                // Table boxes
                cbThematicTable.Visible = false;
                pnlThematicTable.Visible = false;
                pnlAggregation.Visible = false;
                lblThematicColumn.Visible = true;
                lblThematicTable.Visible = false;

                tbThematicType_IndColor.Checked = true;
                // The as cast yields null when no layer is named "Heatmap" or when that layer is
                // not a HeatMapLayer.
                HeatMapLayer heatmap = _parentForm.mapForm.getMapBox().Map.GetLayerByName("Heatmap") as HeatMapLayer;

                // With an empty map there is nothing to thematise or heat-map. Only a new layer is
                // offered.
                if (_parentForm.mapForm.getMapBox().Map.Layers.Count < 1)
                {
                    tbThematicLayerExisting.Visible = false;
                    tbThematicLayerHeatmap.Enabled = false;

                    toolTip1.SetToolTip(tbThematicLayerHeatmap, "First add a layer before adding a heatmap.");
                    tbThematicLayerNew.Checked = true;
                }
                else
                {
                    if (heatmap != null)
                    {
                        // An existing heatmap whose singleLayer flag is false already covers all
                        // layers, so another one is blocked.
                        if (!heatmap.singleLayer)
                        {
                            tbThematicLayerHeatmap.Enabled = false;

                            toolTip1.SetToolTip(tbThematicLayerHeatmap, "A heatmap for all layers is already added.");
                        }
                    }
                }
            }
            else
            {
                wizardPages.TabPages.Remove(tabThematicLayer);
            }

            // Index 0 makes WGS84 lat/long the default coordinate system.
            cbColumnProjection.Items.AddRange(new object[]{
        "LatLong (WGS84)",
        "Netherlands National System (RD)",
        "Pop Visualisation (Google)"});
            cbColumnProjection.SelectedIndex = 0;

            cbSheets.Items.Clear();
            // Both indices start at -1. currentsheetidx counts listed sheets, and activeSheetidx
            // is set only when a sheet's name matches the active sheet. If no workbook is open or
            // the loop throws, they stay -1 or partial.
            int activeSheetidx = -1;
            int currentsheetidx = -1;

            try
            {
                if (_xlApp.Workbooks.Count > 0)
                {
                    foreach (Worksheet currentSheet in _xlApp.Worksheets)
                    {
                        currentsheetidx += 1;
                        // Each combo item carries the Worksheet object itself alongside its
                        // display name.
                        ZenreVik.Helpers.Objects.ComboboxItem currentSheetItem = new ZenreVik.Helpers.Objects.ComboboxItem(currentSheet.Name, currentSheet);

                        if(currentSheet.Name == _xlApp.ActiveSheet.Name)
                        {
                            activeSheetidx = currentsheetidx;
                        }

                        cbSheets.Items.Add(currentSheetItem);
                    }
                }
            }
            catch
            {
            }

            if (activeSheetidx > -1)
            {
                cbSheets.SelectedIndex = activeSheetidx;
            }

            // At least one sheet was listed. With no Excel selection the used range of the active
            // sheet is taken; otherwise the selection is, and the matching radio button is
            // checked.
            if(currentsheetidx > -1)
            {
                if (_xlApp.Selection == null)
                {
                    addLayerResult.selectionRng = (Range)_xlApp.ActiveSheet.UsedRange;
                    rbLayerFromSheet.Checked = true;
                }
                else
                {
                    addLayerResult.selectionRng = (Range)_xlApp.Selection;
                    rbLayerFromSelection.Checked = true;
                }
            }
            else
            {
                // With no sheets listed, neither sheet-based source can be chosen.
                rbLayerFromSheet.Enabled = false;
                rbLayerFromSelection.Enabled = false;
            }

            var addShapeLayer = false;
            var addExcelLayer = false;

            if (addLayerResult.selectionRng != null)
            {
                // Selecting the range makes Excel highlight what the wizard will read.
                addLayerResult.selectionRng.Select();

                // Selection exceeds the used range in both directions: use the used range
                if (addLayerResult.selectionRng.Columns.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Columns.CountLarge && addLayerResult.selectionRng.Rows.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Rows.CountLarge && addLayerResult.selectionRng.Areas.Count == 1)
                {
                    // The range is replaced by the sheet's used range. This and the next two
                    // branches apply only to single-area selections.
                    addLayerResult.selectionRng = addLayerResult.selectionRng.Worksheet.UsedRange;
                    addLayerResult.selectionRng.Select();
                    // get_Address(false, false, xlA1) gives a relative A1 address such as
                    // "A5:E10", shown on the range button. getColumnnames(false) is then called
                    // with the adjusted range.
                    lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                    getColumnnames(false);
                }
                // Whole rows are selected: limit to the used columns
                else if (addLayerResult.selectionRng.Columns.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Columns.CountLarge && addLayerResult.selectionRng.Areas.Count == 1)
                {
                    // The range runs from the selection's first cell to its last row, in the used
                    // range's last column. Example: rows 5:10 selected, used range A1:E20, result
                    // A5:E10.
                    addLayerResult.selectionRng = addLayerResult.selectionRng.Worksheet.Range[
                        addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Cells[1, 1].Row, addLayerResult.selectionRng.Cells[1, 1].Column],
                        addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Cells[addLayerResult.selectionRng.Rows.CountLarge, 1].Row, addLayerResult.selectionRng.Worksheet.UsedRange.Cells[1, addLayerResult.selectionRng.Worksheet.UsedRange.Columns.CountLarge].Column]];
                    addLayerResult.selectionRng.Select();
                    lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                    getColumnnames(false);
                }
                // Whole columns are selected: limit to the used rows
                else if (addLayerResult.selectionRng.Rows.CountLarge > addLayerResult.selectionRng.Worksheet.UsedRange.Rows.CountLarge && addLayerResult.selectionRng.Areas.Count == 1)
                {
                    // The range runs from the selection's first cell to the used range's last row,
                    // in the selection's last column. Example: columns B:C selected, used range
                    // A1:E20, result B1:C20.
                    addLayerResult.selectionRng = addLayerResult.selectionRng.Worksheet.Range[
                        addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Cells[1, 1].Row, addLayerResult.selectionRng.Cells[1, 1].Column],
                        addLayerResult.selectionRng.Worksheet.Cells[addLayerResult.selectionRng.Worksheet.UsedRange.Cells[addLayerResult.selectionRng.Worksheet.UsedRange.Rows.CountLarge, 1].Row, addLayerResult.selectionRng.Cells[1, addLayerResult.selectionRng.Columns.CountLarge].Column]];
                    addLayerResult.selectionRng.Select();
                    lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                    getColumnnames(false);
                }
                else if (addLayerResult.selectionRng.Columns.CountLarge > 1 || addLayerResult.selectionRng.Rows.CountLarge > 1 || addLayerResult.selectionRng.Areas.Count > 1)
                {
                    // Any other multi-cell or multi-area selection is used exactly as selected.
                    lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                    getColumnnames(false);
                }
                else
                {
                    // Single cell selected: use the used range of the active sheet
                    addLayerResult.selectionRng = (Range)_xlApp.ActiveSheet.UsedRange;
                    // A lone cell is widened to the whole used range. Its address is shown only if
                    // that range spans more than one cell or area.
                    addLayerResult.selectionRng.Select();

                    if (addLayerResult.selectionRng.Cells[1, 2] != null || addLayerResult.selectionRng.Cells[2, 1] != null)
                    {
                        if (addLayerResult.selectionRng.Columns.CountLarge > 1 || addLayerResult.selectionRng.Rows.CountLarge > 1 || addLayerResult.selectionRng.Areas.Count > 1)
                        {
                            lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, System.Type.Missing, System.Type.Missing);
                            getColumnnames(false);
                        }
                    }
                }
            }

            // A single cell is no usable data range
            if (addLayerResult.selectionRng != null)
            {
                // A range that is still at most one column by one row is discarded. The map-layer
                // fallback below then applies.
                if (addLayerResult.selectionRng.Columns.CountLarge <= 1 && addLayerResult.selectionRng.Rows.CountLarge <= 1)
                    addLayerResult.selectionRng = null;
            }

            if (addLayerResult.selectionRng == null && _parentForm.mapForm.getMapBox().Map.Layers.Count > 0)
            {
                // Without a sheet range, existing map layers are scanned, skipping the "Search
                // Results" and "Selection" layers (any case). The scan records whether any Excel
                // layer or shapefile-backed vector layer exists.
                foreach (ILayer mapLayer in _parentForm.mapForm.getMapBox().Map.Layers)
                {
                    if (!mapLayer.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase) & !mapLayer.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (mapLayer is ExcelLayer)
                            addExcelLayer = true;
                        else if (mapLayer is VectorLayer && ((VectorLayer) mapLayer).DataSource is ShapeFile)
                            addShapeLayer = true;
                    }
                }
                if (addShapeLayer | addExcelLayer)
                    getColumnnames(false);
            }

            // The two bounds together match only service code 10. That code is locked to a single
            // country.
            if (Convert.ToInt32(ZenreVik.Security.RegistrationCheck.getServiceCode) >= 10 && Convert.ToInt32(ZenreVik.Security.RegistrationCheck.getServiceCode) <= 10)
            {
                rbSingleCountry.Checked = true;
                rbSingleCountry.Enabled = false;
                rbMultipleCountry.Enabled = false;
                cbCountry.Enabled = false;
            }
            else if (Convert.ToInt32(ZenreVik.Security.RegistrationCheck.getServiceCode) < 10)
            {
                // Codes below 10 cannot geocode addresses, so coordinates become the only input
                // mode.
                rdbtnGeocode.Enabled = false;
                rdbtnCoordinates.Checked = true;
            }

            tbThematicType_Fixed.Text = "Fixed Color";
            tbThematicType_Bar.Text = "Bar Chart";
            tbThematicType_Heat.Text = "Heatmap";
            tbThematicType_IndColor.Text = "Individual Colors";
            tbThematicType_Pie.Text = "Pie Chart";
            tbThematicType_RangeColor.Text = "Range Colors";
            tbThematicType_RangeSize.Text = "Range Sizes";

            tbThematicType_Fixed.Visible = false;
            tbThematicType_Bar.Visible = true;
            tbThematicType_Heat.Visible = true;
            tbThematicType_IndColor.Visible = true;
            tbThematicType_Pie.Visible = true;
            tbThematicType_RangeColor.Visible = true;
            tbThematicType_RangeSize.Visible = true;

            addLayerResult.ObjectStyle = new SharpMap.Styles.VectorStyle();

            // The colour index is the layer count plus one. With 2 layers on the map,
            // GetNextColorBrush(3) picks the colour. The cast below requires it to return a
            // SolidBrush.
            addLayerResult.ObjectStyle.PointColor = Helpers.Functions.GetNextColorBrush(_parentForm.mapForm.getMapBox().Map.Layers.Count + 1);
            // The fill uses the point colour at alpha 140 of 255, making areas semi-transparent.
            addLayerResult.ObjectStyle.Fill = new SolidBrush(Color.FromArgb(140, ((SolidBrush)addLayerResult.ObjectStyle.PointColor).Color));
            CharacterPointSymbolizer ps = new SharpMap.Rendering.Symbolizer.CharacterPointSymbolizer();
            ps.CharacterIndex = 152;
            ps.Font = new System.Drawing.Font("Wingdings 2", addLayerResult.ObjectStyle.PointSize, FontStyle.Regular);
            ps.Foreground = addLayerResult.ObjectStyle.PointColor;
            ps.HaloEnabled = true;
            ps.Halo = 1f;
            // The halo colour is the inverted point colour passed through BlackWhite, so the
            // symbol outline contrasts with its fill.
            ps.HaloBrush = new SolidBrush(Helpers.Functions.BlackWhite(Helpers.Functions.InvertColor(((SolidBrush)addLayerResult.ObjectStyle.PointColor).Color)));
            addLayerResult.ObjectStyle.PointSymbolizer = ps;

            // The style buttons preview the new style's point colour, fill and outline.
            btnPointSymbol.ForeColor = ((SolidBrush)addLayerResult.ObjectStyle.PointColor).Color;
            btnAreaStyleSymbol.ForeColor = ((SolidBrush)addLayerResult.ObjectStyle.Fill).Color;
            btnAreaStyleSymbol.HaloColor = new SolidBrush(addLayerResult.ObjectStyle.Outline.Color);

            // Cleared once every control above has its initial value, marking the end of setup.
            startFunctions = false;

            // In thematic mode with an empty map, the only allowed choice (a new layer) was
            // already made above, so the wizard advances a page by itself.
            if (_parentForm.mapForm.getMapBox().Map.Layers.Count < 1 && _DataImportType == AddLayerForm.DataImportType.ThematicMap)
            {
                btnNext_Click(null, null);
            }

            if(addLayerResult.selectionRng == null && !addExcelLayer)
            {
                // With neither a sheet range nor an Excel layer there is no sheet data to join, so
                // the thematic data combo is disabled.
                cbThematicLayerData.Enabled = false;
                
                if (addShapeLayer)
                {
                    // When shapefile layers exist, the first one is selected. If one is already
                    // selected, its change handler is run directly to refresh dependent controls.
                    // The first data entry is chosen afterwards.
                    if (cbThematicLayer.SelectedIndex < 0)
                        cbThematicLayer.SelectedIndex = 0;
                    else
                        cbThematicLayer_SelectedIndexChanged(null, null);
                    cbThematicLayerData.SelectedIndex = 0;
                }
            }
        }
    }
}
