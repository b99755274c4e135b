using System;
using System.Drawing;
using System.Windows.Forms;
using DentalScannerWrapper.Config;
using Obroria.Api.DentalScanner741;

namespace DentalScannerWrapper.Resources
{
    /// <summary>
    /// Shows the progress of the service workflow: the status texts, the scanner's state and its
    /// errors. It can be closed once the controller allows it; Ready is true once it is closed.
    /// </summary>
    public class StatusDialog : Form
    {
        private readonly Label labelStatus = new Label();
        private readonly Label labelState = new Label();
        private readonly Label labelError = new Label();
        private readonly Button buttonClose = new Button();
        private volatile bool _closeEnabled = false;

        public StatusDialog(ref Persistence persistence)
        {
            Text = persistence.ScannerName + " - " + StringResource.STATUS;
            ClientSize = new Size(380, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            labelStatus.SetBounds(10, 10, 360, 20);
            labelState.SetBounds(10, 35, 360, 20);
            labelError.SetBounds(10, 60, 360, 20);
            buttonClose.SetBounds(280, 92, 90, 28);
            buttonClose.Text = "OK";
            buttonClose.Enabled = false;
            buttonClose.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { labelStatus, labelState, labelError, buttonClose });
        }

        /// <summary> True once the dialog has been closed. </summary>
        public bool Ready { get; private set; }

        public void SetStatus(string status)
        {
            DialogThread.Run(this, () => labelStatus.Text = status);
        }

        /// <summary> Device ErrorChanged handler: shows the device's error. </summary>
        public void SetError(object sender, EventArgs e)
        {
            IErrorInfo error = ((IDentalScanner)sender).Error;
            string text = error == null ? "" : StringResource.SCANNER_ERROR + " " + error.Number;
            DialogThread.Run(this, () => labelError.Text = text);
        }

        /// <summary> Device StateChanged/ErrorChanged handler: shows the device's state. </summary>
        public void DelegateUpdate(object sender, EventArgs e)
        {
            string text = TranslateScannerState.ScannerStateToString(((IDentalScanner)sender).State);
            DialogThread.Run(this, () => labelState.Text = StringResource.SCANNER + ": " + text);
        }

        public void EnableClose(bool enable)
        {
            _closeEnabled = enable;
            DialogThread.Run(this, () => buttonClose.Enabled = enable);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_closeEnabled && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Ready = true;
            base.OnFormClosed(e);
        }
    }
}
