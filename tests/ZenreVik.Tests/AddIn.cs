/*
 * Builds one running copy of the add-in for a test: it writes the CSV to a temporary file and
 * opens it in an Excel ApplicationClass, runs ThisAddIn's startup, and loads the ribbon into an
 * ExcelWindowForm. The activation flags and the service code are set from the constructor's
 * arguments. A local HTTP server is started once per process, and every URL setting is pointed at
 * it. Pump is the shared wait: it keeps the Windows Forms message loop turning until a condition
 * holds. The other test classes rely on it to drive dialogs and wait for asynchronous map work.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenreVik.Tests
{
    /// <summary>
    /// Starts the add-in as the host does (Excel stand-in, ThisAddIn, ribbon Load) against the
    /// service stand-in, behind the licence check: the test sets the activation flags itself.
    /// </summary>
    internal sealed class AddIn : IDisposable
    {
        /// <summary>
        /// Header row plus four rows. Zero-based, column 6 is X (longitude), 7 is Y (latitude) and
        /// 8 is Value. On the sheet the header is row 1, so the data fills rows 2 to 5.
        /// </summary>
        internal const string Sample =
            "Name,Street,Housenumber,Zipcode,City,Country,X,Y,Value\n" +
            "Rijksmuseum,Museumstraat,1,1071 XX,Amsterdam,Netherlands,4.8852,52.3600,120\n" +
            "Domtoren,Domplein,21,3512 JC,Utrecht,Netherlands,5.1214,52.0907,64\n" +
            "Markthal,Dominee Jan Scharpstraat,298,3011 GZ,Rotterdam,Netherlands,4.4866,51.9200,93\n" +
            "Martinitoren,Martinikerkhof,1,9712 JG,Groningen,Netherlands,6.5683,53.2193,38\n";

        /// <summary>
        /// Static, so every AddIn in the process shares one server and one Port. StartServer
        /// creates it only on first use.
        /// </summary>
        static Services.StandInServer server;
        internal static int Port;

        internal readonly ApplicationClass Excel = new ApplicationClass();
        internal readonly ZenreVikRibbon Ribbon;
        internal readonly ExcelWindowForm Window;

        /// <summary>
        /// The order matters. The server and the rewritten settings must exist before startup reads
        /// them. The flags are set before ThisAddIn_Startup so the licence check sees them. The
        /// workbook is open before the ribbon loads, so ActiveSheet exists. The same pane
        /// collection is handed to both the window and ThisAddIn.
        /// </summary>
        internal AddIn(string csv = Sample, int serviceCode = 20, bool activated = true)
        {
            StartServer();
            // Without a WindowsFormsSynchronizationContext on this thread, awaited continuations
            // in the add-in would not return to the thread that Pump keeps pumping.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            GlobalVar.ActivationChecked = activated;
            GlobalVar.ApplicationActivated = activated;
            GlobalVar.versionOverride = serviceCode;

            // A fresh GUID name per instance keeps each workbook apart from files left by earlier
            // instances.
            string path = Path.Combine(Path.GetTempPath(), "zv" + Guid.NewGuid().ToString("N") + ".csv");
            System.IO.File.WriteAllText(path, csv);
            Excel.Workbooks.Open(path);

            CustomTaskPaneCollection panes = new CustomTaskPaneCollection();
            Window = new ExcelWindowForm(Excel, panes);
            Globals.Factory = new Microsoft.Office.Tools.Excel.ApplicationFactory();
            ThisAddIn addIn = new ThisAddIn();
            addIn.Application = Excel;
            addIn.CustomTaskPanes = panes;
            Globals.ThisAddIn = addIn;
            addIn.ThisAddIn_Startup(addIn, EventArgs.Empty);

            Ribbon = new ZenreVikRibbon();
            Window.AddRibbon(Ribbon);
            Ribbon.PerformLoad();
            // Returns only once the base-map gallery has been filled, so a test never picks from
            // an empty list. The wait fails after the default 30 seconds.
            Pump(() => Ribbon.btnBaseMap.Items.Count > 0);
        }

        internal Worksheet Sheet => (Worksheet)Excel.ActiveSheet;

        /// <summary>Runs the UI message loop until done() holds, failing after the timeout.</summary>
        internal static void Pump(Func<bool> done, int milliseconds = 30000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out waiting for the add-in");
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        static void StartServer()
        {
            if (server != null)
                return;
            // Binding to port 0 makes the OS choose a free port. The probe is stopped at once so
            // the server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new Services.StandInServer();
            server.Start(Port);

            // Every service address the add-in names is a setting: point each at the stand-in.
            foreach (System.Configuration.SettingsProperty setting in Properties.Settings.Default.Properties)
            {
                string value = Properties.Settings.Default[setting.Name] as string;
                if (value != null && value.Contains("checkip"))
                    Properties.Settings.Default[setting.Name] = "http://127.0.0.1:" + Port + "/checkip/";
                else if (value != null && Regex.IsMatch(value, @"^\s*https?://"))
                    Properties.Settings.Default[setting.Name] = Regex.Replace(value, @"^\s*https?://[^/?]+", "http://127.0.0.1:" + Port);
            }
        }

        public void Dispose()
        {
            // mapForm is checked for null first, because the map window exists only if the test
            // opened one.
            if (Ribbon.mapForm != null)
                Ribbon.mapForm.Dispose();
            Window.Dispose();
        }
    }
}
