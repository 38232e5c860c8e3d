/*
 * AddLayerForm is a wizard dialog for adding a map layer inside the Excel add-in. Its controls sit
 * on designer-built tab pages held by a WizardPages control. Each constructor follows the same
 * steps: set startFunctions, create a fresh AddLayerResults, build the controls, take the Excel
 * application from the ribbon, store one value that depends on who opened the form, then call
 * loadForm. setPage lets a caller jump straight to a wizard page by index.
 */
using ZenreVik.Layers;
using ZenreVik.Properties;
using GeoAPI.Geometries;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools.Excel;
using Microsoft.VisualBasic;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Forms;
using SharpMap.Layers;
using SharpMap.Rendering;
using SharpMap.Styles;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal partial class AddLayerForm : Form
    {
        /// <summary>
        /// Only the TravelCalculationForm constructor sets this. It stays null when that
        /// constructor is called without an argument or when any other constructor is used.
        /// </summary>
        private TravelCalculationForm _TravelForm;
        /// <summary>
        /// Every constructor copies this from the ribbon's _excelApplication, so all constructors
        /// leave it set before loadForm runs.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application _xlApp;
        /// <summary>
        /// Only the Boolean constructor sets this. The other constructors leave it false.
        /// </summary>
        private bool _reverseGeocode;
        /// <summary>
        /// Only the DataImportType constructor sets this. The other constructors leave it at the
        /// type's default value. It is internal, so code outside the form can read or change it.
        /// </summary>
        internal DataImportType _DataImportType;
        /// <summary>
        /// Every constructor sets this to true as its first statement, so it is already true while
        /// InitializeComponent and loadForm run.
        /// </summary>
        private bool startFunctions;
        /// <summary>
        /// Each form instance gets its own AddLayerResults, created before InitializeComponent.
        /// Because the field is internal, the caller can read it after the dialog closes.
        /// </summary>
        internal AddLayerResults addLayerResult;
        /// <summary>
        /// Starts as null, so no control counts as the previous tooltip control when the form
        /// opens.
        /// </summary>
        private Control prevTooltipControl = null;
        /// <summary>
        /// Only the TravelOrderForm constructor sets this. It stays null for the other three
        /// constructors.
        /// </summary>
        private TravelOrderForm _TravelOrderForm;
        /// <summary>
        /// This and prevTabIndex both start at page index 0.
        /// </summary>
        private int curTabIndex = 0;
        private int prevTabIndex = 0;

        /// <summary>
        /// The fields below are the designer-created controls. They include eight TabPage fields
        /// (type, coordinates, options, geocode, column, layer type, thematic, thematic layer) that
        /// make up the wizard pages. InitializeComponent assigns them, so none of them can be used
        /// before it runs.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ZenreVik.Controls.WizardPages wizardPages;
        private System.Windows.Forms.TabPage tabType;
        private System.Windows.Forms.TabPage tabCoordinates;
        private ZenreVik.Controls.RoundButton btnNext;
        private ZenreVik.Controls.RoundButton btnBack;
        private System.Windows.Forms.Label label2;
        private ZenreVik.Controls.ComboBoxWithBorder cbColumnY;
        private ZenreVik.Controls.ComboBoxWithBorder cbColumnX;
        private System.Windows.Forms.Label lbColumnName2;
        private System.Windows.Forms.Label lbColumnName1;
        private System.Windows.Forms.Label label3;
        private ZenreVik.Controls.ComboBoxWithBorder cbColumnProjection;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TabPage tabOptions;
        private System.Windows.Forms.TextBox tbLayername;
        private System.Windows.Forms.Label lbLayername;
        internal System.Windows.Forms.CheckBox cbColumnHeader;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TabPage tabGeocode;
        private ZenreVik.Controls.ComboBoxWithBorder cbCountry;
        private System.Windows.Forms.Label label13;
        private ZenreVik.Controls.ComboBoxWithBorder cbCity;
        private System.Windows.Forms.Label lbCity;
        private ZenreVik.Controls.ComboBoxWithBorder cbZipcode;
        private System.Windows.Forms.Label lbZipcode;
        private ZenreVik.Controls.ComboBoxWithBorder cbHousenumber;
        private System.Windows.Forms.Label lbHousenumber;
        private ZenreVik.Controls.ComboBoxWithBorder cbStreet;
        private System.Windows.Forms.Label lblStreet;
        internal System.Windows.Forms.CheckBox cbColumnHeaderGeo;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox cbRowColor;
        private System.Windows.Forms.Label lblLocationError;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.CheckBox cbCoordsAdd;
        private System.Windows.Forms.Label lblColumnError;
        private System.Windows.Forms.RadioButton rbMultipleCountry;
        private System.Windows.Forms.RadioButton rbSingleCountry;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.CheckBox cbAddressAdd;
        private System.Windows.Forms.Panel pnlReverseGeocodeColumns;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.ListBox lbReverseGeocodeColumns;
        private System.Windows.Forms.TabPage tabColumn;
        private System.Windows.Forms.Label lblThematicColumnError;
        private System.Windows.Forms.Label label18;
        private ZenreVik.Controls.ComboBoxWithBorder cbDataColumn;
        private System.Windows.Forms.Label label19;
        private ZenreVik.Controls.ComboBoxWithBorder cbShapeColumn;
        private System.Windows.Forms.Label label21;
        private ZenreVik.Controls.ComboBoxWithBorder cbShapeTable;
        private System.Windows.Forms.Label label22;
        internal System.Windows.Forms.CheckBox checkBox4;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.CheckBox cbAddToMap;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.TabPage tabLayerType;
        private System.Windows.Forms.FlowLayoutPanel flpLayerTypes;
        private ZenreVik.Controls.ToggleButton rbLayerFromSelection;
        private ZenreVik.Controls.ToggleButton rbLayerFromSheet;
        private ZenreVik.Controls.ToggleButton rbLayerFromShape;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.Panel pnlLayerTypeSelection;
        private System.Windows.Forms.LinkLabel lbtnSelectRange;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Panel pnlLayerTypeSheet;
        private ZenreVik.Controls.ComboBoxWithBorder cbSheets;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Panel pnlLayerTypeShape;
        private System.Windows.Forms.LinkLabel lbtnShapeFile;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private ZenreVik.Controls.ToggleButton rdbtnCoordinates;
        private ZenreVik.Controls.ToggleButton rdbtnGeocode;
        private ZenreVik.Controls.ToggleButton rdbtnColumn;
        private System.Windows.Forms.TabPage tabThematic;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.FlowLayoutPanel flpThematicType;
        private ZenreVik.Controls.ToggleButton tbThematicType_IndColor;
        private ZenreVik.Controls.ToggleButton tbThematicType_RangeColor;
        private ZenreVik.Controls.ToggleButton tbThematicType_RangeSize;
        private System.Windows.Forms.Panel groupBox1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label lblThematicTable;
        private ZenreVik.Controls.ComboBoxWithBorder cbThematicTable;
        private System.Windows.Forms.Label lblAggregation;
        private ZenreVik.Controls.ComboBoxWithBorder cbAggregation;
        private System.Windows.Forms.Label lblThematicColumn;
        private ZenreVik.Controls.ComboBoxWithBorder cbThematicColumn;
        private System.Windows.Forms.ListBox lbThematicColumns;
        private ZenreVik.Controls.ToggleButton tbThematicType_Bar;
        private ZenreVik.Controls.ToggleButton tbThematicType_Pie;
        private ZenreVik.Controls.ToggleButton tbThematicType_Heat;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel5;
        private System.Windows.Forms.CheckBox cbCreateThematic;
        private System.Windows.Forms.FlowLayoutPanel btnPointStyle;
        private System.Windows.Forms.Label btnPointSymbol;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.FlowLayoutPanel btnAreaStyle;
        private ZenreVik.Controls.HaloLabel btnAreaStyleSymbol;
        private System.Windows.Forms.Label label30;
        private ZenreVik.Controls.ToggleButton tbThematicType_Fixed;
        private System.Windows.Forms.Label lblOptionsError;
        private System.Windows.Forms.Label lblThematicError;
        private System.Windows.Forms.Label lblLayerTypeError;
        private System.Windows.Forms.TabPage tabThematicLayer;
        private System.Windows.Forms.Label lblThematicLayerError;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.Panel pnlThematicLayer;
        private ZenreVik.Controls.ComboBoxWithBorder cbThematicLayer;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel6;
        private ZenreVik.Controls.ToggleButton tbThematicLayerExisting;
        private ZenreVik.Controls.ToggleButton tbThematicLayerNew;
        private System.Windows.Forms.Panel pnlThematicLayerData;
        private ZenreVik.Controls.ComboBoxWithBorder cbThematicLayerData;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel pnlLayerTypeThematicData;
        private ZenreVik.Controls.ComboBoxWithBorder cbLayerTypeThematicData;
        private System.Windows.Forms.Label label31;
        private ZenreVik.Controls.ToggleButton tbThematicLayerHeatmap;
        private System.Windows.Forms.Panel pnlThematicLayerDataSource;
        private ZenreVik.Controls.ComboBoxWithBorder cbThematicLayerDataSource;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel pnlLayerTypeThematicDataSource;
        private ZenreVik.Controls.ComboBoxWithBorder cbLayerTypeThematicDataSource;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Panel pnlThematicTable;
        private System.Windows.Forms.Panel pnlAggregation;
        private System.Windows.Forms.Panel pnlThematicColumn;
        private System.Windows.Forms.Panel pnlThematicColumns;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.RadioButton rbMultipleAddress;
        private System.Windows.Forms.RadioButton rbSingleAddress;
        private ZenreVik.Controls.ToggleButton rdbtnWKT;
        private System.Windows.Forms.Panel tabOptions_pnlProjection;
        private ZenreVik.Controls.ComboBoxWithBorder tabOptions_cbProjections;
        private System.Windows.Forms.Label label7;

        /// <summary>
        /// Win32 SendMessage, imported from user32.dll, which posts a message with integer wParam
        /// and lParam to a window handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        /// <summary>
        /// Win32 ReleaseCapture, which ends the mouse capture held by the current thread so a
        /// following message can be handled by the window manager.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        /// <summary>
        /// WM_NCLBUTTONDOWN tells a window that the left mouse button went down in its non-client
        /// area. With HT_CAPTION as wParam, Windows treats the press as a click on the title bar.
        /// </summary>
        public const Int32 WM_NCLBUTTONDOWN = 0xA1;
        public const Int32 HT_CAPTION = 0x2;

        /// <summary>
        /// Used when the wizard is opened for geocoding. The Boolean is stored in _reverseGeocode
        /// before loadForm, so loadForm sees the value for this call. The other context fields
        /// (_TravelForm, _TravelOrderForm, _DataImportType) keep their defaults.
        /// </summary>
        internal AddLayerForm(ZenreVikRibbon parentForm, Boolean reverseGeocode)
        {
            startFunctions = true;
            addLayerResult = new AddLayerResults();
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _reverseGeocode = reverseGeocode;
            loadForm();
        }

        /// <summary>
        /// Used when the import type is already known. _DataImportType is assigned before loadForm,
        /// so it is set before loadForm runs. The other context fields stay at their defaults, and
        /// _reverseGeocode stays false.
        /// </summary>
        internal AddLayerForm(ZenreVikRibbon parentForm, DataImportType dataimportType)
        {
            startFunctions = true;
            addLayerResult = new AddLayerResults();
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _DataImportType = dataimportType;
            loadForm();
        }

        /// <summary>
        /// Calling the form with only the ribbon selects this overload, since it is the only one
        /// whose second parameter is optional; TCF is then null. In every constructor,
        /// InitializeComponent must come before loadForm so the controls exist. _xlApp, _parentForm
        /// and the context field are also assigned before loadForm.
        /// </summary>
        internal AddLayerForm(ZenreVikRibbon parentForm, TravelCalculationForm TCF = null)
        {
            startFunctions = true;
            addLayerResult = new AddLayerResults();
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _TravelForm = TCF;
            loadForm();
        }

        /// <summary>
        /// Opened from a TravelOrderForm. The reference is stored before loadForm, and _TravelForm
        /// stays null, so code can tell which caller opened the wizard by which of the two fields
        /// is set.
        /// </summary>
        internal AddLayerForm(ZenreVikRibbon parentForm, TravelOrderForm TOF)
        {
            startFunctions = true;
            addLayerResult = new AddLayerResults();
            InitializeComponent();
            _xlApp = parentForm._excelApplication;
            _parentForm = parentForm;
            _TravelOrderForm = TOF;
            loadForm();
        }

        /// <summary>
        /// Sets the wizard's SelectedIndex directly to the given page number. For example,
        /// setPage(0) shows the first tab. No bounds check is done here, so the caller must pass an
        /// index that exists in wizardPages.
        /// </summary>
        internal void setPage(int page)
        {
            this.wizardPages.SelectedIndex = page;
        }
    }
}
