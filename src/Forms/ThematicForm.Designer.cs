using System.Drawing;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal partial class ThematicForm : Form
    {
        private ZenreVikRibbon _parentForm;

        private static void Stack(Control parent, params Control[] controls)
        {
            int y = 8;
            foreach (Control control in controls)
            {
                control.Location = new Point(8, y);
                control.Width = 400;
                y += control.Height + 4;
                parent.Controls.Add(control);
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            wizardPages = new ZenreVik.Controls.WizardPages();
            tabType = new TabPage(); tabCoordinates = new TabPage(); tabGeocode = new TabPage(); tabColumn = new TabPage(); tabOptions = new TabPage();
            btnNext = new Button(); btnBack = new Button(); panel1 = new Panel(); pnlReverseGeocodeColumns = new Panel();
            groupBox1 = new GroupBox(); flowLayoutPanel1 = new FlowLayoutPanel(); lbtnSelectRange = new LinkLabel(); tbLayername = new TextBox();
            rdbtnCoordinates = new RadioButton(); rdbtnGeocode = new RadioButton(); rdbtnColumn = new RadioButton();
            rbSingleCountry = new RadioButton(); rbMultipleCountry = new RadioButton();
            cbColumnX = new ComboBox(); cbColumnY = new ComboBox(); cbColumnProjection = new ComboBox(); cbThematicColumn = new ComboBox();
            cbThematicType = new ComboBox(); cbCountry = new ComboBox(); cbCity = new ComboBox(); cbZipcode = new ComboBox();
            cbHousenumber = new ComboBox(); cbStreet = new ComboBox(); cbDataColumn = new ComboBox(); cbShapeColumn = new ComboBox();
            cbShapeTable = new ComboBox(); cbThematicTable = new ComboBox(); cbAggregation = new ComboBox();
            cbColumnHeader = new CheckBox(); cbColumnHeaderGeo = new CheckBox(); cbRowColor = new CheckBox(); cbCoordsAdd = new CheckBox();
            cbAddressAdd = new CheckBox(); checkBox4 = new CheckBox();
            lbReverseGeocodeColumns = new ListBox(); lbThematicColumns = new ListBox();
            label1 = new Label(); label2 = new Label(); label3 = new Label(); label4 = new Label(); label5 = new Label(); label6 = new Label();
            label7 = new Label(); label8 = new Label(); label9 = new Label(); label10 = new Label(); label11 = new Label(); label12 = new Label();
            label13 = new Label(); label14 = new Label(); label15 = new Label(); label16 = new Label(); label18 = new Label(); label19 = new Label();
            label20 = new Label(); label21 = new Label(); label22 = new Label(); label24 = new Label();
            lbColumnName1 = new Label(); lbColumnName2 = new Label(); lblThematicColumn = new Label(); lblLocationError = new Label();
            lblOptionsError = new Label(); lblColumnError = new Label(); lblThematicColumnError = new Label(); lblThematicTable = new Label(); lblAggregation = new Label();
            Stack(tabOptions, label5, tbLayername, cbRowColor, cbCoordsAdd, cbAddressAdd, label14, groupBox1, lblOptionsError);

            Stack(tabType, panel1, label2, rdbtnCoordinates, rdbtnGeocode, rdbtnColumn, cbColumnHeader, label8);
            Stack(panel1, label1, lbtnSelectRange);
            Stack(tabCoordinates, lbColumnName1, cbColumnX, lbColumnName2, cbColumnY, label4, cbColumnProjection, label3, lblLocationError, pnlReverseGeocodeColumns);
            Stack(pnlReverseGeocodeColumns, label16, lbReverseGeocodeColumns);
            Stack(tabGeocode, cbColumnHeaderGeo, label9, rbSingleCountry, rbMultipleCountry, label13, cbCountry, label7, cbStreet, label10, cbHousenumber, label11, cbZipcode, label12, cbCity, label15, lblColumnError);
            Stack(tabColumn, label18, cbDataColumn, label21, cbShapeTable, label19, cbShapeColumn, label22, checkBox4, label24, label20, lblThematicColumnError);
            Stack(groupBox1, label6, cbThematicType, lblThematicColumn, cbThematicColumn, lblThematicTable, cbThematicTable, lblAggregation, cbAggregation, flowLayoutPanel1);
            Stack(flowLayoutPanel1, lbThematicColumns);
            wizardPages.TabPages.AddRange(new TabPage[] { tabType, tabCoordinates, tabGeocode, tabColumn, tabOptions });
            Stack(this, wizardPages, btnBack, btnNext);
            wizardPages.Size = new Size(420, 560);
            btnBack.Text = "Back";
            btnNext.Text = "Next";
            lbReverseGeocodeColumns.SelectionMode = SelectionMode.MultiSimple;
            lbReverseGeocodeColumns.Items.AddRange(new object[] { "Street", "Housenumber", "Zipcode", "City", "Country", "County", "State", "District", "MatchLevel", "Relevance" });
            lbThematicColumns.SelectionMode = SelectionMode.MultiSimple;
            cbAggregation.Items.AddRange(new object[] { "Count", "Value", "Sum" });
            pnlReverseGeocodeColumns.Visible = false;
            ClientSize = new Size(440, 650);
            Text = "Add data";

            btnNext.Click += btnNext_Click;
            btnBack.Click += btnBack_Click;
            lbtnSelectRange.LinkClicked += lbtnSelectRange_LinkClicked;
            cbColumnHeader.CheckedChanged += cbColumnHeader_CheckedChanged;
            cbThematicType.SelectedIndexChanged += cbThematicType_SelectedIndexChanged;
            cbColumnHeaderGeo.CheckedChanged += cbColumHeaderGeo_CheckedChanged;
            cbCoordsAdd.CheckedChanged += cbCoordsAdd_CheckedChanged;
            rbSingleCountry.CheckedChanged += rbSingleCountry_CheckedChanged;
            rbMultipleCountry.CheckedChanged += rbMultipleCountry_CheckedChanged;
            cbAddressAdd.CheckedChanged += cbAddressAdd_CheckedChanged;
            cbShapeTable.SelectedIndexChanged += cbShapeTable_SelectedIndexChanged;
            cbAggregation.SelectedIndexChanged += cbAggregation_SelectedIndexChanged;
        }
    }
}
