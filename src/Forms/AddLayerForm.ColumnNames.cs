/*
 * Fills the add-layer form's column pickers from the Excel selection and its layer pickers from
 * the map. The first call stores the current Excel selection in addLayerResult.selectionRng and
 * calls itself again once that range spans several columns or areas. The second pass reads the
 * first row of each area and names each non-empty column from its sheet header or column letter.
 * It adds each column to every column picker, with the sheet column number as its value. Header
 * keywords then preselect the role pickers, and the X/Y result can choose coordinate or geocode
 * mode. Unless only Excel columns are wanted, unthemed Excel layers and shapefile layers are
 * listed, and for shapefile sources the thematic column lists are refilled with the shapefile's
 * attribute names.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using ZenreVik.Helpers.Objects;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenreVik.Forms
{
    partial class AddLayerForm : Form
    {
        /// <summary>
        /// Get columns from datasource
        /// </summary>
        private void getColumnnames(bool loadXlsColsOnly = false)
        {
            // All column pickers are emptied first, so repeated calls, including the recursive
            // one, don't pile up duplicate entries.
            cbColumnX.Items.Clear();
            cbColumnY.Items.Clear();
            cbThematicColumn.Items.Clear();
            lbThematicColumns.Items.Clear();
            cbStreet.Items.Clear();
            cbHousenumber.Items.Clear();
            cbZipcode.Items.Clear();
            cbCity.Items.Clear();
            cbDataColumn.Items.Clear();

            dynamic sheet;
            string columnName;
            // i counts the non-empty columns added so far. Each picker gets a blank entry at index
            // 0 first, so i is the picker index of the column just added, and the keyword matching
            // assigns it to SelectedIndex.
            int i = 0;
            // The live selection is taken only when no range has been stored yet; once one is
            // stored, later calls reuse it even if the user has selected something else.
            if (addLayerResult.selectionRng == null && _xlApp.Selection != null)
            {
                addLayerResult.selectionRng = _xlApp.Selection;
                // The method calls itself again only when the selection spans more than one column
                // or more than one area. A single-column selection is stored but loads no columns
                // on this call. The recursion cannot repeat because selectionRng is now non-null.
                if (addLayerResult.selectionRng.Cells[1, 2] != null && (addLayerResult.selectionRng.Columns.Count > 1 || addLayerResult.selectionRng.Areas.Count > 1))
                {
                    // The link shows the relative A1 address without $ signs, e.g. "A1:D20".
                    lbtnSelectRange.Text = addLayerResult.selectionRng.get_Address(false, false, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
                    getColumnnames(loadXlsColsOnly);
                }
            }
            else
            {
                if (addLayerResult.selectionRng != null) //If not, use existing range
                {
                    sheet = _xlApp.ActiveSheet;
                    // This is the last sheet column holding data. For a used range starting in
                    // column 2 (B) and 5 columns wide, 2 + 5 - 1 = 6 (F); cells beyond it are not
                    // read.
                    int lastUsedColumn = sheet.UsedRange.Column + sheet.UsedRange.Columns.Count - 1;
                    // The blank first entry lets the user leave each role unassigned and moves the
                    // real columns to index 1 onward.
                    cbColumnX.Items.Add(new ComboboxItem("", null));
                    cbColumnY.Items.Add(new ComboboxItem("", null));
                    cbThematicColumn.Items.Add(new ComboboxItem("", null));
                    cbStreet.Items.Add(new ComboboxItem("", null));
                    cbHousenumber.Items.Add(new ComboboxItem("", null));
                    cbZipcode.Items.Add(new ComboboxItem("", null));
                    cbCity.Items.Add(new ComboboxItem("", null));
                    cbDataColumn.Items.Add(new ComboboxItem("", null));

                    // Holds the previous area, so the loop can stop when an area starts in the
                    // same column as the one before it.
                    Excel.Range usedColumn = null;

                    foreach (Excel.Range area in addLayerResult.selectionRng.Areas)
                    {
                        // Stacked areas in the same column, e.g. A1:A5,A10:A15, stop the scan at
                        // the second area, so that column is added only once.
                        if (usedColumn != null)
                            if (usedColumn.Columns.Column == area.Columns.Column)
                                break;
                        // Only the first row of each area is scanned; the break at the end of this
                        // loop leaves after it.
                        foreach (Excel.Range row in area.Rows)
                        {
                            // j is capped by the width of the row, and its sheet column by the
                            // last column of the sheet's used range.
                            for (int j = 1; j <= row.Cells.Count && row.Column + j - 1 <= lastUsedColumn; j++)
                            {

                                try
                                {
                                    // Empty cells in the scanned row are skipped, so a column
                                    // whose first selected cell is blank is not offered.
                                    if (row.Cells[j].Value2 != null)
                                    {
                                        i++;
                                        // r supplies the column number stored in the items, c is a
                                        // fallback header source, and cod is the whole sheet
                                        // column, whose row 1 is the preferred header.
                                        Excel.Range r = area.Columns[j];
                                        Excel.Range c = area.Columns[j];
                                        Excel.Range cod = row.Cells[j].EntireColumn;
                                        // In the first area of a multi-area selection, r is
                                        // replaced by the column of the overall selection that has
                                        // the same sheet column number, if one exists.
                                        if (addLayerResult.selectionRng.Areas.Count > 1 && usedColumn == null)
                                        {
                                            int colIndex = area.Columns[j].Column;
                                            foreach (Excel.Range column in addLayerResult.selectionRng.Columns)
                                            {
                                                if (column.Column == colIndex)
                                                {
                                                    r = column;
                                                    break;
                                                }
                                            }
                                        }
                                        // With headers on, the name comes from row 1 of the sheet
                                        // column, then from the first cell of the area column.
                                        // Non-string values such as numbers are converted to text.
                                        if (cbColumnHeader.Checked)
                                        {
                                            if (cod != null && cod.Cells[1, 1].Value2 != null)
                                            {
                                                if (cod.Cells[1, 1].Value2 is string)
                                                    columnName = cod.Cells[1, 1].Value2;
                                                else
                                                    columnName = Convert.ToString(cod.Cells[1, 1].Value2);

                                            }
                                            else if (c != null && c.Cells[1, 1].Value2 != null)
                                            {
                                                if (c.Cells[1, 1].Value2 is string)
                                                    columnName = c.Cells[1, 1].Value2;
                                                else
                                                    columnName = Convert.ToString(c.Cells[1, 1].Value2);
                                            }
                                            else
                                            {
                                                // If neither header cell has a value, header mode is
                                                // switched off for this column and every later one,
                                                // and the column letter is used instead.
                                                cbColumnHeader.Checked = false;
                                                columnName = cod.Cells[1, 1].Address;
                                                // Address returns an absolute reference like "$C$1".
                                                // Splitting on '$' gives "", "C", "1", so index 1 is
                                                // the column letter "C".
                                                columnName = columnName.Split('$')[1];
                                            }

                                        }
                                        else
                                        {
                                            // With headers off, columns are named only by their
                                            // letter, as in the example above.
                                            columnName = cod.Cells[1, 1].Address;
                                            columnName = columnName.Split('$')[1];
                                        }


                                        // Every role picker gets the same name and sheet column
                                        // number, so one index refers to the same column in all of
                                        // them.
                                        cbColumnX.Items.Add(new ComboboxItem(columnName, r.Column));
                                        cbColumnY.Items.Add(new ComboboxItem(columnName, r.Column));
                                        cbThematicColumn.Items.Add(new ComboboxItem(columnName, r.Column));
                                        lbThematicColumns.Items.Add(new ComboboxItem(columnName, r.Column));
                                        cbStreet.Items.Add(new ComboboxItem(columnName, r.Column));
                                        cbHousenumber.Items.Add(new ComboboxItem(columnName, r.Column));
                                        cbZipcode.Items.Add(new ComboboxItem(columnName, r.Column));
                                        cbCity.Items.Add(new ComboboxItem(columnName, r.Column));
                                        cbDataColumn.Items.Add(new ComboboxItem(columnName, r.Column));

                                        try
                                        {
                                            // Matching is a case-insensitive substring search,
                                            // tried in this order, and the first match wins. A
                                            // header "Country" contains "y" but is taken by the
                                            // country branch before the Y test, and "City" is
                                            // taken as the city.
                                            if (cbColumnHeader.Checked && columnName != null)
                                            {
                                                if (new string[] { "city", "place", "plaats", "stad" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                                {
                                                    // City, street, house number and zip code picks have
                                                    // no guard, so the last matching column wins.
                                                    cbCity.SelectedIndex = i;
                                                }
                                                else if (new string[] { "country", "land" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                                {
                                                    // A country column selects nothing; it only switches
                                                    // the form to multi-country mode.
                                                    rbMultipleCountry.Checked = true;
                                                }
                                                else if (new string[] { "x", "longitude", "lengtegraad", "long", "longitude (x)", "lng", "lengte", "xcoord", "geometry" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                                {
                                                    // Short keywords like "x" match many names. So an
                                                    // earlier X pick is replaced only if nothing is
                                                    // selected yet or the picker's current text is not
                                                    // exactly one of the keywords.
                                                    if (cbColumnX.SelectedIndex < 0 || !new string[] { "x", "longitude", "lengtegraad", "long", "longitude (x)", "lng", "lengte", "xcoord", "geometry" }.Any(x => x.Equals(cbColumnX.Text, StringComparison.CurrentCultureIgnoreCase)))
                                                        cbColumnX.SelectedIndex = i;
                                                }
                                                else if (new string[] { "y", "latitude", "breedtegraad", "lat", "latitude (y)", "breedte", "ycoord" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                                {
                                                    // Same rule as for X, using the Y keywords.
                                                    if (cbColumnY.SelectedIndex < 0 || !new string[] { "y", "latitude", "breedtegraad", "lat", "latitude (y)", "breedte", "ycoord" }.Any(x => x.Equals(cbColumnY.Text, StringComparison.CurrentCultureIgnoreCase)))
                                                        cbColumnY.SelectedIndex = i;
                                                }
                                                else if (new string[] { "street", "address", "straat", "adres" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                                {
                                                    cbStreet.SelectedIndex = i;
                                                }
                                                else if (new string[] { "housenumber", "huisnummer" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                                {
                                                    cbHousenumber.SelectedIndex = i;
                                                }
                                                else if (new string[] { "zipcode", "postcode", "postalcode", "zip", "pc", "pc6", "postal" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                                {
                                                    cbZipcode.SelectedIndex = i;
                                                }

                                            }
                                        }
                                        catch { }
                                    }

                                }
                                catch { }
                            }
                            break;
                        }
                        usedColumn = area;

                    }

                }

            }

            // When startFunctions is set, the mode follows detection: coordinates if both X and Y
            // were found, otherwise geocoding.
            if (startFunctions)
            {
                if (cbColumnX.SelectedIndex > -1 && cbColumnY.SelectedIndex > -1)
                    rdbtnCoordinates.Checked = true;
                else
                    rdbtnGeocode.Checked = true;
            }

            // The layer pickers are rebuilt only when the caller wants more than the Excel
            // columns.
            if (!loadXlsColsOnly)
            {
                //Load fields for spatial joining and thematic mapping
                cbShapeTable.Items.Clear();
                cbShapeColumn.Items.Clear();
                cbThematicTable.Items.Clear();
                cbThematicLayer.Items.Clear();
                cbThematicLayerDataSource.Items.Clear();
                cbLayerTypeThematicDataSource.Items.Clear();
                // The column option stays hidden unless the loop below finds at least one
                // shapefile layer.
                rdbtnColumn.Visible = false;
                foreach (ILayer lyr in _parentForm.mapForm.getMapBox().Map.Layers)
                {
                    // The layers named "Search Results" and "Selection" are never offered; the
                    // names are compared case-insensitively.
                    if (!lyr.LayerName.Equals("Search Results", StringComparison.CurrentCultureIgnoreCase) && !lyr.LayerName.Equals("Selection", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The ExcelLayer test comes first, so an ExcelLayer never reaches the
                        // shapefile branch; themed Excel layers are skipped entirely.
                        if (((lyr is ExcelLayer))) //Add only non themed excel layers
                        {
                            if (((ExcelLayer)lyr).Theme == null)
                            {
                                cbThematicLayer.Items.Add(new ComboboxItem(lyr.LayerName, lyr));
                                cbThematicLayerDataSource.Items.Add(new ComboboxItem(lyr.LayerName, lyr));
                                cbLayerTypeThematicDataSource.Items.Add(new ComboboxItem(lyr.LayerName, lyr));
                            }
                        }
                        else if (((lyr is VectorLayer)) && ((VectorLayer)lyr).DataSource is ShapeFile) //Add layers with shapefiles
                        {
                            // Shapefile layers go to the thematic layer picker as items holding
                            // the layer. The shape and thematic table pickers get bare names,
                            // which the later lookup by cbShapeTable.Text uses.
                            cbThematicLayer.Items.Add(new ComboboxItem(lyr.LayerName, lyr));
                            cbShapeTable.Items.Add(lyr.LayerName);
                            cbThematicTable.Items.Add(lyr.LayerName);
                            rdbtnColumn.Visible = true;
                        }
                    }
                }


                // The shape table is preselected only when exactly one exists; the other pickers
                // default to their first entry when they have any.
                if (cbShapeTable.Items.Count == 1)
                    cbShapeTable.SelectedIndex = 0;

                if (cbThematicLayer.Items.Count > 0)
                    cbThematicLayer.SelectedIndex = 0;

                if (cbThematicLayerDataSource.Items.Count > 0)
                    cbThematicLayerDataSource.SelectedIndex = 0;

                if (cbLayerTypeThematicDataSource.Items.Count > 0)
                    cbLayerTypeThematicDataSource.SelectedIndex = 0;

                // Thematic columns are replaced by shapefile attributes in three cases: a
                // shapefile is being added, a thematic layer is selected while cbThematicLayerData
                // is at index 0, or there are no thematic layers at all.
                if ((cbThematicLayer.SelectedIndex > -1 && cbThematicLayerData.SelectedIndex == 0) || (rbLayerFromShape.Checked || cbThematicLayer.Items.Count == 0))
                {
                    if (rbLayerFromShape.Checked && addLayerResult.shapeFiles != null)
                    {
                        lbThematicColumns.Items.Clear();
                        cbThematicColumn.Items.Clear();
                        cbThematicColumn.Items.Add(new ComboboxItem("", null));
                        try
                        {
                            // Attribute names come from the table of feature 0. Any failure while
                            // opening or reading is swallowed, which leaves only the blank entry.
                            using (ShapeFile _Shapefile = new ShapeFile(addLayerResult.shapeFiles.FileName))
                            {
                                _Shapefile.Open();

                                FeatureDataRow dr = _Shapefile.GetFeatureByOid(0);
                                for (int ii = 0; ii < dr.Table.Columns.Count; ii++)
                                {
                                    // These entries are plain strings, unlike the Excel column
                                    // entries, which are ComboboxItems carrying a column number.
                                    cbThematicColumn.Items.Add(dr.Table.Columns[ii].ColumnName);
                                    lbThematicColumns.Items.Add(dr.Table.Columns[ii].ColumnName);
                                }
                                _Shapefile.Close();
                            }
                        }
                        catch { }
                    }
                    else if (cbThematicLayer.SelectedItem != null && ((ComboboxItem)cbThematicLayer.SelectedItem).Value is VectorLayer && cbShapeTable.Text.Trim().Length > 0)
                    {
                        // Taken only when the selected thematic layer holds a VectorLayer and a
                        // shape table name is set; the map layer is then looked up by that name.
                        try
                        {
                            lbThematicColumns.Items.Clear();
                            cbThematicColumn.Items.Clear();
                            cbThematicColumn.Items.Add(new ComboboxItem("", null));
                            // The cast expects the named layer to be backed by a ShapeFile. Any
                            // exception here is swallowed, and the lists keep just the blank entry
                            // added above.
                            ShapeFile _Shapefile = (ShapeFile)((VectorLayer)_parentForm.mapForm.getMapBox().Map.Layers[cbShapeTable.Text]).DataSource;

                            FeatureDataRow dr = _Shapefile.GetFeatureByOid(0);
                            for (int ii = 0; ii < dr.Table.Columns.Count; ii++)
                            {
                                cbThematicColumn.Items.Add(dr.Table.Columns[ii].ColumnName);
                                lbThematicColumns.Items.Add(dr.Table.Columns[ii].ColumnName);
                            }

                        }
                        catch { }
                    }
                }
            }
        }
    }
}
