using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal partial class TravelOrderForm
    {
        internal Button btnData;
        internal Label lblData;
        internal ComboBox cbTravelType;
        internal DateTimePicker dtpTime;
        internal RadioButton rbDepart;
        internal RadioButton rbArrive;
        internal CheckBox cbUseTime;
        internal NumericUpDown nudTimeframe;
        internal CheckBox cbTraffic;
        internal CheckBox cbNewSheet;
        internal CheckBox cbLastIsEnd;
        internal Label lblAddress;
        internal TextBox tbAddress;
        internal Panel pnlAddress;
        internal RadioButton rbAllToAll;
        internal RadioButton rbFromAddress;
        internal RadioButton rbToAddress;
        internal Panel pnlDepart;
        internal Button btnCalculate;
        internal Button btnCancel;

        private void InitializeComponent()
        {
            btnData = new Button(); lblData = new Label(); cbTravelType = new ComboBox(); dtpTime = new DateTimePicker();
            pnlDepart = new Panel(); rbDepart = new RadioButton(); rbArrive = new RadioButton();
            cbUseTime = new CheckBox(); nudTimeframe = new NumericUpDown(); cbTraffic = new CheckBox();
            cbNewSheet = new CheckBox(); cbLastIsEnd = new CheckBox(); lblAddress = new Label(); tbAddress = new TextBox();
            pnlAddress = new Panel(); rbAllToAll = new RadioButton(); rbFromAddress = new RadioButton(); rbToAddress = new RadioButton();
            btnCalculate = new Button(); btnCancel = new Button();

            btnData.SetBounds(10, 10, 120, 26); btnData.Text = "Select data";
            lblData.SetBounds(140, 15, 230, 18); lblData.Text = "None";
            cbTravelType.SetBounds(10, 45, 360, 21);
            cbTravelType.DropDownStyle = ComboBoxStyle.DropDownList;
            cbTravelType.Items.AddRange(new object[] { "Private transport", "Pedestrian", "Bicycle", "Public transport" });
            cbTravelType.SelectedIndex = 0;
            dtpTime.SetBounds(10, 75, 200, 21);
            dtpTime.Format = DateTimePickerFormat.Custom;
            dtpTime.CustomFormat = "yyyy-MM-dd HH:mm";
            pnlDepart.SetBounds(220, 73, 160, 24);
            rbDepart.SetBounds(0, 0, 75, 22); rbDepart.Text = "Depart"; rbDepart.Checked = true;
            rbArrive.SetBounds(80, 0, 75, 22); rbArrive.Text = "Arrive";
            pnlDepart.Controls.AddRange(new Control[] { rbDepart, rbArrive });
            cbUseTime.SetBounds(10, 105, 200, 22); cbUseTime.Text = "Time frame (minutes)"; cbUseTime.Checked = true;
            nudTimeframe.SetBounds(220, 105, 80, 21); nudTimeframe.Maximum = 1440; nudTimeframe.Value = 60;
            cbTraffic.SetBounds(10, 135, 360, 22); cbTraffic.Text = "Take traffic into account";
            cbNewSheet.SetBounds(10, 165, 360, 22); cbNewSheet.Text = "Write the order into a new sheet"; cbNewSheet.Checked = true;
            cbLastIsEnd.SetBounds(10, 195, 360, 22); cbLastIsEnd.Text = "The last row is the end point";
            lblAddress.SetBounds(10, 165, 360, 18); lblAddress.Text = "Address (optional)";
            tbAddress.SetBounds(10, 185, 360, 21);
            pnlAddress.SetBounds(10, 210, 370, 24);
            rbAllToAll.SetBounds(0, 0, 110, 22); rbAllToAll.Text = "All to all"; rbAllToAll.Checked = true;
            rbFromAddress.SetBounds(115, 0, 120, 22); rbFromAddress.Text = "From address";
            rbToAddress.SetBounds(240, 0, 120, 22); rbToAddress.Text = "To address";
            pnlAddress.Controls.AddRange(new Control[] { rbAllToAll, rbFromAddress, rbToAddress });
            btnCalculate.SetBounds(200, 250, 85, 28); btnCalculate.Text = "Calculate"; btnCalculate.Enabled = false;
            btnCancel.SetBounds(290, 250, 85, 28); btnCancel.Text = "Cancel";

            cbNewSheet.Visible = cbLastIsEnd.Visible = !IsMatrix;
            lblAddress.Visible = tbAddress.Visible = pnlAddress.Visible = IsMatrix;

            Controls.AddRange(new Control[] { btnData, lblData, cbTravelType, dtpTime, pnlDepart, cbUseTime, nudTimeframe, cbTraffic,
                cbNewSheet, cbLastIsEnd, lblAddress, tbAddress, pnlAddress, btnCalculate, btnCancel });
            btnData.Click += btnData_Click;
            btnCalculate.Click += btnCalculate_Click;
            btnCancel.Click += btnCancel_Click;

            AcceptButton = btnCalculate;
            ClientSize = new Size(390, 290);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = IsMatrix ? "Travel matrix" : "Travel order";
        }
    }
}
