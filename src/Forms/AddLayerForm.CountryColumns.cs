using ZenreVik.Helpers;
using ZenreVik.Helpers.Objects;
using ZenreVik.Properties;
using ZenreVik.Security;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
  internal partial class AddLayerForm : Form
  {
    private void getCountryColumnnames()
    {
      this.cbCountry.Items.Clear();
      this.cbCountry.Items.Add(new ComboboxItem("", null));
      if (this.rbMultipleCountry.Checked)
      {
        int itemIndex = 0;
        int usedColumns = this._xlApp.ActiveSheet.UsedRange.Column + this._xlApp.ActiveSheet.UsedRange.Columns.Count - 1;
        foreach (Range row in this.addLayerResult.selectionRng.Rows)
        {
          for (int column = 1; column <= row.Cells.Count; ++column)
          {
            if (column > usedColumns)
              return;
            try
            {
              if (row.Cells[column].Value2 != null)
              {
                ++itemIndex;
                Range columnRange = this.addLayerResult.selectionRng.Columns[column];
                Range entireColumn = row.Cells[column].EntireColumn;
                string columnName;
                if (this.cbColumnHeader.Checked)
                {
                  if (entireColumn != null && entireColumn.Cells[1].Value2 != null)
                  {
                    if (entireColumn.Cells[1].Value2 is string)
                      columnName = (string) entireColumn.Cells[1].Value2;
                    else
                      columnName = Convert.ToString(entireColumn.Cells[1].Value2);
                  }
                  else if (columnRange != null && columnRange.Cells[1].Value2 != null)
                  {
                    if (columnRange.Cells[1].Value2 is string)
                      columnName = (string) columnRange.Cells[1].Value2;
                    else
                      columnName = Convert.ToString(columnRange.Cells[1].Value2);
                  }
                  else
                  {
                    this.cbColumnHeader.Checked = false;
                    columnName = entireColumn.Cells[1].Address;
                    columnName = columnName.Split('$')[1];
                  }
                }
                else
                {
                  columnName = entireColumn.Cells[1].Address;
                  columnName = columnName.Split('$')[1];
                }
                this.cbCountry.Items.Add(new ComboboxItem(columnName, columnRange.Column));
                try
                {
                  if (this.cbColumnHeader.Checked && columnName != null && new string[2]
                  {
                    "country",
                    "land"
                  }.Any(x => x.Equals(columnName, StringComparison.CurrentCultureIgnoreCase)))
                    this.cbCountry.SelectedIndex = itemIndex;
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
      else
      {
        List<string> errorList = new List<string>();
        DataView defaultView = Csv.DataSetGet(Resources.ISOCountries, "|", out errorList).DefaultView;
        defaultView.RowFilter = "CATEGORY = 'self_governing'";
        defaultView.Sort = "LISTNAME_EN";
        int index = 0;
        int int32 = Convert.ToInt32(RegistrationCheck.getServiceCode);
        foreach (DataRowView dataRowView in defaultView)
        {
          ++index;
          this.cbCountry.Items.Add(new ComboboxItem(dataRowView["LISTNAME_EN"].ToString(), dataRowView["ISO3"].ToString()));
          if (dataRowView["ISO3"].ToString().ToLower() == "nld" && int32 >= 10 && int32 <= 10)
            this.cbCountry.SelectedIndex = index;
          else if (dataRowView["LISTNAME_EN"].ToString().Equals(RegistrationCheck.geocodeCountryName))
            this.cbCountry.SelectedIndex = index;
        }
      }
    }
  }
}
