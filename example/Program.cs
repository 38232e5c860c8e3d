using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using ZenreVik;

namespace Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();

            ApplicationClass excel = new ApplicationClass();
            if (args.Length > 0)
                excel.Workbooks.Open(Path.GetFullPath(args[0]));

            CustomTaskPaneCollection taskPanes = new CustomTaskPaneCollection();
            ExcelWindowForm window = new ExcelWindowForm(excel, taskPanes);

            Globals.Factory = new Microsoft.Office.Tools.Excel.ApplicationFactory();
            ThisAddIn addIn = new ThisAddIn();
            addIn.Application = excel;
            addIn.CustomTaskPanes = taskPanes;
            Globals.ThisAddIn = addIn;
            addIn.ThisAddIn_Startup(addIn, EventArgs.Empty);

            ZenreVikRibbon ribbon = new ZenreVikRibbon();
            window.AddRibbon(ribbon);
            ribbon.PerformLoad();

            System.Windows.Forms.Application.Run(window);
            addIn.ThisAddIn_Shutdown(addIn, EventArgs.Empty);
        }
    }
}
