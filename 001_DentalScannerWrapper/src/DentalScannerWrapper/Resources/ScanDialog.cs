using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DentalScannerWrapper.Config;

namespace DentalScannerWrapper.Resources
{
    /// <summary>
    /// The dialog of the scan workflow: shows the scanner and plugin status and the images
    /// scanned so far. The done button (buttonFertig) ends the scan; it, and closing, are only
    /// possible while the controller allows it (EnableClose). Ready is true once the user is done.
    /// </summary>
    public class ScanDialog : Form
    {
        private readonly Label labelScanner = new Label();
        private readonly Label labelPlugin = new Label();
        private readonly ListBox listImages = new ListBox();
        internal readonly Button buttonFertig = new Button();

        private readonly List<string> _images = new List<string>();
        private volatile bool _closeEnabled = true;

        public ScanDialog(ref Persistence persistence)
        {
            Text = persistence.ScannerName;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(380, 240);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            labelScanner.SetBounds(10, 10, 360, 20);
            labelPlugin.SetBounds(10, 35, 360, 20);
            listImages.SetBounds(10, 60, 360, 130);
            buttonFertig.SetBounds(280, 200, 90, 28);
            buttonFertig.Text = "OK";
            buttonFertig.Click += (sender, e) =>
            {
                Ready = true;
                Close();
            };
            SetStatusScanner("");
            SetStatusPlugin("");
            Controls.AddRange(new Control[] { labelScanner, labelPlugin, listImages, buttonFertig });
        }

        /// <summary>
        /// True once the user has finished the scan (done button or dialog closed).
        /// </summary>
        public bool Ready { get; set; }

        /// <summary>
        /// File names (in the Scans folder of the plugin directory) of the images scanned.
        /// </summary>
        public ICollection<string> ScannedImages
        {
            get
            {
                lock (_images)
                {
                    return _images.ToArray();
                }
            }
        }

        public string ImagePath(int no)
        {
            lock (_images)
            {
                return CDentalScannerController.CentralPluginDirectory + @"Scans\" + _images[no];
            }
        }

        public void AddImage(string fileName)
        {
            lock (_images)
            {
                _images.Add(fileName);
            }
            DialogThread.Run(this, () => listImages.Items.Add(fileName));
        }

        public void SetStatusScanner(string status)
        {
            DialogThread.Run(this, () => labelScanner.Text = StringResource.SCANNER + ": " + status);
        }

        public void SetStatusPlugin(string status)
        {
            DialogThread.Run(this, () => labelPlugin.Text = StringResource.PLUGIN + ": " + status);
        }

        /// <summary>
        /// Allows or refuses closing the dialog (refused while a plate is being scanned).
        /// </summary>
        public void EnableClose(bool enable)
        {
            _closeEnabled = enable;
            DialogThread.Run(this, () => buttonFertig.Enabled = enable);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_closeEnabled)
            {
                e.Cancel = true;
                labelPlugin.Text = StringResource.SCAN_DLG_NO_CLOSE;
            }
            else
            {
                Ready = true;
            }
            base.OnFormClosing(e);
        }
    }
}
