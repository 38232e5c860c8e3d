/*
 * Wraps the Windows TrackMouseEvent call so that a control can get another hover notification
 * after the first one has fired. On platforms other than Windows NT the call is skipped.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenreVik.Helpers
{
    internal static class MouseInput
    {
        private const uint TME_HOVER = 0x00000001;
        /// <summary>
        /// Asks for the system's default hover delay.
        /// </summary>
        private const uint HOVER_DEFAULT = 0xFFFFFFFF;

        [StructLayout(LayoutKind.Sequential)]
        private struct TRACKMOUSEEVENT
        {
            public int cbSize;
            public uint dwFlags;
            public IntPtr hwndTrack;
            public uint dwHoverTime;
        }

        [DllImport("user32.dll")]
        private static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT lpEventTrack);

        // Re-arms WM_MOUSEHOVER for the window. Mono's Windows Forms raises hover again after every
        // move by itself and has no user32.
        internal static void ResetMouseHover(IntPtr hwnd)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            TRACKMOUSEEVENT tme = new TRACKMOUSEEVENT();
            // The API rejects the request unless cbSize holds the struct's marshalled size.
            tme.cbSize = Marshal.SizeOf(typeof(TRACKMOUSEEVENT));
            tme.dwFlags = TME_HOVER;
            tme.hwndTrack = hwnd;
            tme.dwHoverTime = HOVER_DEFAULT;
            TrackMouseEvent(ref tme);
        }
    }
}
