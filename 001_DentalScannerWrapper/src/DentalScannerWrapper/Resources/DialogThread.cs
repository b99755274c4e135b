using System;
using System.Windows.Forms;

namespace DentalScannerWrapper.Resources
{
    /// <summary>
    /// The controller calls the dialogs from its worker threads; this runs such a call on the
    /// dialog's own thread (asynchronously), or directly while the dialog has no window yet.
    /// </summary>
    internal static class DialogThread
    {
        public static void Run(Control control, Action action)
        {
            if (control.IsHandleCreated && control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else if (!control.IsDisposed)
            {
                action();
            }
        }
    }
}
