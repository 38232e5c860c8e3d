/*
 * Collects the options for either the travel order or the travel matrix and hands them, with the
 * picked data, to the ribbon's calculation. The mode given to the constructor fixes the variant:
 * IsMatrix decides which controls show and the window title. The Calculate handler then calls
 * either closeTravelMatrixCalculation or closeTravelOrderCalculation. The data comes back from
 * AddLayerForm through closeDataImportForm, which is also what enables Calculate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace ZenreVik.Forms
{
    /// <summary>
    /// Options of the travel order ("Order") and the distance matrix ("matrix"): the data comes
    /// from the wizard, the calculation is the ribbon's.
    /// </summary>
    internal partial class TravelOrderForm : Form
    {
        private ZenreVikRibbon _parentForm;
        private AddLayerForm dataForm;
        internal string mode;
        internal TravelDataSet TravelStart;

        internal TravelOrderForm(ZenreVikRibbon parentForm, string mode)
        {
            _parentForm = parentForm;
            // mode must be set before InitializeComponent, because that reads IsMatrix to choose
            // the controls and the title.
            this.mode = mode;
            InitializeComponent();
        }

        internal bool IsMatrix
        {
            // Any mode other than "matrix", in any letter case, counts as the travel order.
            get { return mode.Equals("matrix", StringComparison.CurrentCultureIgnoreCase); }
        }

        private void btnData_Click(object sender, EventArgs e)
        {
            dataForm = new AddLayerForm(_parentForm, this);
            dataForm.ShowDialog();
        }

        internal void closeDataImportForm(AddLayerResults addLayerResults)
        {
            TravelStart = new TravelDataSet(addLayerResults);
            // Row count of the whole picked range.
            TravelStart.selectionCount = addLayerResults.selectionRng.Rows.Count;
            lblData.Text = addLayerResults.selectionRng.get_Address(false, false, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);
            btnCalculate.Enabled = true;
            if (dataForm != null)
            {
                dataForm.Close();
                dataForm.Dispose();
                dataForm = null;
            }
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            // A negative time frame means that no time is sent for car routes.
            int timeframe = cbUseTime.Checked ? (int)nudTimeframe.Value : -1;
            if (IsMatrix)
            {
                TravelStart.address = tbAddress.Text.Trim();
                // A blank address sets neither direction: both addressIsDestination and fixedStart
                // stay false whatever radio button is checked.
                TravelStart.addressIsDestination = rbToAddress.Checked && TravelStart.address.Length > 0;
                bool fixedStart = rbFromAddress.Checked && TravelStart.address.Length > 0;
                // The travel type is passed as its display text, not as an index.
                _parentForm.closeTravelMatrixCalculation(TravelStart, fixedStart, cbTravelType.Text, dtpTime.Value, rbDepart.Checked, timeframe, cbTraffic.Checked);
            }
            else
            {
                TravelStart.lastRecordIsEnd = cbLastIsEnd.Checked;
                _parentForm.closeTravelOrderCalculation(TravelStart, cbNewSheet.Checked, cbTravelType.Text, dtpTime.Value, rbDepart.Checked, timeframe, cbTraffic.Checked);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
