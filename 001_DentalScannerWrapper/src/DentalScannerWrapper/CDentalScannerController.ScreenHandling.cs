/*
 * Lets a host program drive an image plate scanner through a fixed interface and renders the pages
 * shown on the scanner's 480×272 display. The interface methods start workflows (configuration
 * dialog, software update, constancy check, test), but only while `_Workflow` is `Workflow.None`.
 * They also read device details from `_Device.Info` and fall back to fixed strings when no device
 * is present. The screen-handling part works in stages: it lays out display sections, renders
 * localized pages from resources, and transfers the page bitmaps and their origin files to the
 * scanner's memory. It then composes head, body and foot images, caching each part by page number.
 * `DotNetPluginReady` is shared state: setting it stops the transfer loops, and a failed image
 * load sets it.
 */
using Obroria.Api.DentalScanner741;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DentalScannerWrapper.Resources;
using System.Security.Permissions;

using log4net;

namespace DentalScannerWrapper
{
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        #region IDentalScannerWrapper Implementation
        /// <summary>
        /// Runs the modal configuration dialog and, if the user presses OK, saves its result. It
        /// returns false when the user cancels or when another workflow is running. In both
        /// completed cases the scanner display goes back to the Open screen and `DotNetPluginReady`
        /// is set.
        /// </summary>
        public Boolean StartConfiguration()
        {
            _log.Info("IDentalScannerWrapper->StartConfiguration() called");
            Boolean success = true;

            if (Workflow.None == _Workflow)
            {
                // Persistence is read here only while `_InitRun` is false. Later calls reuse the
                // values already in `_persistence`, together with `_FoilSize`, which is parsed
                // from it.
                if (!_InitRun)
                {
                    _persistence.Read(true);
                    _FoilSize = System.Convert.ToInt32(_persistence.FoilSize);
                }

                // A new dialog is built on every call and works on `_persistence` passed by
                // reference. `GetResult` later copies the edited values back into that same
                // object.
                _ConfigurationDialog = new DentalScannerWrapper.Resources.ConfigurationDialog(ref _persistence);

                // The dialog can launch the property, erase-plate and clean-tray workflows through
                // these callbacks while it is open.
                _ConfigurationDialog.SetEventHandlerStartPropertyDialog(StartPropetyWorkflow);
                _ConfigurationDialog.SetEventHandlerStartErasePlateDialog(StartErasePlateWorkflow);
                _ConfigurationDialog.SetEventHandlerStartCleanTrayDialog(StartCleanTrayWorkflow);

                // Event Handlers
                _ConfigurationDialog.FormClosing += new System.Windows.Forms.FormClosingEventHandler(ConfigurationDialogClosing);
                // Subscribing the dialog to the status events lets scanner and plugin state
                // changes update it live while `ShowDialog` blocks.
                _ScannerStatusChangedEvent += _ConfigurationDialog.SetStatusScanner;
                _PluginStatusChangedEvent += _ConfigurationDialog.SetStatusPlugin;

                // `ShowDialog` blocks until the dialog closes. Only `DialogResult.OK` writes
                // settings. Any other result, including closing the window, leaves the stored
                // settings untouched and returns false.
                if (DialogResult.OK == _ConfigurationDialog.ShowDialog()) //wurde der OK Button gedrückt?
                {
                    _ConfigurationDialog.GetResult(ref _persistence);
                    _persistence.Write(false);
                    success = true;
                }
                else
                {
                    success = false;
                }

                // Reset in both the OK and cancel paths, so a later call to any `Start...` method
                // is not refused as busy.
                _Workflow = Workflow.None;
                _ConfigurationDialog = null;
                ProcessScreenState(ScreenState.Open);

                // Setting this flag makes `InitScanner`'s transfer loops stop, because they run
                // only while it is false.
                DotNetPluginReady = true;
            }
            else
            {
                // The busy warning uses `DefaultDesktopOnly` so the box appears on the active
                // desktop even without an owner window. The call still returns false.
                string message = DentalScannerWrapper.Resources.StringResource.MSG_BUSY;
                System.Windows.Forms.MessageBox.Show(message, DentalScannerWrapper.Resources.StringResource.MSG_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Connects through `Start()` and then runs `SoftwareUpdate()` only if that succeeded. The
        /// result is false if any step fails. When a workflow is already running it returns false
        /// without showing a message, unlike `StartConfiguration` and `StartConstCheck`.
        /// </summary>
        public Boolean StartSoftwareUpdate()
        {
            _log.Info("IDentalScannerWrapper->StartSoftwareUpdate() called");
            Boolean success = true;

            if (Workflow.None == _Workflow)
            {
                success = Start();
                if (success)
                {
                    success = SoftwareUpdate();
                    DotNetPluginReady = true;
                }
            }
            else
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Returns an empty string when no device object exists. Otherwise it returns the FPGA
        /// version text from the device info.
        /// </summary>
        public String GetFpgaVersion()
        {
            if (null == _Device)
                return "";

            return _Device.Info.FpgaVersion.ToString();
        }

        public String GetMainFirmware()
        {
            // Unlike the other getters, the fallback here is "Not available" rather than an empty
            // string, so callers must not treat an empty result as the only "no device" case.
            String version = _Device != null ? _Device.Info.MainFirmware.ToString() : "Not available";
            _log.Info("_Device.Info.MainFirmware.ToString() Firmware: " + version);
            return version;
        }

        public String GetHardwareInfo()
        {
            if (null == _Device)
                return "";

            return _Device.Info.HardwareInfo;
        }

        /// <summary>
        /// Returns the device's scan counter as decimal text. It returns "Unknown" when there is no
        /// device, when `Info` is null, or when reading the counter throws. The exception is logged
        /// as a warning and never propagates to the COM caller.
        /// </summary>
        public String GetScanCounter()
        {
            try
            {
                if (_Device != null)
                {
                    _log.Debug("_Device.Info");
                    IScannerInfo deviceInfo = _Device.Info;
                    if (deviceInfo != null)
                    {
                        // The counter is read once into a local, so the logged value and the
                        // returned value are the same reading.
                        int scancounter = deviceInfo.ScanCounter;
                        string strcounter = scancounter.ToString();
                        _log.Info("--> " + strcounter);
                        return strcounter;
                    }
                    else
                    {
                        _log.Error("_Device.Info == NULL");
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Exception in GetScanCounter: " + ex.Message);
            }
            return "Unknown";
        }

        /// <summary>
        /// Empty string when no device object exists. Otherwise the serial number text exactly as
        /// the device info reports it.
        /// </summary>
        public String GetSerialNumber()
        {
            if (null == _Device)
                return "";

            return _Device.Info.SerialNumber;
        }

        /// <summary>
        /// Marks the constancy-check workflow and then calls `Init()`. `Start()` runs only if
        /// `Init()` succeeded, and the return value reflects whichever step ran last. A busy
        /// scanner gets the same warning box as `StartConfiguration`.
        /// </summary>
        public Boolean StartConstCheck()
        {
            _log.Info("IDentalScannerWrapper->StartConstCheck() called");
            Boolean success = true;

            if (Workflow.None == _Workflow)
            {
                // The workflow is set before `Init()` runs, so `Init()` and `Start()` already see
                // `Workflow.ConstCheck`.
                _Workflow = Workflow.ConstCheck;
                ConstCheckImage = null;
                if (Init())
                    success = Start();
                else
                    success = false;
            }
            else
            {
                string message = DentalScannerWrapper.Resources.StringResource.MSG_BUSY;
                System.Windows.Forms.MessageBox.Show(message, DentalScannerWrapper.Resources.StringResource.MSG_WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                success = false;
            }

            return success;
        }
        /// <summary>
        /// Stores the bitmap path for the test and switches to the test workflow without checking
        /// whether another workflow is active. A connected device goes straight to the Test screen.
        /// Otherwise `Start()` is called and its result is ignored.
        /// </summary>
        public void StartTest(String path)
        {
            _log.Info("StartTest(" + path + ") called");
            _FileNameBitmap = path;
            _Workflow = Workflow.Test;

            if (null != _Device && _Device.IsConnected)
            {
                ProcessScreenState(ScreenState.Test);
            }
            else
            {
                Start();
            }
        }
        /// <summary>
        /// Maps a one-letter image type to a localized title and remembers the chosen type in
        /// `_ServiceImageType` for later use. The comparison is exact and case-sensitive, so "a",
        /// "c", null or any other value all fall to the service branch.
        /// </summary>
        public string GetServiceImageTitle(string imageType)
        {
            String title = "";

            _log.Debug("GetServiceImageTitle(" + imageType + ") called");
            if (imageType == "A")
            {
                _ServiceImageType = ServiceImageType.ACCEPTANCE;
                title = DentalScannerWrapper.Resources.StringResource.ACCEPTANCE_TEST;
            }
            else if (imageType == "C")
            {
                _ServiceImageType = ServiceImageType.CONSTANCY;
                // The constancy title carries the current date in long local format, separated by
                // two spaces, e.g. the constancy text followed by today's date in the system's
                // long date style.
                title = DentalScannerWrapper.Resources.StringResource.CONSTANCY_TEST + "  " + DateTime.Now.ToLongDateString();
            }
            else
            {
                _ServiceImageType = ServiceImageType.SERVICE;
                // The service title carries the current time instead of the date, in long local
                // time format, after two spaces.
                title = string.Format(DentalScannerWrapper.Resources.StringResource.SERVICE_EXPOSURE + "  " + DateTime.Now.ToLongTimeString());
            }
            _log.Debug("DentalScannerWrapper::GetServiceImageTitle returns " + title);
            return title;
        }

        /// <summary>
        /// Re-reads persistence on every call so the returned MAC address reflects the current
        /// stored settings, not a value cached at startup.
        /// </summary>
        public String GetMacAddress()
        {
            _log.Info("IDentalScannerWrapper->GetMacAddress() called");
            _persistence.Read(false);
            return _persistence.MacAddress;
        }
        #endregion

        #region Screen Handling
        /// <summary>
        /// Chooses the display font and computes the fixed layout rectangles of the 480×272 display
        /// from the frame widths and the head and foot heights. Those fields must already hold
        /// their values when this runs.
        /// </summary>
        private void InitScreenData()
        {
            try
            {
                _log.Info("Load Font Family " + DentalScannerWrapper.Resources.StringResource.FONT_FAMILY);
                // The font family name comes from the string resources, so each language can use a
                // font that covers its script.
                fontFamily = new FontFamily(DentalScannerWrapper.Resources.StringResource.FONT_FAMILY);
            }
            catch
            {
                _log.Warn("Could not load Font Family " + DentalScannerWrapper.Resources.StringResource.FONT_FAMILY + " . Load Arial Unicode MS instead!");
                // If the localized family cannot be created, Arial Unicode MS is used as a
                // fallback that covers many scripts.
                fontFamily = new FontFamily("Arial Unicode MS");
            }

            DisplaySize = new System.Drawing.Size(480, 272);
            // The headline spans the full width minus a frame on each side, starting at the frame
            // offset. For example, with a frame width of 5 it runs from x=5 and is 470 pixels
            // wide.
            HeadlineSection = new System.Drawing.Rectangle(_FrameWidthX, _FrameWidthY, 480 - 2 * _FrameWidthX,
                _HeadHeight);
            // The body sits directly under the headline and is 400 pixels wide. Its height is what
            // remains of 272 after head, foot and two vertical frames. For example, with head 40,
            // foot 40 and frame 5 that gives 272−40−40−10 = 182.
            BodytextSection = new System.Drawing.Rectangle(_FrameWidthX, _HeadHeight + _FrameWidthY, 400,
                272 - _HeadHeight - _FootHeight - 2 * _FrameWidthY);
            // The foot starts at the foot height above the bottom, shifted down by the frame. It
            // is as wide as the headline and loses one frame at top and bottom.
            FootlineSection = new System.Drawing.Rectangle(_FrameWidthX, 272 - _FootHeight + _FrameWidthY,
                480 - 2 * _FrameWidthX, _FootHeight - 2 * _FrameWidthY);
            PraxisDataSection = new System.Drawing.Rectangle(0, 3, 472, 20);
            PatientDataSection = new System.Drawing.Rectangle(5, 23, 435,
                20);
            SeparatorSection = new System.Drawing.Rectangle(0, 44, 480, 3);
            SeriesDataSection = new System.Drawing.Rectangle(0, 120, 160, 30);
            ScrollbarSection = new System.Drawing.Rectangle(50, 61, 380, 30);
            // The property value area is the right-hand 180 pixels (x 300–479) of a 62-pixel band
            // starting at row 105. `DisplayPropertyValue` draws into this band.
            PropertyDataSection = new System.Drawing.Rectangle(300, 105, 180, 62);
            DemoModeSection = new System.Drawing.Rectangle(0, 130, 480, 22);

            // Holds the seven info-screen text entries.
            _InfoScreenData = new String[7];
        }

        /// <summary>
        /// InitLocalPages method. Define display content for the local displays from StringResource.
        /// </summary>
        private void InitLocalPages()
        {
            // Each call passes up to three localized texts and the page number, or offset
            // constant, the rendered page belongs to. The trailing comments name the page. Page 45
            // is built by `CreateIpResetPage` instead.
            _log.Debug("InitLocalPages()");

            SaveMemoryPage(1, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_7, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_7_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_7_center2, "", 7); // DisplayMemoryPageStandard
            SaveMemoryPage(7, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_8, "", "", "", 8); // DisplayMemoryPageGap
            SaveMemoryPage(7, "", "", "", "", 9); // DisplayMemoryPageFoil
            SaveMemoryPage(2, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_10, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_10_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_10_center2, "", 10); // DisplayMemoryPageStatus
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_11, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_11_center, "", "", _ScreenOffsetCleaning); // DisplayMemoryPageCleaning
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_12, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_12_center, "", "", 12); // DisplayMemoryPageCleaningScanButton
            SaveMemoryPage(0, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_13, "", "", "", _ScreenOffsetScannerInfo); // DisplayMemoryPageDefaultInfo
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_14, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_14_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_14_center2, "", _ScreenOffsetHostConnectionLost); // DisplayMemoryPageHostConnectionLost
            SaveMemoryPage(2, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_16, DentalScannerWrapper.Resources.StringResource.STATUS, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_16_center, "", _ScreenOffsetInvalidFoil); // DisplayMemoryPageInvalidFoil
            // The start page headline replaces a fixed scanner name in the resource text with the
            // configured `ScannerName`, so `_persistence` must already be read before this page is
            // rendered.
            String displayMemoryPage_17_display = DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_17.Replace("XIOS Scan", _persistence.ScannerName);
            _log.Debug("Headline startpage (17): " + displayMemoryPage_17_display);
            SaveMemoryPage(0, displayMemoryPage_17_display, "", "", "", _ScreenOffsetOpen);
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_18, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_18_center, "", "", 18); // DisplayMemoryPageDemoMode
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_19, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_19_center, "", "", 19); // DisplayMemoryPageConfigurationError
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_20, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_20_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_20_center2, "", _ScreenOffsetLANConnectionLost); // DisplayMemoryPageLANConnectionLost
            SaveMemoryPage(6, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_21, "", "", "", _ScreenOffsetReady); // DisplayMemoryPageStandardReady
            SaveMemoryPage(13, DentalScannerWrapper.Resources.StringResource.SCREEN_SERVICE, "", "", "", _ScreenOffsetService); // DisplayMemoryPageService
            SaveMemoryPage(13, DentalScannerWrapper.Resources.StringResource.SCREEN_ERASE, "", "", "", _ScreenOffsetEraseInProgress); // DisplayMemoryPageErase
            SaveMemoryPage(13, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_24, "", "", "", 24); // DisplayMemoryPageScanning
            SaveMemoryPage(8, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_25, "", "", "", _ScreenOffsetProperties); // DisplayMemoryPageProperties
            SaveMemoryPage(9, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_26, "", "", "", _ScreenOffsetStandbyTime); // DisplayMemoryPageServiceStandbyTime
            SaveMemoryPage(10, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_27, "", "", "", _ScreenOffsetDisplayLight); // DisplayMemoryPageServiceDisplayLight
            SaveMemoryPage(11, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_28, "", "", "", _ScreenOffsetKeySensibility); // DisplayMemoryPageServiceKeySensibility
            SaveMemoryPage(12, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_29, "", "", "", _ScreenOffsetStart); // DisplayMemoryPageServiceCycleTimeAdjust
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_30, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_30_center, "", "", _ScreenOffsetFirmware1); // DisplayMemoryPageSoftwareUpdateRunning
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_31, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_31_center, "", "", _ScreenOffsetFirmware2); // DisplayMemoryPageSoftwareUpdateSuccessful
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_32, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_32_center, "", "", _ScreenOffsetFirmware3); // DisplayMemoryPageSoftwareUpdateError
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_33, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_33_center, "", "", _ScreenOffsetFirmware4); // DisplayMemoryPageSoftwareDownloadCheck
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_34, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_34_center, "", "", _ScreenOffsetFirmware5); // DisplayMemoryPageMemoryFull
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_35, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_35_center, "", "", _ScreenOffsetFirmware6); // DisplayMemoryPageSoftwareRestoreCheck
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_36, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_36_center, "", "", _ScreenOffsetOrientationFailure); // DisplayMemoryPageErrorOrientationFailure
            SaveMemoryPage(5, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_37, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_37_center, "", "", _ScreenOffsetRescue); // DisplayMemoryPageRescuePhase
            SaveMemoryPage(3, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_38, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_38_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_38_center2, "", _ScreenOffsetConstCheckStart); // DisplayMemoryPageConstancyCheckStart
            SaveMemoryPage(14, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_39, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_39_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_39_center2, "", _ScreenOffsetConstCheckInsert); // DisplayMemoryPageConstancyCheckInsert
            SaveMemoryPage(3, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_40, "", DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_40_center2, "", _ScreenOffsetStartErase); // DisplayMemoryPageStartErase
            SaveMemoryPage(3, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_41, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_41_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_41_center2, "", _ScreenOffsetConstAcceptanceStart); // DisplayMemoryPageConstancyAcceptanceCheckStart
            SaveMemoryPage(14, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_42, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_42_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_42_center2, "", _ScreenOffsetConstAcceptanceInsert); // DisplayMemoryPageConstancyAcceptanceCheckInsert
            SaveMemoryPage(3, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_43, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_43_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_43_center2, "", _ScreenOffsetConstServiceStart); // DisplayMemoryPageServiceImageStart
            SaveMemoryPage(13, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_44, "", "", "", 44); // DisplayMemoryPageDemoModeNotAvailable
            // The IP reset page is created through its own builder and takes only a headline text,
            // unlike the other pages.
            CreateIpResetPage(3, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_45, 45); // DisplayMemoryPageResetIp
            SaveMemoryPage(14, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_46, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_46_center, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_46_center2, "", _ScreenOffsetConstServiceInsert); // DisplayMemoryPageServiceImageInsert
        }

        /// <summary>
        /// InitScanner method. Configure and initialize the connected scanner
        /// </summary>
        private void InitScanner()
        {
            // Uploads every prepared screen page to the scanner's display memory, then 24
            // countdown scrollbar pages, then resets the scanner's user area and stores the
            // language and plugin version there. Nothing happens unless the stored settings are
            // authorized. Every stage stops as soon as `DotNetPluginReady` becomes true. Most file
            // or format problems show a box and `break` out of the page loop, but the later stages
            // still run.
            String screenPath;
            String displayPath;
            Bitmap temp;
            Bitmap source;
            Point position;
            // transfer all local screens to the scanner
            if (_persistence.Authorized)
            {
                // The scanner keyboard is switched off and the service page is shown on the
                // scanner while the transfer runs. This keeps user input from reaching the device
                // during the upload.
                KeybordOn(false);
                LoadImageBody(_ScreenOffsetService);
                ProcessStatusMessage(DentalScannerWrapper.Resources.StringResource.SCREEN_SERVICE);
                // Each page needs two files in the plugin screen directory:
                // `DisplayMemoryPage_<n>.xio` holds the image and `.ori` holds its origin point.
                // For example, page 3 uses `DisplayMemoryPage_3.xio` and
                // `DisplayMemoryPage_3.ori`.
                for (int page = 0; page < _NoOfScreens && !DotNetPluginReady; page++)
                {
                    // read screen file and clone
                    screenPath = CentralPluginDirectory + _ScreenDirectory + "\\DisplayMemoryPage_" + page.ToString() +
                                 ".xio";
                    displayPath = CentralPluginDirectory + _ScreenDirectory + "\\DisplayMemoryPage_" + page.ToString() +
                                  ".ori";
                    if (System.IO.File.Exists(screenPath))
                    {
                        // The bitmap is loaded from an in-memory copy of the file bytes (see
                        // `BitmapFromFile`) and then converted to 16-bit RGB565.
                        temp = BitmapFromFile(screenPath);

                        try
                        {
                            source = temp.Clone(new Rectangle(0, 0, temp.Width, temp.Height),
                                PixelFormat.Format16bppRgb565);
                        }
                        catch (Exception exception)
                        {
                            _log.Error("Exception " + exception.Message + " in Bitmap.Clone() with file " + screenPath +
                                       ". Probably not BMP 565 - Format on Win XP or Win Vista.");
                            // A conversion failure aborts the whole method. The scrollbar pages
                            // and the user area are also skipped, because it returns before
                            // reaching them, and the plugin is marked ready.
                            _DotNetPluginReady = true;
                            return;
                        }


                        // Pages must be exactly 480 pixels wide, the display width. A wrong width
                        // stops the transfer of all later pages.
                        if (source.Width != 480)
                        {
                            System.Windows.Forms.MessageBox.Show("Source file " + screenPath + " has wrong width!",
                                DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK,
                                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                                MessageBoxOptions.DefaultDesktopOnly);
                            break;
                        }
                        else
                        {
                            try
                            {
                                // Progress text is optional. It is sent only when a progress
                                // handler is attached.
                                if (null != MessageProgress)
                                    MessageProgress(DentalScannerWrapper.Resources.StringResource.TRANSFER_SCREEN_NO +
                                                    " " + page.ToString());
                                if (System.IO.File.Exists(displayPath))
                                {
                                    position = ReadPointFromFile(displayPath);
                                    // The scanner accepts only origins with X = 0, so pages always
                                    // start at the left edge. Only the vertical position can vary.
                                    if (position.X == 0)
                                    {
                                        try
                                        {
                                            // The page must fit within the 272 display rows. For
                                            // example, a page 222 high at Y=50 ends at 272 and is
                                            // accepted, while one 223 high at Y=50 is only logged
                                            // and skipped, and the loop goes on.
                                            if (source.Height + position.Y > 272)
                                            {
                                                _log.Error("Invalid screen " + screenPath + " to download! " +
                                                           "Screen origin = " + position + " , display hight = " +
                                                           source.Height);
                                            }
                                            else
                                            {
                                                _log.Debug("_Device.SetDisplayPage(" + page + position +
                                                           " displayMemoryPage, " + PreviewKeys[page, 0] + ", " +
                                                           PreviewKeys[page, 1] + ", " + PreviewKeys[page, 2] + ", " +
                                                           PreviewKeys[page, 3]);
                                                // transfer the screen
                                                _Device.SetDisplayPage(page, position, source, PreviewKeys[page, 0],
                                                    PreviewKeys[page, 1],
                                                    PreviewKeys[page, 2], PreviewKeys[page, 3]);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            _log.Error(e.Message);
                                            System.Windows.Forms.MessageBox.Show(
                                                e.Message + "\n" + DentalScannerWrapper.Resources.StringResource.SERVICE_RESTART, DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_18,
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                                                MessageBoxOptions.DefaultDesktopOnly);
                                            // A device error during transfer is shown together
                                            // with the restart hint and ends the page loop.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        _log.Error("Point in file " + displayPath +
                                                   " has a x-value not equal zero! The scanner can not use that value.");
                                        System.Windows.Forms.MessageBox.Show("Point in file " + displayPath +
                                                                             " has a x-value not equal zero! The scanner can not use that value.",
                                            DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_18,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                                            MessageBoxOptions.DefaultDesktopOnly);
                                        break;
                                    }
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Source file " + displayPath +
                                                                         " does not exist!",
                                        DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK,
                                        MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
                                        MessageBoxOptions.DefaultDesktopOnly);
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                // Exceptions not caught by the inner handlers, such as a failing
                                // progress callback or an unreadable origin file, are only logged.
                                // The loop then continues with the next page.
                                _log.Error("Error thrown while _Device.SetDisplayPage(" + page +
                                           ", Point(0,0) + displayMemoryPage)\n" +
                                           "Errormessage: " + e);
                            }
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Source file " + screenPath + " does not exist!",
                            DentalScannerWrapper.Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        break;
                    }
                }

                // The countdown scrollbar pages are all generated from the Ready page image. They
                // are stored after the regular pages at numbers `_NoOfScreens`+0 …
                // `_NoOfScreens`+23.
                String scrollbarCountDownPath = CentralPluginDirectory + _ScreenDirectory +
                                                "\\DisplayMemoryPage_" + _ScreenOffsetReady + ".xio";

                if (System.IO.File.Exists(scrollbarCountDownPath))
                {
                    Bitmap readyPageBitmap = BitmapFromFile(scrollbarCountDownPath);
                    for (int page = 0; (page < 24) && !DotNetPluginReady; page++)
                    {
                        int num = _NoOfScreens + page;
                        // Unlike the first loop, progress here is reported only when a status
                        // dialog exists as well as a handler.
                        if (((_StatusDialog != null) &&
                             (MessageProgress != null)))
                        {
                            MessageProgress(DentalScannerWrapper.Resources.StringResource.TRANSFER_SCREEN_NO + " " + num.ToString());
                        }
                        StoreScrollbarWithCountDown(page, num, readyPageBitmap);
                    }
                }
                else
                {
                    // A missing Ready image skips only the scrollbar pages. The user area is still
                    // reset below.
                    _log.Error(
                        "Source file " + scrollbarCountDownPath + " does not exist!");
                    System.Windows.Forms.MessageBox.Show(
                        "Source file " + scrollbarCountDownPath + " does not exist!");
                }

                // This block is skipped if anything set `DotNetPluginReady` during the transfer.
                if (!DotNetPluginReady)
                {
                    // create user array with start screen and all other to default 0
                    _log.Debug("_ScannerUserArray = _Device.UserArea");
                    // The user area array is taken from the device and cleared to zero before the
                    // language and version are written into it through the properties below.
                    _ScannerUserArray = _Device.UserArea;

                    for (int i = 0; i < _ScannerUserArray.Length; i++)
                        _ScannerUserArray[i] = 0;

                    // store language in user area of scanner
                    ScannerLanguageAbbr = LanguageAbbr;
                    _log.Debug("Set language abbreviation on scanner to " + ScannerLanguageAbbr);

                    // Store the plugin version number to the scanner
                    PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    _log.Debug("Set PluginVersion on scanner to " + PluginVersion);
                }
            }
        }

        /// <summary>
        /// Loads page `n`'s `.xio` file as an RGB565 bitmap and also tells the device to show that
        /// stored page. On any failure it marks the plugin ready and returns a blank bitmap of
        /// display size. Callers therefore always get a bitmap, but it may be empty.
        /// </summary>
        private Bitmap LoadImage(int page)
        {
            try
            {
                String screenPath = CentralPluginDirectory + _ScreenDirectory + "\\DisplayMemoryPage_" +
                                    page.ToString() + ".xio";
                Bitmap src = BitmapFromFile(screenPath);
                Bitmap screen = new Bitmap(
                    src.Clone(new Rectangle(0, 0, src.Width, src.Height),
                        PixelFormat.Format16bppRgb565));

                _log.Debug("_Device.DisplayPage(" + page + ")");
                // The device is switched to the page already held in its memory. The returned
                // bitmap is only the local copy used for composing overlays.
                _Device.DisplayPage(page);

                return screen;
            }
            catch (Exception e)
            {
                _log.Fatal("An exception occured in LoadImage (" + page + ")" + e.Message);
                DotNetPluginReady = true;
                return new Bitmap(DisplaySize.Width, DisplaySize.Height);
            }
        }

        /// <summary>
        /// Sends an image to the device at the given position. All four extra arguments are -1.
        /// Device errors are logged as fatal but not rethrown, so callers carry on as if the update
        /// succeeded.
        /// </summary>
        private void DisplayOnScreen(Point point, Image image)
        {
            try
            {
                _log.Debug("_Device.DisplayOnScreen(" + point + ", image, -1, -1, -1, -1)");
                _Device.DisplayOnScreen(point, image, -1, -1, -1, -1);
                _log.Debug("Ready _Device.DisplayOnScreen");
            }
            catch (Exception e)
            {
                _log.Fatal("An exception occured in DisplayOnScreen: " + e.Message);
            }
        }

        /// <summary>
        /// Reloads the head image only when a different page is requested. Setting
        /// `_CurrentPageHead` to -1 elsewhere forces the next call to reload. The loaded image's
        /// height becomes the new head height.
        /// </summary>
        private void LoadImageHead(int pageHead)
        {
            if (_CurrentPageHead != pageHead)
            {
                _log.Debug("LoadImageHead(" + pageHead + ")");
                _CurrentPageHead = pageHead;
                _scannerScreenHead = LoadImage(pageHead);
                _HeadHeight = _scannerScreenHead.Height;
            }
        }

        /// <summary>
        /// Loads a body page, caching it like `LoadImageHead`, and uses the page's origin file to
        /// decide which cached parts the new body covers.
        /// </summary>
        private void LoadImageBody(int pageBody)
        {
            if (_CurrentPageBody != pageBody)
            {
                _log.Debug("LoadImageBody(" + pageBody + ")");
                _CurrentPageBody = pageBody;
                _scannerScreenBody = LoadImage(pageBody);

                String path = CentralPluginDirectory + _ScreenDirectory + "\\DisplayMemoryPage_" + pageBody.ToString() +
                              ".ori";
                Point offset = ReadPointFromFile(path);

                // A body starting at row 0 covers the headline area, so the cached head is dropped
                // and will be reloaded on the next `LoadImageHead` call.
                if (offset.Y == 0)
                {
                    _CurrentPageHead = -1;
                    _scannerScreenHead = null;
                }
                // A body that reaches past row 222 overlaps the footer area, so the cached foot is
                // dropped. For example, a body at Y=47 that is 180 high ends at 227 and clears the
                // foot, while one 170 high ends at 217 and keeps it.
                if (offset.Y + _scannerScreenBody.Height > 222)
                {
                    _CurrentPageFoot = -1;
                    _scannerScreenFoot = null;
                }
            }
        }

        /// <summary>
        /// Caches the foot image by page number. A reset to -1 by `LoadImageBody` forces a reload.
        /// </summary>
        private void LoadImageFoot(int pageFoot)
        {
            if (_CurrentPageFoot != pageFoot)
            {
                _log.Debug("LoadImageFoot(" + pageFoot + ")");
                _CurrentPageFoot = pageFoot;
                _scannerScreenFoot = LoadImage(pageFoot);
            }
        }

        /// <summary>
        /// Redraws only the property band: it takes the full-width strip of the current body image
        /// at `PropertyDataSection`'s rows and writes the value inside the section's horizontal
        /// range. It then sends just that strip to the device. `_scannerScreenBody` must be loaded
        /// first.
        /// </summary>
        private void DisplayPropertyValue(string value)
        {
            _log.Debug("DisplayPropertyValue( " + value + " )");
            Rectangle rect = PropertyDataSection;
            // The strip is widened to the whole display so the area left of the value keeps the
            // body's background. With the section (300,105,180,62) the strip becomes
            // (0,105,480,62).
            rect.X = 0;
            rect.Width = DisplaySize.Width;

            Bitmap bitmap = new Bitmap(_scannerScreenBody.Clone(rect, PixelFormat.Format16bppRgb565));

            Graphics g = System.Drawing.Graphics.FromImage(bitmap);
            Font font = new Font(fontFamily, 48, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);

            // The text box is positioned relative to the strip: x = 300, y = 0, size 179×61. This
            // places the text inside the value area of the cut-out strip.
            Rectangle textRectangle = new Rectangle(PropertyDataSection.X, 0, PropertyDataSection.Width - 1,
                PropertyDataSection.Height - 1);
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Center;

            // The value is drawn with a 48-pixel font, left-aligned and vertically centered in the
            // box.
            g.DrawString(value, font, Brushes.WhiteSmoke, textRectangle, format);

            _log.Debug("DisplayOnScreen(" + rect.Location + ", PropertyDataSectionBitmap)");
            DisplayOnScreen(rect.Location, bitmap);
        }

        /// <summary>
        /// Reads the whole file into memory and decodes the bitmap from there, so the file itself
        /// is not kept open. The stream is left undisposed because `Image.FromStream` requires its
        /// stream to remain open for the image's lifetime.
        /// </summary>
        public static System.Drawing.Bitmap BitmapFromFile(String path)
        {
            byte[] File = System.IO.File.ReadAllBytes(path);
            MemoryStream m = new MemoryStream(File);
            Bitmap bitmap = (Bitmap) Image.FromStream(m);

            return bitmap;
        }
        #endregion

        #region Screen Sections

        /// <summary>
        /// Display size and section rectangles in display pixels. They are set by `InitScreenData`
        /// and can only be changed by this class or its subclasses.
        /// </summary>
        public System.Drawing.Size DisplaySize { get; protected set; }
        public System.Drawing.Rectangle HeadlineSection { get; protected set; }
        public System.Drawing.Rectangle BodytextSection { get; protected set; }
        public System.Drawing.Rectangle FootlineSection { get; protected set; }
        public System.Drawing.Rectangle PraxisDataSection { get; protected set; }
        public System.Drawing.Rectangle SeparatorSection { get; protected set; }
        public System.Drawing.Rectangle PatientDataSection { get; protected set; }
        public System.Drawing.Rectangle SeriesDataSection { get; protected set; }
        public System.Drawing.Rectangle ScrollbarSection { get; protected set; }
        public System.Drawing.Rectangle PropertyDataSection { get; protected set; }
        public System.Drawing.Rectangle DemoModeSection { get; protected set; }
        public System.Drawing.Rectangle[] InfoDataTitleTextSections { get; protected set; }
        public System.Drawing.Rectangle[] InfoDataContentTextSections { get; protected set; }

        #endregion
    }
}
