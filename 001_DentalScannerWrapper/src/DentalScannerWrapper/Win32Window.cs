using System;
using System.Windows.Forms;

namespace DentalScannerWrapper
{
    /// <summary>
    /// Wraps the host's window handle, so that a dialog can be shown as an owned window of it.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        public Win32Window(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
