// Stand-in for Microsoft.Office.Interop.Excel: an in-memory Excel (application, workbooks, windows, sheets, events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Keeps a whole Excel model in memory: ApplicationClass holds the Workbooks list and the
    /// active workbook, each Workbook owns one Window and a Sheets list, and each Worksheet keeps
    /// cell values and bold flags keyed by row and column, bumping a version number under its lock
    /// when Set or Font.Bold changes them. Activation and closing go through ApplicationClass,
    /// which raises WindowDeactivate before WindowActivate and lets a WorkbookBeforeClose handler
    /// cancel a close.
    /// </summary>
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlCellType { xlCellTypeVisible = 12 }
    public enum XlSortOrder { xlAscending = 1, xlDescending = 2 }
    public enum XlYesNoGuess { xlGuess = 0, xlYes = 1, xlNo = 2 }
    public enum XlSortOrientation { xlSortColumns = 1, xlSortRows = 2 }
    public enum XlSortMethod { xlPinYin = 1, xlStroke = 2 }
    public enum XlSortDataOption { xlSortNormal = 0, xlSortTextAsNumbers = 1 }
    public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteValues = -4163 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }

    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowResizeEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);

    public interface Application
    {
        Application Application { get; }
        string Version { get; }
        int Hwnd { get; }
        double Width { get; set; }
        double Height { get; set; }
        XlWindowState WindowState { get; set; }
        Workbooks Workbooks { get; }
        Windows Windows { get; }
        Window ActiveWindow { get; }
        Workbook ActiveWorkbook { get; }
        dynamic ActiveSheet { get; }
        Sheets Worksheets { get; }
        dynamic Selection { get; }
        dynamic InputBox(string Prompt, [Optional] object Title, [Optional] object Default, [Optional] object Left, [Optional] object Top,
            [Optional] object HelpFile, [Optional] object HelpContextID, [Optional] object Type);
        Range Union(Range Arg1, Range Arg2);
        event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        event AppEvents_WindowActivateEventHandler WindowActivate;
        event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
        event AppEvents_WindowResizeEventHandler WindowResize;
        event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    }

    public class ApplicationClass : Application
    {
        internal System.Windows.Forms.Form Form;
        internal Range clipboard;
        private double width = 1200, height = 800;
        private XlWindowState state = XlWindowState.xlNormal;

        public ApplicationClass() { Workbooks = new Workbooks(this); }

        public Application Application => this;
        /// <summary>
        /// Fixed at 16.0 in this stub, whereas Excel reports its own installed version.
        /// </summary>
        public string Version => "16.0";
        public int Hwnd => Form == null ? 0 : (int)Form.Handle;
        public double Width { get => Form?.Width ?? width; set { width = value; if (Form != null) Form.Width = (int)value; } }
        public double Height { get => Form?.Height ?? height; set { height = value; if (Form != null) Form.Height = (int)value; } }
        public XlWindowState WindowState
        {
            get => Form == null ? state : Form.WindowState == System.Windows.Forms.FormWindowState.Maximized ? XlWindowState.xlMaximized
                : Form.WindowState == System.Windows.Forms.FormWindowState.Minimized ? XlWindowState.xlMinimized : XlWindowState.xlNormal;
            set
            {
                state = value;
                if (Form != null) Form.WindowState = value == XlWindowState.xlMaximized ? System.Windows.Forms.FormWindowState.Maximized
                    : value == XlWindowState.xlMinimized ? System.Windows.Forms.FormWindowState.Minimized : System.Windows.Forms.FormWindowState.Normal;
            }
        }
        public Workbooks Workbooks { get; }
        public Windows Windows => new Windows(Workbooks.list.Select(b => b.window));
        public Workbook ActiveWorkbook { get; internal set; }
        public Window ActiveWindow => ActiveWorkbook?.window;
        public dynamic ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public Sheets Worksheets => ActiveWorkbook?.Worksheets;
        public dynamic Selection => ActiveWorkbook?.ActiveSheet.selection;

        public dynamic InputBox(string Prompt, [Optional] object Title, [Optional] object Default, [Optional] object Left, [Optional] object Top,
            [Optional] object HelpFile, [Optional] object HelpContextID, [Optional] object Type)
        {
            // Every call is handled as a range prompt, and Default, Left, Top and Type are
            // ignored, so other Type values still give a Range or false, whereas Excel returns
            // text or a number for those types.
            string text = ExcelWindowForm.AskRange(this, Prompt, Title as string ?? "Input");
            if (string.IsNullOrEmpty(text) || ActiveWorkbook == null) return false;
            try { return RangeClass.Parse(ActiveWorkbook.ActiveSheet, text); }
            catch (Exception) { return false; }
        }

        public Range Union(Range Arg1, Range Arg2)
        {
            // There is no check that both ranges lie on one sheet, and the result takes Arg1's
            // sheet, whereas Excel raises an error for a union of ranges on different sheets.
            var a = (RangeClass)Arg1;
            var areas = new List<Area>(a.areas);
            foreach (var x in ((RangeClass)Arg2).areas) RangeClass.AddArea(areas, x);
            return new RangeClass(a.ws, areas, 0);
        }

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
        public event AppEvents_WindowResizeEventHandler WindowResize;
        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;

        internal void Activate(Workbook wb)
        {
            var old = ActiveWorkbook;
            if (old == wb) return;
            if (old != null) WindowDeactivate?.Invoke(old, old.window);
            ActiveWorkbook = wb;
            if (wb != null) WindowActivate?.Invoke(wb, wb.window);
        }

        internal bool Close(Workbook wb)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke(wb, ref cancel);
            if (cancel) return false;
            wb.window.closed = true;
            Workbooks.list.Remove(wb);
            if (ActiveWorkbook == wb) { ActiveWorkbook = null; Activate(Workbooks.list.LastOrDefault()); }
            return true;
        }

        internal void RaiseResize() { if (ActiveWorkbook != null) WindowResize?.Invoke(ActiveWorkbook, ActiveWorkbook.window); }
        internal void RaiseSelectionChange(Worksheet ws, Range target) => SheetSelectionChange?.Invoke(ws, target);
    }

    public class Workbooks : IEnumerable
    {
        internal readonly List<Workbook> list = new List<Workbook>();
        private readonly ApplicationClass app;
        internal Workbooks(ApplicationClass app) { this.app = app; }

        public int Count => list.Count;
        public Workbook this[object Index] => Index is string s ? list.First(b => b.Name == s) : list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public Workbook Add([Optional] object Template)
        {
            var wb = new Workbook(app, "Book" + (list.Count + 1), "");
            wb.AddSheet("Sheet1", 0);
            return Opened(wb);
        }

        // Opens a CSV file (comma or semicolon separated) as a workbook with one sheet named after the file.
        public Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format)
        {
            // Only plain text is read and split as CSV, and UpdateLinks, ReadOnly and Format are
            // ignored, so a workbook saved in Excel's own file formats is not read as Excel would
            // read it.
            string path = Path.GetFullPath(Filename);
            var wb = new Workbook(app, Path.GetFileName(path), Path.GetDirectoryName(path));
            var ws = wb.AddSheet(Path.GetFileNameWithoutExtension(path), 0);
            string[] lines = File.ReadAllLines(path);
            char sep = lines.Length > 0 && lines[0].Count(ch => ch == ';') > lines[0].Count(ch => ch == ',') ? ';' : ',';
            for (int r = 0; r < lines.Length; r++)
            {
                var fields = SplitCsv(lines[r], sep);
                for (int c = 0; c < fields.Count; c++)
                {
                    object v = fields[c];
                    if (sep == ';' && double.TryParse(fields[c], NumberStyles.Float, CultureInfo.GetCultureInfo("nl-NL"), out double d) && !fields[c].Contains(".")) v = d;
                    ws.Set(r + 1, c + 1, v);
                }
            }
            return Opened(wb);
        }

        private Workbook Opened(Workbook wb)
        {
            list.Add(wb);
            app.Activate(wb);
            return wb;
        }

        private static List<string> SplitCsv(string line, char sep)
        {
            var fields = new List<string>();
            var sb = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else sb.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == sep) { fields.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(ch);
            }
            fields.Add(sb.ToString());
            return fields;
        }
    }

    public class Workbook
    {
        internal readonly Window window;
        internal readonly ApplicationClass app;

        internal Workbook(ApplicationClass app, string name, string path)
        {
            this.app = app;
            Name = name;
            Path = path;
            Worksheets = new Sheets(this);
            window = new Window(this);
        }

        public string Name { get; }
        public string Path { get; }
        public string FullName => System.IO.Path.Combine(Path, Name);
        public Application Application => app;
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public Windows Windows => new Windows(new[] { window });
        public Worksheet ActiveSheet { get; internal set; }
        public void Activate() => app.Activate(this);
        /// <summary>
        /// SaveChanges and Filename are ignored and nothing is saved, and the result tells whether
        /// the close went ahead, whereas Excel's Close returns nothing and can save the workbook.
        /// </summary>
        public bool Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook) => app.Close(this);

        internal Worksheet AddSheet(string name, int index)
        {
            var ws = new Worksheet(this, name);
            Worksheets.list.Insert(index, ws);
            ActiveSheet = ws;
            return ws;
        }
    }

    public class Window
    {
        internal bool closed;
        internal Window(Workbook wb) { Parent = wb; }
        public Workbook Parent { get; }
        public string Caption => Parent.Name;
        public bool Visible { get { if (closed) throw new COMException("The window has been closed."); return true; } }
        public Application Application => Parent.app;
        public void Activate() => Parent.Activate();
    }

    public class Windows : IEnumerable
    {
        private readonly List<Window> list;
        internal Windows(IEnumerable<Window> windows) { list = windows.ToList(); }
        public int Count => list.Count;
        public Window this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Sheets : IEnumerable
    {
        internal readonly List<Worksheet> list = new List<Worksheet>();
        private readonly Workbook wb;
        internal Sheets(Workbook wb) { this.wb = wb; }

        public int Count => list.Count;
        public dynamic this[object Index] => Index is string s ? list.First(w => w.Name == s) : list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type)
        {
            // Count and Type are ignored, so one worksheet is added per call, unlike Excel, which
            // adds Count sheets.
            int n = list.Count + 1;
            while (list.Any(w => w.Name == "Sheet" + n)) n++;
            int index = After is Worksheet a ? list.IndexOf(a) + 1 : Before is Worksheet b ? list.IndexOf(b) : Math.Max(0, list.IndexOf(wb.ActiveSheet));
            var ws = wb.AddSheet("Sheet" + n, index);
            wb.Activate();
            return ws;
        }
    }

    public class _Worksheet
    {
        internal readonly object sync = new object();
        internal readonly Dictionary<long, object> cells = new Dictionary<long, object>();
        internal readonly HashSet<long> bold = new HashSet<long>();
        internal readonly SortedSet<int> hiddenRows = new SortedSet<int>();
        internal int version;
        internal Range selection;
        private int usedVersion = -1;
        private Area used;

        internal _Worksheet(Workbook wb, string name)
        {
            Parent = wb;
            Name = name;
            selection = new RangeClass((Worksheet)this, new Area(1, 1, 1, 1), 0);
        }

        public string Name { get; set; }
        public Workbook Parent { get; }
        public Application Application => Parent.app;
        public void Activate() { Parent.ActiveSheet = (Worksheet)this; Parent.Activate(); }
        public Range Cells => All(0);
        public Range Rows => All(1);
        public Range Columns => All(2);
        public RangeIndexer Range => new RangeIndexer((Worksheet)this, 1, 1);

        public Range UsedRange
        {
            get
            {
                lock (sync)
                {
                    if (usedVersion != version)
                    {
                        var keys = cells.Keys.Concat(bold).ToList();
                        used = keys.Count == 0 ? new Area(1, 1, 1, 1) : new Area(keys.Min(k => (int)(k >> 15)), keys.Min(k => (int)(k & 0x7FFF)),
                            keys.Max(k => (int)(k >> 15)), keys.Max(k => (int)(k & 0x7FFF)));
                        usedVersion = version;
                    }
                    return new RangeClass((Worksheet)this, used, 0);
                }
            }
        }

        private Range All(int kind) => new RangeClass((Worksheet)this, new Area(1, 1, RangeClass.MaxRow, RangeClass.MaxCol), kind);

        internal static long Key(int r, int c) => ((long)r << 15) | (uint)c;

        internal object Get(int r, int c)
        {
            lock (sync) return cells.TryGetValue(Key(r, c), out object v) ? v : null;
        }

        // Values are stored as Excel keeps them: numbers (and numeric text) as double, other text as string, blank as null.
        internal void Set(int r, int c, object v)
        {
            // A DateTime is kept only as its serial number with no number format, so it later
            // reads back and displays as a plain double, whereas Excel formats such a cell as a
            // date.
            if (v is string s)
                v = s.Length == 0 ? null : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && !double.IsNaN(d) && !double.IsInfinity(d) ? (object)d : s;
            else if (v is DateTime dt) v = dt.ToOADate();
            else if (v != null && !(v is bool) && v is IConvertible && !(v is char)) v = Convert.ToDouble(v, CultureInfo.InvariantCulture);
            lock (sync)
            {
                if (v == null) cells.Remove(Key(r, c)); else cells[Key(r, c)] = v;
                version++;
            }
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook wb, string name) : base(wb, name) { }
    }

    public class Font
    {
        private readonly RangeClass r;
        internal Font(RangeClass r) { this.r = r; }
        public dynamic Bold
        {
            get { lock (r.ws.sync) return r.Each().All(p => r.ws.bold.Contains(_Worksheet.Key(p.Item1, p.Item2))); }
            set
            {
                lock (r.ws.sync)
                {
                    bool on = Convert.ToBoolean((object)value);
                    foreach (var p in r.Each()) { if (on) r.ws.bold.Add(_Worksheet.Key(p.Item1, p.Item2)); else r.ws.bold.Remove(_Worksheet.Key(p.Item1, p.Item2)); }
                    r.ws.version++;
                }
            }
        }
    }
}
