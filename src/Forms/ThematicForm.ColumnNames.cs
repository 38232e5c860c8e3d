/*
 * Fills the form's column pickers from the active Excel selection and its table pickers from the
 * map's shapefile layers. A selection spanning several columns or areas is first stored in
 * selectionRng and shown in the link label, and then the method runs again with it. For each area,
 * only its first row is read. Each filled cell there becomes one named entry in every column
 * picker, and header names that match known words preselect the matching picker. Vector layers
 * backed by a ShapeFile are then listed by name in the two table pickers.
 */
using System;
using System.Linq;
using ZenreVik.Helpers.Objects;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Excel;

namespace ZenreVik.Forms
{
    partial class ThematicForm 
    {

        #region Methods

        /// <summary>
        /// Get the column-names of the Excel-table
        /// </summary>
        private void getColumnnames()
        {
            // Every picker is emptied first, so repeated calls (including the recursive one below)
            // rebuild the lists instead of appending to them. cbShapeColumn is cleared here but
            // not refilled by this method.
            cbColumnX.Items.Clear();
            cbColumnY.Items.Clear();
            cbThematicColumn.Items.Clear();
            lbThematicColumns.Items.Clear();
            cbStreet.Items.Clear();
            cbHousenumber.Items.Clear();
            cbZipcode.Items.Clear();
            cbCity.Items.Clear();
            cbDataColumn.Items.Clear();
            cbShapeTable.Items.Clear();
            cbShapeColumn.Items.Clear();
            cbThematicTable.Items.Clear();
            // Counts the columns that receive an item. It starts at 0 because each combobox gets a
            // blank first entry, so the n-th listed column sits at index n.
            var columnIndex = 0;
            // With no stored range, the current Excel selection is adopted.
            if (selectionRng == null && _xlApp.Selection != null)
            {
                selectionRng = _xlApp.Selection;


                // A selection covering more than one column or several areas is shown in the link
                // label and the method restarts. On that second pass selectionRng is already set,
                // so this block is skipped and the recursion stops after one level. A
                // single-column, single-area selection falls through and is used directly.
                if (selectionRng.Cells[1, 2] != null && (selectionRng.Columns.Count > 1 || selectionRng.Areas.Count > 1))
                {
                    lbtnSelectRange.Text = selectionRng.get_Address(false, false, XlReferenceStyle.xlA1);
                    getColumnnames();
                    return;
                }
            }
            else if (selectionRng == null)
            {
                // With nothing stored and nothing selected, the method leaves every picker empty,
                // including the layer lists.
                return;
            }

            // The column loop below stops at this last used column, so columns outside the sheet's
            // used range never become picker items.
            int last = _xlApp.ActiveSheet.UsedRange.Column + _xlApp.ActiveSheet.UsedRange.Columns.Count - 1;

            // The blank entry at index 0 lets a picker show no choice. It also offsets indices so
            // that columnIndex lines up with the combobox positions.
            cbColumnX.Items.Add(new ComboboxItem("", null));
            cbColumnY.Items.Add(new ComboboxItem("", null));
            cbThematicColumn.Items.Add(new ComboboxItem("", null));
            cbStreet.Items.Add(new ComboboxItem("", null));
            cbHousenumber.Items.Add(new ComboboxItem("", null));
            cbZipcode.Items.Add(new ComboboxItem("", null));
            cbCity.Items.Add(new ComboboxItem("", null));
            cbDataColumn.Items.Add(new ComboboxItem("", null));

            // Only the first row of each area is scanned, because of the break after the row loop.
            foreach (Excel.Range area in selectionRng.Areas)
            {
                
                foreach (Excel.Range row in area.Rows)
                {
                    // i is 1-based within the row, and row.Column + i - 1 is the sheet column
                    // number. For example, a row starting at column B (2) with last = 5 visits i =
                    // 1..4, which are columns B through E.
                    for (int i = 1; i <= row.Cells.Count && row.Column + i - 1 <= last; i++)
                    {
                        // Any error while reading this cell or its header is swallowed, and the
                        // loop moves on to the next column.
                        try
                        {

                            // Columns whose cell in this row is empty get no item and don't
                            // advance columnIndex.
                            if (row.Cells[i, Type.Missing].Value2 != null)
                            {
                                columnIndex++;

                                // thisColumn is the column clipped to the area and is the value
                                // each item carries. thisColumn2 is the whole sheet column and is
                                // used only to find a name.
                                Excel.Range thisColumn = area.Columns[i, Type.Missing];

                                Excel.Range thisColumn2 = row.Cells[i, Type.Missing].EntireColumn;
                                string columnName;

                        
                                // In header mode the name comes from row 1 of the sheet, or else
                                // from the first cell of the area column. Non-string values such
                                // as numbers are converted with Convert.ToString.
                                if (cbColumnHeader.Checked)
                                {
                                    if (thisColumn2 != null && thisColumn2.Cells[1, Type.Missing].Value2 != null)
                                    {
                                        if (thisColumn2.Cells[1, Type.Missing].Value2 is string)
                                        {
                                            columnName = (string)thisColumn2.Cells[1, Type.Missing].Value2;
                                        }
                                        else
                                        {
                                            columnName =
                                                Convert.ToString(thisColumn2.Cells[1, Type.Missing].Value2);
                                        }
                                    }
                                    else if (thisColumn != null && thisColumn.Cells[1, Type.Missing].Value2 != null)
                                    {
                                        if (thisColumn.Cells[1, Type.Missing].Value2 is string)
                                        {
                                            columnName = (string)thisColumn.Cells[1, Type.Missing].Value2;
                                        }
                                        else
                                        {
                                            columnName =
                                                Convert.ToString(thisColumn.Cells[1, Type.Missing].Value2);
                                        }
                                    }
                                    else
                                    {
                                        // If neither cell has a value, header mode is switched off
                                        // for the rest of this pass, so later columns are also
                                        // named by their letter.
                                        cbColumnHeader.Checked = false;
                                        columnName = thisColumn2.Cells[1, Type.Missing].Address;
                                        columnName = columnName.Split('$')[1];
                                    }
                                }
                                else
                                {
                                    // Address returns absolute A1 form such as "$C$1". Splitting
                                    // on '$' gives "", "C", "1", so element 1 is the column letter
                                    // "C".
                                    columnName = thisColumn2.Cells[1, Type.Missing].Address;
                                    columnName = columnName.Split('$')[1];
                                }
                                // Every column picker gets the same name and area column. The list
                                // box has no blank entry, so its indices are one lower than the
                                // comboboxes' indices.
                                cbColumnX.Items.Add(new ComboboxItem(columnName, thisColumn));
                                cbColumnY.Items.Add(new ComboboxItem(columnName, thisColumn));
                                cbThematicColumn.Items.Add(new ComboboxItem(columnName, thisColumn));
                                lbThematicColumns.Items.Add(new ComboboxItem(columnName, thisColumn));
                                cbStreet.Items.Add(new ComboboxItem(columnName, thisColumn));
                                cbHousenumber.Items.Add(new ComboboxItem(columnName, thisColumn));
                                cbZipcode.Items.Add(new ComboboxItem(columnName, thisColumn));
                                cbCity.Items.Add(new ComboboxItem(columnName, thisColumn));
                                cbDataColumn.Items.Add(new ComboboxItem(columnName, thisColumn));

                                try
                                {
                                    // Auto-selection runs only with header names. Names are
                                    // compared whole, ignoring case under the current culture, and
                                    // the first matching list wins. A later column with a matching
                                    // name overwrites an earlier choice. For example, if the third
                                    // filled column is named "Lat", cbColumnY.SelectedIndex
                                    // becomes 3, which is that column thanks to the blank at index
                                    // 0.
                                    if (cbColumnHeader.Checked && columnName != null)
                                    {
                                        if (new[] {"x", "longitude", "lengtegraad", "long", "longitude (x)", "lng", "lengte", "xcoord"}.Any(
                                                x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            cbColumnX.SelectedIndex = columnIndex;
                                        }
                                        else if (new[] {"y", "latitude", "breedtegraad", "lat", "latitude (y)", "breedte", "ycoord"}.Any(
                                            x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            cbColumnY.SelectedIndex = columnIndex;
                                        }
                                        else if (new[] { "street", "address", "straat", "adres" }.Any(
                                            x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            cbStreet.SelectedIndex = columnIndex;
                                        }
                                        else if (new[] { "housenumber", "huisnummer" }.Any(
                                            x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            cbHousenumber.SelectedIndex = columnIndex;
                                        }
                                        else if (new[] { "zipcode", "postcode", "postalcode", "zip", "pc", "pc6" }.Any(
                                            x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            cbZipcode.SelectedIndex = columnIndex;
                                        }
                                        else if (new[] { "city", "place", "plaats", "stad" }.Any(
                                            x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                                        {
                                            cbCity.SelectedIndex = columnIndex;
                                        }
                                        else if (new[] { "country", "land" }.Any(
                                            x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                                        {

                                            // A country column selects no picker; instead it
                                            // switches the form to the multiple-country option.
                                            rbMultipleCountry.Checked = true;
                                        }
                                    
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch { }
                    }
                    // Stops after the first row of the area, so the remaining rows are never read.
                    break;
                }
            }

            // The table pickers list, by layer name and in map order, the map layers that are
            // vector layers with a ShapeFile data source.
            foreach (ILayer layer in _parentForm.mapForm.getMapBox().Map.Layers)
            {
                if (layer is VectorLayer && ((VectorLayer)layer).DataSource is ShapeFile)
                {
                    cbShapeTable.Items.Add(layer.LayerName);
                    cbThematicTable.Items.Add(layer.LayerName);
                }
            }

            // A lone shapefile layer is preselected in cbShapeTable only; cbThematicTable is left
            // without a selection.
            if (cbShapeTable.Items.Count == 1)
            {
                cbShapeTable.SelectedIndex = 0;
            }
        }


        #endregion Methods
    }
}
