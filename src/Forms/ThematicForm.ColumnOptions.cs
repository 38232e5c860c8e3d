using System;

using System.Windows.Forms;
using SharpMap;
using SharpMap.Data;

namespace ZenreVik.Forms {
    #region ThematicForm

    internal partial class ThematicForm : System.Windows.Forms.Form {

        #region Eventhandler for windows control elements

        /// <summary>
        /// If Checkbox is enabled all available response columns are written to the control elements; 
        /// otherwise col0, col1, col2, ... are used)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbColumnHeader_CheckedChanged(object sender, System.EventArgs e) {
            // Set first so the global flag matches the checkbox before the names are rebuilt.
            GlobalVar.ContainsHeaders = cbColumnHeader.Checked;
            getColumnnames();
        }
        /// <summary>
        /// Colum header view dependent on Thematic type: Piechart or Diagramm
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbThematicType_SelectedIndexChanged(object sender, System.EventArgs e) {
            // Column controls are hidden only when no type is chosen (index 0 or -1) and the
            // import is not a thematic map. A thematic map import always shows them.
            if (((cbThematicType.SelectedIndex < 1) && (this._DataImportType != DataImportType.ThematicMap))) {
                lblThematicColumn.Visible = false;
                cbThematicColumn.Visible = false;
                lbThematicColumns.Visible = false;
            }
            else {
                // Matches the displayed item text literally, so renaming the "Pie Chart" item
                // changes which branch runs.
                if (cbThematicType.Text == "Pie Chart") {
                    lblThematicColumn.Visible = true;
                    lblThematicColumn.Text = "Columns";
                    cbThematicColumn.Visible = false;


                    lbThematicColumns.Visible = true;
                    // Sizes the list to show every item without scrolling, for example 5 items at
                    // ItemHeight 13 gives 75 px. An empty list gets height 0.
                    lbThematicColumns.Height = lbThematicColumns.Items.Count * (lbThematicColumns.ItemHeight + 2);
                }
                else {
                    lblThematicColumn.Visible = true;
                    lblThematicColumn.Text = "Column";
                    cbThematicColumn.Visible = true;

                    lbThematicColumns.Visible = false;
                }
            }
        }


        /// <summary>
        /// If Checbox is enabled all available response columns are written to the control elements; 
        /// otherwise col0, col1, col2, ... are used)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbColumHeaderGeo_CheckedChanged(object sender, System.EventArgs e) {
            cbColumnHeader.Checked = cbColumnHeaderGeo.Checked;
            GlobalVar.ContainsHeaders = cbColumnHeader.Checked;
        }
        /// <summary>
        /// Flag for adding coordinate columns to data response
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void cbCoordsAdd_CheckedChanged(object sender, System.EventArgs e) {
            GlobalVar.AddCoords = cbCoordsAdd.Checked;

        }
        /// <summary>
        /// Enables rect to country converter for singleCountry case
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbSingleCountry_CheckedChanged(object sender, System.EventArgs e) {
            // A radio button raises CheckedChanged both when it is checked and when it is
            // unchecked, so switching between the two radio buttons can run this logic more than
            // once.
            if (rbMultipleCountry.Checked == true || rbSingleCountry.Checked == true) {
                cbCountry.Enabled = true;
                getCountryColumnnames();
            }
            else {
                cbCountry.Enabled = false;
                cbCountry.Items.Clear();
            }
        }
        /// <summary>
        /// Enables Country column names
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbMultipleCountry_CheckedChanged(object sender, System.EventArgs e) {
            if (rbMultipleCountry.Checked == true || rbSingleCountry.Checked == true) {
                cbCountry.Enabled = true;
                getCountryColumnnames();
            }
            else {
                cbCountry.Enabled = false;
                cbCountry.Items.Clear();
            }
        }
        /// <summary>
        /// Flag for adding generated address columns to data response
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void cbAddressAdd_CheckedChanged(object sender, System.EventArgs e) {
            GlobalVar.AddAddress = cbAddressAdd.Checked;

        }
        /// <summary>
        /// Selects the same table for aggregation and lists the columns of the selected region layer's dbf
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void cbShapeTable_SelectedIndexChanged(object sender, System.EventArgs e) {
            // Any exception here is swallowed, so a lookup or cast failure leaves cbShapeColumn
            // with whatever was added before it.
            try {
                // select same tablename at aggregation page
                cbThematicTable.SelectedIndex = cbShapeTable.SelectedIndex;
                cbThematicTable.Enabled = false;
                // get selected item featuredatarow columns
                FeatureDataRow fDataRow = ((SharpMap.Data.Providers.ShapeFile)((SharpMap.Layers.VectorLayer)this._parentForm.mapForm.getMapBox().Map.Layers[this.cbShapeTable.Text]).DataSource).GetFeatureByOid(0);
                this.cbShapeColumn.Items.Clear();

                for (int i = 0; i < fDataRow.Table.Columns.Count; i++) {
                    this.cbShapeColumn.Items.Add(fDataRow.Table.Columns[i].ColumnName);
                }
            }
            catch {
            }
        }
        /// <summary>
        /// Locks thematic column at aggregation operation count
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void cbAggregation_SelectedIndexChanged(object sender, System.EventArgs e) {
            // A count needs no value column, so the column choice is locked for it.
            if (cbAggregation.Text.Equals("count", StringComparison.CurrentCultureIgnoreCase))
                cbThematicColumn.Enabled = false;
            else
                cbThematicColumn.Enabled = true;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

    #endregion

}
