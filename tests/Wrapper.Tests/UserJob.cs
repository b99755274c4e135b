using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Host;

namespace Wrapper.Tests
{
    /// <summary>
    /// A job of the host example, with the user at the computer played by the test: in the service
    /// dialog ticks "initialise scanner" and presses OK; closes the status dialog once it may;
    /// presses the scan dialog's done button once it lists DonePlates images and may close (at
    /// once for a dialog that a refused scan left); in the configuration dialog presses the job's
    /// workflow button, then OK when told; reads and closes each message box; in the firmware
    /// file dialog picks FirmwareFile, or cancels. HostTest calls Play on a timer of the host's
    /// thread.
    /// </summary>
    public class UserJob : HostJob
    {
        public int DonePlates = 1;
        /// <summary> update: the firmware file the user picks in the file dialog (none: cancel). </summary>
        public string FirmwareFile;
        /// <summary> The user presses OK in the configuration dialog (config: at once). </summary>
        public volatile bool ConfigurationOk;
        /// <summary> The texts of the message boxes the user answered. </summary>
        public readonly List<string> Messages = new List<string>();

        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private bool _workflowClicked;
        private DateTime _fileDialogSeen = DateTime.MaxValue;

        /// <summary> Whether the user has answered a message box whose text contains the given text. </summary>
        public bool Answered(string text)
        {
            lock (Messages)
            {
                return Messages.Exists(m => m.Contains(text));
            }
        }

        /// <summary> What the user does now in each visible window of the plug-in. </summary>
        public void Play()
        {
            foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
            {
                if (!form.Visible)
                {
                    continue;
                }
                switch (form.GetType().Name)
                {
                    case "ServiceDialog":
                        ((CheckBox)Field(form, "checkInitScanner")).Checked = true;
                        form.DialogResult = DialogResult.OK;
                        break;
                    case "ScanDialog":
                        var list = (ListBox)Field(form, "listImages");
                        var done = (Button)Field(form, "buttonFertig");
                        // a scan dialog left by a scan that was refused is closed at once
                        bool scan = Job == "scan" || Job == "rescue";
                        if ((!scan || list.Items.Count >= DonePlates && (Job != "rescue" || Answered("LostImage"))) && done.Enabled)
                        {
                            done.PerformClick();
                        }
                        break;
                    case "StatusDialog":
                        var close = (Button)Field(form, "buttonClose");
                        if (close.Enabled)
                        {
                            close.PerformClick();
                        }
                        break;
                    case "ConfigurationDialog":
                        string workflow = Job == "erase" ? "buttonErasePlate" : Job == "clean" ? "buttonCleanTray" : Job == "panel" ? "buttonProperties" : null;
                        if (workflow != null && !_workflowClicked)
                        {
                            _workflowClicked = true;
                            ((Button)Field(form, workflow)).PerformClick();
                        }
                        else if ((ConfigurationOk || Job == "config") && ((Button)Field(form, "buttonOk")).Enabled)
                        {
                            ((Button)Field(form, "buttonOk")).PerformClick();
                        }
                        break;
                    case "MessageBoxForm":
                        if (_answered.Add(form))
                        {
                            string text = form.Text + ": " + Field(form, "msgbox_text");
                            lock (Messages)
                            {
                                Messages.Add(text);
                            }
                            Output.WriteLine("message box = " + text);
                            // The box may belong to the plug-in's worker thread.
                            form.BeginInvoke((Action)(() => form.Close()));
                        }
                        break;
                    case "DialogForm":
                        if (Job == "update" || Job == "queries")
                        {
                            PickFirmware(form);
                        }
                        break;
                }
            }
        }

        /// <summary> The user takes a moment to pick the file. </summary>
        private void PickFirmware(Form form)
        {
            if (_fileDialogSeen == DateTime.MaxValue)
            {
                _fileDialogSeen = DateTime.Now;
                return;
            }
            if ((DateTime.Now - _fileDialogSeen).TotalMilliseconds <= 2000)
            {
                return;
            }
            _fileDialogSeen = DateTime.MaxValue;
            foreach (Control control in form.Controls)
            {
                if (control.GetType() == typeof(ComboBox) && control.Text == "" && FirmwareFile != null)
                {
                    control.Text = FirmwareFile;
                }
            }
            foreach (Control control in form.Controls)
            {
                if (control is Button && control.Text == (FirmwareFile != null ? "Open" : "Cancel"))
                {
                    ((Button)control).PerformClick();
                }
            }
        }

        private static object Field(Form form, string name)
        {
            return form.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(form);
        }
    }
}
