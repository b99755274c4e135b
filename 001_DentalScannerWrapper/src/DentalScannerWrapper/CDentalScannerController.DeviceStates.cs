/*
 * Turns scanner state notifications into the next screen state of the Scan, Erase, Clean and
 * ConstCheck workflows, and shows the device errors and lost connections that come up along the
 * way. StateChanged runs under thisLock and ignores every state once DotNetPluginReady is set.
 * Otherwise it picks a ScreenState from the device state, the current _Workflow and _ScreenState,
 * and hands that choice to ProcessScreenState. Most device commands and follow-up steps, such as
 * Scan, Erase or setting DotNetPluginReady, are enqueued on _taskQueue rather than run inline. The
 * Locked state goes through InitialSettings, and ProcessKey reduces the device key mask to one
 * Key and enqueues it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using Obroria.Api.DentalScanner741;
using DentalScannerWrapper.Resources;

namespace DentalScannerWrapper
{
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        /// <summary>
        /// Handles one device state notification: it reports the state through
        /// ScannerStatusChanged, chooses nextScreenState in the switch and always ends in
        /// ProcessScreenState unless it returns early or throws. Branches that assign nothing leave
        /// nextScreenState at Invalid, and that value is passed on unchanged. Examples are the
        /// Error case, WaitingForImagePlate while the screen is Open, and a ReadyForScanning whose
        /// screen state does not match the workflow.
        /// </summary>
        private void StateChanged(ScannerState scannerState)
        {
            // The whole handler holds thisLock, so two state notifications never interleave their
            // reads and writes of _ScreenState, _Workflow and the dialogs.
            lock (thisLock)
            {
                try
                {
                    _log.Debug("StateChanged( " + scannerState.ToString() + " ) - ScreenState is " + _ScreenState.ToString());
                    // Once DotNetPluginReady is true, every later notification stops here before
                    // any screen state is computed, until something sets it back to false. So each
                    // branch below that sets or enqueues it ends this controller's reaction to
                    // device states.
                    if (DotNetPluginReady)
                    {
                        _log.Info("Method ProcessScreenState: DotNetPluginReady == true, exiting");
                        return;
                    }
                    _log.Debug("StateChanged( " + scannerState.ToString() + " ) - ScreenState is " + _ScreenState.ToString());

                    // Invalid is the fallback handed to ProcessScreenState whenever no case below
                    // assigns a state.
                    ScreenState nextScreenState = ScreenState.Invalid;

                    // ScannerStatusChanged is an optional callback and receives the translated
                    // state text before the _Device check, so listeners see the state even when no
                    // device is attached.
                    if (null != ScannerStatusChanged)
                    {
                        ScannerStatusChanged(TranslateScannerState.ScannerStateToString(scannerState));
                    }
                    if (null == _Device)
                    {
                        _log.Error("Method StateChanged:_Device == null, exiting");
                        return;
                    }

                    // This runs for every state notification while the screen shows CleanTray,
                    // whatever the new scanner state is, and it is queued before the switch below
                    // adds its own tasks.
                    if (ScreenState.CleanTray == _ScreenState)
                    {
                        /// <remarks>Since the plugin has moved the device into an uninitialized state, we 
                        /// free the plugin from isolation behavior after the scanner was cleaned. This
                        /// is also needed for the other workflows, since for each of them the tray must
                        /// be cleaned before. Clean is now the default state after boot.</remarks>
                        _taskQueue.AddTask(() => { DotNetPluginReady = true; });
                    }

                    switch (scannerState)
                    {
                        // A device error only reports, enables closing and possibly enqueues
                        // recovery; nextScreenState stays Invalid.
                        case ScannerState.Error:
                            // The text "no connection" doubles as the marker for a null
                            // _Device.Error. The branch below therefore only dereferences
                            // _Device.Error when it was non-null when read here.
                            string sCurrentError = "no connection";

                            try
                            {
                                // A non-null error becomes its number as decimal text, for example
                                // error number 2105 gives "2105". That same text is sent to
                                // ScannerStatusChanged and shown to the user.
                                sCurrentError = ((_Device.Error == null) ? "no connection" : $"{_Device.Error.Number}");
                                _log.Error("Error Occured: " + sCurrentError);

                                if (null != ScannerStatusChanged)
                                {
                                    ScannerStatusChanged(sCurrentError);
                                }
                                // Each open dialog gets its close button enabled, so the user can
                                // leave a dialog stuck by the error.
                                if (null != _ScanDialog)
                                {
                                    _ScanDialog.EnableClose(true);
                                }
                                if (null != _StatusDialog)
                                {
                                    _StatusDialog.EnableClose(true);
                                }
                                if (null != _ConfigurationDialog)
                                {
                                    _ConfigurationDialog.EnableClose(true);
                                }
                                if (!(sCurrentError.Equals("no connection")))
                                {
                                    _log.Debug("Add Task _Device.UnloadImagePlate()");
                                    // Error numbers are split into three ranges. From 2000 up to
                                    // 6999, for example 2500, unload, retract and plugin release
                                    // are queued and a message is shown. Below 2000, for example
                                    // 1500, the errors are cleared at once and a desktop message
                                    // box is shown. From 7000 upward, nothing more happens after
                                    // the dialogs are enabled.
                                    if (_Device.Error.Number < 7000)
                                    {
                                        if (_Device.Error.Number >= 2000)
                                        {
                                            // The three tasks are enqueued in this order, so the
                                            // plate is unloaded before the slider retracts, and
                                            // the plugin is released only after both.
                                            _taskQueue.AddTask(() => { _Device.UnloadImagePlate(); });
                                            _taskQueue.AddTask(() => { _Device.RetractSlider(); });

                                            _log.Debug("Add Task DotNetPluginReady = true; ");
                                            _taskQueue.AddTask(() => { DotNetPluginReady = true; });

                                            System.Windows.Forms.MessageBox.Show(StringResource.DisplayMemoryPage_10_center + ": " + sCurrentError);
                                        }
                                        else
                                        {
                                            _log.Info("Call ClearDeviceErrors");
                                            // ClearDeviceErrors is called directly rather than
                                            // queued, so the device error is cleared before the
                                            // message box blocks this handler.
                                            _Device.ClearDeviceErrors();

                                            // In case we got this strange Error with wrong Message this must be displayed to the user!
                                            System.Windows.Forms.MessageBox.Show(StringResource.DisplayMemoryPage_19 + ": " + sCurrentError,
                                                StringResource.DisplayMemoryPage_18,
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Error,
                                                MessageBoxDefaultButton.Button1,
                                                MessageBoxOptions.DefaultDesktopOnly);
                                        }
                                    }
                                }
                                else
                                {
                                    // A null device error is shown as a lost connection, with no
                                    // recovery tasks queued.
                                    System.Windows.Forms.MessageBox.Show(StringResource.DisplayMemoryPage_14_center, StringResource.DisplayMemoryPage_18,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                }
                            }
                            catch (Exception z)
                            {
                                _log.Error("Exception on access to _Device.Error or _Device.Error.Number: " + z.ToString());
                                // Any failure reading the error releases the plugin at once rather
                                // than through the queue, so the very next notification already
                                // returns early.
                                DotNetPluginReady = true;
                            }

                            break;

                        case ScannerState.Cleaning:
                            nextScreenState = ScreenState.CleanTray;
                            break;

                        case ScannerState.CleaningFinished:
                            nextScreenState = ScreenState.CleanTray;
                            break;

                        // SelfTest and CleaningInProgress keep the current screen; only Cleaning
                        // and CleaningFinished force CleanTray.
                        case ScannerState.SelfTest:
                            nextScreenState = _ScreenState;
                            break;

                        case ScannerState.MovingToCleaningPosition:
                            nextScreenState = _ScreenState;
                            break;

                        case ScannerState.ImagePlateTypeSelectionFailure:
                            _log.Error("Error Occured: ImagePlateTypeSelectionFailure");
                            nextScreenState = _ScreenState;
                            break;

                        case ScannerState.ImagePlateOrientationFailure:
                            _log.Error("Error Occured: ImagePlateOrientationFailure");
                            nextScreenState = ScreenState.OrientationFailure;
                            try
                            {
                                // Unload and move to loading position share one task, so they
                                // always run back to back and in this order.
                                _taskQueue.AddTask(() => { _Device.UnloadImagePlate(); _Device.MoveToLoadingPosition(); });
                                // The try around AddTask only covers enqueuing; the device calls
                                // inside the lambda are not inside this try when the task runs.
                                _log.Debug("Add Task _Device.UnloadImagePlate(); _Device.MoveToLoadingPosition();");
                            }
                            catch (Exception z)
                            {
                                _log.Error("Got exception in _Device.UnloadImagePlate(): " + z.ToString());
                            }
                            break;

                        case ScannerState.ReadyForScanning:

                            // A ReadyForScanning only starts work when the screen already shows
                            // the matching insert prompt. Scan with Insert queues Scan() and shows
                            // Scanning; Erase with InsertErase queues Erase(); ConstCheck with
                            // ConstCheckInsert queues ScanConstCheck(). Any other pairing only
                            // logs a warning and leaves Invalid.
                            switch (_Workflow)
                            {
                                case Workflow.Erase:
                                    if (ScreenState.InsertErase == _ScreenState)
                                    {
                                        nextScreenState = ScreenState.Erasing;
                                        _taskQueue.AddTask(() => { Erase(); });
                                        _log.Debug("Add Task Erase()");
                                    }
                                    else
                                    {
                                        _log.Warn("Got ScannerState.ReadyForScanning, _ScreenState is " + _ScreenState.ToString());
                                    }
                                    break;
                                case Workflow.Scan:
                                    if (ScreenState.Insert == _ScreenState)
                                    {
                                        nextScreenState = ScreenState.Scanning;
                                        _taskQueue.AddTask(() => { Scan(); });
                                        _log.Debug("Add Task Scan()");
                                    }
                                    else
                                    {
                                        _log.Warn("Got ScannerState.ReadyForScanning, _ScreenState is " + _ScreenState.ToString());
                                    }
                                    break;
                                case Workflow.ConstCheck:
                                    if (ScreenState.ConstCheckInsert == _ScreenState)
                                    {
                                        nextScreenState = ScreenState.Scanning;
                                        _taskQueue.AddTask(() => { ScanConstCheck(); });
                                        _log.Debug("Add Task ScanConstCheck()");
                                    }
                                    else
                                    {
                                        _log.Warn("Got ScannerState.ReadyForScanning, _ScreenState is " + _ScreenState.ToString());
                                    }
                                    break;
                                // A plate that arrives ready in a workflow with no scan step, such
                                // as Clean, is unloaded and the screen goes to Error.
                                default:
                                    nextScreenState = ScreenState.Error;
                                    _log.Error("Unexpected ScannerState ReadyForScanning received in workflow " + _Workflow.ToString());
                                    _taskQueue.AddTask(() => { _Device.UnloadImagePlate(); });
                                    _log.Debug("Add Task _Device.UnloadImagePlate()");
                                    break;
                            }

                            // This check runs after the workflow switch, so an Open screen queues
                            // an extra unload even when the switch above already queued work.
                            if (_ScreenState == ScreenState.Open)
                            {
                                try
                                {
                                    _taskQueue.AddTask(() => { _Device.UnloadImagePlate(); });
                                    _log.Debug("Add Task _Device.UnloadImagePlate()");
                                }
                                catch (Exception z)
                                {
                                    _log.Error("Got exception in _Device.UnloadImagePlate(): " + z.ToString());
                                }
                            }

                            break;

                        // These transitional states keep the current screen and queue nothing.
                        case ScannerState.TestMode:
                        case ScannerState.Initialization:
                        case ScannerState.Scanning:
                        case ScannerState.Erasing:
                        case ScannerState.Transferring:
                        case ScannerState.WaitingForImagePlateBusy:
                            nextScreenState = _ScreenState;
                            break;

                        case ScannerState.NotAvailable:
                            // A lost connection releases the plugin through the queue and keeps
                            // the screen. The message is blocking and only its wording differs
                            // between the Scan workflow and all others.
                            _taskQueue.AddTask(() => { DotNetPluginReady = true; });
                            nextScreenState = _ScreenState;
                            if (Workflow.Scan == _Workflow)
                            {
                                System.Windows.Forms.MessageBox.Show("Connection to Scanner lost (NotAvailable)\n\nPlease close ScanDialog and try again.", StringResource.DisplayMemoryPage_18,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Connection to Scanner lost (NotAvailable).", StringResource.DisplayMemoryPage_18,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            }
                            break;

                        case ScannerState.WaitingForImagePlate:

                            // An Open screen while the device waits for a plate retracts the
                            // slider and leaves nextScreenState at Invalid. The state from
                            // GetInitialScreenState is not stored here.
                            if (ScreenState.Open == _ScreenState)
                            {
                                _log.Error("WaitingForImagePlate mit ScreenState.Open");
                                _taskQueue.AddTask(() => { _Device.RetractSlider(); });
                                _log.Debug("Add Task _Device.RetractSlider()");
                                GetInitialScreenState(); // We need a synchronous GetInitialScreenState() call here !!! It is not called   later from within updateScreenState()
                            }
                            else
                            {
                                _log.Debug("Workflow switch for workflow " + _Workflow.ToString());
                                // KeybordOn(true) runs before the workflow switch, so the keyboard
                                // is switched on even in the default branch that only logs.
                                KeybordOn(true);
                                switch (_Workflow)
                                {
                                    case Workflow.Scan:
                                        nextScreenState = ScreenState.Insert;
                                        break;
                                    case Workflow.Erase:
                                        // Erase and Clean need an open configuration dialog to
                                        // show their prompts. Without one, the slider is retracted
                                        // and the screen falls back to Open.
                                        if (null != _ConfigurationDialog)
                                        {
                                            nextScreenState = ScreenState.InsertErase;
                                        }
                                        else
                                        {
                                            _log.Error("Got Obroria.Api.DentalScanner741.ScannerState.WaitingForImagePlate in Workflow Erase. but _ConfigurationDialog == null!");
                                            _taskQueue.AddTask(() => { _Device.RetractSlider(); });
                                            _log.Debug("Add Task _Device.RetractSlider()");
                                            nextScreenState = ScreenState.Open;
                                        }
                                        break;
                                    case Workflow.Clean:
                                        if (null != _ConfigurationDialog)
                                        {
                                            nextScreenState = ScreenState.StartClean;
                                        }
                                        else
                                        {
                                            _log.Error("Got Obroria.Api.DentalScanner741.ScannerState.WaitingForImagePlate in Workflow Clean. but _ConfigurationDialog == null!");
                                            _log.Debug("Add Task _Device.RetractSlider()");
                                            _taskQueue.AddTask(() => { _Device.RetractSlider(); });
                                            nextScreenState = ScreenState.Open;
                                        }
                                        break;
                                    case Workflow.ConstCheck:
                                        // With an image already requested, the slider is retracted
                                        // directly instead of through the queue, and
                                        // ConstCheckReady is shown. Otherwise the user is asked to
                                        // insert the plate.
                                        if (_ImageRequested)
                                        {
                                            _log.Debug("_Device.RetractSlider()");
                                            _Device.RetractSlider();
                                            nextScreenState = ScreenState.ConstCheckReady;
                                        }
                                        else
                                        {
                                            nextScreenState = ScreenState.ConstCheckInsert;
                                        }
                                        break;
                                    default:
                                        _log.Error("Got Obroria.Api.DentalScanner741.ScannerState.WaitingForImagePlate in Workflow " + _Workflow.ToString());
                                        nextScreenState = _ScreenState;
                                        break;
                                }
                            }
                            break;

                        case ScannerState.Locked:
                            // Only a ConstCheck that has already requested its image treats
                            // Locked as the end and releases the plugin. Every other Locked
                            // pushes the stored settings to the device through InitialSettings.
                            if ((Workflow.ConstCheck == _Workflow) && _ImageRequested)
                            {
                                _taskQueue.AddTask(() => { DotNetPluginReady = true; });
                                nextScreenState = ScreenState.Open;
                            }
                            else
                            {
                                InitialSettings(ref nextScreenState);
                            }
                            break;

                        // A read failure keeps the workflow's busy screen: Scanning for Scan and
                        // ConstCheck, Erasing for Erase. Any other workflow unloads the plate and
                        // passes Invalid.
                        case ScannerState.ImagePlateReadFailure:
                            if ((Workflow.Scan == _Workflow) || (Workflow.ConstCheck == _Workflow))
                            {
                                nextScreenState = ScreenState.Scanning;
                            }
                            else if (Workflow.Erase == _Workflow)
                            {
                                nextScreenState = ScreenState.Erasing;
                            }
                            else
                            {
                                _taskQueue.AddTask(() => { _Device.UnloadImagePlate(); });
                                _log.Debug("Add Task _Device.UnloadImagePlate()");
                            }
                            break;

                        // An image left on the device is only rescued when no host connection is
                        // reported or CheckLock returns true. Otherwise the screen goes to Error
                        // and the plugin is released at once.
                        case ScannerState.LostImageFound:
                            IPAddress[] addr = Dns.GetHostAddresses(Dns.GetHostName());
                            IPAddress host = addr[addr.Length - 1];
                            IScannerPollInfo scannerPollInfo = _Device.PollInfo;
                            if ((null != scannerPollInfo) && scannerPollInfo.HostConnected && (!CheckLock()))
                            {
                                nextScreenState = ScreenState.Error;
                                DotNetPluginReady = true;
                            }
                            else
                            {
                                Byte[] data = _Device.PatientData;
                                List<string> patientdatalist = GetStringFromByteArray(data);
                                _log.Error("LostImageFound: Got patient data: " + String.Join(" ", patientdatalist));
                                String sMeldung = StringResource.SCANNER_LOST_IMAGE_FOUND;
                                _log.Error(sMeldung + " Workflow = " + _Workflow);

                                System.Windows.Forms.MessageBox.Show(sMeldung, StringResource.WARNING,
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                // Rescue is set before ImageAvailable is called, but it only
                                // reaches ProcessScreenState after ImageAvailable returns.
                                nextScreenState = ScreenState.Rescue;
                                ImageAvailable();
                            }
                            _log.Warn("ScannerState.LostImageFound received. Rescue case!");
                            break;

                        // Rescues under the same conditions as LostImageFound, but the connected
                        // branch leaves Invalid instead of Error. The rescue branch also reloads
                        // the foil size from persistence first.
                        case ScannerState.HaveAImage:
                            scannerPollInfo = _Device.PollInfo;
                            if ((null != scannerPollInfo) && scannerPollInfo.HostConnected && (!CheckLock()))
                            {
                                DotNetPluginReady = true;
                            }
                            else
                            {
                                Byte[] data = _Device.PatientData;
                                List<string> patientdatalist = GetStringFromByteArray(data);
                                _log.Error("LostImageFound: Got patient data: " + String.Join(" ", patientdatalist));
                                String sMeldung = StringResource.SCANNER_LOST_IMAGE_FOUND;
                                _log.Error(sMeldung + " Workflow = " + _Workflow);

                                System.Windows.Forms.MessageBox.Show(sMeldung, StringResource.WARNING,
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                nextScreenState = ScreenState.Rescue;
                                // _FoilSize must be set before ImageAvailable, so the rescued
                                // image is handled with the stored foil size; a non-numeric stored
                                // value throws into the outer catch.
                                _FoilSize = Convert.ToInt32(_persistence.CurrentFoilSize);
                                _log.Info("Set foil size to " + _FoilSize.ToString());
                                ImageAvailable();
                            }
                            _log.Warn("ScannerState.HaveAImage received. Rescue case!");
                            break;

                        case ScannerState.Committing:
                            nextScreenState = _ScreenState;
                            break;

                        default:
                            _log.Error("StateChanged() to unhandeled device state: _Device.State == " + _Device.State.ToString());
                            nextScreenState = _ScreenState;
                            break;
                    }

                    // This is the only place the chosen state is applied; early returns and
                    // exceptions above skip it.
                    ProcessScreenState(nextScreenState);
                }
                catch (Exception z)
                {
                    // Exceptions from any branch end here after being logged, so the notification
                    // is dropped without changing the screen state.
                    _log.Error("Got exception in StateChanged with ScreenState " + _ScreenState + " and Obroria.Api.DentalScanner741.ScannerState " + _Device.State.ToString() + z.ToString());
                }
            }
        }

        /// <summary>
        /// Pushes stored preferences to the device when it reports Locked. It first resets
        /// nextScreenState to the current screen, and only an Open or Rescue screen replaces it
        /// with GetInitialScreenState. It also records the firmware version and may run the
        /// one-shot scanner init requested by the service dialog.
        /// </summary>
        private void InitialSettings(ref ScreenState nextScreenState)
        {
            KeybordOn(true);
            nextScreenState = _ScreenState;
            _persistence.FirmwareVersion = GetMainFirmware();

            // HighResolution true selects StandardReadMod and false selects FastReadMode; there is
            // no third choice.
            if (_persistence.HighResolution)
            {
                _log.Debug("_Device.ResolutionMode = Obroria.Api.DentalScanner741.ImagePlateResolutionMode.StandardReadMod");
                _Device.ResolutionMode = Obroria.Api.DentalScanner741.ImagePlateResolutionMode.StandardReadMode;
            }
            else
            {
                _log.Debug("_Device.ResolutionMode = Obroria.Api.DentalScanner741.ImagePlateResolutionMode.FastReadMode");
                _Device.ResolutionMode = Obroria.Api.DentalScanner741.ImagePlateResolutionMode.FastReadMode;
            }
            _Device.SetBuzzerOn(_persistence.Buzzer);
            // A button sensitivity of 0 is raised to 1; any other existing value is left as the
            // device has it.
            if (0 == _Device.ButtonSensitivity)
            {
                _log.Debug("_Device.ButtonSensitivity = 1");
                _Device.ButtonSensitivity = 1;
            }
            _log.Debug("_StandbyTime = _Device.DiplayStandByTime");
            // The device standby time is saved before it is overwritten with 0, once a job: a
            // later run would save the 0 written here.
            if (!_StandbyTimeSaved)
            {
                _StandbyTime = _Device.DiplayStandByTime;
                _StandbyTimeSaved = true;
            }
            _log.Debug("_Device.DiplayStandByTime = 0");
            _Device.DiplayStandByTime = 0;

            try
            {
                // A failure in InitLocalPages is only logged, so the service dialog handling and
                // screen state below still run.
                InitLocalPages();
            }
            catch (Exception z)
            {
                _log.Error("Exception in InitLocalPages(): " + z.Message);
            }
            if (null != _ServiceDialog)
            {
                if (_ServiceDialog.InitScanner)
                {
                    // InitScanner is a one-shot request: the flag is cleared right after the call,
                    // so the next Locked does not run it again.
                    InitScanner();
                    _ServiceDialog.InitScanner = false;
                }
                // Only in case of not firmware update in wrapper, since done in wrapper only when user presses Close.
                if (!_ServiceDialog.FirmwareUpdate)
                {
                    _taskQueue.AddTask(() => { DotNetPluginReady = true; });
                }
            }

            if ((ScreenState.Open == _ScreenState) || (ScreenState.Rescue == _ScreenState))
            {
                nextScreenState = GetInitialScreenState();
            }
            // ScannerWorkflow is assigned last, after any GetInitialScreenState call, and always
            // gets the current _Workflow.
            ScannerWorkflow = _Workflow;
        }

        /// <summary>
        /// Reads the device key mask when the key event fires and enqueues ProcessKey(Key) for one
        /// key, but only while the keyboard is on.
        /// </summary>
        private void ProcessKey(object sender, EventArgs eventArgs)
        {
            {
                _log.Debug("Event ProcessKey(object sender, EventArgs eventArgs) Key is " + _Device.KeyState.ToString());

                // Let the Scanner-Test application(!!) see all the possible key combinations
                Key key = 0;
                // Every Key value whose bits overlap KeyState matches, and the loop keeps the last
                // match in the order Enum.GetValues returns. For example, with two keys pressed,
                // only the later one in that order is handled.
                foreach (Key scannerKey in Enum.GetValues(typeof(Obroria.Api.DentalScanner741.Key)))
                {
                    if ((_Device.KeyState & (ushort)scannerKey) != 0)
                    {
                        key = scannerKey;
                    }
                }
                // A mask with no matching Key, such as a release, ends the event without a log
                // entry beyond the one above.
                if (0 == key)
                {
                    return;
                }
                if (false == _KeyboardOn)
                {
                    _log.Info("ProcessKey received when _KeyboardOn was false. Ignore the key");
                    return;
                }
                // InBotKey and InvalidMove are rejected after the keyboard check, so they are only
                // logged as invalid while the keyboard is on.
                if (Key.InBotKey == key || Key.InvalidMove == key)
                {
                    _log.Error("ProcessKey( " + key.ToString() + " ) called. Key is invalid");
                    return;
                }
                
                // The key is copied into a local before the lambda is built, so the queued task
                // handles the key read now, not a later KeyState.
                _taskQueue.AddTask(() => { ProcessKey(key); });
                _log.Debug("Enqueued Task ProcessKey( " + key.ToString() + " )");
            }
        }
    }
}
