/*
 * Drives the scanner through this part of CDentalScannerController. It sets the UI culture from a
 * host language code, starts the scan, erase, constancy-check and property workflows, picks the
 * first screen for each workflow, and updates firmware from a file the user chooses. After a scan,
 * GetImage compares the patient bytes stored on the device with the bytes built from _Patient. It
 * then has RetrieveAndBackupImage fetch and back up the raw image, runs FilterImage, and either
 * hands the result to the scan dialog or files it under LostImage. Scan, ScanConstCheck and Erase
 * all clear _ImageRequested before starting the device, UpdateInfo and timerReady_Tick serialize
 * on thisLock, and _scanCount is shared by file naming, demo plate choice and the scan message.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obroria.Api.DentalScanner741;
using DentalScannerWrapper.Resources;
using System.Windows.Forms;
using System.Timers;


#endregion

namespace DentalScannerWrapper
{
    /// <summary>
    /// Logic for CDentalScannerController control.
    /// </summary>
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        #region Methods

        public void CreateSimulation()
        {
            _UseSimulator = true;
        }

        /// <summary>
        /// Shows the "templates not supported" warning in the host's language. The culture is set
        /// on the calling thread before the resource strings are read, so the message box text uses
        /// that language.
        /// </summary>
        public void TemplatesNotSupported(string languageCode)
        {
            // languageCode is a numeric LCID in text form, so Convert.ToInt32 throws
            // FormatException if the text is not a number.
            Int32 LCId = Convert.ToInt32(languageCode);
            string LanguageString = "";
            // When the lookup fails, LanguageAbbr keeps whatever value it held before. The thread
            // culture is then built from that older value.
            if (TranslateLCId.TranslateLCIdToCountryAbbr(LCId, ref LanguageString))
            {
                // Only the part before the first dash is kept, so a result such as "de-DE" becomes
                // "de".
                LanguageAbbr = LanguageString.Split('-')[0];
            }

            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(LanguageAbbr);

            MessageBox.Show(StringResource.TEMPLATES_NOT_SUPPORTED,
                StringResource.SERIES, MessageBoxButtons.OK, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        /// Returns the localized busy message for a second start of the plugin. It uses the same
        /// LCID-to-culture steps as TemplatesNotSupported, so StringResource.MSG_BUSY resolves in
        /// the host's language.
        /// </summary>
        public string PluginAlreadyRunning(string languageCode)
        {
            _log.Debug("PluginAlreadyRunning(" + languageCode + ")");

            Int32 LCId = Convert.ToInt32(languageCode);
            string LanguageString = "";
            if (TranslateLCId.TranslateLCIdToCountryAbbr(LCId, ref LanguageString))
            {
                LanguageAbbr = LanguageString.Split('-')[0];
            }
            _log.Debug("LanguageAbbr = " + LanguageAbbr);

            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(LanguageAbbr);

            string retVal = "XIOS Scan: " + StringResource.MSG_BUSY;
            _log.Debug("return: " + retVal);
            return retVal;
        }

        /// <summary>
        /// Update the firmware using a firmware file selected from a open file dialog
        /// </summary>
        public bool SoftwareUpdate()
        {
            _log.Info("IDentalScannerWrapper->StartSoftwareUpdate() called");
            OpenFileDialog dlg = new OpenFileDialog();
            // The dialog opens in the same base directory that FilterImage uses to find the filter
            // XML files.
            dlg.InitialDirectory = SidexisPath;
            dlg.Filter = "Firmware files (*.bin)|*.bin";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;
            dlg.AddExtension = true;
            dlg.AutoUpgradeEnabled = true;
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.DereferenceLinks = true;
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.Title = StringResource.SERVICE_FW_UPDATE_DLG;
            dlg.ValidateNames = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    if (dlg.FileName.Length > 0)
                    {
                        _log.Debug("_Device.SoftwareUpdate(" + dlg.FileName.ToString() + ")");
                        // This modal box blocks until the user confirms it, so the firmware
                        // transfer starts only after acknowledgement.
                        MessageBox.Show(StringResource.SERVICE_FW_UPDATE,
                            StringResource.STATUS, MessageBoxButtons.OK, MessageBoxIcon.Hand, 
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        try
                        {
                            _log.Debug("_Device.UpdateFirmware( " + dlg.FileName + " )");
                            _Device.UpdateFirmware(dlg.FileName);
                            return true;
                        }
                        catch (Exception e)
                        {
                            // Firmware errors are only logged here. The outer catch, which shows a
                            // message box, handles exceptions from the file and dialog steps
                            // instead.
                            _log.Error("IException in _Device.UpdateFirmware(  " + dlg.FileName + " ) : " + e.Message);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not read file from disk. Original error: " + ex.Message,
                        StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            return false;
        }


        /// <summary>
        /// Event handler that starts the properties workflow. While the tray-cleaning screen is
        /// active it does nothing except set the ready flag. Every path that does not go on into
        /// the workflow, including an exception, leaves DotNetPluginReady set to true.
        /// </summary>
        public void StartPropetyWorkflow(Object sender, EventArgs e)
        {
            _log.Info("StartPropetyWorkflow() called");
            try
            {
                if (ScreenState.CleanTray != _ScreenState)
                {
                    // The workflow is recorded before the connection check, so the Start() path
                    // also sees Workflow.Properies when it reaches GetInitialScreenState.
                    _Workflow = Workflow.Properies;
                    if (_Device != null
                        && _Device.IsConnected)
                    {
                        _log.Debug("_Device.RetractSlider()");
                        // When the device is already connected, the slider is retracted and the
                        // Properties screen is shown directly, without going through Start().
                        _Device.RetractSlider();
                        ProcessScreenState(ScreenState.Properties);
                    }
                    else
                    {
                        Start();
                    }
                }
                else
                {
                    DotNetPluginReady = true;
                }
            }
            catch (Exception ex)
            {
                DotNetPluginReady = true;
                _log.Fatal("Exception in StartPropetyWorkflow: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the current _Workflow to the screen to show first. A workflow that is not listed
        /// keeps the current _ScreenState. A workflow whose required dialog is null falls back to
        /// ScreenState.Open and logs an error.
        /// </summary>
        private ScreenState GetInitialScreenState()
        {
            _log.Debug("GetInitialScreenState called in workflow " + _Workflow.ToString());
            ScreenState retVal = _ScreenState;
            switch (_Workflow)
            {
                case Workflow.None:
                    retVal = ScreenState.Open;
                    break;
                case Workflow.Scan:
                    // The Scan workflow also prepares the device, by downloading the patient data
                    // screens and reading the scan counter, before it reports the Start screen.
                    CreateAndDownloadPatientDataScreens();
                    GetScanCounter();
                    retVal = ScreenState.Start;
                    break;
                case Workflow.Service:
                    retVal = ScreenState.Service;
                    if (_ServiceDialog != null)
                    {
                        KeybordOn(false);
                        // The IP settings are applied only the first time, while AdminType is
                        // still None. Switching it to GetScannerIp stops a later call from asking
                        // the dialog again.
                        if (_ServiceDialog.AdminType == ServiceDialog.adminType.None)
                        {
                            _ServiceDialog.AdminType = ServiceDialog.adminType.GetScannerIp;
                            // GetResult fills _persistence from the dialog. Only a true result
                            // leads on to changing the device address.
                            if (_ServiceDialog.GetResult(ref _persistence))
                            {
                                _log.Debug("_Device.ChangeDeviceIpAddress(" + IPAddress.Parse(GetIpAddress())
                                    + ", " + IPAddress.Parse(GetIpGateway()) + ", " + IPAddress.Parse(GetSubnetMask())
                                    + ", " + Convert.ToInt32(GetPort()).ToString() + ")");
                                // IPAddress.Parse throws FormatException on a malformed address
                                // and Convert.ToInt32 throws on a non-numeric port. Either
                                // exception leaves this method before the ready flag is set. The
                                // argument order passed here is address, subnet mask, gateway,
                                // port.
                                _Device.ChangeDeviceIpAddress(IPAddress.Parse(GetIpAddress()), IPAddress.Parse(GetSubnetMask()),
                                    IPAddress.Parse(GetIpGateway()), Convert.ToInt32(GetPort()));

                                DotNetPluginReady = true;
                            }
                        }
                    }
                    else
                    {
                        _log.Error(
                            "Got Obroria.Api.DentalScanner741.ScannerState.Locked in Workflow Service. but _ServiceDialog == null!");
                        retVal = ScreenState.Open;
                    }
                    break;
                case Workflow.Properies:
                    if (_ConfigurationDialog != null)
                    {
                        retVal = ScreenState.Properties;
                    }
                    else
                    {
                        _log.Error("Got Obroria.Api.DentalScanner741.ScannerState.Locked in Workflow Properies. but _ConfigurationDialog == null!");
                        retVal = ScreenState.Open;
                    }
                    break;
                case Workflow.Erase:
                    // The erase-error screens are downloaded even when _ConfigurationDialog is
                    // null and the method falls back to Open.
                    CreateAndDownloadEraseFoileErrorScreens();
                    if (_ConfigurationDialog != null)
                    {
                        retVal = ScreenState.StartErase;
                    }
                    else
                    {
                        _log.Error("Got Obroria.Api.DentalScanner741.ScannerState.Locked in Workflow Erase. but _ConfigurationDialog == null!");
                        retVal = ScreenState.Open;
                    }
                    break;
                case Workflow.Clean:
                    if (_ConfigurationDialog != null)
                    {
                        retVal = ScreenState.StartClean;
                    }
                    else
                    {
                        _log.Error("Got Obroria.Api.DentalScanner741.ScannerState.Locked in Workflow Clean. but _ConfigurationDialog == null!");
                        retVal = ScreenState.Open;
                    }
                    break;
                case Workflow.ConstCheck:
                    retVal = ScreenState.ConstCheckStart;
                    break;
                case Workflow.Test:
                    retVal = ScreenState.Test;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Reads the raw scan from RawScans\filename and writes the filtered image to
        /// Scans\filename, both under CentralPluginDirectory. It returns the output path after
        /// Filter runs, even when Filter reports an error code. It returns an empty string when
        /// either directory is missing or the path is rejected.
        /// </summary>
        private string FilterImage(string filename)
        {
            _log.Debug("FilterImage(" + filename + ")");
            if (PluginStatusChanged != null)
            {
                PluginStatusChanged(
                    StringResource.FILTERING);
            }

            // This label only appears in the path shown by the catch blocks if building the real
            // path throws before absInName is reassigned.
            const string defaultPath = "Input file: ";

            string absInName = defaultPath + filename;
            try
            {
                absInName = CentralPluginDirectory + @"RawScans\" + filename;
                // GetDirectoryName on "...\RawScans\name" gives the RawScans folder, so this
                // checks that folder and not the file itself.
                if (Directory.Exists(Path.GetDirectoryName(absInName)) == false)
                {
                    // The temp-path name is only shown in the message. No file is written there,
                    // and the method goes on to return an empty string.
                    absInName = Path.GetTempPath() + filename;
                    MessageBox.Show(@"Path do not exist: " + absInName,
                        StringResource.FILTER_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    string tmp = absInName;
                    absInName = CentralPluginDirectory + @"Scans\";
                    // absInName ends with a backslash here, so GetDirectoryName returns the Scans
                    // folder itself.
                    if (Directory.Exists(Path.GetDirectoryName(absInName)) == false)
                    {
                        absInName = Path.GetTempPath() + filename;
                        MessageBox.Show(@"Path do not exist: " + absInName,
                            StringResource.FILTER_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                    else
                    {
                        string absOutName = absInName + filename;
                        const string A = @"Omega\Omega_XIOSScan_A.xml",
                            Neutral = @"Omega\Omega_XIOSScan_neutral.xml",
                            B = @"Omega\Omega_XIOSScan_B.xml";
                        // Filter A is the default. The setting "Neutral" selects the neutral file
                        // and "Duae" selects B, so any other value, null included, uses A.
                        string xmlFilterChar = SidexisPath + A;
                        if ("Neutral" == _persistence.Filter)
                        {
                            xmlFilterChar = SidexisPath + Neutral;
                        }
                        else
                        {
                            if ("Duae" == _persistence.Filter)
                            {
                                xmlFilterChar = SidexisPath + B;
                            }
                        }

                        // A return value of 0 means success. Any other code is reported with an
                        // "E" prefix, so a result of 3 shows as "E3".
                        int retVal = Filter(tmp, absOutName, xmlFilterChar);
                        if (retVal == 0)
                        {
                            if (PluginStatusChanged != null)
                            {
                                PluginStatusChanged(
                                    StringResource.FILTER_SUCCESS);
                            }
                        }
                        else
                        {
                            if (PluginStatusChanged != null)
                            {
                                PluginStatusChanged(
                                    StringResource.FILTER_ERROR + " E" + retVal.ToString());
                            }
                            _log.Error(StringResource.FILTER_ERROR + " E" + retVal.ToString());
                        }

                        return absOutName;
                    }
                }
            }
            catch (ArgumentException)
            {
                MessageBox.Show(@"Invalid pathname. Image saved to " + absInName,
                    StringResource.FILTER_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            catch (PathTooLongException)
            {
                MessageBox.Show(@"Pathname too long. Image saved to " + absInName,
                    StringResource.FILTER_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            return "";
        }

        /// <summary>
        /// Fetches the device image into path, or overwrites it with a demo plate in demo mode, and
        /// copies it and any raw companion into ScanBackupPath. It returns two names relative to
        /// ScanBackupPath: index 0 is the plain backup and index 1 is the filtered backup, which is
        /// copied later by GetImage. Both are empty strings when the backup folder does not exist
        /// and cannot be created.
        /// </summary>
        public string[] RetrieveAndBackupImage(string path, DateTime now)
        {
            if (PluginStatusChanged != null)
            {
                PluginStatusChanged(
                    StringResource.PLUGIN_TRANSFER_IMAGE);
            }

            _log.Info("_Device.GetImage( " + path + " )");
            // The device writes the image first, so in demo mode the demo file replaces what the
            // scanner delivered rather than the other way round.
            _Device.GetImage(path);

            if (_persistence.DemoMode)
            {
                string sourcePath = CentralPluginDirectory + @"DemoPlates\";
                if (Directory.Exists(sourcePath))
                {
                    var files = Directory.EnumerateFiles(sourcePath, "*.tif");
                    int count = files.Count();
                    if (count > 0)
                    {
                        // Demo plates rotate with the scan counter. With 5 scans done and 3 .tif
                        // files, index 5 % 3 = 2 is used, in the order EnumerateFiles returns
                        // them.
                        int i = _scanCount % count;
                        string file = files.ElementAt(i);
                        _log.Warn("Copy demo scan file " + file + " to scanner delivered file " + path);
                        File.Copy(file, path, true);
                    }
                    else
                    {
                        MessageBox.Show(StringResource.DEMO_NO_PLATES_IN_PATH,
                            StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
                else
                {
                    MessageBox.Show(StringResource.DEMO_NO_PLATE_PATH,
                        StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

            try
            {
                // A failure to create the folder is only logged. The Directory.Exists check below
                // then skips all backups.
                if (!Directory.Exists(_persistence.ScanBackupPath))
                {
                    _log.Error("Backup path: " + _persistence.ScanBackupPath + " does not exist! Trying to create it.");
                    Directory.CreateDirectory(_persistence.ScanBackupPath);
                }
            }
            catch (Exception e)
            {
                _log.Fatal("Backup path: " + _persistence.ScanBackupPath + " does not exist and could not create it: " + e.Message);
            }

            string absBackupName = "";
            string absFilteredBackupName = "";
            string absRawBackupName = "";
            if (Directory.Exists(_persistence.ScanBackupPath))
            {
                // Backup names start with _Patient[3] followed by the scan time, as in
                // "{_Patient[3]}_yyyy-MM-dd_HH.mm.ss.tif". The filtered name inserts the filter
                // setting and the raw name adds "_raw".
                string patientId = _Patient[3];
                const string tifExt = ".tif";
                absBackupName = ToValidFileName(string.Format("{0}_{1:yyyy-MM-dd_HH.mm.ss}" + tifExt, patientId, now));
                absFilteredBackupName = string.Format("{0}_{1:yyyy-MM-dd_HH.mm.ss}_{2}" + tifExt, patientId, now, _persistence.Filter);
                absRawBackupName = ToValidFileName(string.Format("{0}_{1:yyyy-MM-dd_HH.mm.ss}_raw" + tifExt, patientId, now));
                int i = 0;
                // While the plain backup name already exists, a counter in parentheses is added to
                // all three names. This prevents File.Copy below, which does not overwrite, from
                // throwing for the plain file.
                while (System.IO.File.Exists(_persistence.ScanBackupPath + absBackupName))
                {
                    absBackupName = ToValidFileName(string.Format("{0}_{1:yyyy-MM-dd_HH.mm.ss}({2})" + tifExt,
                                                                    patientId, now, (++i).ToString()));
                    absFilteredBackupName = string.Format("{0}_{1:yyyy-MM-dd_HH.mm.ss}_{3}({2})" + tifExt,
                                                                    patientId, now, i.ToString(), _persistence.Filter);
                    absRawBackupName = ToValidFileName(string.Format("{0}_{1:yyyy-MM-dd_HH.mm.ss}({2})_raw" + tifExt,
                                                                    patientId, now, i.ToString()));

                }
                // Invalid characters, including any that came from patient data or the filter
                // setting, become underscores. These are bare names, so no path separators are
                // lost.
                ValidateFilename(ref absBackupName);
                ValidateFilename(ref absFilteredBackupName);
                ValidateFilename(ref absRawBackupName);


                System.IO.File.Copy(path, _persistence.ScanBackupPath + absBackupName);
                _log.Debug("Backup: " + _persistence.ScanBackupPath + absBackupName);
                // The raw companion is expected next to path with "_raw" before the extension. If
                // it is absent, only the plain backup is made.
                string absInFilesRawBackupPath = path.Replace(".tif", "_raw.tif");
                if (System.IO.File.Exists(absInFilesRawBackupPath))
                {
                    System.IO.File.Copy(absInFilesRawBackupPath, _persistence.ScanBackupPath + absRawBackupName);
                    _log.Debug("Backup: " + _persistence.ScanBackupPath + absRawBackupName);
                }
            }
            return new string[] { absBackupName, absFilteredBackupName };
        }

        /// <summary>
        /// Replaces every character that is invalid in a path or a file name with '_'. A backslash
        /// counts as an invalid file-name character, so this must only be given bare file names,
        /// never full paths.
        /// </summary>
        private void ValidateFilename(ref string path)
        {
            foreach (char c in System.IO.Path.GetInvalidPathChars())
            {

                path = path.Replace(c, '_');
            }
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                path = path.Replace(c, '_');
            }

        }

        /// <summary>
        /// Handles a finished scan. It checks whether the plate belongs to the registered patient,
        /// fetches, backs up and filters the image, and then either adds it to the scan dialog or
        /// stores it in LostImage. Every outcome, including exceptions, clears _InImageTransfer in
        /// the finally block.
        /// </summary>
        private void GetImage()
        {
            try
            {
                _log.Debug("GetImage()");

                byte[] MessagePatientData = PatientDataArray();
                bool bMatch = false;
                _log.Debug("devicePatientData = _Device.PatientData");
                byte[] devicePatientData = _Device.PatientData;
                if (MessagePatientData != null)
                {
                    int bLen = MessagePatientData.Count();
                    // A match requires the byte arrays from PatientDataArray and from the device
                    // to be identical in both length and content.
                    if (bLen == devicePatientData.Count() && MessagePatientData.SequenceEqual(devicePatientData))
                        bMatch = true;
                }
                string PatientString = "";
                try
                {
                    List<string> lStr = GetStringFromByteArray(devicePatientData);
                    // Only the first three fields are shown, as two name lines and a "Geb.:" line.
                    // Shorter data leaves PatientString empty.
                    if (lStr.Count >= 3)
                        PatientString = lStr[0] + "\n" + lStr[1] + "\nGeb.: " + lStr[2];
                }
                catch (Exception ex)
                {
                    _log.Error("Exception in GetImage(): " + ex.ToString());
                }

                // On a mismatch the plate is unloaded and the user is warned, but the image is
                // still fetched below, so it ends up in the LostImage folder.
                if (bMatch == false)
                {
                    _log.Error("Patient data do not fit the registered patient data. Got patient data: " + PatientString);
                    string sMsg = StringResource.SCANNER_WRONG_PATIENT_SCAN + " " + PatientString;
                    _log.Debug("_Device.RetractSlider();");
                    _Device.UnloadImagePlate();
                    MessageBox.Show(sMsg, StringResource.DisplayMemoryPage_18,
                        MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    _log.Debug("Got scan of patient " + PatientString);
                }
                // Create a file name for the file you want to create. 

                string absOutFileName = "none";
                string absOutFileNameRaw = "none";
                // Working file names combine the machine name with the current _scanCount, for
                // example "{MachineName}_scan_#7.tif" and "..._scan_#7_Raw.tif". The counter is
                // only incremented after the backup and filter steps.
                string xmlOutFilename = string.Format("{0}_scan_#{1}" + @".tif", System.Environment.MachineName, CDentalScannerController._scanCount);
                string xmlOutFilenamebRaw = string.Format("{0}_scan_#{1}_Raw" + @".tif", System.Environment.MachineName, CDentalScannerController._scanCount);
                try
                {
                    absOutFileName = CentralPluginDirectory + @"RawScans\" + xmlOutFilename;
                    absOutFileNameRaw = CentralPluginDirectory + @"RawScans\" + xmlOutFilenamebRaw;
                    // When RawScans is missing, both names move to the temp folder, so the device
                    // writes the image there. FilterImage still looks for the file in RawScans.
                    if (Directory.Exists(Path.GetDirectoryName(absOutFileName)) == false)
                    {
                        absOutFileName = Path.GetTempPath() + xmlOutFilename;
                        absOutFileNameRaw = Path.GetTempPath() + xmlOutFilenamebRaw;
                        MessageBox.Show(@"Path do not exist. Image will be saved to " + absOutFileName,
                            StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
                catch (ArgumentException)
                {
                    MessageBox.Show(@"Invalid pathname. Image will be saved to " + absOutFileName,
                        StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                catch (PathTooLongException)
                {
                    MessageBox.Show(@"Pathname too long. Image will be saved to " + absOutFileName,
                        StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                // A single timestamp is passed on, so the backup names and the LostImage names
                // below share the same time.
                DateTime now = System.DateTime.Now;
                var result = RetrieveAndBackupImage(absOutFileName, now);
                string absBackupFilteredName = result[1];

                string absOutFilenameFiltered = FilterImage(xmlOutFilename);

                // An empty filtered name means RetrieveAndBackupImage made no backup, so the
                // filtered copy is skipped as well.
                if (absBackupFilteredName != "")
                {
                    File.Copy(absOutFilenameFiltered, _persistence.ScanBackupPath + absBackupFilteredName);
                    _log.Debug("Filtered backup: " + _persistence.ScanBackupPath + absBackupFilteredName);
                }

                // _scanCount is incremented here, after every file name for this scan has been
                // built, so the next scan gets a new number.
                string message = "ScanNo: " + (++_scanCount);
                if (bMatch && _ScanDialog != null)
                {
                    // The scan dialog receives the bare file name rather than the full path.
                    _ScanDialog.AddImage(xmlOutFilename);
                }
                else
                {
                    const string tifExt = ".tif";
                    // Lost images are named only by time, without patient fields, in the LostImage
                    // subfolder of ScanBackupPath. File.Copy throws if a file with the same name
                    // already exists there.
                    string outFilenamePath = string.Format("{0:yyyy-MM-dd_HH.mm.ss}", now) + tifExt;
                    string outFilenameRawPath = string.Format("{0:yyyy-MM-dd_HH.mm.ss}_raw", now) + tifExt;
                    string outFilterFilenamePath = string.Format("{0:yyyy-MM-dd_HH.mm.ss}_Filter", now) + tifExt;
                    UTF8Encoding temp = new UTF8Encoding();
                    List<string> strList = GetStringFromByteArray(devicePatientData);
                    string absBackupPath = _persistence.ScanBackupPath + @"LostImage\";
                    string absOutFilename = absBackupPath + outFilenamePath;
                    string absOutFilenameRaw = absBackupPath + outFilenameRawPath;

                    Directory.CreateDirectory(absBackupPath);
                    File.Copy(absOutFileName, absOutFilename);
                    File.Copy(absOutFileNameRaw, absOutFilenameRaw);
                    File.Copy(absOutFilenameFiltered, absBackupPath + outFilterFilenamePath);

                    _log.Debug("foundInfo = _Device.AllStoredData");
                    byte[] foundInfo = _Device.AllStoredData;
                    // Every zero byte in the stored device data is replaced by a space before it
                    // is written to a .txt file next to the lost image.
                    for (int i = 0; i < foundInfo.Length; i++)
                    {
                        if (foundInfo[i] == 0x00)
                            foundInfo[i] = 0x20;
                    }
                    File.WriteAllBytes(absOutFilename.Replace(".tif", ".txt"), foundInfo);
                    message = "Image of not registered patient saved to " + absOutFilename;
                    _log.Warn(message);
                    String sMsg = StringResource.MSG_LOST_IMAGE_FOUND + "\n" + absOutFilename;
                    MessageBox.Show(sMsg, StringResource.MSG_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            catch (Obroria.Api.DentalScanner741.Exceptions.CommunicationTimeoutException cte)
            {
                MessageBox.Show("Timeout during image transfer",
                    StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                _log.Error(cte.ToString());
            }
            catch (Obroria.Api.DentalScanner741.Exceptions.InvalidImageException iie)
            {
                MessageBox.Show("Image Invalid (may be caused by multiple image request)",
                    StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                _log.Error(iie.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Image Invalid: " + ex.Message,
                    StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                _log.Error(ex.ToString());
            }
            finally
            {
                _InImageTransfer = false;
            }
        }

        /// <summary>
        /// Serializes _Patient as UTF-8 fields, each followed by a zero byte, and writes a null
        /// field as a single zero. For example, {"Ab", null, "C"} gives 41 62 00 00 43 00, six
        /// bytes. The first loop only measures the length.
        /// </summary>
        private byte[] PatientDataArray()
        {
            var x = new UTF8Encoding();
            int arrayLength = 0;
            foreach (string s in _Patient)
                if (s != null)
                    arrayLength += x.GetBytes(s).Length + 1;
                else
                    arrayLength += 1;

            byte[] array = new byte[arrayLength];
            {
                int offset = 0;
                foreach (string s in _Patient)
                {
                    if (s != null)
                    {
                        byte[] temp = x.GetBytes(s);
                        Buffer.BlockCopy(temp, 0, array, offset, temp.Length);
                        array[offset + temp.Length] = 0;
                        offset += temp.Length + 1;
                    }
                    else
                        array[offset++] = 0;
                }
            }
            return array;
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and splits at every zero byte. Because each field ends with a
        /// zero, the last entry is empty: the bytes 41 62 00 00 43 00 give "Ab", "", "C", "".
        /// </summary>
        public static List<string> GetStringFromByteArray(byte[] array)
        {
            UTF8Encoding x = new UTF8Encoding();
            List<string> stringList = new List<string>();
            string strData = x.GetString(array);
            string[] fields = strData.Split((char)0);
            _log.Debug("GetStringFromByteArray(): strData = " + strData);
            foreach (string entry in fields)
            {
                _log.Debug("GetStringFromByteArray(): stringList.Add( " + entry + " )");
                stringList.Add(entry);
            }
            return stringList;
        }

        /// <summary>
        /// Starts a device run without sending any patient data. It resets _ImageRequested first,
        /// as Scan and ScanConstCheck do.
        /// </summary>
        private void Erase()
        {
            _log.Debug("_Device.ImagePlateType = " + _Device.ImagePlateType);
            _log.Debug("_Device.Scan()");
            _ImageRequested = false;
            _Device.Scan();
        }

        private void Scan()
        {
            if (_Device.IsConnected)
            {
                // The current foil size is stored in _persistence before the scan starts.
                _persistence.CurrentFoilSize = _FoilSize.ToString();
                List<string> strList;

                byte[] messagePatientData = PatientDataArray();
                strList = GetStringFromByteArray(messagePatientData);
                // This log line reads entries 0 to 2, so _Patient must produce at least three list
                // entries. Otherwise it throws ArgumentOutOfRangeException.
                _log.Debug("Set patient data: " + strList[0] + " " + strList[1] + " geb.: " + strList[2]);

                _log.Debug("_Device.ClearPatientData()");
                // The old patient data is cleared before the new bytes are written. These bytes
                // are what GetImage later compares against _Patient.
                _Device.ClearPatientData();
                _log.Debug("_Device.PatientData = patientDataArray");
                _Device.PatientData = messagePatientData;

                _log.Debug("_Device.ImagePlateType = " + _Device.ImagePlateType);
                _log.Debug("_Device.Scan()");
                _ImageRequested = false;
                _Device.Scan();
            }
            else
            {
                // When the device is not connected, no scan starts and only the ready flag is set.
                _log.Debug("In Scan(): Device is not connected");
                DotNetPluginReady = true;
            }

        }

        /// <summary>
        /// Runs a constancy-check scan by writing the UTF-8 text "ConstCheck" as the patient data,
        /// with no terminating zero. Otherwise it follows the same clear, set and start order as
        /// Scan.
        /// </summary>
        private void ScanConstCheck()
        {
            if (_Device.IsConnected)
            {
                UTF8Encoding x = new UTF8Encoding();

                byte[] messagePatientData = PatientDataArray();

                _log.Debug("_Device.ClearPatientData()");
                _Device.ClearPatientData();
                _log.Debug("_Device.PatientData = ConstCheck");
                _Device.PatientData = x.GetBytes("ConstCheck");

                _log.Debug("_Device.ImagePlateType = " + _Device.ImagePlateType);
                _log.Debug("_Device.Scan()");
                _ImageRequested = false;
                _Device.Scan();
            }
            else
            {
                _log.Debug("In Scan(): Device is not connected");
                DotNetPluginReady = true;
            }

        }
        /// <summary>
        /// Event handler that moves UpdateInfo onto a Task, so the raising thread does not wait for
        /// device communication or for thisLock.
        /// </summary>
        private void UpdateInfo(Object sender, EventArgs eventArgs)
        {
            _log.Debug("UpdateInfo(object sender, EventArgs eventArgs)");

            Task taskUpdate = new Task(() =>
            { UpdateInfo(); });
            _log.Debug("Start Task UpdateInfo() with task ID "
                + taskUpdate.Id.ToString());
            taskUpdate.Start();
        }

        /// <summary>
        /// Runs under thisLock, the same lock timerReady_Tick uses, so a device query and a
        /// countdown tick never run at the same time. It reads ImagePlateType only to log it, and
        /// shows the three listed exception types in a message box.
        /// </summary>
        private void UpdateInfo()
        {
            lock (thisLock)
            {
                if (_Device != null)
                {
                    try
                    {
                        _log.Debug("UpdateInfo: _Device.ImagePlateType = " + _Device.ImagePlateType);
                    }
                    catch (NullReferenceException e)
                    {
                        MessageBox.Show(e.Message,
                            StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                    catch (Obroria.Api.DentalScanner741.Exceptions.CommunicationTimeoutException e)
                    {
                        MessageBox.Show(e.Message,
                            StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                    catch (Obroria.Api.DentalScanner741.Exceptions.AcknowledgeException e)
                    {
                        MessageBox.Show(e.Message,
                            StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    }
                }
                else
                {
                    _log.Error("UpdateInfo() _Device == null");
                }
            }
        }

        /// <summary>
        /// System.Timers callback, which runs on a thread-pool thread. It acts only while the Ready
        /// screen is shown. Each tick lowers ReadyCountdown and shows the matching countdown
        /// screen. When the count reaches zero it stops the timer, loads the Open screen and sets
        /// the ready flag.
        /// </summary>
        void timerReady_Tick(object sender, ElapsedEventArgs e)
        {
            lock (thisLock)
            {
                if (ScreenState.Ready == _ScreenState)
                {
                    if (ReadyCountdown > 0)
                    {
                        ReadyCountdown--;

                        // Countdown screens follow the normal screens. With _NoOfScreens = 10 and
                        // ReadyCountdown going from 3 to 2, screen 12 is shown.
                        int idx = _NoOfScreens + ReadyCountdown;
                        DisplayScrollbarWithCountDown(idx);
                    }
                    else
                    {
                        _timerReady.Stop();
                        LoadImageBody(_ScreenOffsetOpen);
                        _log.Debug("Countdown ready, _timerReady.Stop(), DotNetPluginReady = true; ");
                        if (ScannerStatusChanged != null)
                        {
                            ScannerStatusChanged(StringResource.SCREEN_OPEN);
                        }
                        DotNetPluginReady = true;
                    }
                }
            }

        }

        #endregion Methods

    }
}
