/*
 * Drives a multi-page import wizard for adding map layers, with one handler that validates and
 * advances and one that steps backward. On Next, the handler clears the error labels, checks the
 * inputs of the current tab, and stops on the first problem found. On the final step it copies the
 * control values into the shared addLayerResult object. It then passes that object to the travel,
 * travel-order, reverse-geocode, thematic or data-import handler that applies. Otherwise it picks
 * the next tab and updates the Back and Next buttons. The Back handler picks the previous tab from
 * the current tab and the chosen radio buttons, so the steps it undoes match the path Next took.
 */
using BruTile.Wmts;
using ZenreVik.Controls;
using ZenreVik.Helpers.Objects;
using ZenreVik.Security;
using SharpMap.Layers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal partial class AddLayerForm : Form
    {
        /// <summary>
        /// Each click first validates the current tab and returns early with an error message on
        /// the first failure. If the tab counts as the final step, it fills addLayerResult and
        /// hands it off, ending with a return. Otherwise it moves to the next tab and sets the
        /// button captions. Because validation and finishing share one method, the order of the
        /// checks decides which message appears first and whether the wizard finishes or moves on.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // Every page's error label is hidden at the start of each click, so a message left
            // from an earlier failed attempt does not stay visible after the user corrects the
            // input.
            lblThematicLayerError.Visible = false;
            lblLayerTypeError.Visible = false;
            lblLocationError.Visible = false;
            lblThematicError.Visible = false;
            lblOptionsError.Visible = false;

            // The global flag gets the negation of the checkbox state. It is written before any
            // validation, so it changes even when a check below stops the step.
            GlobalVar.addNewLayerToMap = !cbAddToMap.Checked;

            // On the thematic-layer tab, choosing an existing layer requires a layer from the
            // list. The data choice is only required while its panel is shown.
            if (wizardPages.SelectedTab == tabThematicLayer)
            {
                if (tbThematicLayerExisting.Checked && cbThematicLayer.SelectedIndex < 0)
                {
                    lblThematicLayerError.Text = @"Please select an existing layer";
                    lblThematicLayerError.Visible = true;
                    return;
                }
                else
                {
                    // The data combo is checked only after a layer is confirmed to be selected,
                    // and only while pnlThematicLayerData is visible, so a hidden data panel never
                    // blocks the step.
                    if (tbThematicLayerExisting.Checked && cbThematicLayerData.SelectedIndex < 0 && pnlThematicLayerData.Visible)
                    {
                        lblThematicLayerError.Text = @"Please select which data to use for the shapefile";
                        lblThematicLayerError.Visible = true;
                        return;
                    }
                }
            }
            else if (wizardPages.SelectedTab == tabLayerType)
            {
                // When a shapefile is the source, the step fails if no shapefile list was stored
                // or if the link still shows "None", meaning nothing was picked yet.
                if (rbLayerFromShape.Checked)
                {
                    if (addLayerResult.shapeFiles == null || lbtnShapeFile.Text == @"None")
                    {
                        lblLayerTypeError.Text = @"Please select a shapefile";
                        lblLayerTypeError.Visible = true;
                        return;
                    }
                }

                // The thematic-data combo is required only when the layer-type tab sits at index 1
                // of the wizard. At any other index its selection is not checked here.
                if (rbLayerFromShape.Checked && cbLayerTypeThematicData.SelectedIndex < 0 && wizardPages.SelectedIndex == 1)
                {
                    lblLayerTypeError.Text = @"Please select which data to use for the shapefile";
                    lblLayerTypeError.Visible = true;
                    return;
                }

                // Any source other than a shapefile needs an Excel range. By C# precedence, the
                // test fails when the range is null, or when it has fewer than one column and also
                // fewer than one area.
                if (!rbLayerFromShape.Checked)
                {
                    if (addLayerResult.selectionRng == null || addLayerResult.selectionRng.Columns.Count < 1 && addLayerResult.selectionRng.Areas.Count < 1)
                    {
                        lblLayerTypeError.Text = @"Please select a range in your Excel sheet";
                        lblLayerTypeError.Visible = true;
                        return;
                    }
                }

                // When the wizard runs for the travel planner and the destination side is being
                // chosen, the destination range must have as many rows as the earlier start
                // selection. For example, 12 start rows need exactly 12 destination rows.
                if (_TravelForm != null)
                {
                    if (!_TravelForm.isStartLocation && _TravelForm.TravelStart.selectionCount != addLayerResult.selectionRng.Rows.Count)
                    {
                        lblLayerTypeError.Text = @"The number of start locations and destinations must be equal";
                        lblLayerTypeError.Visible = true;
                        return;
                    }
                }
            }
            else if (wizardPages.SelectedTab == tabType)
            {
                // The same range check as on the layer-type tab, but the failure is reported in a
                // message box instead of an inline label.
                if (addLayerResult.selectionRng == null || addLayerResult.selectionRng.Columns.Count < 1 && addLayerResult.selectionRng.Areas.Count < 1)
                {
                    MessageBox.Show("Please select a range in your Excel sheet");
                    return;
                }

                // The start and destination counts are compared here as well. The start count is
                // only recorded when a start selection finishes, further down in this handler.
                if (_TravelForm != null)
                {
                    if (!_TravelForm.isStartLocation && _TravelForm.TravelStart.selectionCount != addLayerResult.selectionRng.Rows.Count)
                    {
                        MessageBox.Show("The number of start locations and destinations must be equal");
                        return;
                    }
                }
            }
            else if (wizardPages.SelectedTab == tabCoordinates)
            {
                //Check if we are comming from TravelPlanner, meaning we want to do operations on a layer. 
                //If it is a coordinate layer this is not possible, so we need to hide the option to add the layer to the map
                cbAddToMap.Visible = false;

                // Index 0 is treated the same as no selection. In WKT mode the X combo holds the
                // geometry column, so the message text is switched to match.
                if (cbColumnX.SelectedIndex < 1)
                {
                    lblLocationError.Text = @"Please select a column with Longitude (X) data";
                    if (rdbtnWKT.Checked)
                    {
                        lblLocationError.Text = @"Please select a column with WKT geometry data";
                    }
                    lblLocationError.Visible = true;
                    return;
                }

                // The Y column is ignored in WKT mode, because a single geometry column then
                // carries the whole location.
                if (cbColumnY.SelectedIndex < 1 && !rdbtnWKT.Checked)
                {
                    lblLocationError.Text = @"Please select a column with Latitude (Y) data";
                    lblLocationError.Visible = true;
                    return;
                }

                // The projection combo is checked with < 0, so here index 0 is a valid choice,
                // unlike the column combos above.
                if (cbColumnProjection.SelectedIndex < 0)
                {
                    lblLocationError.Text = @"Please select a projection";
                    lblLocationError.Visible = true;
                    return;
                }
            }
            else if (wizardPages.SelectedTab == tabGeocode)
            {
                // The geocode checks report through lblColumnError. The country combo is required
                // in both the single-address and the multiple-address mode.
                if (cbCountry.SelectedIndex < 1)
                {
                    lblColumnError.Text = @"Please select a country or country column";
                    lblColumnError.Visible = true;
                    return;
                }

                // In multiple-address mode either a zipcode or a city column is enough. The step
                // fails only when neither one is chosen past index 0.
                if (cbZipcode.SelectedIndex < 1 && cbCity.SelectedIndex < 1 && rbMultipleAddress.Checked)
                {
                    lblColumnError.Text = @"Please select a zipcode column or a city column";
                    lblColumnError.Visible = true;
                    return;
                }

                // In single-address mode the street combo holds the one full-address column, so it
                // is the required field there.
                if (cbStreet.SelectedIndex < 1 && rbSingleAddress.Checked)
                {
                    lblColumnError.Text = @"Please select an address column";
                    lblColumnError.Visible = true;
                    return;
                }
            }
            else if (wizardPages.SelectedTab == tabOptions)
            {
            }
            else if (wizardPages.SelectedTab == tabThematic)
            {
                // Exactly one thematic type is read from the checked ToggleButton in the flow
                // panel. If no toggle is checked, the step stops here.
                if (flpThematicType.Controls.OfType<ToggleButton>().FirstOrDefault(r => r.Checked) == null)
                {
                    lblThematicError.Text = @"Please select a thematic type";
                    lblThematicError.Visible = true;
                    return;
                }

                //Bar and pie charts must have at least 1 column
                if (tbThematicType_Bar.Checked || tbThematicType_Pie.Checked)
                {
                    // Bar and pie charts draw several values per feature, so they need at least
                    // one column selected in the multi-select list.
                    if (lbThematicColumns.SelectedItems.Count < 1)
                    {
                        lblThematicError.Text = @"Please select at least 1 thematic column";
                        lblThematicError.Visible = true;
                        return;
                    }
                }

                // A single thematic column is required unless the aggregation is "count" (compared
                // case-insensitively) or the type is bar or pie. Counting needs no value column,
                // and bar and pie use the list instead.
                if (flpThematicType.Controls.OfType<ToggleButton>().FirstOrDefault(r => r.Checked) != null || _DataImportType == DataImportType.ThematicMap)
                {
                    if (cbThematicColumn.SelectedIndex < 1 && !cbAggregation.Text.Equals("count", StringComparison.CurrentCultureIgnoreCase) && !tbThematicType_Pie.Checked && !tbThematicType_Bar.Checked)
                    {
                        lblThematicError.Text = @"Please select a thematic column";
                        lblThematicError.Visible = true;
                        return;
                    }
                }

                // The aggregation and thematic-map choices are checked only when the target
                // thematic layer is a VectorLayer and the related control is visible.
                if (cbAggregation.SelectedIndex < 0 && pnlAggregation.Visible && addLayerResult.thematicLayer is VectorLayer)
                {
                    lblThematicError.Text = @"Please select a aggregation type";
                    lblThematicError.Visible = true;
                    return;
                }

                if (cbThematicTable.SelectedIndex < 0 && cbThematicTable.Visible && addLayerResult.thematicLayer is VectorLayer)
                {
                    lblThematicError.Text = @"Please select a thematic map";
                    lblThematicError.Visible = true;
                    return;
                }
            }

            //For the geocode type, this is the last tab if we're doing TravelPlanner functionality
            if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1 || (wizardPages.SelectedIndex > 1 && (_TravelForm != null || _TravelOrderForm != null || _reverseGeocode) ||
                (wizardPages.SelectedTab == tabOptions && !cbCreateThematic.Checked) || (wizardPages.SelectedTab == tabThematicLayer && tbThematicLayerHeatmap.Checked)))
            {
                // The wizard counts as finished when it is on the last tab, past index 1 for the
                // travel, travel-order or reverse-geocode flows, on options without a thematic
                // map, or on the thematic-layer tab with heatmap chosen. The projection starts as
                // WGS84 and later branches may overwrite it.
                addLayerResult.projection = "LatLong (WGS84)";
                addLayerResult.colorRed = cbRowColor.Checked;
                addLayerResult.layerName = tbLayername.Text;
                // The checked toggle's caption becomes the thematic type. The Excel column indexes
                // are collected fresh into ThematicData on every finish.
                addLayerResult.thematicType = flpThematicType.Controls.OfType<ToggleButton>().FirstOrDefault(r => r.Checked).Text;
                addLayerResult.ContainsHeaders = cbColumnHeader.Checked;
                addLayerResult.ThematicData = new List<int>();

                // The aggregation is stored early for the heat type. The shapefile and
                // thematic-map branches below may store it again from the same combo.
                if (tbThematicType_Heat.Checked)
                {
                    addLayerResult.Aggregation = cbAggregation.Text;
                }

                // With heatmap chosen, the parent form's heatmap handler runs directly, and none
                // of the layer-building handoffs below are reached.
                if (tbThematicLayerHeatmap.Checked)
                {
                    _parentForm.btnHeatMap_Click(null, null);
                    return;
                }

                // A shapefile source ends here. Thematic options are copied only when a thematic
                // map was requested, and the result then goes to the parent's data-import handler.
                if (rbLayerFromShape.Checked)
                {
                    if (cbCreateThematic.Checked)
                    {
                        if (lbThematicColumns.Visible && lbThematicColumns.SelectedItems.Count > 0)
                        {
                            //Create a string of thematic columns so we can split that in the shapereader
                            addLayerResult.shapeThematicColumn = string.Empty;
                            // The selected list entries are trimmed and joined with a trailing ";"
                            // each. For example, " Pop " and "Area" become "Pop;Area;", and the
                            // shape reader splits the string on ";".
                            foreach (string thematicCol in lbThematicColumns.SelectedItems)
                            {
                                addLayerResult.shapeThematicColumn += thematicCol.Trim() + ";";
                            }
                        }
                        else if (cbThematicColumn.SelectedIndex > -1)
                        {
                            addLayerResult.shapeThematicColumn = cbThematicColumn.Text;
                        }

                        // With the data of an Excel layer the combo lists its sheet columns.
                        if (cbThematicColumn.SelectedIndex > 0 && cbThematicColumn.SelectedItem is ComboboxItem)
                        {
                            // The combo item's Value is converted to an int and added to
                            // ThematicData. Index 0 is skipped, the same as in the validation
                            // above.
                            addLayerResult.ThematicData.Add(Convert.ToInt32(((ComboboxItem)cbThematicColumn.SelectedItem).Value));
                        }

                        if (cbAggregation.SelectedIndex > -1)
                        {
                            addLayerResult.Aggregation = cbAggregation.Text;
                        }
                    }

                    // Handing off the result and returning is what ends the wizard for shapefile
                    // imports. No tab navigation runs after it.
                    _parentForm.closeDataImportForm(addLayerResult);
                    return;
                }



                // An existing thematic layer with data choice 0 takes only the thematic column or
                // columns and goes to the parent's thematic handler instead of the data-import
                // path.
                if (cbThematicLayer.SelectedIndex > -1 && cbThematicLayerData.SelectedIndex == 0)
                {
                    if (lbThematicColumns.Visible && lbThematicColumns.SelectedItems.Count > 0)
                    {
                        //Create a string of thematic columns so we can split that in the shapereader
                        addLayerResult.shapeThematicColumn = string.Empty;
                        foreach (string thematicCol in lbThematicColumns.SelectedItems)
                        {
                            addLayerResult.shapeThematicColumn += thematicCol.Trim() + ";";
                        }
                    }
                    else if (cbThematicColumn.SelectedIndex > -1)
                    {
                        addLayerResult.shapeThematicColumn = cbThematicColumn.Text;
                    }

                    _parentForm.closeThematicForm(addLayerResult);
                    return;
                }

                // The geocode branch stores the int column indexes of the address parts.
                // Housenumber, zipcode and city are stored only in multiple-address mode, because
                // single-address mode reads everything from the street column.
                if (rdbtnGeocode.Checked)
                {
                    addLayerResult.geoType = "geocode";

                    if (cbStreet.SelectedItem != null)
                    {
                        // The street index is stored whenever the combo has any selected item,
                        // index 0 included.
                        addLayerResult.StreetData = Convert.ToInt32(((ComboboxItem)cbStreet.SelectedItem).Value);
                    }

                    if (cbHousenumber.SelectedIndex > 0)
                    {
                        if (rbSingleAddress.Checked == false)
                        {
                            addLayerResult.HousenumberData = Convert.ToInt32(((ComboboxItem)cbHousenumber.SelectedItem).Value);
                        }
                    }

                    if (cbZipcode.SelectedIndex > 0)
                    {
                        if (rbSingleAddress.Checked == false)
                        {
                            addLayerResult.ZipcodeData = Convert.ToInt32(((ComboboxItem)cbZipcode.SelectedItem).Value);
                        }
                    }

                    if (cbCity.SelectedIndex > 0)
                    {
                        if (rbSingleAddress.Checked == false)
                        {
                            addLayerResult.CityData = Convert.ToInt32(((ComboboxItem)cbCity.SelectedItem).Value);
                        }
                    }

                    // In single-country mode the combo Value is kept as a country code string. In
                    // column mode an int column index is stored, but only past index 0.
                    if (rbSingleCountry.Checked == true)
                    {
                        addLayerResult.CountryCode = ((ComboboxItem)cbCountry.SelectedItem).Value.ToString();
                    }
                    else if (cbCountry.SelectedIndex > 0)
                    {
                        addLayerResult.CountryData = Convert.ToInt32(((ComboboxItem)cbCountry.SelectedItem).Value);
                    }

                    // Bar and pie charts take every selected list column and fall back to the
                    // single thematic combo when the list is empty. Other types use only the
                    // combo.
                    if (tbThematicType_Bar.Checked || tbThematicType_Pie.Checked)
                    {
                        if (lbThematicColumns.SelectedItems.Count > 0)
                        {
                            foreach (ComboboxItem item in lbThematicColumns.SelectedItems)
                            {
                                if (item != null)
                                {
                                    addLayerResult.ThematicData.Add(Convert.ToInt32(item.Value));
                                }
                            }
                        }
                        else
                        {
                            if (cbThematicColumn.SelectedIndex > 0)
                            {
                                addLayerResult.ThematicData.Add(Convert.ToInt32(((ComboboxItem)cbThematicColumn.SelectedItem).Value));
                            }
                        }
                    }
                    else
                    {
                        if (cbThematicColumn.SelectedIndex > 0)
                        {
                            addLayerResult.ThematicData.Add(Convert.ToInt32(((ComboboxItem)cbThematicColumn.SelectedItem).Value));
                        }
                    }

                    // The travel flows take precedence over the parent form. A start selection
                    // records its row count, and the destination check on later runs compares
                    // against that count.
                    if (_TravelForm != null)
                    {
                        if (_TravelForm.isStartLocation)
                        {
                            _TravelForm.TravelStart.selectionCount = addLayerResult.selectionRng.Rows.Count;
                        }

                        _TravelForm.closeDataImportForm(addLayerResult);
                        return;
                    }

                    if (_TravelOrderForm != null)
                    {
                        _TravelOrderForm.closeDataImportForm(addLayerResult);
                        return;
                    }

                    // For ordinary imports, when the registration service code converts to 10, the
                    // projection is forced to the RD name and the result is handed off at once.
                    if (_DataImportType != DataImportType.ThematicMap)
                    {
                        if (Convert.ToInt32(RegistrationCheck.getServiceCode) == 10)
                        {
                            addLayerResult.projection = "Netherlands National System (RD)";
                            _parentForm.closeDataImportForm(addLayerResult);
                            return;
                        }
                    }
                    else
                    {
                        // A thematic map on an existing layer goes to the thematic handler. An
                        // unchanged projection stays "LatLong (WGS84)" for any SRID other than 0,
                        // 900913 or 28992.
                        if (!tbThematicLayerNew.Checked)
                        {
                            addLayerResult.shapeLayer = cbThematicTable.Text;
                            addLayerResult.Aggregation = cbAggregation.Text;

                            if (addLayerResult.thematicLayer != null)
                            {
                                // For example, SRID 0 or 900913 gives the Google projection name
                                // and 28992 gives the RD name, while SRID 4326 keeps the WGS84
                                // default.
                                if (addLayerResult.thematicLayer.SRID == 0 || addLayerResult.thematicLayer.SRID == 900913)
                                {
                                    addLayerResult.projection = "Pop Visualisation (Google)";
                                }
                                else if (addLayerResult.thematicLayer.SRID == 28992)
                                {
                                    addLayerResult.projection = "Netherlands National System (RD)";
                                }
                            }

                            _parentForm.closeThematicForm(addLayerResult);
                            return;
                        }
                    }

                    _parentForm.closeDataImportForm(addLayerResult);
                    return;
                }

                // Column matching stores the match column index and the thematic columns, then
                // reads the target layer, match column and aggregation names from the combos'
                // text.
                if (rdbtnColumn.Checked)
                {
                    addLayerResult.geoType = "column";

                    if (cbDataColumn.SelectedItem != null)
                    {
                        addLayerResult.shapeMatchData = Convert.ToInt32(((ComboboxItem)cbDataColumn.SelectedItem).Value);
                    }

                    if (tbThematicType_Bar.Checked || tbThematicType_Pie.Checked)
                    {
                        if (lbThematicColumns.SelectedItems.Count > 0)
                        {
                            foreach (ComboboxItem item in lbThematicColumns.SelectedItems)
                            {
                                if (item != null)
                                {
                                    addLayerResult.ThematicData.Add(Convert.ToInt32(item.Value));
                                }
                            }
                        }
                        else
                        {
                            if (cbThematicColumn.SelectedIndex > 0)
                            {
                                addLayerResult.ThematicData.Add(Convert.ToInt32(((ComboboxItem)cbThematicColumn.SelectedItem).Value));
                            }
                        }
                    }
                    else
                    {
                        if (cbThematicColumn.SelectedIndex > 0)
                        {
                            addLayerResult.ThematicData.Add(Convert.ToInt32(((ComboboxItem)cbThematicColumn.SelectedItem).Value));
                        }
                    }

                    addLayerResult.shapeLayer = cbThematicTable.Text;
                    addLayerResult.shapeColumn = cbShapeColumn.Text;
                    addLayerResult.Aggregation = cbAggregation.Text;

                    // The target layer is looked up on the live map by the name shown in
                    // cbThematicTable. If no layer has that name, the projection stays at the
                    // WGS84 default.
                    ILayer layer = this._parentForm.mapForm.getMapBox().Map.GetLayerByName(cbThematicTable.Text);
                    if (layer != null)
                    {
                        // SRID 0 is resolved through the map's projection. For example, SRID 0 on
                        // a map with authority code 28992 gives RD, while SRID 0 on any other map
                        // gives the Google name.
                        if ((layer.SRID == 0 && _parentForm.mapForm.mapProjection.AuthorityCode != 28992) || layer.SRID == 900913)
                        {
                            addLayerResult.projection = "Pop Visualisation (Google)";
                        }
                        else if ((layer.SRID == 0 && _parentForm.mapForm.mapProjection.AuthorityCode == 28992) || layer.SRID == 28992)
                        {
                            addLayerResult.projection = "Netherlands National System (RD)";
                        }
                    }

                    _parentForm.closeDataImportForm(addLayerResult);
                    return;
                }
                else  // Coordinates and WKT 
                {
                    // The coordinates and WKT modes both take the projection from the combo. WKT
                    // reads one geometry column through the X combo, while coordinates read
                    // separate X and Y column indexes.
                    if (rdbtnWKT.Checked)
                    {
                        addLayerResult.geoType = "wkt";
                        addLayerResult.projection = cbColumnProjection.Text;

                        if (cbColumnX.SelectedIndex > 0)
                        {
                            addLayerResult.WKTData = Convert.ToInt32(((ComboboxItem)cbColumnX.SelectedItem).Value);
                        }
                    }
                    else
                    {
                        addLayerResult.geoType = "coordinates";
                        addLayerResult.projection = cbColumnProjection.Text;

                        if (cbColumnX.SelectedIndex > 0)
                        {
                            addLayerResult.XData = Convert.ToInt32(((ComboboxItem)cbColumnX.SelectedItem).Value);
                        }

                        if (cbColumnY.SelectedIndex > 0)
                        {
                            addLayerResult.YData = Convert.ToInt32(((ComboboxItem)cbColumnY.SelectedItem).Value);
                        }
                    }

                    // The thematic columns are collected the same way as in the geocode and column
                    // branches, so all three source types fill ThematicData alike.
                    if (tbThematicType_Bar.Checked || tbThematicType_Pie.Checked)
                    {
                        if (lbThematicColumns.SelectedItems.Count > 0)
                        {
                            foreach (ComboboxItem item in lbThematicColumns.SelectedItems)
                            {
                                if (item != null)
                                {
                                    addLayerResult.ThematicData.Add(Convert.ToInt32(item.Value));
                                }
                            }
                        }
                        else
                        {
                            if (cbThematicColumn.SelectedIndex > 0)
                            {
                                addLayerResult.ThematicData.Add(Convert.ToInt32(((ComboboxItem)cbThematicColumn.SelectedItem).Value));
                            }
                        }
                    }
                    else
                    {
                        if (cbThematicColumn.SelectedIndex > 0)
                        {
                            addLayerResult.ThematicData.Add(Convert.ToInt32(((ComboboxItem)cbThematicColumn.SelectedItem).Value));
                        }
                    }

                    // The hand-off order here is travel planner, then travel order, then reverse
                    // geocode, then an existing thematic layer, then ordinary import. The first
                    // one that applies returns.
                    if (_TravelForm != null)
                    {
                        if (_TravelForm.isStartLocation)
                        {
                            _TravelForm.TravelStart.selectionCount = addLayerResult.selectionRng.Rows.Count;
                        }

                        _TravelForm.closeDataImportForm(addLayerResult);
                        return;
                    }

                    if (_TravelOrderForm != null)
                    {
                        _TravelOrderForm.closeDataImportForm(addLayerResult);
                        return;
                    }

                    // Reverse geocoding also passes the names of the columns picked in its list,
                    // cast to strings, as dataColumns.
                    if (_reverseGeocode)
                    {
                        addLayerResult.dataColumns = lbReverseGeocodeColumns.SelectedItems.Cast<string>().ToList();
                        _parentForm.closeReverseGeocodeForm(addLayerResult);
                        return;
                    }

                    // Unlike the geocode branch, no SRID-based projection is chosen here, because
                    // the combo projection set above is kept.
                    if (_DataImportType == DataImportType.ThematicMap)
                    {
                        if (!tbThematicLayerNew.Checked)
                        {
                            addLayerResult.shapeLayer = cbThematicTable.Text;
                            addLayerResult.Aggregation = cbAggregation.Text;
                            _parentForm.closeThematicForm(addLayerResult);
                            return;
                        }
                    }

                    _parentForm.closeDataImportForm(addLayerResult);
                    return;
                }
            }

            // From here on the step was not final, so the code only picks the next tab. On the
            // thematic-layer tab, data choices below 2 go to the thematic tab and choice 2 goes to
            // the layer-type tab.
            if (wizardPages.SelectedTab == tabThematicLayer)
            {
                if (tbThematicLayerExisting.Checked)
                {
                    // Index -1, 0 and 1 all lead to the thematic tab, so only index 2 changes the
                    // route.
                    if (cbThematicLayerData.SelectedIndex < 1)
                    {
                        wizardPages.SelectedTab = tabThematic;
                    }
                    else if (cbThematicLayerData.SelectedIndex == 1)
                    {
                        wizardPages.SelectedTab = tabThematic;
                    }
                    else if (cbThematicLayerData.SelectedIndex == 2)
                    {
                        // A new thematic layer is also built through the layer-type tab, the same
                        // as data choice 2 of an existing one.
                        wizardPages.SelectedTab = tabLayerType;
                    }
                }
                else
                {
                    wizardPages.SelectedTab = tabLayerType;
                }
            }
            else if (wizardPages.SelectedTab == tabLayerType && rbLayerFromShape.Checked)
            {
                // A shapefile source skips the Excel-specific tabs. It goes to options when the
                // layer-type tab is at index 0 or the data choice is 0 or 1, and otherwise stays
                // on the current tab.
                if (wizardPages.SelectedIndex == 0)
                {
                    wizardPages.SelectedTab = tabOptions;
                }
                else if (cbLayerTypeThematicData.SelectedIndex == 0)
                {
                    wizardPages.SelectedTab = tabOptions;
                }
                else if (cbLayerTypeThematicData.SelectedIndex == 1)
                {
                    wizardPages.SelectedTab = tabOptions;
                }
            }
            else if (wizardPages.SelectedTab == tabType)
            {
                // The type tab branches by the chosen source: geocode, column match, or
                // coordinates. The coordinate tab is reused for WKT.
                if (rdbtnGeocode.Checked)
                {
                    wizardPages.SelectedTab = tabGeocode;
                }
                else if (rdbtnColumn.Checked)
                {
                    wizardPages.SelectedTab = tabColumn;
                }
                else
                {
                    wizardPages.SelectedTab = tabCoordinates;

                    // WKT needs only one column, so the X label is renamed and the Y label and
                    // combo are hidden. Choosing coordinates later restores them.
                    if (rdbtnWKT.Checked)
                    {
                        lbColumnName1.Text = @"Geometry:";
                        lbColumnName2.Visible = false;
                        cbColumnY.Visible = false;
                    }
                    else
                    {
                        lbColumnName1.Text = @"Longitude (X):";
                        lbColumnName2.Visible = true;
                        cbColumnY.Visible = true;
                    }
                }
            }
            else if (wizardPages.SelectedIndex > 1 && wizardPages.SelectedIndex < 5)
            {
                // Any tab at index 2 to 4 that is not handled above leads straight to the options
                // tab.
                wizardPages.SelectedTab = tabOptions;
            }
            else
            {
                // All other tabs just move to the next index. This also runs when the options tab
                // sits at index 5 or later.
                wizardPages.SelectedIndex = wizardPages.SelectedIndex + 1;
            }

            // Back is shown once past the first tab. Hiding it again is left to the Back handler.
            if (wizardPages.SelectedIndex > 0)
            {
                btnBack.Visible = true;
            }

            // The caption shows "Finish" on the last tab, on any later tab in reverse-geocode
            // mode, and on options without a thematic map. These match the cases that the finish
            // test above treats as final.
            if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1)
            {
                btnNext.Text = @"Finish";
            }
            else
            {
                // Reverse geocoding finishes on its second step, which is why the caption changes
                // as soon as the index passes 0.
                if (wizardPages.SelectedIndex > 0 && _reverseGeocode)
                {
                    btnNext.Text = @"Finish";
                }
                else if (wizardPages.SelectedTab == tabOptions && !cbCreateThematic.Checked)
                {
                    btnNext.Text = @"Finish";
                }
                else
                {
                    btnNext.Text = @"Next";
                }
            }
        }

        /// <summary>
        /// Reverses the paths taken by Next, because plain index decrements would land on tabs that
        /// were skipped. It then hides Back on the first tab of the current flow and sets the Next
        /// caption.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            // Geocode and column tabs are entered from the layer type tab, so Back returns there.
            // The exception is an existing thematic layer with data choice 2, which goes back to
            // the thematic-layer tab.
            if (wizardPages.SelectedTab == tabGeocode)
            {
                wizardPages.SelectedTab = tabLayerType;
            }
            else if (wizardPages.SelectedTab == tabColumn && tbThematicLayerExisting.Checked && _DataImportType == DataImportType.ThematicMap && cbThematicLayerData.SelectedIndex == 2)
            {
                wizardPages.SelectedTab = tabThematicLayer;
            }
            else if (wizardPages.SelectedTab == tabColumn)
            {
                wizardPages.SelectedTab = tabLayerType;
            }
            else if (wizardPages.SelectedTab == tabOptions && rbLayerFromShape.Checked)
            {
                wizardPages.SelectedTab = tabLayerType;
            }
            else if (wizardPages.SelectedTab == tabOptions && !rdbtnGeocode.Checked)
            {
                // From options, Back uses the source radio buttons to find the page that led
                // there: layer type for shapefiles, then column, coordinates or geocode.
                wizardPages.SelectedTab = rdbtnColumn.Checked ? tabColumn : tabCoordinates;
            }
            else if (wizardPages.SelectedTab == tabOptions && rdbtnGeocode.Checked)
            {
                wizardPages.SelectedTab = tabGeocode;
            }
            else if (wizardPages.SelectedTab == tabThematic && tbThematicLayerExisting.Checked && _DataImportType == DataImportType.ThematicMap && prevTabIndex == 0)
            {
                // The thematic tab returns to the thematic-layer tab only when prevTabIndex is 0,
                // the data is existing, and the import is a thematic map. Otherwise the index
                // simply decreases.
                wizardPages.SelectedTab = tabThematicLayer;
            }
            else
            {
                // Tabs not covered above just decrease the index by one.
                wizardPages.SelectedIndex--;
            }

            // The first tab differs by import type: layer type for data imports and thematic layer
            // for thematic maps. Back is hidden only on the one that matches.
            if (wizardPages.SelectedTab == tabLayerType && _DataImportType != DataImportType.ThematicMap)
            {
                btnBack.Visible = false;
            }
            else if (wizardPages.SelectedTab == tabThematicLayer && _DataImportType == DataImportType.ThematicMap)
            {
                btnBack.Visible = false;
            }

            // The caption rules here differ from Next. A coordinate source on the type tab shows
            // "Finish" in the travel flows, while the reverse-geocode rule is not applied.
            if (wizardPages.SelectedIndex == wizardPages.TabPages.Count - 1)
            {
                btnNext.Text = @"Finish";
            }
            else
            {
                if (wizardPages.SelectedTab == tabType && rdbtnCoordinates.Checked && (_TravelForm != null || _TravelOrderForm != null))
                {
                    btnNext.Text = @"Finish";
                }
                else if (wizardPages.SelectedTab == tabOptions && !cbCreateThematic.Checked)
                {
                    btnNext.Text = @"Finish";
                }
                else
                {
                    btnNext.Text = @"Next";
                }
            }
        }
    }
}
