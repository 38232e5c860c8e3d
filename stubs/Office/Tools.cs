// Stand-in for VSTO's Microsoft.Office.Tools (CustomTaskPane, CustomTaskPaneCollection), Microsoft.Office.Tools.Excel.ApplicationFactory
// and Microsoft.Office.Core.MsoCTPDockPosition.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoCTPDockPosition { msoCTPDockPositionLeft = 0, msoCTPDockPositionTop = 1, msoCTPDockPositionRight = 2, msoCTPDockPositionBottom = 3, msoCTPDockPositionFloating = 4 }
}

namespace Microsoft.Office.Tools
{
    public class CustomTaskPane
    {
        private bool visible;
        internal CustomTaskPane(UserControl control, string title, object window) { Control = control; Title = title; Window = window; }
        public UserControl Control { get; }
        public string Title { get; }
        public dynamic Window { get; }
        public Core.MsoCTPDockPosition DockPosition { get; set; } = Core.MsoCTPDockPosition.msoCTPDockPositionRight;
        /// <summary>
        /// Width and Height can be set at any dock position in this stub. VSTO throws when Height
        /// is set on a pane docked left or right, or Width on one docked at the top or bottom.
        /// </summary>
        public int Width { get; set; } = 250;
        public int Height { get; set; }
        public bool Visible
        {
            get => visible;
            set { if (visible == value) return; visible = value; VisibleChanged?.Invoke(this, EventArgs.Empty); }
        }
        public event EventHandler VisibleChanged;
    }

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly List<CustomTaskPane> list = new List<CustomTaskPane>();
        public int Count => list.Count;
        public CustomTaskPane this[int index] => list[index];
        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, null);
        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new CustomTaskPane(control, title, window);
            list.Add(pane);
            return pane;
        }
        // Removing a pane disposes its control, as VSTO does.
        public bool Remove(CustomTaskPane customTaskPane)
        {
            if (!list.Remove(customTaskPane)) return false;
            customTaskPane.Control.Dispose();
            return true;
        }
        public void RemoveAt(int index) => Remove(list[index]);
        public IEnumerator<CustomTaskPane> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        public Ribbon.RibbonFactory GetRibbonFactory() => new Ribbon.RibbonFactory();
    }
}
