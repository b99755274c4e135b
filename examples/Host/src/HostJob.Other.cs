using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Host
{
    /// <summary>
    /// The host's other jobs: configuration (config, and its erase, clean and panel workflows),
    /// update, const, test, queries and rescue; and what the user at the computer does in their
    /// dialogs and message boxes.
    /// </summary>
    public partial class HostJob
    {
        /// <summary> test: the bitmap shown on the scanner. </summary>
        public string TestBitmap;
        /// <summary> update: the firmware file the user picks in the file dialog (none: cancel). </summary>
        public string FirmwareFile;
        /// <summary> The user presses OK in the configuration dialog (config: at once). </summary>
        public volatile bool ConfigurationOk;
        /// <summary> The texts of the message boxes the user answered. </summary>
        public readonly List<string> Messages = new List<string>();

        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private bool _workflowClicked;
        private DateTime _fileDialogSeen;

        /// <summary> Runs the job's own calls; false for a job that is not one of these. </summary>
        private bool RunOther(dynamic w, out bool started)
        {
            started = true;
            _workflowClicked = false;
            ConfigurationOk = Job == "config";
            _fileDialogSeen = DateTime.MaxValue;
            lock (Messages)
            {
                Messages.Clear();
            }
            // The user answers the modal dialogs and boxes that the calls open.
            var user = new Timer { Interval = PollInterval };
            user.Tick += (sender, e) => PlayOthers();
            user.Enabled = AutoUser;
            try
            {
                switch (Job)
                {
                    case "config":
                    case "erase":
                    case "clean":
                    case "panel":
                        started = w.StartConfiguration();
                        Print("StartConfiguration()", started);
                        break;
                    case "update":
                        started = w.StartSoftwareUpdate();
                        Print("StartSoftwareUpdate()", started);
                        break;
                    case "const":
                        Print("GetServiceImageTitle(A)", w.GetServiceImageTitle("A"));
                        Print("GetServiceImageTitle(S)", w.GetServiceImageTitle("S"));
                        Print("GetServiceImageTitle(C)", w.GetServiceImageTitle("C"));
                        started = w.StartConstCheck();
                        Print("StartConstCheck()", started);
                        break;
                    case "test":
                        w.StartTest(TestBitmap);
                        Print("StartTest(" + TestBitmap + ")");
                        break;
                    case "queries":
                        PrintDevice(w);
                        Print("GetIpAddress()", w.GetIpAddress());
                        Print("GetIpGateway()", w.GetIpGateway());
                        Print("GetSubnetMask()", w.GetSubnetMask());
                        Print("GetPort()", w.GetPort());
                        Print("GetName()", w.GetName());
                        Print("GetDHCP()", w.GetDHCP());
                        Print("GetMacAddress()", w.GetMacAddress());
                        Print("SetUserName(Scanner 2)", w.SetUserName("Scanner 2"));
                        string name;
                        Print("GetUserName(out name)", w.GetUserName(out name));
                        Print("name", name);
                        w.SetCount(3);
                        Print("SetCount(3)");
                        Print("HideScanDlg()", w.HideScanDlg());
                        w.TemplatesNotSupported("1033");
                        Print("TemplatesNotSupported(1033)");
                        Print("PluginAlreadyRunning(1031)", w.PluginAlreadyRunning("1031"));
                        // an LCID without a language keeps the one before
                        Print("PluginAlreadyRunning(9999)", w.PluginAlreadyRunning("9999"));
                        // The device is opened by the update, which the user cancels.
                        Print("StartSoftwareUpdate()", w.StartSoftwareUpdate());
                        PrintDevice(w);
                        Print("State()", w.State());
                        break;
                    case "rescue":
                        // A scan, while an image of an earlier scan waits on the scanner.
                        for (int i = 0; i < Patient.Length; i++)
                        {
                            w.SetPatientData(i, Patient[i]);
                            Print("SetPatientData(" + i + ", '" + Patient[i] + "')");
                        }
                        started = w.StartScan();
                        Print("StartScan()", started);
                        break;
                    default:
                        return false;
                }
            }
            finally
            {
                user.Dispose();
            }
            return true;
        }

        /// <summary> Runs a call that may open a message box, with the user answering it. </summary>
        private T WithUser<T>(Func<T> call)
        {
            var user = new Timer { Interval = PollInterval };
            user.Tick += (sender, e) => PlayOthers();
            user.Enabled = AutoUser;
            try
            {
                return call();
            }
            finally
            {
                user.Dispose();
            }
        }

        private void PrintDevice(dynamic w)
        {
            Print("GetFpgaVersion()", w.GetFpgaVersion());
            Print("GetMainFirmware()", w.GetMainFirmware());
            Print("GetHardwareInfo()", w.GetHardwareInfo());
            Print("GetScanCounter()", w.GetScanCounter());
            Print("GetSerialNumber()", w.GetSerialNumber());
        }

        /// <summary> Whether the user has answered a message box whose text contains the given text. </summary>
        public bool Answered(string text)
        {
            lock (Messages)
            {
                return Messages.Exists(m => m.Contains(text));
            }
        }

        private void PlayOthers()
        {
            foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
            {
                if (form.Visible)
                {
                    PlayOther(form);
                }
            }
        }

        /// <summary>
        /// The user in the configuration dialog (presses the job's workflow button, then OK when
        /// told), in a message box (reads it and presses OK), in the firmware file dialog (picks
        /// FirmwareFile, or cancels).
        /// </summary>
        private void PlayOther(Form form)
        {
            switch (form.GetType().Name)
            {
                case "ConfigurationDialog":
                    string workflow = Job == "erase" ? "buttonErasePlate" : Job == "clean" ? "buttonCleanTray" : Job == "panel" ? "buttonProperties" : null;
                    if (workflow != null && !_workflowClicked)
                    {
                        _workflowClicked = true;
                        ((Button)Field(form, workflow)).PerformClick();
                    }
                    else if (ConfigurationOk && ((Button)Field(form, "buttonOk")).Enabled)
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
                        Print("message box", text);
                        // The box may belong to the plug-in's worker thread.
                        form.BeginInvoke((Action)(() => form.Close()));
                    }
                    break;
                case "DialogForm":
                    if (Job == "update" || Job == "queries")
                    {
                        // The user takes a moment to pick the file.
                        if (_fileDialogSeen == DateTime.MaxValue)
                        {
                            _fileDialogSeen = DateTime.Now;
                        }
                        else if ((DateTime.Now - _fileDialogSeen).TotalMilliseconds > 2000)
                        {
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
                    }
                    break;
            }
        }
    }
}
