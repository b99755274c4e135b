/*
 * Builds a fixed-size settings form in code. Its controls are filled from a Persistence object,
 * and GetResult copies them back. The caller attaches handlers to the three workflow buttons. It
 * also pushes status text and close permission, possibly from worker threads, through DialogThread
 * so the updates run on the form's thread. EnableClose can block the user from closing, and Ready
 * turns true after the form has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DentalScannerWrapper.Config;

namespace DentalScannerWrapper.Resources
{
    /// <summary>
    /// User settings of the plugin (filter, plate size, scan options, backup folder), shown
    /// modally. Its buttons start the panel settings, erase plate and clean tray workflows on the
    /// scanner while it is open; the scanner and plugin status are shown below them.
    /// </summary>
    public class ConfigurationDialog : Form
    {
        private readonly ComboBox comboFilter = new ComboBox();
        private readonly NumericUpDown numericFoilSize = new NumericUpDown();
        private readonly TextBox textBackupPath = new TextBox();
        private readonly CheckBox checkAutoStart = new CheckBox();
        private readonly CheckBox checkBuzzer = new CheckBox();
        private readonly CheckBox checkDemoMode = new CheckBox();
        private readonly CheckBox checkHighResolution = new CheckBox();
        private readonly Button buttonProperties = new Button();
        private readonly Button buttonErasePlate = new Button();
        private readonly Button buttonCleanTray = new Button();
        private readonly Label labelScanner = new Label();
        private readonly Label labelPlugin = new Label();
        private readonly Button buttonOk = new Button();
        private readonly Button buttonCancel = new Button();
        /// <summary>
        /// Volatile because EnableClose may set it from another thread while OnFormClosing reads it
        /// on the UI thread. It starts true, so the form can close until a caller disables it.
        /// </summary>
        private volatile bool _closeEnabled = true;

        /// <summary>
        /// Only reads persistence here; GetResult writes the edited values into it later.
        /// </summary>
        public ConfigurationDialog(ref Persistence persistence)
        {
            Text = persistence.ScannerName;
            ClientSize = new Size(380, 330);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            AddLabel("Filter", 10);
            comboFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            comboFilter.Items.AddRange(new object[] { "A", "Neutral", "Duae" });
            // A stored filter that is not one of the three items falls back to "A", so "B" shows
            // as "A". DropDownList lets the user pick only these items, so GetResult's cast always
            // gets one of them.
            comboFilter.SelectedItem = comboFilter.Items.Contains(persistence.Filter) ? persistence.Filter : "A";
            comboFilter.SetBounds(150, 10, 220, 22);
            AddLabel("Plate size", 40);
            numericFoilSize.Minimum = 0;
            numericFoilSize.Maximum = 3;
            // Clamping to 0–3 keeps Value inside Minimum and Maximum, which NumericUpDown
            // requires; a stored "5" shows as 3.
            numericFoilSize.Value = Math.Max(0, Math.Min(3, Convert.ToInt32(persistence.FoilSize)));
            numericFoilSize.SetBounds(150, 40, 60, 22);
            AddLabel(StringResource.SERVICE_BACKUP_PATH, 70);
            textBackupPath.Text = persistence.ScanBackupPath;
            textBackupPath.SetBounds(150, 70, 220, 22);
            checkAutoStart.Text = "Start scan automatically";
            checkAutoStart.Checked = persistence.AutoStartScan;
            checkAutoStart.SetBounds(10, 100, 360, 22);
            checkBuzzer.Text = "Buzzer";
            checkBuzzer.Checked = persistence.Buzzer;
            checkBuzzer.SetBounds(10, 124, 360, 22);
            checkDemoMode.Text = StringResource.SCANNER_DEMO_MODE;
            checkDemoMode.Checked = persistence.DemoMode;
            checkDemoMode.SetBounds(10, 148, 360, 22);
            checkHighResolution.Text = "High resolution";
            checkHighResolution.Checked = persistence.HighResolution;
            checkHighResolution.SetBounds(10, 172, 360, 22);

            buttonProperties.Text = StringResource.SCREEN_PROPERTIES;
            buttonProperties.SetBounds(10, 202, 115, 28);
            buttonErasePlate.Text = StringResource.SCREEN_ERASE_START;
            buttonErasePlate.SetBounds(132, 202, 115, 28);
            buttonCleanTray.Text = StringResource.SCREEN_CLEAN_START;
            buttonCleanTray.SetBounds(254, 202, 115, 28);
            labelScanner.SetBounds(10, 238, 360, 20);
            labelPlugin.SetBounds(10, 260, 360, 20);
            // The form has no handle yet, so DialogThread runs these directly and the labels get
            // their "Scanner: " and "Plugin: " prefixes at once.
            SetStatusScanner("");
            SetStatusPlugin("");

            buttonOk.Text = "OK";
            // Setting DialogResult on a button closes the modal form with that result.
            // AcceptButton and CancelButton map Enter and Esc to these buttons.
            buttonOk.DialogResult = DialogResult.OK;
            buttonOk.SetBounds(190, 292, 85, 28);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(285, 292, 85, 28);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            Controls.AddRange(new Control[] { comboFilter, numericFoilSize, textBackupPath, checkAutoStart, checkBuzzer,
                checkDemoMode, checkHighResolution, buttonProperties, buttonErasePlate, buttonCleanTray,
                labelScanner, labelPlugin, buttonOk, buttonCancel });
        }

        /// <summary> True once the dialog has been closed. </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// Handlers are added, not replaced; subscribing twice runs the handler twice per click.
        /// </summary>
        public void SetEventHandlerStartPropertyDialog(EventHandler handler)
        {
            buttonProperties.Click += handler;
        }

        public void SetEventHandlerStartErasePlateDialog(EventHandler handler)
        {
            buttonErasePlate.Click += handler;
        }

        public void SetEventHandlerStartCleanTrayDialog(EventHandler handler)
        {
            buttonCleanTray.Click += handler;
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
        /// The flag takes effect at once, while the buttons are disabled later on the UI thread,
        /// because the call may come from a worker thread.
        /// </summary>
        public void EnableClose(bool enable)
        {
            _closeEnabled = enable;
            DialogThread.Run(this, () =>
            {
                buttonOk.Enabled = enable;
                buttonCancel.Enabled = enable;
            });
        }

        /// <summary> Takes the entered settings into persistence. </summary>
        public bool GetResult(ref Persistence persistence)
        {
            // Copies only the seven user settings and does not write the file. The plate size is
            // stored as text "0" to "3". The method always returns true.
            persistence.Filter = (string)comboFilter.SelectedItem;
            persistence.FoilSize = ((int)numericFoilSize.Value).ToString();
            persistence.ScanBackupPath = textBackupPath.Text;
            persistence.AutoStartScan = checkAutoStart.Checked;
            persistence.Buzzer = checkBuzzer.Checked;
            persistence.DemoMode = checkDemoMode.Checked;
            persistence.HighResolution = checkHighResolution.Checked;
            return true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only user closing is cancelled, such as the title-bar button or Alt+F4. Other close
            // reasons, such as Windows shutdown, pass through.
            if (!_closeEnabled && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Set after any close, OK or Cancel, so it tells a polling caller only that the form
            // is gone, not which button was pressed.
            Ready = true;
            base.OnFormClosed(e);
        }

        private void AddLabel(string text, int y)
        {
            var label = new Label { Text = text };
            // Labels sit at x 10, 3 px below the control on the same row, with their controls
            // starting at x 150.
            label.SetBounds(10, y + 3, 135, 20);
            Controls.Add(label);
        }
    }
}
