using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal partial class DataImportForm : Form
    {
        /// <summary>
        /// Handler of the header checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbColumnHeader_CheckedChanged(object sender, EventArgs e)
        {
            GlobalVar.ContainsHeaders = cbColumnHeader.Checked;
            getColumnnames();
        }

        /// <summary>
        /// Handler for the thematic type combobox. Shows certain fields based on the chosen option
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbThematicType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Pickers are hidden only when no real type is selected and the import is not a
            // thematic map import; a thematic map import always keeps a column picker visible.
            if (cbThematicType.SelectedIndex < 1 && _DataImportType != DataImportType.ThematicMap)
            {
                lblThematicColumn.Visible = false;
                cbThematicColumn.Visible = false;
                lbThematicColumns.Visible = false;
                return;
            }

            if (cbThematicType.Text == "Pie Chart" || cbThematicType.Text == "Bar Chart")
            {
                lblThematicColumn.Visible = true;
                lblThematicColumn.Text = "Columns";
                cbThematicColumn.Visible = false;
                lbThematicColumns.Visible = true;
                // Sizes the list to fit every item, e.g. 5 items with an ItemHeight of 13 give 5 *
                // 15 = 75 pixels.
                lbThematicColumns.Height = lbThematicColumns.Items.Count * (lbThematicColumns.ItemHeight + 2);
            }
            else
            {
                lblThematicColumn.Visible = true;
                lblThematicColumn.Text = "Column";
                cbThematicColumn.Visible = true;
                lbThematicColumns.Visible = false;
            }
        }

        /// <summary>
        /// Handler for the header checkbox in the geocoding tab
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbColumHeaderGeo_CheckedChanged(object sender, EventArgs e)
        {
            // Mirrors the geocoding tab's checkbox onto the main one so both tabs share one header
            // setting.
            cbColumnHeader.Checked = cbColumnHeaderGeo.Checked;
            GlobalVar.ContainsHeaders = cbColumnHeader.Checked;
        }

        /// <summary>
        /// Handler for the checkbox if the coordinates should be added to the table
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCoordsAdd_CheckedChanged(object sender, EventArgs e)
        {
            GlobalVar.AddCoords = cbCoordsAdd.Checked;
        }

        /// <summary>
        /// Handler for the radio button if one country should be used for all adresses
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbSingleCountry_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio handlers share this logic, since checking either one enables the country
            // box and reloads its column names.
            if (rbMultipleCountry.Checked || rbSingleCountry.Checked)
            {
                cbCountry.Enabled = true;
                getCountryColumnnames();
            }
            else
            {
                cbCountry.Enabled = false;
                cbCountry.Items.Clear();
            }
        }

        /// <summary>
        /// Handler for the radio button if multiple countries per adress are used
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbMultipleCountry_CheckedChanged(object sender, EventArgs e)
        {
            if (rbMultipleCountry.Checked || rbSingleCountry.Checked)
            {
                cbCountry.Enabled = true;
                getCountryColumnnames();
            }
            else
            {
                cbCountry.Enabled = false;
                cbCountry.Items.Clear();
            }
        }

        /// <summary>
        /// Handler for the checkbox if addresses should be added to the table
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAddressAdd_CheckedChanged(object sender, EventArgs e)
        {
            GlobalVar.AddAddress = cbAddressAdd.Checked;
        }

        /// <summary>
        /// Handler for the shapefile table combobox. The shapefile and thematic combobox will have the same index
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbShapeTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Keeps the thematic table on the same index as the shape table, and disabling it
                // stops the two from being chosen apart.
                cbThematicTable.SelectedIndex = cbShapeTable.SelectedIndex;
                cbThematicTable.Enabled = false;

                // Column names come from the table of the feature with object id 0, so the layer
                // must be a vector layer backed by a shapefile with at least one feature;
                // otherwise the catch leaves the column list as it was.
                FeatureDataRow singleRow = ((_parentForm.mapForm.getMapBox().Map.Layers[cbShapeTable.Text] as VectorLayer).DataSource as ShapeFile).GetFeatureByOid(0) as FeatureDataRow;
                cbShapeColumn.Items.Clear();
                for (int i = 0; i < singleRow.Table.Columns.Count; i++)
                {
                    cbShapeColumn.Items.Add(singleRow.Table.Columns[i].ColumnName);
                }
            }
            catch { }
        }

        private void cbAggregation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A count needs no value column, so the column picker is disabled; the match ignores
            // case.
            if (cbAggregation.Text.Equals("count", StringComparison.CurrentCultureIgnoreCase))
            {
                cbThematicColumn.Enabled = false;
            }
            else
            {
                cbThematicColumn.Enabled = true;
            }
        }
    }
}
