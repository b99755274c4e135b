/*
 * Drives the scanner's built-in display and collects plate images as device events arrive. Device
 * events for image arrival and state change are checked on the calling thread, then their real
 * work is pushed onto _taskQueue so it runs one item at a time. ProcessScreenState turns a
 * workflow step into screen pages and a status text. ImageAvailable saves the image into a folder
 * chosen by the active workflow. DotNetPluginReady works as a shared stop flag: once set by a
 * disconnect or an exception, both screen updates and state handling return early.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Obroria.Api.DentalScanner741;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.IO;
using DentalScannerWrapper.Resources;

namespace DentalScannerWrapper
{
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        /// <summary>
        /// Signature for status notifications: receives the same text that ProcessScreenState
        /// builds from StringResource for each screen.
        /// </summary>
        public delegate void PluginStatusChangedHandler(string stateInfo);

        /// <summary>
        /// Shows the bitmap file named by _FileNameBitmap on device page _ScreenTest. The image is
        /// cloned over its full area into 16-bit RGB565 before being handed to the device. The text
        /// assigned to stateInfo stays local because the parameter is passed by value, so the
        /// caller's info is unchanged.
        /// </summary>
        private void DisplayTestScreen(string stateInfo)
        {
            Bitmap image = BitmapFromFile(_FileNameBitmap);
            // The clone rectangle spans the whole source image, so only the pixel format changes
            // (to Format16bppRgb565), not the size.
            Bitmap thumb = new Bitmap(image.Clone(new Rectangle(0, 0, image.Width, image.Height), PixelFormat.Format16bppRgb565));
            stateInfo = "Show test image " + _FileNameBitmap;


            _log.Debug("Test run: _Device.SetDisplayPage(" + _ScreenTest.ToString() + ", Point(0, 0), Bitmap(" + _FileNameBitmap + ", 1, 2, 3, _ScreenTest))");
            // The page content is set first and shown afterwards, so DisplayPage switches to a
            // page that already holds the test bitmap.
            _Device.SetDisplayPage(_ScreenTest, new Point(0, 0), thumb, 1, 2, 3, _ScreenTest);

            _log.Debug("Test run: _Device.DisplayPage(" + _ScreenTest.ToString() + "))");
            _Device.DisplayPage(_ScreenTest);
        }


        /// <summary>
        /// Maps a ScreenState to the header, body and footer pages loaded on the device and to a
        /// status text in info. It does nothing once DotNetPluginReady is true. It only touches the
        /// device when _Device exists and is connected. After the switch, info is forwarded only if
        /// it has more than one character, so the empty default means no notification.
        /// </summary>
        private void ProcessScreenState(ScreenState screenState)
        {
            _log.Debug("ProcessScreenState " + screenState.ToString());

            if (DotNetPluginReady == true)
            {
                _log.Info("Method ProcessScreenState: DotNetPluginReady == true, exiting");
                return;
            }

            try
            {
                String info = "";

                if (_Device != null && _Device.IsConnected)
                {
                    // InterruptErase is a temporary overlay, so _ScreenState keeps the step that
                    // was active before the interruption.
                    if (screenState != ScreenState.InterruptErase)
                    {
                        _ScreenState = screenState;
                    }

                    switch (screenState)
                    {
                        case ScreenState.Open:
                            LoadImageBody(_ScreenOffsetOpen);
                            info = StringResource.SCREEN_OPEN;
                            break;
                        case ScreenState.StartClean:
                            LoadImageBody(_ScreenOffsetStartClean);//Öffnen + Start ba + Einlegen Ba
                            info = StringResource.SCREEN_CLEAN_START;
                            break;
                        case ScreenState.OrientationFailure:
                            LoadImageBody(_ScreenOffsetOrientationFailure);
                            info = StringResource.SCANNER_PLATE_ORIENTATION_ERROR;
                            break;
                        case ScreenState.CleanTray:
                            LoadImageBody(_ScreenOffsetCleaning);
                            info = StringResource.SCREEN_CLEAN;
                            break;
                        case ScreenState.StartErase:
                            LoadImageBody(_ScreenOffsetStartErase);
                            info = StringResource.SCREEN_ERASE_START;
                            break;

                        // The footer page depends on the AutoStartScan setting, 5 when it is on
                        // and 6 when it is off; the same choice is made for ScreenState.Insert.
                        case ScreenState.InsertErase:
                            LoadImageHead(_ScreenOffsetHeadErase);
                            LoadImageBody(_ScreenOffsetFoilSizes + _FoilSize);

                            if (_persistence.AutoStartScan == true)
                            {
                                LoadImageFoot(_ScreenOffsetFootNokSelect);
                            }
                            else
                            {
                                LoadImageFoot(_ScreenOffsetFootOkSelect);
                            }

                            info = StringResource.SCREEN_ERASE;
                            break;
                        // Loads the same header and plate-size body as InsertErase, but always
                        // uses footer 6, whatever AutoStartScan is.
                        case ScreenState.InterruptErase:
                            LoadImageHead(_ScreenOffsetHeadErase);
                            LoadImageBody(_ScreenOffsetFoilSizes + _FoilSize);
                            LoadImageFoot(_ScreenOffsetFootOkSelect);

                            info = StringResource.SCREEN_ERASE_INTERRUPT;
                            break;
                        // No info is set here, as for Scanning and Error, so these states raise no
                        // status text.
                        case ScreenState.Erasing:
                            LoadImageBody(_ScreenOffsetEraseInProgress);
                            break;
                        case ScreenState.Properties:
                            LoadImageBody(_ScreenOffsetProperties);
                            info = StringResource.SCREEN_PROPERTIES;
                            break;
                        case ScreenState.StandbyZeit:
                            LoadImageBody(_ScreenOffsetStandbyTime);

                            // Standby times up to 60 are shown with the minute unit, and larger
                            // values as "--". For example, 30 is shown as "30 " plus MIN, and 90
                            // as "--".
                            if (_StandbyTime <= 60)
                            {
                                DisplayPropertyValue(_StandbyTime.ToString() + " " + StringResource.MIN);
                            }
                            else
                            {
                                DisplayPropertyValue("--");
                            }

                            info = StringResource.SCREEN_PROPERTY_STANDBY_TIME;
                            break;
                        case ScreenState.Displayhelligkeit:
                            _log.Debug("In case ScreenState.Displayhelligkeit:");
                            LoadImageBody(_ScreenOffsetDisplayLight);
                            _log.Debug("vor DisplayPropertyValue in case ScreenState.Displayhelligkeit");
                            // Shows the pending brightness value from
                            // _newDisplayBacklightBrightness, followed by the percent unit.
                            DisplayPropertyValue(_newDisplayBacklightBrightness.ToString() + " " + StringResource.PERCENT);
                            _log.Debug("nach DisplayPropertyValue in case ScreenState.Displayhelligkeit");
                            info = StringResource.SCREEN_PROPERTY_DISPLAY_LIGHT;
                            break;
                        case ScreenState.Tastenempfindlichkeit:
                            LoadImageBody(_ScreenOffsetKeySensibility);
                            DisplayPropertyValue(_newKeySensibility.ToString() + " ");
                            info = StringResource.SCREEN_PROPERTY_KEYPRESSURE_LEVEL;
                            break;
                        case ScreenState.Service:
                            LoadImageBody(_ScreenOffsetService);
                            info = StringResource.SCREEN_SERVICE;
                            break;
                        case ScreenState.Start:
                            LoadImageBody(_ScreenOffsetStart);

                            // FillInfoScreen returns how many lines it prepared in
                            // _InfoScreenData. That count tells DisplayInfoData how many lines to
                            // draw onto the start body.
                            int lines = FillInfoScreen();
                            DisplayInfoData(ref _scannerScreenBody, _ScreenOffsetStart, _InfoScreenData, lines, true);

                            info = StringResource.SCREEN_START;
                            break;
                        // The patient header page is shown directly, then the body for the current
                        // plate size (_ScreenOffsetFoilSizes + _FoilSize) and the footer chosen by
                        // AutoStartScan. Patient data and the demo marker are then drawn onto
                        // _CurrentPageBody.
                        case ScreenState.Insert:
                            _log.Debug("_Device.DisplayPage(" + _ScreenPatientDataHeadLine.ToString() + ")");
                            _Device.DisplayPage(_ScreenPatientDataHeadLine);
                            
                            LoadImageBody(_ScreenOffsetFoilSizes + _FoilSize);

                            if (_persistence.AutoStartScan == true)
                            {
                                LoadImageFoot(_ScreenOffsetFootNokSelect);
                            }
                            else
                            {
                                LoadImageFoot(_ScreenOffsetFootOkSelect);
                            }

                            DisplayPatientData();
                            DisplayDemoMode(_CurrentPageBody);

                            info = StringResource.SCREEN_INSERT;
                            break;
                        case ScreenState.Scanning:
                            LoadImageBody(_ScreenOffsetScanInProgress);
                            break;
                        case ScreenState.Interrupt:
                            LoadImageBody(_ScreenOffsetFoilSizes + _FoilSize);
                            LoadImageFoot(_ScreenOffsetFootOkSelect);

                            DisplayPatientData();
                            DisplayDemoMode(_CurrentPageBody);

                            info = StringResource.SCREEN_CHANGE_PLATE_SIZE;
                            break;
                        // Enables closing the scan dialog, subscribes ScanDialogFinalRequest to
                        // its finish button and starts _timerReady. The handler is added on every
                        // pass through this state.
                        case ScreenState.Ready:
                            LoadImageBody(_ScreenOffsetReady);

                            _log.Debug("_ScanDialog.EnableClose(true)");
                            _ScanDialog.EnableClose(true);

                            _ScanDialog.buttonFertig.Click += new EventHandler(ScanDialogFinalRequest);

                            _timerReady.Start();
                            info = StringResource.SCREEN_COUNTDOWN;
                            break;
                        case ScreenState.InvalidEraseFoil:
                            LoadImageBody(_ScreenOffsetInvalidFoil); ;
                            info = StringResource.SCREEN_INVALID_PLATE;
                            break;
                        // Shows the rescue page, blocks this thread for one second, then switches
                        // to the plate-size body. The status text still reports the rescue screen.
                        case ScreenState.Rescue:
                            LoadImageBody(_ScreenOffsetRescue);
                            info = StringResource.SCREEN_RESCUE;
                            Thread.Sleep(1000);
                            LoadImageBody(_ScreenOffsetFoilSizes + _FoilSize);
                            break;
                        // The start page depends on _ServiceImageType. An unknown type is logged
                        // and falls back to the constancy-test page and text.
                        case ScreenState.ConstCheckStart:
                            switch (_ServiceImageType)
                            {
                                case ServiceImageType.ACCEPTANCE:
                                    LoadImageBody(_ScreenOffsetConstAcceptanceStart);
                                    info = StringResource.SCREEN_CONST_ACCEPTANCE_START;
                                    break;

                                case ServiceImageType.CONSTANCY:
                                    LoadImageBody(_ScreenOffsetConstCheckStart);
                                    info = StringResource.SCREEN_CONST_TEST_START;
                                    break;

                                case ServiceImageType.SERVICE:
                                    LoadImageBody(_ScreenOffsetConstServiceStart);
                                    info = StringResource.SCREEN_CONST_SERVICE_START;
                                    break;

                                default:
                                    _log.Error("ScreenState " + screenState.ToString() + ": Wrong ServiceImageType: " + _ServiceImageType.ToString());
                                    LoadImageBody(_ScreenOffsetConstCheckStart);
                                    info = StringResource.SCREEN_CONST_TEST_START;
                                    break;
                            }
                            break;
                        case ScreenState.ConstCheckInsert:
                            switch (_ServiceImageType)
                            {
                                case ServiceImageType.ACCEPTANCE:
                                    LoadImageBody(_ScreenOffsetConstAcceptanceInsert);
                                    info = StringResource.SCREEN_CONST_ACCEPTANCE_INSERT;
                                    break;

                                case ServiceImageType.CONSTANCY:
                                    LoadImageBody(_ScreenOffsetConstCheckInsert);
                                    info = StringResource.SCREEN_CONST_TEST_INSERT;
                                    break;

                                case ServiceImageType.SERVICE:
                                    LoadImageBody(_ScreenOffsetConstServiceInsert);
                                    info = StringResource.SCREEN_CONST_SERVICE_INSERT;
                                    break;

                                default:
                                    _log.Error("ScreenState " + screenState.ToString() + ": Wrong ServiceImageType: " + _ServiceImageType.ToString());
                                    LoadImageBody(_ScreenOffsetConstCheckInsert);
                                    info = StringResource.SCREEN_CONST_TEST_INSERT;
                                    break;
                            }
                            break;
                        // Every service image type shows the open page; only the status text
                        // differs. Unknown types fall back to the constancy text.
                        case ScreenState.ConstCheckReady:
                            switch (_ServiceImageType)
                            {
                                case ServiceImageType.ACCEPTANCE:
                                    LoadImageBody(_ScreenOffsetOpen);
                                    info = StringResource.SCREEN_CONST_ACCEPTANCE_READY;
                                    break;

                                case ServiceImageType.CONSTANCY:
                                    LoadImageBody(_ScreenOffsetOpen);
                                    info = StringResource.SCREEN_CONST_TEST_READY;
                                    break;

                                case ServiceImageType.SERVICE:
                                    LoadImageBody(_ScreenOffsetOpen);
                                    info = StringResource.SCREEN_CONST_SERVICE_READY;
                                    break;

                                default:
                                    _log.Error("ScreenState " + screenState.ToString() + ": Wrong ServiceImageType: " + _ServiceImageType.ToString());
                                    LoadImageBody(_ScreenOffsetOpen);
                                    info = StringResource.SCREEN_CONST_TEST_READY;
                                    break;
                            }

                            break;
                        case ScreenState.Error:
                            _log.Error("ScreenState: " + screenState.ToString());
                            break;

                        case ScreenState.Test:
                            // A missing test file gets a desktop-only message box and that message
                            // as the status. An existing file is shown only when _ScreenTest is
                            // above 0. In that case info stays empty, so no status is raised.
                            if (!System.IO.File.Exists(_FileNameBitmap))
                            {
                                _ = MessageBox.Show("Die Datei mit dem Testscreen existiert nicht: " + _FileNameBitmap, StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                info = "Die Datei mit dem Testscreen existiert nicht: " + _FileNameBitmap;
                            }
                            else
                            {
                                _log.Debug("Process ScreenState.Test");

                                if (_ScreenTest > 0)
                                {
                                    DisplayTestScreen(info);
                                }
                            }
                            break;

                        // Any state not handled above is logged, and an unload of the image plate
                        // is queued to run later on _taskQueue.
                        default:
                            _log.Error("Invalid ScreenState: " + screenState.ToString());

                            if (_Device != null && _Device.IsConnected)
                            {
                                _taskQueue.AddTask(() =>
                                {
                                    _Device.UnloadImagePlate();
                                });
                                _log.Debug("Add Task _Device.UnloadImagePlate()");
                            }
                            break;
                    }

                    // Texts of zero or one character are skipped. PluginStatusChanged is called
                    // only when it is not null.
                    if (info.Length > 1)
                    {
                        if (PluginStatusChanged != null)
                        {
                            PluginStatusChanged(info);
                        }
                    }
                }
                else
                {
                    // Being disconnected is tolerated silently only for ScreenState.Open. Any
                    // other state sets DotNetPluginReady, which makes later calls here and in
                    // StateChanged return early.
                    if (screenState != ScreenState.Open)
                    {
                        _log.Error("ProcessScreenState(" + screenState.ToString() + ") called, but _Device.IsConnected == false");
                        DotNetPluginReady = true;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception: " + e.Message);
                // Any failure while driving the display also sets the stop flag, so no further
                // screen updates are attempted.
                DotNetPluginReady = true;
                return;
            }
        }



        /// <summary>
        /// Parses a point stored as text in the form {X=8,Y=12}. The braces are trimmed, the text
        /// is split on the comma, and the two-character prefixes "X=" and "Y=" are removed. "8" and
        /// "12" are then parsed, giving Point(8, 12).
        /// </summary>
        public static System.Drawing.Point ReadPointFromFile(String fileNameOrigin)
        {

            string line = System.IO.File.ReadAllText(fileNameOrigin);

            // Assume text with format {X=8,Y=12}

            char[] Trimer = {'{','}'};
            // Trim removes braces only at the very ends. A trailing newline or space keeps the
            // closing brace in place, and Int32.Parse then throws a FormatException.
            string sanitizedLine = line.Trim(Trimer);

            // Now extract two parts: X=999 and Y=888

            string[] splitLine = sanitizedLine.Trim(Trimer).Split(new char[] { ',' });
            // Text without a comma leaves splitLine with one element, so indexing splitLine[1]
            // throws an IndexOutOfRangeException.
            splitLine[0] = splitLine[0].Remove(0, 2);
            splitLine[1] = splitLine[1].Remove(0, 2);

            System.Drawing.Point retVal = new System.Drawing.Point(Int32.Parse(splitLine[0]), Int32.Parse(splitLine[1]));

            return retVal;
        }

        private void ConnectedPcIpAddressChanged()
        {
        }



        /// <summary>
        /// Device event handler: it queues the image fetch only when _Device.ImageAvail is
        /// non-zero, so the fetch runs later on the task queue rather than on the event thread.
        /// </summary>
        private void ImageAvailable(object sender, EventArgs eventArgs)
        {
            _log.Debug("Event ImageAvailable(object sender, EventArgs eventArgs)");

            if (_Device.ImageAvail != 0)
            {
                _taskQueue.AddTask(() =>
                {
                    ImageAvailable();
                });
                _log.Debug("Add Task ImageAvailable( )");
            }
        }


        /// <summary>
        /// Stores the keyboard state and applies it to the device. The buzzer is switched on only
        /// when the keyboard is on and the persisted Buzzer setting is true; turning the keyboard
        /// off always silences the buzzer.
        /// </summary>
        private void KeybordOn(bool on)
        {
            _KeyboardOn = on;

            _log.Debug("_Device.SetKeyboardOn( " + on.ToString() + " )");
            _Device.SetKeyboardOn(on);

            bool enableBuzzer = on ? _persistence.Buzzer : false;
            _log.Debug("_Device.SetBuzzerOn " + enableBuzzer + " )");
            _Device.SetBuzzerOn(enableBuzzer);

        }

        /// <summary>
        /// Fetches the waiting image under thisLock and stores it according to the workflow. Once
        /// _ImageRequested is set, further calls return without fetching; this method never clears
        /// the flag.
        /// </summary>
        private void ImageAvailable()
        {
            lock (thisLock)
            {
                _log.Debug("ImageAvailable( )");


                if (_Device.IsConnected)
                {
                    try
                    {
                        if (_ImageRequested)
                        {
                            _log.Debug("GetImage() already called");
                            return;
                        }

                        _ImageRequested = true;

                        // When _Workflow no longer matches ScannerWorkflow, the image belongs to
                        // an earlier workflow and is handled by ScannerWorkflow instead. Only Scan
                        // and Erase are covered there; ConstCheck falls to the error log.
                        if (_Workflow != ScannerWorkflow)
                        {
                            _log.Warn("Lost image received. Handle according to the workflow, that lost the image.");

                            switch (ScannerWorkflow)
                            {
                                case Workflow.Scan:
                                    GetImage();
                                    break;

                                case Workflow.Erase:
                                    {
                                        try
                                        {
                                            // CentralPluginDirectory is joined by plain
                                            // concatenation, so it must end with a path separator.
                                            // CreateDirectory does nothing if the folder already
                                            // exists.
                                            String filename_erased = CentralPluginDirectory + "ErasedPlates\\";
                                            System.IO.Directory.CreateDirectory(filename_erased);

                                            // The erased image always uses the fixed name
                                            // erased.tif, so each erase overwrites the previous
                                            // file.
                                            filename_erased = filename_erased + "erased.tif";
                                            _log.Debug("_Device.GetImage( " + filename_erased + " )");
                                            _Device.GetImage(filename_erased);

                                        }
                                        catch (Exception e)
                                        {
                                            _log.Error(e.Message);
                                        }
                                    }
                                    break;

                                default:
                                    _log.Error("Unexpected recue image received in workflow " + ScannerWorkflow.ToString());
                                    break;
                            }
                        }
                        else
                        {
                            switch (_Workflow)
                            {
                                case Workflow.Scan:
                                    GetImage();
                                    break;

                                case Workflow.Erase:
                                    {
                                        try
                                        {
                                            String filename_erased = CentralPluginDirectory + "ErasedPlates\\";
                                            System.IO.Directory.CreateDirectory(filename_erased);

                                            filename_erased = filename_erased + "erased.tif";
                                            _log.Debug("_Device.GetImage( " + filename_erased + " )");
                                            _Device.GetImage(filename_erased);

                                        }
                                        catch (Exception e)
                                        {
                                            _log.Error(e.Message);
                                        }
                                    }
                                    break;
                                case Workflow.ConstCheck:
                                    DateTime theTime = DateTime.Now;

                                    try
                                    {
                                        String filename_const = CentralPluginDirectory + "ConstancyTests\\";
                                        System.IO.Directory.CreateDirectory(filename_const);

                                        // The raw file name is the current time in the pattern
                                        // yyyy_MM_dd-HH_mm_ss followed by _raw.tif. The filtered
                                        // output uses the same stem with _raw removed.
                                        filename_const = filename_const + theTime.ToString("yyyy_MM_dd-HH_mm_ss") + "_raw.tif";
                                        _log.Debug("_Device.GetImage( " + filename_const + " )");

                                        _Device.GetImage(filename_const);


                                        String xmlFilterPath = SidexisPath + "Omega\\Omega_XIOSScan_neutral.xml";
                                        string destinationPath = filename_const.Replace("_raw.tif", ".tif");

                                        // Filter applies the neutral Omega settings file under
                                        // SidexisPath to the raw image. A return of 0 means
                                        // success, and only then is ConstCheckImage pointed at the
                                        // filtered file. Any other code is logged with an E prefix
                                        // and reported in a message box.
                                        int retVal = Filter(filename_const, destinationPath, xmlFilterPath);

                                        if (retVal != 0)
                                        {
                                            _log.Error(StringResource.FILTER_ERROR + " E" + retVal.ToString());
                                            MessageBox.Show("Omega filter error! Can not complete.", StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                        }
                                        else
                                        {
                                            ConstCheckImage = destinationPath;
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        _log.Error(e.Message);
                                    }
                                    break;

                                default:
                                    _log.Error("Unexpected image received in workflow " + _Workflow.ToString());
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Fatal("got exception in ImageAvailable(): " + e.Message);
                    }
                }
                else
                {
                    // While the stop flag is clear, a disconnected device leads this method to
                    // requeue itself, repeating until the connection returns. Once the flag is
                    // set, the image is dropped after a fatal log entry.
                    if (DotNetPluginReady == false)
                    {
                        _log.Warn("_Device.IsConnected == false");
                        _taskQueue.AddTask(() =>
                        {
                            ImageAvailable();
                        });
                        _log.Debug("Add Task ImageAvailable( )");
                    }
                    else
                    {
                        _log.Fatal("Cound not get ready with ImageAvailable()");
                    }
                }
            }
        }

        /// <summary>
        /// Device state-change handler: it filters the new state on the calling thread and queues
        /// the StateChanged(ScannerState) overload for ordered processing. It returns early when
        /// there is no device or when the stop flag is set.
        /// </summary>
        void StateChanged(object sender, EventArgs eventArgs)
        {
            if (_Device == null)
            {
                _log.Error("Method StateChanged:_Device == null, exiting");
                return;
            }

            try
            {
                if (DotNetPluginReady == true)
                {
                    _log.Info("Method ProcessScreenState: DotNetPluginReady == true, exiting");
                    return;
                }

                // While disconnected, the handler blocks the calling thread for 200 ms and then
                // requeues the same event. This repeats until the device reconnects or the stop
                // flag is set.
                if (_Device.IsConnected == false)
                {
                    _log.Warn("State received, but _Device.IsConnected == false. Requeue it");

                    Thread.Sleep(200);
                    _taskQueue.AddTask(() =>
                    {
                        StateChanged(sender, eventArgs);
                    });
                    return;
                }

                // The state is read once and captured in the queued task, so later device changes
                // do not alter what that task processes.
                ScannerState state = _Device.State;
                _log.Debug("Event StateChanged(object sender, EventArgs eventArgs) New state is " + state.ToString());

                // These states are logged and dropped, so they never reach the queued state
                // handler.
                if (
                    (ScannerState.EraseFailure == state) ||
                    (ScannerState.Poweroff == state) ||
                    (ScannerState.RescueComplete == state) ||
                    (ScannerState.RescueFailure == state) ||
                    (ScannerState.ScanInterrupted == state)
                    )
                {
                    _log.Warn("Not handeled state received: " + state.ToString());
                    return;
                }

                // On a lost connection, the keyboard and buzzer are switched off if the device
                // still reports being connected. The state is then queued like any other.
                if (
                    (ScannerState.NotAvailable == state) ||
                    (ScannerState.HostConnectionLost == state)
                    )
                {
                    if (_Device.IsConnected)
                    {
                        KeybordOn(false);
                    }
                }

                _taskQueue.AddTask(() =>
                {
                    StateChanged(state);
                });
                _log.Debug("Add Task StateChanged( " + _Device.State.ToString() + " )");
            }
            catch (Exception e)
            {
                _log.Error("Exception in StateChanged: " + e.Message);
                return;
            }
        }
    }
}
