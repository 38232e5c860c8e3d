using System.Drawing;
using System.Windows.Forms;
using ZenreVik.Controls;

namespace ZenreVik.Forms
{
    internal partial class AddLayerForm : Form
    {
        private ZenreVikRibbon _parentForm;

        private static void Place(Control parent, Control c, int x, int y, int w, int h, string text = null)
        {
            c.Location = new Point(x, y);
            c.Size = new Size(w, h);
            if (text != null)
                c.Text = text;
            parent.Controls.Add(c);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            toolTip1 = new ToolTip(components);
            wizardPages = new WizardPages();
            tabThematicLayer = new TabPage(); tabLayerType = new TabPage(); tabType = new TabPage(); tabCoordinates = new TabPage();
            tabGeocode = new TabPage(); tabColumn = new TabPage(); tabOptions = new TabPage(); tabThematic = new TabPage();
            btnNext = new RoundButton(); btnBack = new RoundButton(); btnClose = new Button();
            panel1 = new Panel(); panel2 = new Panel(); panel3 = new Panel(); panel4 = new Panel(); panel5 = new Panel();
            label1 = new Label(); label2 = new Label(); label3 = new Label(); label4 = new Label(); label5 = new Label();
            label6 = new Label(); label7 = new Label(); label8 = new Label(); label9 = new Label(); label13 = new Label();
            label14 = new Label(); label15 = new Label(); label16 = new Label(); label17 = new Label(); label18 = new Label();
            label19 = new Label(); label20 = new Label(); label21 = new Label(); label22 = new Label(); label23 = new Label();
            label24 = new Label(); label25 = new Label(); label26 = new Label(); label27 = new Label(); label28 = new Label();
            label29 = new Label(); label30 = new Label(); label31 = new Label(); label32 = new Label(); label33 = new Label();
            label34 = new Label(); label35 = new Label(); label36 = new Label(); label37 = new Label();
            lbColumnName1 = new Label(); lbColumnName2 = new Label(); lbLayername = new Label(); lbCity = new Label();
            lbZipcode = new Label(); lbHousenumber = new Label(); lblStreet = new Label(); lblThematicTable = new Label();
            lblAggregation = new Label(); lblThematicColumn = new Label(); btnPointSymbol = new Label();
            lblLocationError = new Label(); lblColumnError = new Label(); lblThematicColumnError = new Label(); lblOptionsError = new Label();
            lblThematicError = new Label(); lblLayerTypeError = new Label(); lblThematicLayerError = new Label();
            cbColumnX = new ComboBoxWithBorder(); cbColumnY = new ComboBoxWithBorder(); cbColumnProjection = new ComboBoxWithBorder();
            cbCountry = new ComboBoxWithBorder(); cbCity = new ComboBoxWithBorder(); cbZipcode = new ComboBoxWithBorder();
            cbHousenumber = new ComboBoxWithBorder(); cbStreet = new ComboBoxWithBorder(); cbDataColumn = new ComboBoxWithBorder();
            cbShapeColumn = new ComboBoxWithBorder(); cbShapeTable = new ComboBoxWithBorder(); cbSheets = new ComboBoxWithBorder();
            cbThematicTable = new ComboBoxWithBorder(); cbAggregation = new ComboBoxWithBorder(); cbThematicColumn = new ComboBoxWithBorder();
            cbThematicLayer = new ComboBoxWithBorder(); cbThematicLayerData = new ComboBoxWithBorder(); cbLayerTypeThematicData = new ComboBoxWithBorder();
            cbThematicLayerDataSource = new ComboBoxWithBorder(); cbLayerTypeThematicDataSource = new ComboBoxWithBorder(); tabOptions_cbProjections = new ComboBoxWithBorder();
            rbLayerFromSelection = new ToggleButton(); rbLayerFromSheet = new ToggleButton(); rbLayerFromShape = new ToggleButton();
            rdbtnCoordinates = new ToggleButton(); rdbtnGeocode = new ToggleButton(); rdbtnColumn = new ToggleButton(); rdbtnWKT = new ToggleButton();
            tbThematicType_IndColor = new ToggleButton(); tbThematicType_RangeColor = new ToggleButton(); tbThematicType_RangeSize = new ToggleButton();
            tbThematicType_Bar = new ToggleButton(); tbThematicType_Pie = new ToggleButton(); tbThematicType_Heat = new ToggleButton(); tbThematicType_Fixed = new ToggleButton();
            tbThematicLayerExisting = new ToggleButton(); tbThematicLayerNew = new ToggleButton(); tbThematicLayerHeatmap = new ToggleButton();
            cbColumnHeader = new CheckBox(); cbColumnHeaderGeo = new CheckBox(); cbRowColor = new CheckBox(); cbCoordsAdd = new CheckBox();
            cbAddressAdd = new CheckBox(); checkBox4 = new CheckBox(); cbAddToMap = new CheckBox(); cbCreateThematic = new CheckBox();
            rbSingleCountry = new RadioButton(); rbMultipleCountry = new RadioButton(); rbSingleAddress = new RadioButton(); rbMultipleAddress = new RadioButton();
            lbReverseGeocodeColumns = new ListBox(); lbThematicColumns = new ListBox();
            lbtnSelectRange = new LinkLabel(); lbtnShapeFile = new LinkLabel(); tbLayername = new TextBox();
            btnAreaStyleSymbol = new HaloLabel();
            flpLayerTypes = new FlowLayoutPanel(); flowLayoutPanel1 = new FlowLayoutPanel(); flowLayoutPanel2 = new FlowLayoutPanel();
            flowLayoutPanel3 = new FlowLayoutPanel(); flowLayoutPanel4 = new FlowLayoutPanel(); flowLayoutPanel5 = new FlowLayoutPanel();
            flowLayoutPanel6 = new FlowLayoutPanel(); flpThematicType = new FlowLayoutPanel(); btnPointStyle = new FlowLayoutPanel(); btnAreaStyle = new FlowLayoutPanel();
            pnlReverseGeocodeColumns = new Panel(); pnlLayerTypeSelection = new Panel(); pnlLayerTypeSheet = new Panel(); pnlLayerTypeShape = new Panel();
            groupBox1 = new Panel(); pnlThematicLayer = new Panel(); pnlThematicLayerData = new Panel(); pnlLayerTypeThematicData = new Panel();
            pnlThematicLayerDataSource = new Panel(); pnlLayerTypeThematicDataSource = new Panel(); pnlThematicTable = new Panel();
            pnlAggregation = new Panel(); pnlThematicColumn = new Panel(); pnlThematicColumns = new Panel(); tabOptions_pnlProjection = new Panel();

            // Form frame: title bar, the pages and the buttons.
            Place(this, panel1, 0, 0, 460, 50);
            Place(panel1, label35, 10, 8, 380, 20, "Add data to the map");
            Place(panel1, label37, 10, 28, 380, 18, "Follow the steps to create a layer.");
            Place(panel1, btnClose, 428, 4, 26, 26, "X");
            btnClose.FlatStyle = FlatStyle.Flat;
            label35.Font = new Font(Font.FontFamily, 11f, FontStyle.Bold);
            Place(this, wizardPages, 5, 52, 450, 330);
            Place(this, panel2, 0, 385, 460, 50);
            Place(panel2, btnBack, 250, 10, 95, 30, "Back");
            Place(panel2, btnNext, 355, 10, 95, 30, "Next");
            btnBack.Visible = false;
            wizardPages.TabPages.AddRange(new TabPage[] { tabThematicLayer, tabLayerType, tabType, tabCoordinates, tabGeocode, tabColumn, tabOptions, tabThematic });
            foreach (TabPage page in wizardPages.TabPages)
                page.BackColor = Color.White;
            foreach (Label error in new[] { lblLocationError, lblColumnError, lblThematicColumnError, lblOptionsError, lblThematicError, lblLayerTypeError, lblThematicLayerError })
            {
                error.ForeColor = Color.Red;
                error.Visible = false;
            }

            // tabThematicLayer
            Place(tabThematicLayer, label32, 10, 5, 420, 20, "Which layer gets the thematic map?");
            Place(tabThematicLayer, flowLayoutPanel6, 10, 28, 420, 40);
            Place(flowLayoutPanel6, tbThematicLayerExisting, 0, 0, 125, 32, "Existing layer");
            Place(flowLayoutPanel6, tbThematicLayerNew, 0, 0, 125, 32, "New layer");
            Place(flowLayoutPanel6, tbThematicLayerHeatmap, 0, 0, 125, 32, "Heatmap");
            Place(tabThematicLayer, flowLayoutPanel4, 10, 75, 420, 190);
            flowLayoutPanel4.FlowDirection = FlowDirection.TopDown;
            Place(flowLayoutPanel4, pnlThematicLayer, 0, 0, 400, 45);
            Place(pnlThematicLayer, label34, 0, 0, 380, 16, "Layer");
            Place(pnlThematicLayer, cbThematicLayer, 0, 18, 380, 21);
            Place(flowLayoutPanel4, pnlThematicLayerData, 0, 0, 400, 45);
            Place(pnlThematicLayerData, label6, 0, 0, 380, 16, "Data");
            Place(pnlThematicLayerData, cbThematicLayerData, 0, 18, 380, 21);
            cbThematicLayerData.Items.AddRange(new object[] { "The layer's own data", "Data of another layer", "New data from Excel" });
            Place(flowLayoutPanel4, pnlThematicLayerDataSource, 0, 0, 400, 45);
            Place(pnlThematicLayerDataSource, label5, 0, 0, 380, 16, "Data layer");
            Place(pnlThematicLayerDataSource, cbThematicLayerDataSource, 0, 18, 380, 21);
            pnlThematicLayer.Visible = pnlThematicLayerData.Visible = pnlThematicLayerDataSource.Visible = false;
            Place(tabThematicLayer, lblThematicLayerError, 10, 280, 420, 18);

            // tabLayerType
            Place(tabLayerType, label17, 10, 5, 420, 20, "Layer type");
            Place(tabLayerType, label23, 10, 25, 420, 18, "Select where the data of the new layer comes from.");
            Place(tabLayerType, flpLayerTypes, 10, 45, 420, 40);
            Place(flpLayerTypes, rbLayerFromSelection, 0, 0, 125, 32, "Selection");
            Place(flpLayerTypes, rbLayerFromSheet, 0, 0, 125, 32, "Sheet");
            Place(flpLayerTypes, rbLayerFromShape, 0, 0, 125, 32, "Shapefile");
            Place(tabLayerType, flowLayoutPanel2, 10, 90, 420, 160);
            flowLayoutPanel2.FlowDirection = FlowDirection.TopDown;
            Place(flowLayoutPanel2, pnlLayerTypeSelection, 0, 0, 400, 40);
            Place(pnlLayerTypeSelection, label1, 0, 0, 380, 16, "Range");
            Place(pnlLayerTypeSelection, lbtnSelectRange, 0, 18, 380, 18, "None");
            Place(flowLayoutPanel2, pnlLayerTypeSheet, 0, 0, 400, 45);
            Place(pnlLayerTypeSheet, label25, 0, 0, 380, 16, "Sheet");
            Place(pnlLayerTypeSheet, cbSheets, 0, 18, 380, 21);
            Place(flowLayoutPanel2, pnlLayerTypeShape, 0, 0, 400, 40);
            Place(pnlLayerTypeShape, label26, 0, 0, 380, 16, "Shapefile(s)");
            Place(pnlLayerTypeShape, lbtnShapeFile, 0, 18, 380, 18, "None");
            Place(flowLayoutPanel2, pnlLayerTypeThematicData, 0, 0, 400, 45);
            Place(pnlLayerTypeThematicData, label31, 0, 0, 380, 16, "Thematic data");
            Place(pnlLayerTypeThematicData, cbLayerTypeThematicData, 0, 18, 380, 21);
            cbLayerTypeThematicData.Items.AddRange(new object[] { "The shapefile's own data", "Data of an Excel layer" });
            Place(flowLayoutPanel2, pnlLayerTypeThematicDataSource, 0, 0, 400, 45);
            Place(pnlLayerTypeThematicDataSource, label33, 0, 0, 380, 16, "Data layer");
            Place(pnlLayerTypeThematicDataSource, cbLayerTypeThematicDataSource, 0, 18, 380, 21);
            pnlLayerTypeSheet.Visible = pnlLayerTypeShape.Visible = pnlLayerTypeThematicData.Visible = pnlLayerTypeThematicDataSource.Visible = false;
            Place(tabLayerType, cbColumnHeader, 10, 255, 420, 20, "The first row holds the column names");
            cbColumnHeader.Checked = true;
            Place(tabLayerType, lblLayerTypeError, 10, 280, 420, 18);

            // tabType
            Place(tabType, label2, 10, 5, 420, 20, "Location type");
            Place(tabType, label3, 10, 25, 420, 18, "How are the rows placed on the map?");
            Place(tabType, flowLayoutPanel3, 10, 45, 420, 80);
            Place(flowLayoutPanel3, rdbtnCoordinates, 0, 0, 190, 32, "Coordinates");
            Place(flowLayoutPanel3, rdbtnGeocode, 0, 0, 190, 32, "Addresses");
            Place(flowLayoutPanel3, rdbtnColumn, 0, 0, 190, 32, "Match a shapefile column");
            Place(flowLayoutPanel3, rdbtnWKT, 0, 0, 190, 32, "WKT geometry");
            Place(tabType, panel3, 10, 130, 420, 50);
            Place(panel3, cbColumnHeaderGeo, 0, 0, 400, 20, "The first row holds the column names");
            Place(panel3, label9, 0, 24, 400, 18, "Choosing a type moves on to the next step.");
            cbColumnHeaderGeo.Checked = true;

            // tabCoordinates
            Place(tabCoordinates, label4, 10, 5, 420, 20, "Coordinates");
            Place(tabCoordinates, lbColumnName1, 10, 30, 120, 18, "Longitude (X):");
            Place(tabCoordinates, cbColumnX, 140, 28, 280, 21);
            Place(tabCoordinates, lbColumnName2, 10, 58, 120, 18, "Latitude (Y):");
            Place(tabCoordinates, cbColumnY, 140, 56, 280, 21);
            Place(tabCoordinates, label14, 10, 86, 120, 18, "Projection:");
            Place(tabCoordinates, cbColumnProjection, 140, 84, 280, 21);
            Place(tabCoordinates, pnlReverseGeocodeColumns, 10, 115, 420, 160);
            Place(pnlReverseGeocodeColumns, label16, 0, 0, 400, 16, "Address fields to write next to the data");
            Place(pnlReverseGeocodeColumns, lbReverseGeocodeColumns, 0, 18, 410, 135);
            lbReverseGeocodeColumns.SelectionMode = SelectionMode.MultiSimple;
            lbReverseGeocodeColumns.Items.AddRange(new object[] { "Street", "Housenumber", "Zipcode", "City", "Country", "County", "State", "District", "MatchLevel", "Relevance" });
            pnlReverseGeocodeColumns.Visible = false;
            Place(tabCoordinates, lblLocationError, 10, 280, 420, 18);

            // tabGeocode
            Place(tabGeocode, label13, 10, 5, 200, 18, "Country");
            Place(tabGeocode, panel4, 10, 23, 420, 24);
            Place(panel4, rbSingleCountry, 0, 0, 180, 22, "One country");
            Place(panel4, rbMultipleCountry, 190, 0, 200, 22, "A column with countries");
            Place(tabGeocode, cbCountry, 10, 50, 420, 21);
            Place(tabGeocode, label15, 10, 80, 200, 18, "Address");
            Place(tabGeocode, panel5, 10, 98, 420, 24);
            Place(panel5, rbMultipleAddress, 0, 0, 180, 22, "Address columns");
            Place(panel5, rbSingleAddress, 190, 0, 200, 22, "One address column");
            rbMultipleAddress.Checked = true;
            Place(tabGeocode, lblStreet, 10, 130, 120, 18, "Street");
            Place(tabGeocode, cbStreet, 140, 128, 280, 21);
            Place(tabGeocode, lbHousenumber, 10, 158, 120, 18, "Housenumber");
            Place(tabGeocode, cbHousenumber, 140, 156, 280, 21);
            Place(tabGeocode, lbZipcode, 10, 186, 120, 18, "Zipcode");
            Place(tabGeocode, cbZipcode, 140, 184, 280, 21);
            Place(tabGeocode, lbCity, 10, 214, 120, 18, "City");
            Place(tabGeocode, cbCity, 140, 212, 280, 21);
            Place(tabGeocode, lblColumnError, 10, 280, 420, 18);

            // tabColumn
            Place(tabColumn, label18, 10, 5, 420, 20, "Match the data with a shapefile layer");
            Place(tabColumn, label19, 10, 30, 120, 18, "Data column");
            Place(tabColumn, cbDataColumn, 140, 28, 280, 21);
            Place(tabColumn, label21, 10, 58, 120, 18, "Shapefile layer");
            Place(tabColumn, cbShapeTable, 140, 56, 280, 21);
            Place(tabColumn, label22, 10, 86, 120, 18, "Shapefile column");
            Place(tabColumn, cbShapeColumn, 140, 84, 280, 21);
            Place(tabColumn, label20, 10, 115, 420, 18, "Rows whose value equals the shapefile's value get its shape.");
            Place(tabColumn, label24, 10, 135, 420, 18);
            Place(tabColumn, checkBox4, 10, 155, 420, 20);
            checkBox4.Visible = false;
            Place(tabColumn, lblThematicColumnError, 10, 280, 420, 18);

            // tabOptions
            Place(tabOptions, label8, 10, 5, 420, 20, "Options");
            Place(tabOptions, lbLayername, 10, 30, 120, 18, "Layer name");
            Place(tabOptions, tbLayername, 140, 28, 280, 21);
            Place(tabOptions, flowLayoutPanel5, 10, 58, 420, 130);
            flowLayoutPanel5.FlowDirection = FlowDirection.TopDown;
            Place(flowLayoutPanel5, cbRowColor, 0, 0, 400, 20, "Write a Result column");
            Place(flowLayoutPanel5, cbCoordsAdd, 0, 0, 400, 20, "Write X and Y columns");
            Place(flowLayoutPanel5, cbAddressAdd, 0, 0, 400, 20, "Write the found address");
            Place(flowLayoutPanel5, cbAddToMap, 0, 0, 400, 20, "Only write into the sheet, add no layer");
            Place(flowLayoutPanel5, cbCreateThematic, 0, 0, 400, 20, "Create a thematic map");
            cbRowColor.Checked = true;
            cbCoordsAdd.Enabled = false;
            cbAddressAdd.Visible = cbAddToMap.Visible = false;
            Place(tabOptions, btnPointStyle, 10, 195, 200, 36);
            Place(btnPointStyle, btnPointSymbol, 0, 0, 30, 30, ((char)152).ToString());
            btnPointSymbol.Font = new Font("Wingdings 2", 14f);
            Place(btnPointStyle, label29, 0, 0, 150, 30, "Point style");
            Place(tabOptions, btnAreaStyle, 10, 195, 200, 36);
            Place(btnAreaStyle, btnAreaStyleSymbol, 0, 0, 30, 30, "■");
            Place(btnAreaStyle, label30, 0, 0, 150, 30, "Area style");
            btnAreaStyle.Visible = false;
            Place(tabOptions, tabOptions_pnlProjection, 220, 195, 210, 45);
            Place(tabOptions_pnlProjection, label7, 0, 0, 200, 16, "Projection");
            Place(tabOptions_pnlProjection, tabOptions_cbProjections, 0, 18, 200, 21);
            tabOptions_pnlProjection.Visible = false;
            Place(tabOptions, lblOptionsError, 10, 280, 420, 18);

            // tabThematic
            Place(tabThematic, label27, 10, 5, 420, 20, "Thematic map");
            Place(tabThematic, label28, 10, 25, 420, 18, "Type");
            Place(tabThematic, flpThematicType, 10, 43, 420, 76);
            tbThematicType_Fixed.Checked = true;
            foreach (ToggleButton type in new[] { tbThematicType_IndColor, tbThematicType_RangeColor, tbThematicType_RangeSize, tbThematicType_Bar, tbThematicType_Pie, tbThematicType_Heat, tbThematicType_Fixed })
                Place(flpThematicType, type, 0, 0, 130, 32);
            Place(tabThematic, groupBox1, 10, 122, 420, 155);
            Place(groupBox1, flowLayoutPanel1, 0, 0, 420, 155);
            flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            flowLayoutPanel1.AutoScroll = true;
            Place(flowLayoutPanel1, pnlThematicTable, 0, 0, 395, 45);
            Place(pnlThematicTable, lblThematicTable, 0, 0, 380, 16, "Thematic layer");
            Place(pnlThematicTable, cbThematicTable, 0, 18, 380, 21);
            Place(flowLayoutPanel1, pnlAggregation, 0, 0, 395, 45);
            Place(pnlAggregation, lblAggregation, 0, 0, 380, 16, "Aggregation");
            Place(pnlAggregation, cbAggregation, 0, 18, 380, 21);
            cbAggregation.Items.AddRange(new object[] { "Count", "Value", "Sum" });
            Place(flowLayoutPanel1, pnlThematicColumn, 0, 0, 395, 45);
            Place(pnlThematicColumn, lblThematicColumn, 0, 0, 380, 16, "Column");
            Place(pnlThematicColumn, cbThematicColumn, 0, 18, 380, 21);
            Place(flowLayoutPanel1, pnlThematicColumns, 0, 0, 395, 110);
            Place(pnlThematicColumns, label36, 0, 0, 380, 16, "Columns");
            Place(pnlThematicColumns, lbThematicColumns, 0, 18, 380, 85);
            lbThematicColumns.SelectionMode = SelectionMode.MultiSimple;
            pnlThematicTable.Visible = pnlAggregation.Visible = pnlThematicColumns.Visible = false;
            Place(tabThematic, lblThematicError, 10, 280, 420, 18);

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            ClientSize = new Size(460, 435);
            ShowInTaskbar = false;
            Text = "Add data";

            btnNext.Click += btnNext_Click;
            btnBack.Click += btnBack_Click;
            btnClose.Click += btnClose_Click;
            MouseDown += AddLayerForm_MouseDown;
            MouseMove += AddLayerForm_MouseMove;
            MouseEnter += AddLayerForm_MouseEnter;
            MouseLeave += AddLayerForm_MouseLeave;
            Paint += AddLayerForm_Paint;
            lbtnSelectRange.LinkClicked += lbtnSelectRange_LinkClicked;
            lbtnShapeFile.LinkClicked += lbtnShapeFile_LinkClicked;
            cbSheets.SelectedIndexChanged += cbSheets_SelectedIndexChanged;
            cbShapeTable.SelectedIndexChanged += cbShapeTable_SelectedIndexChanged;
            cbAggregation.SelectedIndexChanged += cbAggregation_SelectedIndexChanged;
            cbColumnX.SelectedIndexChanged += cbColumnX_SelectedIndexChanged;
            cbColumnY.SelectedIndexChanged += cbColumnX_SelectedIndexChanged;
            cbCountry.SelectedIndexChanged += cbCountry_SelectedIndexChanged;
            cbThematicLayer.SelectedIndexChanged += cbThematicLayer_SelectedIndexChanged;
            cbThematicLayerData.SelectedIndexChanged += cbThematicLayerData_SelectedIndexChanged;
            cbThematicLayerDataSource.SelectedIndexChanged += cbThematicLayerDataSource_SelectedIndexChanged;
            cbLayerTypeThematicData.SelectedIndexChanged += cbLayerTypeThematicData_SelectedIndexChanged;
            cbLayerTypeThematicDataSource.SelectedIndexChanged += cbLayerTypeThematicDataSource_SelectedIndexChanged;
            rbLayerFromSelection.CheckedChanged += rbLayerFromSelection_CheckedChanged;
            rbLayerFromSheet.CheckedChanged += rbLayerFromSheet_CheckedChanged;
            rbLayerFromShape.CheckedChanged += rbLayerFromShape_CheckedChanged;
            rbSingleCountry.CheckedChanged += rbSingleCountry_CheckedChanged;
            rbMultipleCountry.CheckedChanged += rbMultipleCountry_CheckedChanged;
            rbSingleAddress.CheckedChanged += rbSingleAddress_CheckedChanged;
            tbThematicLayerExisting.CheckedChanged += tbThematicLayerExisting_CheckedChanged;
            tbThematicLayerNew.CheckedChanged += tbThematicLayerExisting_CheckedChanged;
            tbThematicLayerHeatmap.CheckedChanged += tbThematicLayerExisting_CheckedChanged;
            cbColumnHeader.CheckedChanged += cbColumnHeader_CheckedChanged;
            cbColumnHeaderGeo.CheckedChanged += cbColumHeaderGeo_CheckedChanged;
            cbCoordsAdd.CheckedChanged += cbCoordsAdd_CheckedChanged;
            cbAddressAdd.CheckedChanged += cbAddressAdd_CheckedChanged;
            cbCreateThematic.CheckedChanged += cbCreateThematic_CheckedChanged;
            foreach (ToggleButton type in flpThematicType.Controls)
                type.CheckedChanged += tbThematicType_Changed;
            foreach (ToggleButton location in flowLayoutPanel3.Controls)
                location.Click += rbtnLocationtype_Clicked;
            foreach (Control style in new Control[] { btnPointStyle, btnPointSymbol, label29 })
                style.Click += btnPointStyle_Click;
            foreach (Control style in new Control[] { btnAreaStyle, btnAreaStyleSymbol, label30 })
                style.Click += btnAreaStyle_Click;
            foreach (FlowLayoutPanel button in new[] { btnPointStyle, btnAreaStyle })
            {
                button.MouseEnter += PanelButton_MouseIn;
                button.MouseLeave += PanelButton_MouseOut;
            }
            wizardPages.SelectedIndexChanged += wizardPages_SelectedIndexChanged;
        }
    }
}
