/*
 * Adds an import-kind enumeration and checks whether a column name matches the X or Y column
 * selected on the import form.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    partial class DataImportForm : Form
    {
        internal enum DataImportType { Geocode, ReverseGeocode, ThematicMap }

        /// <summary>
        /// Ignores case under the current culture, so "Lat" matches "LAT"; calling with a null name
        /// throws.
        /// </summary>
        private bool IsX(string x)
        { return x.Equals(this.cbColumnX.Text, StringComparison.CurrentCultureIgnoreCase);        
        } 

        private bool IsY(string x)
        { return x.Equals(this.cbColumnY.Text, StringComparison.CurrentCultureIgnoreCase); }
    }
}
