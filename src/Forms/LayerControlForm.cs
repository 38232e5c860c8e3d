using System;
using System.Windows.Forms;

namespace ZenreVik.Forms
{
    internal class LayerControlForm : Form
    {
        private ZenreVikRibbon _parentForm;

        internal LayerControlForm(ZenreVikRibbon parentForm)
        {
            _parentForm = parentForm;
            Text = "Layers";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
        }

        internal void changeParent()
        {
            if (Visible)
            {
                Visible = false;
                Show(new ArbitraryWindow(new IntPtr(_parentForm._excelApplication.Hwnd)));
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Visible = false;
                _parentForm.ToggleBtnShowLayers(false);
            }
            base.OnFormClosing(e);
        }
    }
}
