/*
 * Event handlers for a borderless, multi-page wizard form that builds a map layer from an Excel
 * selection, a whole worksheet or one or more shapefiles, and can add thematic data to it. Choices
 * made in the controls are written into the shared addLayerResult object (ranges, shapefile
 * dialog, styles, thematic and data layers), which the rest of the partial class reads. The
 * startFunctions flag is shared by these handlers: while it is true, the automatic dialogs and
 * column reloads are skipped. Handlers that call each other save it, set it to true, and restore
 * it afterwards so nested calls do not repeat that work.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenreVik;
using System.IO;
using GeoAPI.Geometries;
using Microsoft.Office.Interop.Excel;
using SM = SharpMap;
using static System.Windows.Forms.ListBox;
using System.Drawing.Imaging;
using ZenreVik.Helpers;
using ZenreVik.Layers;
using ZenreVik.Helpers.Objects;
using Microsoft.VisualBasic;
using SharpMap.Layers;
using SharpMap.Data.Providers;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;

namespace ZenreVik.Forms
{
    using SharpMap.Rendering;
    using SharpMap.Rendering.Symbolizer;

    internal partial class AddLayerForm : Form
    {
        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AddLayerForm_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left-button press starts a drag, so other buttons keep their normal behaviour
            // on the form surface.
            if (e.Button == MouseButtons.Left)
            {
                // Mouse capture has to be released first, or the form would keep the mouse and the
                // posted caption click could not take over the move.
                ReleaseCapture();
                // Sends the window a non-client button-down on the caption hit-test area, so
                // Windows drags the borderless form as if its title bar had been grabbed.
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
        }

        private void AddLayerForm_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs only while no mouse button is held (MouseButtons.None), so dragging never pops
            // up tooltips.
            if (e.Button == 0)
            {
                Control control = (Control)sender;
                // Find the control currently under the mouse cursor.
                var c = control.GetChildAtPoint(e.Location);
                // If the cursor is currently over the control...
                if (c != null)
                {
                    // A tooltip is shown only when none is currently open. Moving straight from
                    // one child onto another keeps the first tooltip until the cursor crosses
                    // empty form area.
                    if (prevTooltipControl == null)
                    {
                        string tooltipText = toolTip1.GetToolTip(c);
                        // Controls with no tooltip text, or only whitespace, are skipped and leave
                        // prevTooltipControl null.
                        if (tooltipText.Trim().Length > 0)
                        {
                            // The tip is placed at the centre of the child, e.g. at (40, 12) for
                            // an 80×24 button, in that child's coordinates.
                            toolTip1.Show(toolTip1.GetToolTip(c), c, c.Width / 2, c.Height / 2);
                            prevTooltipControl = c;
                        }
                    }
                }
                else if (c == null && prevTooltipControl != null)
                {
                    // The cursor is over no child, so the tooltip that was shown last is hidden
                    // and tracking is cleared.
                    toolTip1.Hide(prevTooltipControl);
                    prevTooltipControl = null;
                }
            }
        }

        private void AddLayerForm_MouseEnter(object sender, EventArgs e)
        {

        }

        private void AddLayerForm_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the form hides any tooltip still open, because MouseMove is no longer raised
            // to hide it.
            if (toolTip1 != null && prevTooltipControl != null)
            {
                toolTip1.Hide(prevTooltipControl);
                prevTooltipControl = null;
            }
        }

        private void AddLayerForm_Paint(object sender, PaintEventArgs e)
        {
            // The form has no standard frame, so a one-pixel black border is drawn around the
            // client area on every repaint.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
        }

        private void lbtnShapeFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The dialog is created once and kept in addLayerResult, so its file list and last
            // folder remain for the next click and for rbLayerFromShape_CheckedChanged.
            if (addLayerResult.shapeFiles == null)
            {
                addLayerResult.shapeFiles = new OpenFileDialog();
                addLayerResult.shapeFiles.Filter = "Shapefile(*.shp)|*.shp";
                addLayerResult.shapeFiles.RestoreDirectory = true;
                addLayerResult.shapeFiles.Multiselect = true;
            }
            // Open the dialogue.
            if (addLayerResult.shapeFiles.ShowDialog() == DialogResult.OK)
                if (addLayerResult.shapeFiles.FileNames.Length > 0)
                {
                    // Builds a ';'-separated label from the chosen files, with each extension
                    // lower-cased, e.g. "Roads.SHP" and "Rivers.shp" become
                    // "Roads.shp;Rivers.shp".
                    int cnt = 0;
                    lbtnShapeFile.Text = "";
                    foreach (var file in addLayerResult.shapeFiles.FileNames)
                    {
                        cnt++;
                        if (cnt > 1)
                        {
                            lbtnShapeFile.Text += ";";
                        }

                        var ext = Path.GetExtension(file).ToLower();
                        var fileName = Path.GetFileNameWithoutExtension(file);
                        lbtnShapeFile.Text += fileName + ext;

                        // A layer name can only be edited for a single file. With several files
                        // the name box is hidden.
                        if (addLayerResult.shapeFiles.FileNames.Length == 1)
                        {
                            tbLayername.Visible = true;
                            // The suggested name is the file name without its extension, cut to at
                            // most 100 characters; a 150-character name keeps its first 100.
                            tbLayername.Text = Path.GetFileNameWithoutExtension(file).Substring(0, Math.Min(100, Path.GetFileNameWithoutExtension(file).Length));
                        }
                        else
                        {
                            tbLayername.Visible = false;
                        }



                    }
                }
                else
                {
                    // Cancelling or choosing nothing resets the label to "None", but shapeFiles
                    // keeps whatever the dialog last held.
                    lbtnShapeFile.Text = "None";
                }
            else
            {
                lbtnShapeFile.Text = "None";
            }
        }

        private void cbSheets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (rbLayerFromSheet.Checked)
            {
                // Switching sheets drops any named ranges that were picked earlier, so only the
                // sheet's used range is taken.
                addLayerResult.rangeNames = new string[0];
                Worksheet ws = (cbSheets.SelectedItem as ZenreVik.Helpers.Objects.ComboboxItem).Value as Worksheet;
                // The sheet is activated before its UsedRange is selected, because Excel can only
                // select cells on the active sheet.
                ws.Activate();
                addLayerResult.selectionRng = ws.UsedRange as Microsoft.Office.Interop.Excel.Range;

                addLayerResult.selectionRng.Select();

                // && binds tighter than ||, so this reads (cell 1,2 exists and more than one
                // column) or more than one area.
                if (addLayerResult.selectionRng.Cells[1, 2] != null && addLayerResult.selectionRng.Columns.Count > 1 || addLayerResult.selectionRng.Areas.Count > 1)
                {
                    // Relative A1 address with no '$' signs, e.g. "A1:D20", shown as the range
                    // link text.
                    lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                    getColumnnames(false);
                }
            }
        }
        private void rbLayerFromSelection_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLayerFromSelection.Checked)
            {
                pnlLayerTypeSelection.Visible = true;
                pnlLayerTypeSheet.Visible = false;
                pnlLayerTypeShape.Visible = false;
                pnlLayerTypeThematicData.Visible = false;
                // The range picker opens automatically only after start-up, and only when Excel
                // reports no current selection.
                if (!startFunctions && _xlApp.Selection == null)
                {
                    lbtnSelectRange_LinkClicked(sender, null);
                }
            }
        }

        private void rbLayerFromSheet_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLayerFromSheet.Checked)
            {
                pnlLayerTypeSelection.Visible = false;
                pnlLayerTypeSheet.Visible = true;
                pnlLayerTypeShape.Visible = false;
                pnlLayerTypeThematicData.Visible = false;
                if (!startFunctions)
                {
                    // Loads the currently chosen sheet as if the user had picked it, unless the
                    // form is still initialising.
                    cbSheets_SelectedIndexChanged(null, null);
                }
            }
        }

        private void rbLayerFromShape_CheckedChanged(object sender, EventArgs e)
        {
            // Runs both when the shape option is checked and when it is unchecked, so these
            // visibility toggles always match the radio state. Shapes use the area style button
            // and the other sources use the point style button.
            lbLayername.Visible = !rbLayerFromShape.Checked;
            tbLayername.Visible = !rbLayerFromShape.Checked;
            btnPointStyle.Visible = !rbLayerFromShape.Checked;
            btnAreaStyle.Visible = rbLayerFromShape.Checked;
            if (rbLayerFromShape.Checked)
            {
                pnlLayerTypeSelection.Visible = false;
                pnlLayerTypeSheet.Visible = false;
                pnlLayerTypeShape.Visible = true;
                // The thematic-data panel for shapes is shown only while the wizard is on its
                // second page (index 1).
                pnlLayerTypeThematicData.Visible = wizardPages.SelectedIndex == 1;
                if (!startFunctions && addLayerResult.shapeFiles == null)
                {
                    // With no earlier shapefile choice, the file dialog opens at once, unless
                    // start-up is in progress.
                    lbtnShapeFile_LinkClicked(sender, null);
                }
                else if (addLayerResult.shapeFiles != null)
                {
                    if (addLayerResult.shapeFiles.FileNames.Length == 1)
                    {
                        tbLayername.Visible = true;
                        // Re-applies the name rule from lbtnShapeFile_LinkClicked to a file chosen
                        // earlier, trimming to 100 characters.
                        tbLayername.Text = Path.GetFileNameWithoutExtension(addLayerResult.shapeFiles.FileName).Substring(0, Math.Min(100, Path.GetFileNameWithoutExtension(addLayerResult.shapeFiles.FileName).Length));
                    }
                    else if (addLayerResult.shapeFiles.FileNames.Length > 1)
                    {
                        tbLayername.Visible = false;
                    }
                }

            }
            else
            {
                // Leaving the shape option resets the layer name to the default "Layer".
                tbLayername.Visible = true;
                tbLayername.Text = "Layer";
            }


            if (!startFunctions)
            {
                // Column names are reloaded for the new source type unless the form is still
                // initialising.
                getColumnnames(false);
            }
        }

        private void btnPointStyle_Click(object sender, EventArgs e)
        {
            // The style dialog gets the shared ObjectStyle, and the preview button is updated from
            // it only when the dialog was not cancelled.
            using (ZenreVik.Forms.StyleForm formMapLayerStyle = new StyleForm(addLayerResult.ObjectStyle))
            {
                formMapLayerStyle.ShowDialog();
                if (!formMapLayerStyle.isCanceled)
                {
                    // Needs PointColor to be a SolidBrush and PointSymbolizer to be a
                    // CharacterPointSymbolizer; any other type makes these casts throw.
                    btnPointSymbol.ForeColor = ((SolidBrush)addLayerResult.ObjectStyle.PointColor).Color;
                    CharacterPointSymbolizer cps = (CharacterPointSymbolizer)addLayerResult.ObjectStyle.PointSymbolizer;
                    // Takes the symbol's font family but keeps the button's own font size, so the
                    // preview fits the button.
                    btnPointSymbol.Font = new System.Drawing.Font(cps.Font.FontFamily, btnPointSymbol.Font.Size);
                    // CharacterIndex is turned into the glyph shown, e.g. 65 shows "A" in the
                    // symbol font.
                    btnPointSymbol.Text = ((char)cps.CharacterIndex).ToString();
                }
            }

        }

        private void btnAreaStyle_Click(object sender, EventArgs e)
        {
            using (ZenreVik.Forms.AreaStyleForm formMapAreaLayerStyle = new AreaStyleForm(addLayerResult.ObjectStyle))
            {
                formMapAreaLayerStyle.ShowDialog();
                if (!formMapAreaLayerStyle.isCanceled)
                {
                    // Previews the fill colour as the glyph colour and the outline colour as the
                    // halo. Fill must be a SolidBrush for this cast to work.
                    btnAreaStyleSymbol.ForeColor = ((SolidBrush)addLayerResult.ObjectStyle.Fill).Color;
                    btnAreaStyleSymbol.HaloColor = new SolidBrush(addLayerResult.ObjectStyle.Outline.Color);
                }

            }

        }

        private void PanelButton_MouseIn(object sender, EventArgs e)
        {
            // Shared hover handler: senders that are not FlowLayoutPanels are ignored, so it can
            // be wired to any control.
            var fpnl = sender as FlowLayoutPanel;
            if (fpnl == null)
            {
                return;
            }
            fpnl.BackColor = Color.FromArgb(159, 213, 183);
        }

        private void PanelButton_MouseOut(object sender, EventArgs e)
        {
            var fpnl = sender as FlowLayoutPanel;
            if (fpnl == null)
            {
                return;
            }
            // Restores plain white when the pointer leaves.
            fpnl.BackColor = Color.FromArgb(255, 255, 255);
        }

        private void cbThematicType_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cbCreateThematic_CheckedChanged(object sender, EventArgs e)
        {
            // On the options page with no thematic map there are no further pages, so the button
            // finishes the wizard.
            if (wizardPages.SelectedTab == tabOptions && cbCreateThematic.Checked == false)
            {
                btnNext.Text = "Finish";
            }
            else
            {
                btnNext.Text = "Next";
            }
            addLayerResult.createThematic = cbCreateThematic.Checked;
            // Checking the box preselects the individual-colour thematic type; unchecking it falls
            // back to a fixed style.
            if (cbCreateThematic.Checked)
            {
                tbThematicType_IndColor.Checked = true;
            }
            else
            {
                tbThematicType_Fixed.Checked = true;
            }
        }


        private void tbThematicLayerExisting_CheckedChanged(object sender, EventArgs e)
        {
            pnlThematicLayer.Visible = tbThematicLayerExisting.Checked;
            lblThematicLayerError.Visible = false;
            // Setting Checked here runs cbCreateThematic_CheckedChanged whenever the value
            // changes, and that handler also sets btnNext's text.
            this.cbCreateThematic.Checked = tbThematicLayerNew.Checked || tbThematicLayerExisting.Checked;
            cbThematicLayer_SelectedIndexChanged(null, null);
            // Runs last, so the heatmap rule wins over the button text set by
            // cbCreateThematic_CheckedChanged.
            btnNext.Text = (tbThematicLayerHeatmap.Checked) ? "Finish" : "Next";
        }

        private void cbThematicLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The panel and thematicLayer are cleared first, so a selection that matches no branch
            // below leaves no thematic layer.
            pnlThematicLayerData.Visible = false;
            this.addLayerResult.thematicLayer = null;
            if (tbThematicLayerExisting.Checked)
            {
                if (cbThematicLayer.SelectedIndex > -1)
                {
                    // The individual-colour type is preselected only when the form was opened for
                    // a thematic map import.
                    tbThematicType_IndColor.Checked = _DataImportType == DataImportType.ThematicMap;
                    // startFunctions may be set to true below for getColumnnames(true); it is
                    // restored after the data handler has run.
                    var _startFunction = startFunctions;
                    if (((ZenreVik.Helpers.Objects.ComboboxItem)(cbThematicLayer.SelectedItem)).Value is SM.Layers.VectorLayer)
                    {
                        pnlThematicLayerData.Visible = true;
                        addLayerResult.thematicLayer = (SM.Layers.VectorLayer)((ZenreVik.Helpers.Objects.ComboboxItem)(cbThematicLayer.SelectedItem)).Value;
                    }
                    else
                    {
                        // A non-vector base layer has no data choice, so the data combo is cleared
                        // before the Excel layer is loaded.
                        cbThematicLayerData.SelectedIndex = -1;
                        if (_DataImportType == DataImportType.ThematicMap)
                        {
                            addLayerResult.thematicLayer = (SM.Layers.ExcelLayer)((ZenreVik.Helpers.Objects.ComboboxItem)(cbThematicLayer.SelectedItem)).Value;
                            addLayerResult.selectionRng = ((SM.Layers.ExcelLayer)((ZenreVik.Helpers.Objects.ComboboxItem)(cbThematicLayer.SelectedItem)).Value).rng;
                            if (addLayerResult.selectionRng != null)
                            {
                                // The layer's sheet is activated so its range can be selected, and
                                // the form is then raised above Excel again.
                                addLayerResult.selectionRng.Worksheet.Activate();
                                this.BringToFront();
                                addLayerResult.selectionRng.Select();
                                // Column names are read only when the range holds more than one
                                // cell or row, since a single cell has no header-and-data layout.
                                if (addLayerResult.selectionRng.Cells.Count > 1 || addLayerResult.selectionRng.Rows.Count > 1)
                                {
                                    lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                                    startFunctions = true;
                                    getColumnnames(true);
                                }
                            }
                        }
                    }
                    // Refreshes the data-source panels for the newly selected layer, using the
                    // flag value set above.
                    cbThematicLayerData_SelectedIndexChanged(null, null);
                    startFunctions = _startFunction;
                }
                else
                {
                    cbThematicLayerData.SelectedIndex = -1;
                }
            }
        }

        private void cbThematicLayerData_SelectedIndexChanged(object sender, EventArgs e)
        {
            var _startFunction = startFunctions;
            // Any nested handler calls made from here see startFunctions as true. The column
            // reload runs only for a direct user change, not when called from another handler that
            // already set the flag.
            startFunctions = true;
            if (!_startFunction)
            {
                getColumnnames(false);
            }
            startFunctions = true;
            pnlAggregation.Visible = false;
            this.cbThematicTable.Visible = false;
            pnlThematicTable.Visible = false;
            lblThematicTable.Visible = false;
            // Index 1 of the data combo means a separate Excel data source, which shows its source
            // picker. Any index above 0 means thematic data is wanted.
            pnlThematicLayerDataSource.Visible = (cbThematicLayerData.SelectedIndex == 1);
            if (cbThematicLayerData.SelectedIndex > 0 && cbThematicLayer.SelectedIndex > -1)
            {
                if (((ZenreVik.Helpers.Objects.ComboboxItem)(cbThematicLayer.SelectedItem)).Value is SM.Layers.VectorLayer)
                {
                    // Aggregation options apply only when the base layer is a vector layer.
                    pnlAggregation.Visible = true;
                    this.cbThematicTable.Visible = false;
                    pnlThematicTable.Visible = false;
                    lblThematicTable.Visible = false;
                }
                cbThematicLayerDataSource_SelectedIndexChanged(null, null);
            }
            else
            {
                // With no data option or no base layer, any previously chosen data layer is
                // dropped.
                addLayerResult.thematicDataLayer = null;
            }
            startFunctions = _startFunction;
        }

        private void cbThematicLayerDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Acts only for the separate-source option (index 1) with a source picked; any other
            // state clears thematicDataLayer.
            if (cbThematicLayerData.SelectedIndex == 1 && cbThematicLayerDataSource.SelectedIndex > -1)
            {
                var _startFunction = startFunctions;
                // Each item in the source combo is expected to hold an ExcelLayer as its Value.
                addLayerResult.thematicDataLayer = (SM.Layers.ExcelLayer)((ZenreVik.Helpers.Objects.ComboboxItem)(cbThematicLayerDataSource.SelectedItem)).Value;
                if (_DataImportType == DataImportType.ThematicMap)
                {
                    addLayerResult.selectionRng = ((SM.Layers.ExcelLayer)((ZenreVik.Helpers.Objects.ComboboxItem)(cbThematicLayerDataSource.SelectedItem)).Value).rng;
                    if (addLayerResult.selectionRng != null)
                    {
                        addLayerResult.selectionRng.Worksheet.Activate();
                        // Focus returns to the form after Excel activates the sheet, so the wizard
                        // stays usable.
                        this.Focus();

                        addLayerResult.selectionRng.Select();
                        if (addLayerResult.selectionRng.Cells.Count > 1 || addLayerResult.selectionRng.Rows.Count > 1)
                        {
                            lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                            startFunctions = true;
                            getColumnnames(true);
                            // startFunctions is restored only on this early-return path; on the
                            // other paths it is never changed here.
                            startFunctions = _startFunction;
                            return;
                        }
                    }
                }
            }
            else
            {
                addLayerResult.thematicDataLayer = null;
            }
        }

        private void cbLayerTypeThematicDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Mirrors cbThematicLayerDataSource_SelectedIndexChanged for the layer-type page's own
            // data and source combos.
            if (cbLayerTypeThematicData.SelectedIndex == 1 && cbLayerTypeThematicDataSource.SelectedIndex > -1)
            {
                var _startFunction = startFunctions;
                addLayerResult.thematicDataLayer = (SM.Layers.ExcelLayer)((ZenreVik.Helpers.Objects.ComboboxItem)(cbLayerTypeThematicDataSource.SelectedItem)).Value;
                if (_DataImportType == DataImportType.ThematicMap)
                {
                    addLayerResult.selectionRng = ((SM.Layers.ExcelLayer)((ZenreVik.Helpers.Objects.ComboboxItem)(cbLayerTypeThematicDataSource.SelectedItem)).Value).rng;
                    if (addLayerResult.selectionRng != null)
                    {
                        addLayerResult.selectionRng.Worksheet.Activate();
                        this.Focus();

                        addLayerResult.selectionRng.Select();
                        if (addLayerResult.selectionRng.Cells.Count > 1 || addLayerResult.selectionRng.Rows.Count > 1)
                        {
                            lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                            startFunctions = true;
                            getColumnnames(true);
                            startFunctions = _startFunction;
                            return;
                        }
                    }
                }
            }
            else
            {
                addLayerResult.thematicDataLayer = null;
            }
        }

        private void rbtnLocationtype_Clicked(object sender, EventArgs e)
        {
            // Picking a location type moves the wizard forward at once, with no separate Next
            // click.
            btnNext_Click(null, null);
        }

        private void cbLayerTypeThematicData_SelectedIndexChanged(object sender, EventArgs e)
        {
            var _startFunction = startFunctions;
            startFunctions = true;
            if (!_startFunction)
            {
                getColumnnames(false);
            }
            startFunctions = true;
            pnlAggregation.Visible = false;
            this.cbThematicTable.Visible = false;
            pnlThematicTable.Visible = false;
            lblThematicTable.Visible = false;
            pnlLayerTypeThematicDataSource.Visible = (cbLayerTypeThematicData.SelectedIndex == 1);
            // Unlike the thematic-layer page, aggregation here depends on the shape source being
            // checked, not on the type of a selected layer.
            if (cbLayerTypeThematicData.SelectedIndex > 0 && rbLayerFromShape.Checked)
            {
                pnlAggregation.Visible = true;
                this.cbThematicTable.Visible = false;
                pnlThematicTable.Visible = false;
                lblThematicTable.Visible = false;
                cbLayerTypeThematicDataSource_SelectedIndexChanged(null, null);
            }
            else
            {
                addLayerResult.thematicDataLayer = null;
            }
            startFunctions = _startFunction;
        }


        private void cbCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Blank text is ignored. The country is stored in two shared places only while
            // single-country geocoding is chosen.
            if (rbSingleCountry.Checked && cbCountry.Text.Trim().Length > 0)
            {
                GlobalVar.geoCountry = cbCountry.Text;
                Security.RegistrationCheck.geocodeCountryName = cbCountry.Text;
            }
        }

        private void rbSingleAddress_CheckedChanged(object sender, EventArgs e)
        {
            // Free-text search uses one address field, so the street box is relabelled and the
            // city, house number and zip fields are hidden.
            this.lblStreet.Text = (rbSingleAddress.Checked) ? "Address" : "Street";
            lbCity.Visible = !rbSingleAddress.Checked;
            lbHousenumber.Visible = !rbSingleAddress.Checked;
            lbZipcode.Visible = !rbSingleAddress.Checked;
            cbCity.Visible = !rbSingleAddress.Checked;
            cbHousenumber.Visible = !rbSingleAddress.Checked;
            cbZipcode.Visible = !rbSingleAddress.Checked;
            addLayerResult.FreeSearch = rbSingleAddress.Checked;
        }

        private void wizardPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            // curTabIndex still holds the page being left. Moving forward or staying copies it to
            // prevTabIndex, and going back resets prevTabIndex to 0. Example: 1→2 gives prev 1;
            // 2→1 gives prev 2; 1→0 gives prev 0.
            if (curTabIndex >= prevTabIndex)
            {
                prevTabIndex = curTabIndex;
            }
            else
            {
                prevTabIndex = 0;
            }
            curTabIndex = wizardPages.SelectedIndex;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only on an explicit Dispose call, not when called from
            // a finalizer; the base form is always disposed.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
