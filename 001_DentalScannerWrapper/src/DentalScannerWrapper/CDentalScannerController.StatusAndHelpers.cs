/*
 * Members of CDentalScannerController that the other parts use and that none of them holds: the
 * class logger, the size and cache flag of the scanner user area, the status raisers
 * (ScannerStatusChanged for the scanner status, PluginStatusChanged for the plugin status,
 * MessageProgress for transfer progress), the host's optional error callback, the preview keys
 * sent with each display page, and the status delegate.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using log4net;

namespace DentalScannerWrapper
{
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        /// <summary>
        /// Signature of the scanner status notifications; twin of PluginStatusChangedHandler.
        /// </summary>
        public delegate void ScannerStatusChangedHandler(string stateInfo);

        private static readonly ILog _log = LogManager.GetLogger(typeof(CDentalScannerController));

        /// <summary>
        /// Size of the scanner's user area in bytes, as the device holds it.
        /// </summary>
        private const int _SizeOfScannerUserArray = 1024;
        private static bool _haveScannerUserArray = false;

        /// <summary>
        /// Raises a scanner status text to the subscribers of _ScannerStatusChangedEvent; null when
        /// nobody listens.
        /// </summary>
        private ScannerStatusChangedHandler ScannerStatusChanged
        {
            get { return statusChanged; }
        }

        /// <summary>
        /// Raises a plugin status text to the subscribers of _PluginStatusChangedEvent; null when
        /// nobody listens.
        /// </summary>
        private PluginStatusChangedHandler PluginStatusChanged
        {
            get { return pluginStatusChanged; }
        }

        /// <summary>
        /// Progress of the screen transfer, shown as scanner status (the status dialog listens).
        /// </summary>
        private ScannerStatusChangedHandler MessageProgress
        {
            get { return statusChanged; }
        }

        private void ProcessStatusMessage(string message)
        {
            PluginStatusChanged?.Invoke(message);
        }

        /// <summary>
        /// Optional callback of the host for error texts; nothing sets it in this assembly.
        /// </summary>
        private Action<string> _ShowError = null;

        /// <summary>
        /// The four preview keys sent with each of the _NoOfScreens display pages; -1 means none.
        /// </summary>
        private static short[,] PreviewKeys = CreatePreviewKeys();

        private static short[,] CreatePreviewKeys()
        {
            var keys = new short[_NoOfScreens, 4];
            for (int page = 0; page < _NoOfScreens; page++)
                for (int k = 0; k < 4; k++)
                    keys[page, k] = -1;
            return keys;
        }

        /// <summary>
        /// Saves a page bitmap through a managed stream, so that the plugin's Windows paths reach
        /// the file system the same way as its other file accesses (GDI+ on Mono opens file
        /// names natively).
        /// </summary>
        private static void SaveBitmap(Image bitmap, string path)
        {
            using (var stream = File.Create(path))
            {
                bitmap.Save(stream, ImageFormat.Png);
            }
        }
    }
}
