/*
 * Fills the import form's column pickers from the columns of the current Excel selection, and the
 * shape-table pickers from the map's shapefile layers. The selection is read from the Excel
 * application once and kept in selectionRng, so later calls reuse it instead of reading the
 * selection again. Each non-empty cell in the first row of each selection area becomes one entry.
 * That entry is named from a header cell or from its column letter, and every column picker
 * receives the same entries in the same order. When headers are enabled, column names are matched
 * against keywords to preselect the coordinate, address and city fields.
 */
namespace ZenreVik.Forms
{
    using Helpers.Objects;
    using SharpMap.Data.Providers;
    using SharpMap.Layers;
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Excel = Microsoft.Office.Interop.Excel;

    partial class DataImportForm : Form
    {
        /// <summary>
        /// Clears every picker first, so calling it again replaces the entries rather than
        /// appending to them.
        /// </summary>
        private void getColumnnames()
        {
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

            // Counts the listed columns. Each combo box gets a blank entry at index 0, so the n-th
            // listed column sits at index n, and the SelectedIndex assignments below rely on that.
            // The thematic list box gets no blank entry.
            int interfaceIndex = 0;

            // When no range is stored yet, the Excel selection is adopted. A selection spanning
            // more than one column or more than one area is shown in the link label, and the
            // method then calls itself; on that second pass selectionRng is set, so it goes
            // straight to listing. A single-column, single-area selection is used without updating
            // the label. With no stored range and no Excel selection, the method returns and
            // leaves all pickers empty.
            if (selectionRng == null && _xlApp.Selection != null)
            {
                selectionRng = _xlApp.Selection;
                if (selectionRng.Cells[1, 2] != null && (selectionRng.Columns.Count > 1 || selectionRng.Areas.Count > 1))
                {
                    // Passing false for both row and column absolute gives relative text such as
                    // "B2:D10" instead of "$B$2:$D$10".
                    lbtnSelectRange.Text = selectionRng.Address[false, false, Excel.XlReferenceStyle.xlA1];
                    getColumnnames();
                    return;
                }
            }
            else
            {
                if (selectionRng == null)
                {
                    return;
                }
            }

            // Absolute number of the last used sheet column. For example, a used range starting at
            // column C (3) that is 4 columns wide gives 3 + 4 - 1 = 6, which is column F.
            int lastColumn = _xlApp.ActiveSheet.UsedRange.Column + _xlApp.ActiveSheet.UsedRange.Columns.Count - 1;
            // The blank first entry lets a combo box be left without a column.
            cbColumnX.Items.Add(new ComboboxItem("", null));
            cbColumnY.Items.Add(new ComboboxItem("", null));
            cbThematicColumn.Items.Add(new ComboboxItem("", null));
            cbStreet.Items.Add(new ComboboxItem("", null));
            cbHousenumber.Items.Add(new ComboboxItem("", null));
            cbZipcode.Items.Add(new ComboboxItem("", null));
            cbCity.Items.Add(new ComboboxItem("", null));
            cbDataColumn.Items.Add(new ComboboxItem("", null));

            foreach (Excel.Range areaRange in selectionRng.Areas)
            {
                // Only the first row of each area is scanned, because of the break at the end of
                // this loop's body, so each column of an area is judged by its top cell.
                foreach (Excel.Range rowRange in areaRange.Rows)
                {
                    // Cells past the used range's last column are never listed.
                    for (int i = 1; i <= rowRange.Cells.Count && rowRange.Column + i - 1 <= lastColumn; i++)
                    {
                        // Any failure while reading a cell is swallowed, and the loop moves on to
                        // the next column.
                        try
                        {
                            // A column whose first-row cell is empty gets no entry and does not
                            // advance interfaceIndex.
                            if (rowRange.Cells.get__Default(i).Value2 != null)
                            {
                                interfaceIndex++;
                                // cell is the i-th column of the area, while headerCell is the
                                // whole sheet column, so its Cells[1, 1] is the sheet's row 1.
                                Excel.Range cell = areaRange.Columns.get__Default(i);
                                Excel.Range headerCell = rowRange.Cells.get__Default(i).EntireColumn;
                                string columnName;
                                // With headers on, the name comes from sheet row 1, or else from
                                // the area's top cell. If both are empty, the header option is
                                // switched off for this column and every later one, and the column
                                // letter is used instead.
                                if (cbColumnHeader.Checked)
                                {
                                    if (headerCell != null && headerCell.Cells[1, 1].Value2 != null)
                                    {
                                        if (headerCell.Cells[1, 1].Value2 is string)
                                        {
                                            columnName = (string)headerCell.Cells[1, 1].Value2;
                                        }
                                        else
                                        {
                                            columnName = Convert.ToString(headerCell.Cells[1, 1].Value2);
                                        }
                                    }
                                    else if (cell != null && cell.Cells[1, 1].Value2 != null)
                                    {
                                        if (cell.Cells[1, 1].Value2 is string)
                                        {
                                            columnName = (string)cell.Cells[1, 1].Value2;
                                        }
                                        else
                                        {
                                            columnName = Convert.ToString(cell.Cells[1, 1].Value2);
                                        }
                                    }
                                    else
                                    {
                                        cbColumnHeader.Checked = false;
                                        // The address comes back in absolute form such as "$C$1".
                                        // Splitting on '$' yields "", "C", "1", so element 1 is
                                        // the column letter "C".
                                        columnName = (string)headerCell.Cells[1, 1].Address;
                                        columnName = columnName.Split('$')[1];
                                    }
                                }
                                else
                                {
                                    columnName = (string)headerCell.Cells[1, 1].Address;
                                    columnName = columnName.Split('$')[1];
                                }
                                // Each entry carries the area's column range as its value next to
                                // the name.
                                cbColumnX.Items.Add(new ComboboxItem(columnName, cell));
                                cbColumnY.Items.Add(new ComboboxItem(columnName, cell));
                                cbThematicColumn.Items.Add(new ComboboxItem(columnName, cell));
                                lbThematicColumns.Items.Add(new ComboboxItem(columnName, cell));
                                cbStreet.Items.Add(new ComboboxItem(columnName, cell));
                                cbHousenumber.Items.Add(new ComboboxItem(columnName, cell));
                                cbZipcode.Items.Add(new ComboboxItem(columnName, cell));
                                cbCity.Items.Add(new ComboboxItem(columnName, cell));
                                cbDataColumn.Items.Add(new ComboboxItem(columnName, cell));

                                try
                                {
                                    // Keyword matching only runs while headers are on. The groups
                                    // are tried in order, and the first group with a
                                    // case-insensitive substring hit wins; for example,
                                    // "Longitude" contains "long" and goes to X. The city, street,
                                    // house-number and zip pickers each take the last matching
                                    // column. A "country" or "land" column only switches to the
                                    // multiple-country option.
                                    if (cbColumnHeader.Checked && columnName != null)
                                    {
                                        if (new[] { "city", "place", "plaats", "stad" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                        {
                                            cbCity.SelectedIndex = interfaceIndex;
                                        }
                                        else if (new[] { "country", "land" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                        {
                                            rbMultipleCountry.Checked = true;
                                        }
                                        else if (new[] { "x", "longitude", "lengtegraad", "long", "longitude (x)", "lng", "lengte", "xcoord" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                        {
                                            // An existing X choice is replaced only if the combo's
                                            // current text is not exactly one of the keywords. For
                                            // example, after "xcoord_old" a later "X" column takes
                                            // over, but after "Longitude" it does not.
                                            if (!new[] { "x", "longitude", "lengtegraad", "long", "longitude (x)", "lng", "lengte", "xcoord" }.Any(x => x.Equals(cbColumnX.Text, StringComparison.CurrentCultureIgnoreCase)))
                                            {
                                                cbColumnX.SelectedIndex = interfaceIndex;
                                            }
                                        }
                                        else if (new[] { "y", "latitude", "breedtegraad", "lat", "latitude (y)", "breedte","ycoord" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                        {
                                            // Same rule as for X: an exact keyword already chosen
                                            // for Y is kept.
                                            if (!new[] { "y", "latitude", "breedtegraad", "lat", "latitude (y)", "breedte","ycoord" }.Any(x => x.Equals(cbColumnY.Text, StringComparison.CurrentCultureIgnoreCase)))
                                            {
                                                cbColumnY.SelectedIndex = interfaceIndex;
                                            }
                                        }
                                        else if (new[] { "street", "address", "straat", "adres" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                        {
                                            cbStreet.SelectedIndex = interfaceIndex;
                                        }
                                        else if (new[] { "housenumber", "huisnummer" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                        {
                                            cbHousenumber.SelectedIndex = interfaceIndex;
                                        }
                                        else if (new[] { "zipcode", "postcode", "postalcode", "zip", "pc", "pc6", "postal" }.Any(x => columnName.IndexOf(x, StringComparison.CurrentCultureIgnoreCase) > -1))
                                        {
                                            cbZipcode.SelectedIndex = interfaceIndex;
                                        }
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    break;
                }
            }

            // Only vector layers backed by a shapefile are offered as shape and thematic tables.
            // cbShapeColumn is cleared above but not refilled here.
            foreach (ILayer layer in _parentForm.mapForm.getMapBox().Map.Layers)
            {
                if (layer is VectorLayer && ((VectorLayer)layer).DataSource is ShapeFile)
                {
                    cbShapeTable.Items.Add(layer.LayerName);
                    cbThematicTable.Items.Add(layer.LayerName);
                }
            }

            // A lone shapefile layer is preselected; when there are several, none is chosen.
            if (cbShapeTable.Items.Count == 1)
            {
                cbShapeTable.SelectedIndex = 0;
            }
        }
    }
}
