using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal partial class TravelCalculationForm
    {
        internal Button btnStart;
        internal Label lblStart;
        internal Button btnDestination;
        internal Label lblDestination;
        internal ComboBox cbTravelType;
        internal CheckBox cbTraffic;
        internal Button btnCalculate;
        internal Button btnCancel;

        private void InitializeComponent()
        {
            btnStart = new Button(); lblStart = new Label(); btnDestination = new Button(); lblDestination = new Label();
            cbTravelType = new ComboBox(); cbTraffic = new CheckBox(); btnCalculate = new Button(); btnCancel = new Button();

            btnStart.SetBounds(10, 10, 140, 26); btnStart.Text = "Start locations";
            lblStart.SetBounds(160, 15, 210, 18); lblStart.Text = "None";
            btnDestination.SetBounds(10, 45, 140, 26); btnDestination.Text = "Destinations"; btnDestination.Enabled = false;
            lblDestination.SetBounds(160, 50, 210, 18); lblDestination.Text = "None";
            cbTravelType.SetBounds(10, 85, 360, 21);
            cbTravelType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbTravelType.Items.AddRange(new object[] { "Car", "Pedestrian", "Bicycle" });
            cbTravelType.SelectedIndex = 0;
            cbTraffic.SetBounds(10, 115, 360, 22); cbTraffic.Text = "Take traffic into account";
            btnCalculate.SetBounds(200, 150, 85, 28); btnCalculate.Text = "Calculate"; btnCalculate.Enabled = false;
            btnCancel.SetBounds(290, 150, 85, 28); btnCancel.Text = "Cancel";

            Controls.AddRange(new Control[] { btnStart, lblStart, btnDestination, lblDestination, cbTravelType, cbTraffic, btnCalculate, btnCancel });
            btnStart.Click += btnStart_Click;
            btnDestination.Click += btnDestination_Click;
            btnCalculate.Click += btnCalculate_Click;
            btnCancel.Click += btnCancel_Click;

            ClientSize = new Size(390, 190);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Drive times";
        }
    }
}
