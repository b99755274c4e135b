namespace Host
{
    /// <summary>
    /// The host's other jobs: configuration (config, and its erase, clean and panel workflows),
    /// update, const, test and queries.
    /// </summary>
    public partial class HostJob
    {
        /// <summary> test: the bitmap shown on the scanner. </summary>
        public string TestBitmap;

        /// <summary> Runs the job's own calls; false for a job that is not one of these. </summary>
        private bool RunOther(dynamic w, out bool started)
        {
            started = true;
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
                default:
                    return false;
            }
            return true;
        }

        private void PrintDevice(dynamic w)
        {
            Print("GetFpgaVersion()", w.GetFpgaVersion());
            Print("GetMainFirmware()", w.GetMainFirmware());
            Print("GetHardwareInfo()", w.GetHardwareInfo());
            Print("GetScanCounter()", w.GetScanCounter());
            Print("GetSerialNumber()", w.GetSerialNumber());
        }
    }
}
