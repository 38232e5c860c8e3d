// Stand-in for Excel's main window: the ribbon tabs of VSTO ribbons, the active workbook's sheets in grids, and docked custom task panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Shows the in-memory Excel as a Windows Forms window: it registers itself as the
    /// application's Form, builds ribbon tabs from VSTO ribbons, shows each sheet of the active
    /// workbook in a virtual-mode grid and docks visible task panes on the right. A timer re-syncs
    /// ribbon items, sheets and panes, and the syncing flag keeps those updates from firing ribbon
    /// or selection handlers back. Grid selections are turned into Range.Select calls, and
    /// selections made by code are drawn back into the grid.
    /// </summary>
    public class ExcelWindowForm : Form
    {
        private readonly ApplicationClass app;
        private readonly CustomTaskPaneCollection panes;
        private readonly TabControl ribbonTabs = new TabControl { Dock = DockStyle.Top, Height = 110 };
        private readonly TabControl sheetTabs = new TabControl { Dock = DockStyle.Fill, Alignment = TabAlignment.Bottom };
        private readonly TableLayoutPanel paneHost = new TableLayoutPanel { Dock = DockStyle.Right, Visible = false, ColumnCount = 1 };
        private readonly List<Tuple<ToolStripItem, RibbonControl>> tracked = new List<Tuple<ToolStripItem, RibbonControl>>();
        private readonly List<Tuple<ToolStrip, RibbonGroup>> groups = new List<Tuple<ToolStrip, RibbonGroup>>();
        private readonly List<RibbonBase> ribbons = new List<RibbonBase>();
        /// <summary>
        /// Ribbon, sheet and pane changes are picked up only by polling every 300 ms, so they
        /// appear with up to that delay, whereas Office updates a designer ribbon control as soon
        /// as its property is set.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 300 };
        private List<CustomTaskPane> shownPanes = new List<CustomTaskPane>();
        private string shownSheets;
        private bool syncing, fromGrid, selectionPending;

        public ExcelWindowForm(Application application, CustomTaskPaneCollection taskPanes)
        {
            app = (ApplicationClass)application;
            panes = taskPanes;
            Text = "Excel";
            Size = new Size((int)app.Width, (int)app.Height);
            app.Form = this;
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open CSV...", null, (s, e) =>
            {
                using (var dlg = new OpenFileDialog { Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" })
                    if (dlg.ShowDialog(this) == DialogResult.OK) app.Workbooks.Open(dlg.FileName);
            });
            file.DropDownItems.Add("Close workbook", null, (s, e) => app.ActiveWorkbook?.Close());
            var sheet = new ToolStripMenuItem("Sheet");
            sheet.DropDownItems.Add("New sheet", null, (s, e) => app.ActiveWorkbook?.Worksheets.Add());
            sheet.DropDownItems.Add("Hide selected rows", null, (s, e) => { if (app.Selection is Range r) r.EntireRow.Hidden = true; });
            sheet.DropDownItems.Add("Unhide all rows", null, (s, e) => { if (app.ActiveSheet is Worksheet ws) lock (ws.sync) { ws.hiddenRows.Clear(); ws.version++; } });
            var window = new ToolStripMenuItem("Window");
            window.DropDownOpening += (s, e) =>
            {
                window.DropDownItems.Clear();
                foreach (Workbook wb in app.Workbooks) window.DropDownItems.Add(new ToolStripMenuItem(wb.Name, null, (s2, e2) => wb.Activate()) { Checked = wb == app.ActiveWorkbook });
            };
            window.DropDownItems.Add("(none)");
            menu.Items.AddRange(new ToolStripItem[] { file, sheet, window });
            Controls.Add(sheetTabs);
            Controls.Add(paneHost);
            Controls.Add(ribbonTabs);
            Controls.Add(menu);
            MainMenuStrip = menu;
            sheetTabs.SelectedIndexChanged += (s, e) => { if (!syncing && sheetTabs.SelectedTab?.Tag is Worksheet ws) ws.Activate(); };
            Resize += (s, e) => { LayoutRibbon(); app.RaiseResize(); };
            app.SheetSelectionChange += ShowSelection;
            timer.Tick += (s, e) => SyncAll();
            timer.Start();
        }

        // Shows the tabs of a VSTO ribbon (after its InitializeComponent); raising its Load is the host's part (RibbonBase.PerformLoad).
        public void AddRibbon(RibbonBase ribbon)
        {
            ribbons.Add(ribbon);
            foreach (var tab in ribbon.Tabs)
            {
                var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
                foreach (var g in tab.Groups)
                {
                    var strip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, AutoSize = true, CanOverflow = false };
                    strip.Items.Add(new ToolStripLabel(g.Label) { Font = new System.Drawing.Font(strip.Font, FontStyle.Bold) });
                    foreach (var c in g.Items) AddItem(strip.Items, c, false);
                    strip.Items.Add(new ToolStripSeparator());
                    groups.Add(Tuple.Create(strip, g));
                    flow.Controls.Add(strip);
                }
                var page = new TabPage(tab.Label ?? tab.Name);
                page.Controls.Add(flow);
                ribbonTabs.TabPages.Add(page);
            }
            SyncAll();
            LayoutRibbon();
        }

        private void AddItem(ToolStripItemCollection to, RibbonControl c, bool inMenu)
        {
            ToolStripItem it;
            switch (c)
            {
                case RibbonLabel _:
                    it = new ToolStripLabel();
                    break;
                case RibbonGallery gallery:
                    it = DropDown(inMenu, c, items => FillGallery(items, gallery));
                    break;
                case RibbonDropDown dd when !inMenu:
                    to.Add(Track(new ToolStripLabel(), c, inMenu));
                    var list = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, AutoSize = false, Width = 120 };
                    list.SelectedIndexChanged += (s, e) => { if (!syncing && list.SelectedIndex >= 0) dd.PerformSelect(dd.Items[list.SelectedIndex]); };
                    it = list;
                    break;
                case RibbonComboBox cb when !inMenu:
                    to.Add(Track(new ToolStripLabel(), c, inMenu));
                    var combo = new ToolStripComboBox { AutoSize = false, Width = 120 };
                    combo.DropDown += (s, e) => cb.PerformItemsLoading();
                    combo.SelectedIndexChanged += (s, e) => { if (!syncing) cb.PerformTextChange(combo.Text); };
                    combo.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) cb.PerformTextChange(combo.Text); };
                    it = combo;
                    break;
                case RibbonEditBox eb when !inMenu:
                    to.Add(Track(new ToolStripLabel(), c, inMenu));
                    var box2 = new ToolStripTextBox { AutoSize = false, Width = 120 };
                    box2.TextBox.MinimumSize = new Size(120, 0);
                    box2.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) eb.PerformTextChange(box2.Text); };
                    box2.Leave += (s, e) => { if (box2.Text != (eb.Text ?? "")) eb.PerformTextChange(box2.Text); };
                    it = box2;
                    break;
                case RibbonSplitButton split when !inMenu:
                    var sb = new ToolStripSplitButton();
                    sb.ButtonClick += (s, e) => split.PerformClick();
                    sb.DropDownOpening += (s, e) => { split.PerformItemsLoading(); FillMenu(sb.DropDownItems, split.Items); };
                    FillMenu(sb.DropDownItems, split.Items);
                    it = sb;
                    break;
                case RibbonMenu menu:
                    it = DropDown(inMenu, c, items => { menu.PerformItemsLoading(); FillMenu(items, menu.Items); });
                    if (menu is RibbonSplitButton) it.Click += (s, e) => menu.PerformClick();
                    break;
                default:
                    it = inMenu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
                    it.Click += (s, e) => c.PerformClick();
                    break;
            }
            to.Add(Track(it, c, inMenu));
        }

        private ToolStripItem DropDown(bool inMenu, RibbonControl c, Action<ToolStripItemCollection> fill)
        {
            var dd = inMenu ? new ToolStripMenuItem() : (ToolStripDropDownItem)new ToolStripDropDownButton();
            dd.DropDownOpening += (s, e) => fill(dd.DropDownItems);
            fill(dd.DropDownItems);
            return dd;
        }

        private ToolStripItem Track(ToolStripItem it, RibbonControl c, bool inMenu)
        {
            if (!inMenu) tracked.Add(Tuple.Create(it, c));
            Sync(it, c);
            return it;
        }

        private void FillMenu(ToolStripItemCollection items, IList<RibbonControl> controls)
        {
            items.Clear();
            foreach (var c in controls) AddItem(items, c, true);
            if (items.Count == 0) items.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
        }

        private void FillGallery(ToolStripItemCollection items, RibbonGallery gallery)
        {
            gallery.PerformItemsLoading();
            items.Clear();
            foreach (var item in gallery.Items.ToList())
            {
                var mi = new ToolStripMenuItem(item.Label, item.Image, (s, e) => gallery.PerformSelect(item)) { Checked = item == gallery.SelectedItem, Available = item.Visible };
                items.Add(mi);
            }
            if (gallery.Buttons.Count > 0) items.Add(new ToolStripSeparator());
            foreach (var b in gallery.Buttons.ToList())
            {
                var button = b;
                items.Add(Track(new ToolStripMenuItem(null, null, (s, e) => gallery.PerformButtonClick(button)), button, true));
            }
            if (items.Count == 0) items.Add(new ToolStripMenuItem("(empty)") { Enabled = false });
        }

        // Copies the state of a ribbon control to its item (labels, images, visibility, checks, lists, text).
        private void Sync(ToolStripItem it, RibbonControl c)
        {
            syncing = true;
            try
            {
                it.Available = c.Visible;
                it.Enabled = c.Enabled;
                it.ToolTipText = c.SuperTip ?? c.ScreenTip;
                if (it is ToolStripComboBox combo)
                {
                    var list = c is RibbonDropDown d ? d.Items : ((RibbonComboBox)c).Items;
                    string[] labels = list.Select(i => i.Label ?? "").ToArray();
                    if (!labels.SequenceEqual(combo.Items.Cast<string>())) { combo.Items.Clear(); combo.Items.AddRange(labels); }
                    if (c is RibbonDropDown dd) { if (combo.SelectedIndex != dd.SelectedItemIndex) combo.SelectedIndex = dd.SelectedItemIndex; }
                    else if (!combo.Focused && combo.Text != (((RibbonComboBox)c).Text ?? "")) combo.Text = ((RibbonComboBox)c).Text ?? "";
                }
                else if (it is ToolStripTextBox box) { if (!box.Focused) box.Text = ((RibbonEditBox)c).Text ?? ""; }
                else if (!(it is ToolStripSeparator))
                {
                    it.Text = c.ShowLabel || it is ToolStripLabel ? c.Label : null;
                    if (it.Image != c.Image) it.Image = c.Image;
                    var relation = c.ControlSize == Core.RibbonControlSize.RibbonControlSizeLarge ? TextImageRelation.ImageAboveText : TextImageRelation.ImageBeforeText;
                    if (it.TextImageRelation != relation) it.TextImageRelation = relation;
                    bool check = c is RibbonToggleButton t && t.Checked || c is RibbonSplitButton sp && sp.Checked;
                    if (it is ToolStripButton b) b.Checked = check;
                    if (it is ToolStripMenuItem mi) mi.Checked = check;
                }
            }
            finally { syncing = false; }
        }

        private void SyncAll()
        {
            foreach (var t in tracked) Sync(t.Item1, t.Item2);
            foreach (var g in groups) g.Item1.Visible = g.Item2.Visible;
            SyncSheets();
            SyncPanes();
        }

        private void LayoutRibbon()
        {
            int h = 0;
            foreach (TabPage page in ribbonTabs.TabPages)
                foreach (Control flow in page.Controls) h = Math.Max(h, flow.GetPreferredSize(new Size(Math.Max(200, ribbonTabs.Width - 12), 0)).Height);
            ribbonTabs.Height = Math.Min(300, Math.Max(60, h + 34));
        }

        private void SyncSheets()
        {
            var wb = app.ActiveWorkbook;
            string sig = wb == null ? "" : wb.GetHashCode() + "|" + string.Join("|", wb.Worksheets.list.Select(w => w.Name));
            syncing = true;
            try
            {
                if (sig != shownSheets)
                {
                    shownSheets = sig;
                    sheetTabs.TabPages.Clear();
                    Text = wb == null ? "Excel" : wb.Name + " - Excel";
                    if (wb != null)
                        foreach (Worksheet ws in wb.Worksheets)
                        {
                            var page = new TabPage(ws.Name) { Tag = ws };
                            page.Controls.Add(Grid(ws));
                            sheetTabs.TabPages.Add(page);
                        }
                }
                foreach (TabPage page in sheetTabs.TabPages)
                {
                    if (page.Tag == wb.ActiveSheet && sheetTabs.SelectedTab != page) sheetTabs.SelectedTab = page;
                    RefreshGrid((DataGridView)page.Controls[0], (Worksheet)page.Tag);
                }
            }
            finally { syncing = false; }
        }

        private DataGridView Grid(Worksheet ws)
        {
            var g = new DataGridView { Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersWidth = 56,
                SelectionMode = DataGridViewSelectionMode.RowHeaderSelect, Tag = -1 };
            var bold = new System.Drawing.Font(g.Font, FontStyle.Bold);
            // Cells show Convert.ToString of the stored value with no number format, so dates and
            // formatted numbers appear as raw doubles, unlike Excel's grid.
            g.CellValueNeeded += (s, e) => e.Value = Convert.ToString(ws.Get(e.RowIndex + 1, e.ColumnIndex + 1), CultureInfo.CurrentCulture);
            g.CellValuePushed += (s, e) => ws.Set(e.RowIndex + 1, e.ColumnIndex + 1, e.Value);
            g.CellFormatting += (s, e) => { lock (ws.sync) if (ws.bold.Contains(_Worksheet.Key(e.RowIndex + 1, e.ColumnIndex + 1))) e.CellStyle.Font = bold; };
            g.RowPostPaint += (s, e) => TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), g.Font,
                new Rectangle(e.RowBounds.X, e.RowBounds.Y, g.RowHeadersWidth, e.RowBounds.Height), Color.Black);
            g.SelectionChanged += (s, e) => selectionPending |= !syncing;
            g.MouseUp += (s, e) => GridSelected(g, ws);
            g.KeyUp += (s, e) => GridSelected(g, ws);
            RefreshGrid(g, ws);
            return g;
        }

        private void RefreshGrid(DataGridView g, Worksheet ws)
        {
            if ((int)g.Tag == ws.version) return;
            g.Tag = ws.version;
            var used = ((RangeClass)ws.UsedRange).areas[0];
            int rows = Math.Max(used.R2 + 20, 60), cols = Math.Max(used.C2 + 4, 26);
            while (g.ColumnCount < cols)
                g.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = RangeClass.ColumnName(g.ColumnCount + 1), SortMode = DataGridViewColumnSortMode.NotSortable });
            if (g.RowCount < rows) g.RowCount = rows;
            List<int> hidden;
            lock (ws.sync) hidden = ws.hiddenRows.Where(r => r <= g.RowCount).ToList();
            for (int r = 0; r < g.RowCount; r++)
                try { g.Rows[r].Visible = !hidden.Contains(r + 1); } catch (InvalidOperationException) { }
            g.Invalidate();
        }

        // A selection the user made in a grid becomes Application.Selection and raises SheetSelectionChange.
        private void GridSelected(DataGridView g, Worksheet ws)
        {
            if (!selectionPending) return;
            selectionPending = false;
            var areas = new List<Area>();
            var fullRows = new HashSet<int>(g.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index));
            foreach (int r in fullRows.OrderBy(r => r)) RangeClass.AddArea(areas, new Area(r + 1, 1, r + 1, RangeClass.MaxCol));
            foreach (DataGridViewCell c in g.SelectedCells)
                if (!fullRows.Contains(c.RowIndex)) RangeClass.AddArea(areas, new Area(c.RowIndex + 1, c.ColumnIndex + 1, c.RowIndex + 1, c.ColumnIndex + 1));
            if (areas.Count == 0) return;
            fromGrid = true;
            try { new RangeClass(ws, areas, 0).Select(); }
            finally { fromGrid = false; }
        }

        // A selection made by code (Range.Select) is shown in the sheet's grid.
        private void ShowSelection(object sh, Range target)
        {
            if (fromGrid || IsDisposed) return;
            if (InvokeRequired) { BeginInvoke(new Action(() => ShowSelection(sh, target))); return; }
            SyncSheets();
            var page = sheetTabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == sh);
            if (page == null) return;
            var g = (DataGridView)page.Controls[0];
            syncing = true;
            try
            {
                g.ClearSelection();
                foreach (var a in ((RangeClass)target).areas)
                    for (int r = a.R1; r <= Math.Min(a.R2, g.RowCount); r++)
                    {
                        if (a.C1 == 1 && a.C2 == RangeClass.MaxCol) g.Rows[r - 1].Selected = true;
                        else for (int c = a.C1; c <= Math.Min(a.C2, g.ColumnCount); c++) g[c - 1, r - 1].Selected = true;
                    }
                int first = ((RangeClass)target).areas[0].R1 - 1;
                if (first < g.RowCount && g.Rows[first].Visible) g.FirstDisplayedScrollingRowIndex = first;
            }
            finally { syncing = false; }
        }

        private void SyncPanes()
        {
            var want = panes == null ? new List<CustomTaskPane>()
                : panes.Where(p => p.Visible && !p.Control.IsDisposed && ((object)p.Window == null || (object)p.Window == app.ActiveWindow)).ToList();
            if (want.SequenceEqual(shownPanes)) return;
            shownPanes = want;
            paneHost.Controls.Clear();
            paneHost.RowStyles.Clear();
            paneHost.RowCount = want.Count;
            foreach (var p in want)
            {
                var pane = p;
                var holder = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
                var head = new Label { Text = pane.Title, Dock = DockStyle.Top, Height = 22, Font = new System.Drawing.Font(Font, FontStyle.Bold) };
                var close = new Button { Text = "x", Dock = DockStyle.Right, Width = 22 };
                close.Click += (s, e) => pane.Visible = false;
                head.Controls.Add(close);
                pane.Control.Dock = DockStyle.Fill;
                holder.Controls.Add(pane.Control);
                holder.Controls.Add(head);
                paneHost.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / want.Count));
                paneHost.Controls.Add(holder);
            }
            paneHost.Width = want.Count == 0 ? 0 : want.Max(p => p.Width);
            paneHost.Visible = want.Count > 0;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Workbooks are closed one by one with no prompt to save changes, unlike Excel; a
            // cancel from WorkbookBeforeClose stops the window closing, but workbooks closed
            // before it stay closed.
            foreach (var wb in app.Workbooks.list.ToList())
                if (!app.Close(wb)) { e.Cancel = true; return; }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Stop();
            foreach (var r in ribbons) r.PerformClose();
            app.Form = null;
            base.OnFormClosed(e);
        }

        // Application.InputBox(..., Type: 8): the user types a reference or selects cells in the sheet while the box is open.
        internal static string AskRange(ApplicationClass app, string prompt, string title)
        {
            using (var f = new Form { Text = title, Width = 380, Height = 140, FormBorderStyle = FormBorderStyle.FixedToolWindow, TopMost = true, StartPosition = FormStartPosition.CenterScreen })
            {
                var box = new TextBox { Dock = DockStyle.Top, Text = ((Range)app.Selection)?.get_Address() };
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
                bool accepted = false;
                ok.Click += (s, e) => { accepted = true; f.Close(); };
                f.Controls.Add(box);
                f.Controls.Add(new Label { Text = prompt, Dock = DockStyle.Top });
                f.Controls.Add(ok);
                f.AcceptButton = ok;
                AppEvents_SheetSelectionChangeEventHandler follow = (s, r) => box.Text = r.get_Address();
                app.SheetSelectionChange += follow;
                f.Show(app.Form);
                // The call pumps messages with DoEvents until the box closes, so the polling timer
                // and other UI handlers keep running during it; closing the box without OK gives
                // null.
                while (f.Visible) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(10); }
                app.SheetSelectionChange -= follow;
                return accepted ? box.Text : null;
            }
        }
    }
}
