/*
 * Sets up the ribbon's shared state when the ribbon loads. The load handler takes the Excel
 * application from the add-in, creates the tracer, the registration check and the map form, and
 * records the Excel version globally. It then captures the UI thread's task scheduler and
 * synchronization context so other code can send work back to that thread, hooks five Excel
 * application events, and loads the buttons last. The fields hold the state that these handlers
 * and forms share.
 */
using ZenreVik.Properties;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZenreVik
{
    public partial class ZenreVikRibbon : RibbonBase
    {
        internal Forms.MapForm mapForm;
        internal Microsoft.Office.Interop.Excel.Application _excelApplication;
        internal Helpers.Tracer tracer;
        internal Security.RegistrationCheck rc;
        private System.ComponentModel.BackgroundWorker bw;
        internal Forms.AddLayerForm addLayerForm;
        internal Forms.TravelCalculationForm TCF;
        internal Forms.TravelOrderForm TOF;
        internal string newLayerName;
        private bool mapOpened;
        private bool bZoomToBackground;
        internal System.Threading.Tasks.TaskScheduler m_ui;
        internal System.Threading.SynchronizationContext mUiContext;
        internal Forms.LayerControlForm layerControlForm;
        internal Controls.MapLayersControl mapLayersControl;
        private MapInfo.MapInfoApplication _mapinfoinstance;
        internal static System.Runtime.Serialization.ObjectIDGenerator ObjectIDGen;
        private System.Threading.Thread miThread;
        private Forms.LoadingForm loadingForm;
        internal bool MapSelectionClick;
        internal int drivetimeMinutes = 15;
        internal int drawingValue = 5;
        internal int drawingAmount = 1;
        private GeoAPI.Geometries.IGeometry geom;

        private void ZenreVikRibbon_Load(object sender, RibbonUIEventArgs e)
        {
            _excelApplication = Globals.ThisAddIn.Application;
            tracer = new Helpers.Tracer();
            rc = new Security.RegistrationCheck();
            GlobalVar.ExcelVersion = _excelApplication.Version;

            // The map form receives this ribbon and has its map control loaded from the assembly
            // path before any Excel event handler is attached.
            mapForm = new Forms.MapForm(this);
            mapForm.LoadMapControl(GetAssemblyPath());
            // Both captures must run on the UI thread during load, because
            // TaskScheduler.FromCurrentSynchronizationContext throws if the current thread has no
            // synchronization context.
            m_ui = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
            mUiContext = System.Threading.SynchronizationContext.Current;

            _excelApplication.WorkbookBeforeClose += _excelApplication_WorkbookBeforeClose;
            _excelApplication.WindowActivate += _excelApplication_WindowActivate;
            _excelApplication.WindowDeactivate += _excelApplication_WindowDeactivate;
            _excelApplication.WindowResize += _excelApplication_WindowResize;
            _excelApplication.SheetSelectionChange += _excelApplication_SheetSelectionChange;

            LoadButtons();
        }
    }
}
