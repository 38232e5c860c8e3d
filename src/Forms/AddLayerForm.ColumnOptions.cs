using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharpMap.Layers;
using SharpMap.Data.Providers;
using SharpMap.Styles;
using Microsoft.VisualBasic.FileIO;

using Control = System.Windows.Forms.Control;
using DataColumn = System.Data.DataColumn;
using Font = System.Drawing.Font;
using SharpMap.Data;
using ZenreVik.Controls;

namespace ZenreVik.Forms
{
    /// <summary>
    /// Provides methods to add a new layer to the map
    /// </summary>
    internal partial class AddLayerForm : Form
    {
        /// <summary>
        /// checkBoxColumnHeader check change event
        /// checks whether the file contains the field names
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbColumnHeader_CheckedChanged(object sender, EventArgs e)
        {
            GlobalVar.ContainsHeaders = cbColumnHeader.Checked;
            getColumnnames(false);
        }

        private void tbThematicType_Changed(object sender, EventArgs e)
        {
            // When the aggregation panel is showing but holds fewer than 3 options, it is hidden
            // here. The column box stays disabled only for a heat map that counts rows.
            if (pnlAggregation.Visible && cbAggregation.Items.Count < 3)
            {
                pnlAggregation.Visible = false;
                cbThematicColumn.Enabled = (tbThematicType_Heat.Checked && cbAggregation.SelectedIndex == 0) ? false : true;
            }
            else if (!pnlAggregation.Visible && cbAggregation.Items.Count > 2 && tbThematicType_Heat.Checked)
            {
                // The panel is hidden but still lists more than 2 options, so a heat map gets only
                // Count and Value. Selecting index 0 picks Count, which raises the aggregation
                // change handler and disables the column box.
                cbAggregation.Items.Clear();
                cbAggregation.Items.Add("Count");
                cbAggregation.Items.Add("Value");
                cbAggregation.SelectedIndex = 0;
            }

            // With no type toggled and no thematic map import, every column control is hidden and
            // the later branches are skipped.
            if (flpThematicType.Controls.OfType<ToggleButton>().FirstOrDefault(r => (r).Checked) == null &&
                _DataImportType != DataImportType.ThematicMap)
            {
                lblThematicColumn.Visible = false;
                cbThematicColumn.Visible = false;
                lbThematicColumns.Visible = false;
                pnlThematicColumns.Visible = false;
                pnlThematicColumn.Visible = false;
                return;
            }

            if (tbThematicType_Pie.Checked || tbThematicType_Bar.Checked)
            {
                lblThematicColumn.Visible = true;
                lblThematicColumn.Text = "Columns";
                cbThematicColumn.Visible = false;
                lbThematicColumns.Visible = true;
                pnlThematicColumns.Visible = true;
                pnlThematicColumn.Visible = false;
                // The list is sized to show every item without scrolling, e.g. 5 items at
                // ItemHeight 13 give 75 pixels. An empty list gets height 0.
                lbThematicColumns.Height = lbThematicColumns.Items.Count * (lbThematicColumns.ItemHeight + 2);
            }
            else if (tbThematicType_Heat.Checked)
            {
                lblThematicColumn.Visible = true;
                lblThematicColumn.Text = "Column";
                cbThematicColumn.Visible = true;
                pnlThematicColumn.Visible = true;
                lbThematicColumns.Visible = false;
                pnlThematicColumns.Visible = false;
                // This reopens the aggregation panel. The next call with another type hides it
                // again through the first branch, once its options are cut down.
                pnlAggregation.Visible = true;
            }
            else
            {
                lblThematicColumn.Visible = true;
                lblThematicColumn.Text = "Column";
                cbThematicColumn.Visible = true;
                pnlThematicColumn.Visible = true;
                lbThematicColumns.Visible = false;
                pnlThematicColumns.Visible = false;
            }
        }

        /// <summary>
        /// checkbox column header event for geo table
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbColumHeaderGeo_CheckedChanged(object sender, EventArgs e)
        {
            // This keeps the table header checkbox in step with the geo one.
            cbColumnHeader.Checked = cbColumnHeaderGeo.Checked;
            GlobalVar.ContainsHeaders = cbColumnHeader.Checked;
        }

        /// <summary>
        /// check coordinate add checkbox change, so that coordinates can be added to the record
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCoordsAdd_CheckedChanged(object sender, EventArgs e)
        {
            GlobalVar.AddCoords = cbCoordsAdd.Checked;
        }

        /// <summary>
        /// on radio button single country select
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbSingleCountry_CheckedChanged(object sender, EventArgs e)
        {
            //if single country or multiple country is checked
            if (rbMultipleCountry.Checked || rbSingleCountry.Checked)
            {
                //enable country combo box
                cbCountry.Enabled = true;
                // Both radio handlers do the same thing, so the result holds whichever button
                // raised the event.
                getCountryColumnnames();
            }
            else
            {
                //clear country dropdown
                cbCountry.Enabled = false;
                cbCountry.Items.Clear();
            }
        }

        /// <summary>
        /// on multiple country check event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbMultipleCountry_CheckedChanged(object sender, EventArgs e)
        {
            //if single country or multiple country is checked
            if (rbMultipleCountry.Checked || rbSingleCountry.Checked)
            {
                //enable country combo box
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
        /// check address add checkbox status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAddressAdd_CheckedChanged(object sender, EventArgs e)
        {
            GlobalVar.AddAddress = cbAddressAdd.Checked;
        }

        /// <summary>
        /// on shape file layer select change, automatically set the column combo box thematic column values to first combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbShapeTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any failure leaves the column list unchanged, or empty if it was already cleared.
            // This covers a missing layer name, a layer that is not a ShapeFile vector layer, or
            // no feature with OID 0.
            try
            {
                // The thematic table follows the shape table by index, so both lists must hold the
                // same layers in the same order.
                cbThematicTable.SelectedIndex = cbShapeTable.SelectedIndex;
                cbThematicTable.Enabled = false;
                // Column names are read from the table of the feature with OID 0.
                FeatureDataRow selectedlayer = ((ShapeFile) ((VectorLayer) this._parentForm.mapForm.getMapBox().Map.Layers[this.cbShapeTable.Text]).DataSource)
                    .GetFeatureByOid(0);
                this.cbShapeColumn.Items.Clear();
                for (int i = 0; i < selectedlayer.Table.Columns.Count; i++)
                {
                    this.cbShapeColumn.Items.Add(selectedlayer.Table.Columns[i].ColumnName);
                }
            }
            catch
            { } //do nothing
        }

        /// <summary>
        /// on change of aggregation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbAggregation_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The comparison ignores case. Count needs no value column.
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
