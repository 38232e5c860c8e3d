using System;
using System.Windows.Forms;

namespace ZenreVik
{
    internal class ArbitraryWindow : IWin32Window
    {
        private readonly IntPtr handle;

        internal ArbitraryWindow(IntPtr handle)
        {
            this.handle = handle;
        }

        public IntPtr Handle
        {
            get { return handle; }
        }
    }
}
