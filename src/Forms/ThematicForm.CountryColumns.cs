/*
 * Fills the country combobox either with column names from the first row of the active Excel
 * selection, or with a sorted list of self-governing countries from an embedded ISO table. In
 * column mode each item carries the selection column's range, and a header named country or land
 * is preselected; in list mode each item carries the ISO3 code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using BruTile;
using SharpMap.Layers;
using SharpMap.Rendering.Thematics;
using ZenreVik.Helpers;
using ZenreVik.Helpers.Objects;
using ZenreVik.Security;
using ExcelInterop = Microsoft.Office.Interop.Excel;

namespace ZenreVik.Forms
{
	partial class ThematicForm : Form
	{
		private void getCountryColumnnames()
		{
			cbCountry.Items.Clear();
			// The blank first entry shifts every real item by one, so the indexes set below count
			// from 1.
			cbCountry.Items.Add(new ComboboxItem("", null));

			if (rbMultipleCountry.Checked)
			{
				int itemsAdded = 0;

				// Last used sheet column: a used range starting at column 2 with 4 columns ends at
				// 5, and cells past it are skipped.
				int lastColumn = _xlApp.ActiveSheet.UsedRange.Column + _xlApp.ActiveSheet.UsedRange.Columns.Count - 1;

				foreach (ExcelInterop.Range row in selectionRng.Rows)
				{
					for (int i = 1; i <= row.Cells.Count && row.Column + i - 1 <= lastColumn; i += 1)
					{
						try
						{
					// Get the columnnname
					if (row.Cells[1, i].Value2 != null)
					{
						string columnName;
					itemsAdded += 1;

						//1: voeg de gevonden waarden toe aan de comboboxitem
						ExcelInterop.Range xCell = selectionRng.Columns[i];
						ExcelInterop.Range xCol = row.Cells[1, i].EntireColumn;

						// The header name comes from row 1 of the sheet column, else from the
						// selection's first cell; if both are empty, header mode is switched off
						// and the column letter is used.
						if (cbColumnHeader.Checked)
						{
							if (xCol != null && xCol.Cells[1, 1].Value2 != null)
							{
							if (xCol.Cells[1, 1].Value2 is string)
							{
								columnName = Convert.ToString(xCol.Cells[1, 1].Value2);
							}
							else
							{
								columnName = Convert.ToString(xCol.Cells[1, 1].Value2);
							}
							}
							else
							{
								if (xCell != null && xCell.Cells[1, 1].Value2 != null)
								{
									if (xCell.Cells[1, 1].Value2 is string)
									{
										columnName = Convert.ToString(xCell.Cells[1, 1].Value2);
									}
									else
									{
										columnName = Convert.ToString(xCell.Cells[1, 1].Value2);
									}
								}
								else
								{
									cbColumnHeader.Checked = false;
									columnName = xCol.Cells[1, 1].Address;
									columnName= columnName.Split('$')[1];
								}
					}
						}
						else
						{
							// An address such as $C$1 splits into empty, C and 1, leaving the
							// letter C.
							columnName = xCol.Cells[1, 1].Address;
							columnName = columnName.Split('$')[1];
					}

						cbCountry.Items.Add(new ComboboxItem(columnName, xCell));

							//2: try to select the combobox.selectedIndex for Country
							try
							{
					if (cbColumnHeader.Checked && columnName != null && new[] { "country", "land" }.Any(x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
					{
						// itemsAdded equals the item's index because of the blank entry, so the
						// third filled cell sits at index 3.
						cbCountry.SelectedIndex = itemsAdded;
					}
				}
							catch { }
				}
					}
						catch { }
		}
					// Only the first row of the selection is scanned.
					break;
				}
	}
			else // Singular Country list
				{
				List<string> CountryFields;
				// Loads the pipe-separated country resource and keeps the self-governing entries,
				// sorted by English name.
				var dr = Helpers.Csv.DataSetGet(Properties.Resources.ISOCountries, "|", out CountryFields).DefaultView;
				dr.RowFilter = "CATEGORY = 'self_governing'";
				dr.Sort = "LISTNAME_EN";

				int rowIndex = 0;
				int SelectCode = Convert.ToInt32(RegistrationCheck.getServiceCode);

				foreach(DataRowView drv in dr)
				{
					rowIndex += 1;

					cbCountry.Items.Add(new ComboboxItem(drv["LISTNAME_EN"].ToString(), drv["ISO3"].ToString()));

						// The Netherlands entry is preselected only when the service code is 10.
						if (drv["ISO3"].ToString().ToLower() == "nld")
						{
						if (SelectCode >= 10 && SelectCode <= 10)
						{ cbCountry.SelectedIndex = rowIndex; }
					}
				}
	}
}
	}
}
