using GeoAPI;
using System;
using System.Linq;
using System.Windows.Forms;

namespace ZenreVik.Helpers
{
    static class ControlHelpers
    {

        /// <summary>
        /// Only invoke from a non-main thread, if required.
        /// </summary>
        public static void InvokeIfRequired(this Control control, Action<Control> action)
        {
            // Invoke blocks the caller until the action has run on the control's thread.
            if (control.InvokeRequired)
            {
                control.Invoke(new Action(() => action(control)));
            }
            else
                action(control);
        }

    }
}
