using System;
using System.Windows.Forms;

namespace ZenreVik.Controls
{
    /// <summary>
    /// This class strips out the TabControl supplied header area.  The Appearance is set 
    /// to buttons so we still know what page is active.
    /// </summary>
    class WizardPages : TabControl
    {
        /// <summary>
        /// Answering TCM_ADJUSTRECT with 1 gives the pages the whole control, so the tab strip
        /// takes no room at run time; in the designer the tabs stay visible.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Hide tabs by trapping the TCM_ADJUSTRECT message
            if (m.Msg == 0x1328 && !DesignMode)
                m.Result = new IntPtr(1);
            else
                base.WndProc(ref m);
        }
    }
}
