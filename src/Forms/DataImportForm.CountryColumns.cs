/*
 * Fills the country combo box with the choices for an import, always starting with a blank entry
 * at index 0. When multiple-country mode is checked, it offers each column of the selection's
 * first row that holds a value, labelled by its header text or column letter. It also preselects a
 * column whose header reads "country" or "land". Otherwise it lists the self-governing countries
 * from an embedded ISO table, sorted by English name, with ISO3 codes as item values. It reads
 * _xlApp, selectionRng and the form's check boxes, so these must be set before it is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;


namespace ZenreVik.Forms
{
    internal partial class DataImportForm : Form
    {
        /// <summary>
        /// Rebuilds the list from scratch on every call, so items never pile up across repeated
        /// calls.
        /// </summary>
        private void getCountryColumnnames()
        {
            cbCountry.Items.Clear();                
            cbCountry.Items.Add(new Helpers.Objects.ComboboxItem("", null));
            if (rbMultipleCountry.Checked)
            {
                int cmbSelectedIndex = 0;
                // Number of the last used column on the active sheet: a used range starting at
                // column 3 and 5 columns wide gives 3 + 5 - 1 = 7, which caps the loop below.
                int columns = _xlApp.ActiveSheet.UsedRange.Column + _xlApp.ActiveSheet.UsedRange.Columns.Count - 1;
                foreach (Microsoft.Office.Interop.Excel.Range xlRange in selectionRng.Rows)
                {
                    int col = 1;                        
                    Microsoft.Office.Interop.Excel.Range xlColumn;
                    for (col = 1; col <= columns; col++)
                    {
                        // Stops once col passes the number of cells in the row.
                        if (xlRange.Cells.Count < col) break;
                        try
                        {
                            if (xlRange.Cells[col].Value2 != null)
                            {
                                string columnName;
                                // Counts the entries added so it matches their combo index;
                                // because of the blank item, the first column added sits at index
                                // 1.
                                cmbSelectedIndex = cmbSelectedIndex + 1;
                                // The selection's column at this position becomes the item's
                                // value.
                                xlColumn = selectionRng.Columns[col];
                                Microsoft.Office.Interop.Excel.Range entireColumn = xlRange.Cells[col].EntireColumn;
                                if (cbColumnHeader.Checked)
                                {
                                    // Header text comes first from row 1 of the sheet column, then
                                    // from the first cell of the selection column; non-string
                                    // values are converted to text.
                                    if (entireColumn != null && entireColumn.Cells[1].Value2 != null)
                                    {
                                        if (entireColumn.Cells[1].Value2 is string)
                                            columnName = entireColumn.Cells[1].Value2;

                                        else
                                            columnName = Convert.ToString(entireColumn.Cells[1].Value2);
                                    }
                                    else if (xlColumn != null && xlColumn.Cells[1].Value2 != null)
                                    {
                                        if (xlColumn.Cells[1].Value2 is string)
                                            columnName = xlColumn.Cells[1].Value2;

                                        else
                                            columnName = Convert.ToString(xlColumn.Cells[1].Value2);
                                    }
                                    else
                                    {
                                        // With no header found, the header option is switched off
                                        // and the column letter is used. An address such as "$C$1"
                                        // splits on '$' into "", "C" and "1", so element 1 is "C".
                                        cbColumnHeader.Checked = false;
                                        string address = entireColumn.Cells[1].Address;
                                        columnName = address.Split('$')[1];
                                    }
                                }
                                else
                                {
                                    string address = entireColumn.Cells[1].Address;
                                    columnName = address.Split('$')[1];
                                }
                                cbCountry.Items.Add(new Helpers.Objects.ComboboxItem(columnName, xlColumn));
                                try
                                {
                                    // Case-insensitive match; if several columns match, the last
                                    // one stays selected.
                                    if (cbColumnHeader.Checked && (columnName != null &&
                                                                   new[]
                                                                       {
                                                                           "country",
                                                                           "land"
                                                                       }.Any(
                                                                           x =>
                                                                               x.Equals(columnName,
                                                                                   StringComparison
                                                                                       .CurrentCultureIgnoreCase))))
                                        cbCountry.SelectedIndex = cmbSelectedIndex;
                                }
                                catch
                                {
                                    // not really a problem if default column can't be selected
                                }

                            }
                        }
                        catch
                        {
                        }
                    }
                    // Only the first row of the selection is examined.
                    break;
                }
            }
            else
            {
                List<string> headerList = new List<string>();
                // Parses the pipe-delimited resource into a table with the CATEGORY, LISTNAME_EN
                // and ISO3 columns used below.
                DataTable Countries = Helpers.Csv.DataSetGet(Properties.Resources.ISOCountries, "|", out headerList);
                DataView View = Countries.DefaultView;
                View.RowFilter = "CATEGORY = 'self_governing'";
                View.Sort =
                    "LISTNAME_EN";
                // Incremented before each add, so it equals the index of the item just added,
                // offset by the blank entry.
                int selectedIndex = 0;
                var selindex = global::ZenreVik.Security.RegistrationCheck.getServiceCode;
                var convertres = Convert.ToInt32(selindex);
                foreach (DataRowView country in View)
                {
                    selectedIndex++;
                    cbCountry.Items.Add(new Helpers.Objects.ComboboxItem( country["LISTNAME_EN"].ToString(),country["ISO3"].ToString()));
                    // The country with ISO3 code "nld" is preselected only when the converted
                    // service code equals 10.
                    if (country["ISO3"].ToString().ToLower()=="nld" && convertres >= 10 && convertres <= 10)
                        cbCountry.SelectedIndex = selectedIndex;
                }
                
            }
        }
    }
}
