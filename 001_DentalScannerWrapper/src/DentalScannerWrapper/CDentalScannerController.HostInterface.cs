/*
 * Implements the host-facing side of the scanner controller: the host picks a workflow (scan,
 * service, erase, clean, constancy check) through the Start* methods, then polls GetImage, State
 * and Ready while dialogs and device events do the work. Start connects to the scanner at the
 * stored IP and port, checks the device lock and compares plugin and firmware major.minor
 * versions, trims backup folders and wires device events to dialogs and handlers. The shared
 * fields _Workflow, DotNetPluginReady and _ShutDownCompleted carry the protocol: a host workflow
 * begins only from Workflow.None, setting DotNetPluginReady makes Ready() queue ShutDown, and
 * Ready() reports completion once shutdown has finished. Service access runs StartService, then
 * Authorize, then SetAuthorized.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Obroria.Api.DentalScanner741;
using Obroria.Api.DentalScanner741.Exceptions;
using DentalScannerWrapper.Resources;

namespace DentalScannerWrapper
{
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        /// <summary>
        /// Event handler that switches to the plate-erase workflow. A connected device only needs
        /// its slider retracted and the erase screen shown; otherwise Start() opens the device
        /// first, with _Workflow already set to Erase.
        /// </summary>
        public void StartErasePlateWorkflow(object sender, EventArgs e)
        {
            _log.Info("StartErasePlateWorkflow() called");
            try
            {
                // While the tray-cleaning screen is active the erase request is ignored, and the
                // plugin is marked ready so the host's Ready() poll can finish.
                if (ScreenState.CleanTray != _ScreenState)
                {
                    _Workflow = Workflow.Erase;
                    if ((_Device != null) && _Device.IsConnected)
                    {
                        _log.Debug("_Device.RetractSlider()");
                        _Device.RetractSlider();
                        ProcessScreenState(ScreenState.StartErase);
                    }
                    else
                    {
                        // The boolean result of Start() is not checked here; Start sets
                        // DotNetPluginReady itself on its failure paths.
                        Start();
                    }
                }
                else
                {
                    DotNetPluginReady = true;
                }
            }
            catch (System.Exception x)
            {
                // Any failure marks the plugin ready, which makes Ready() queue ShutDown instead
                // of leaving the host waiting.
                DotNetPluginReady = true;
                _log.Fatal("Exception in StartErasePlateWorkflow: " + x.Message);
            }

        }

        /// <summary>
        /// Same sequence as StartErasePlateWorkflow, but for tray cleaning: sets Workflow.Clean and
        /// either retracts the slider and shows the StartClean screen, or runs Start() when no
        /// device is connected.
        /// </summary>
        public void StartCleanTrayWorkflow(object sender, EventArgs e)
        {
            try
            {
                // A request that arrives while the CleanTray screen is already showing only marks
                // the plugin ready.
                if (ScreenState.CleanTray != _ScreenState)
                {
                    _log.Info("StartCleanTrayWorkflow() called");
                    _Workflow = Workflow.Clean;
                    if ((_Device != null) && _Device.IsConnected)
                    {
                        _log.Debug("_Device.RetractSlider()");
                        _Device.RetractSlider();
                        ProcessScreenState(ScreenState.StartClean);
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
            catch (System.Exception x)
            {
                DotNetPluginReady = true;
                _log.Fatal("Exception in StartCleanTrayWorkflow: " + x.Message);
            }
        }

        /// <summary>
        /// Restrict Test/Scan path and backup directory to a maximum number of files
        /// </summary>
        /// <param name="path">Test/Scan path or ScanBackup</param>
        /// <param name="maxSize">maximum number of files</param>
        public void ShrinkSizeOfDir(String path, int maxSize)
        {
            _log.Debug("ShrinkSizeOfDir( " + path + maxSize.ToString() + " )");
            if (Directory.Exists(path))
            {
                // The .tif count decides whether trimming is needed; a missing directory is
                // silently skipped.
                var files = Directory.EnumerateFiles(path, "*.tif");
                int count = files.Count();
                // Files are ordered newest first by creation time and the first maxSize are
                // skipped, so the older rest is deleted. Example: 12 files with maxSize 10 deletes
                // the 2 oldest; with maxSize 0 every file goes.
                if (count > maxSize)
                {
                    // keep the newest files and remove the rest
                    List<FileInfo> toRemove = new DirectoryInfo(path).EnumerateFiles("*.tif")
                    .OrderByDescending(f => f.CreationTime)
                    .Skip(maxSize)
                    .ToList();
                    // Every name is logged before any delete runs; a delete that throws stops the
                    // remaining deletions and the exception reaches the caller.
                    toRemove.ForEach(f => { _log.Debug("delete file " + f.Name); });
                    toRemove.ForEach(f => { f.Delete(); });
                }
            }
        }

        /// <summary>
        /// Opens and configures the device for the current _Workflow, which callers set beforehand.
        /// Returns false after showing a message on every failure path, usually with
        /// DotNetPluginReady set so Ready() can wind down. Init() and CreateScannerInterface() run
        /// first because _Device is used throughout the rest of the method.
        /// </summary>
        public bool Start()
        {
            _log.Info("Start() called with workflow " + _Workflow);

            // Must run before any form below is created for the visual styles to apply to it.
            System.Windows.Forms.Application.EnableVisualStyles(); // WIn 8 Aero-style windows

            try
            {
                if (!Init())
                {
                    return false;
                }

                CreateScannerInterface();

                // open service dialog here so that user can see process in mode 'Authorize Administrator mode'
                if ((Workflow.Service == _Workflow) && (_ServiceDialog != null) && (_StatusDialog == null))
                {
                    // The status dialog gets scanner status, device errors and state changes, and
                    // its closing is routed to StatusDialogClosing. It is created once, guarded by
                    // the null check.
                    _StatusDialog = new Resources.StatusDialog(ref _persistence);
                    _ScannerStatusChangedEvent += new ScannerStatusChangedHandler(_StatusDialog.SetStatus);
                    _Device.ErrorChanged += new EventHandler(_StatusDialog.SetError);
                    _Device.ErrorChanged += new EventHandler(_StatusDialog.DelegateUpdate);
                    _Device.StateChanged += new EventHandler(_StatusDialog.DelegateUpdate);
                    _StatusDialog.FormClosing += StatusDialogClosing;
                    _StatusDialog.Show();
                }

                // open ScanDialog here to react to requests from the device
                if (Workflow.Scan == _Workflow)
                {
                    // The scan dialog is reused if it already exists; it is placed at the position
                    // from SetDialog and shown as an owned window of the host handle.
                    if (_ScanDialog == null)
                    {
                        _ScanDialog = new ScanDialog(ref _persistence);
                        if(_ScanDialog == null)
                        {
                            _log.Fatal("Could not create ScanDialog");
                            MessageBox.Show("Could not create ScanDialog. Is this an allowed windows system?", StringResource.DisplayMemoryPage_18,
                                MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            Application.Exit();
                        }
                    }
                    _ScanDialog.Location = _ScanDlgLocation;
                    _log.Debug(" _ScannerStatusChangedEvent += _ScanDialog.SetStatusScanner");
                    this._ScannerStatusChangedEvent += new ScannerStatusChangedHandler(_ScanDialog.SetStatusScanner);
                    this._PluginStatusChangedEvent += new PluginStatusChangedHandler(_ScanDialog.SetStatusPlugin);
                    _ScanDialog.Show(new Win32Window(_hParentWnd));
                    _ScanDialog.FormClosing += new System.Windows.Forms.FormClosingEventHandler(ScanDialogClosing);
                    // Starts not ready, so GetImage answers "wait" until the dialog reports that
                    // scanning has finished.
                    _ScanDialog.Ready = false;
                }

                // just a validity check
                System.Net.IPAddress.Parse(_persistence.IP_Address);
                int.Parse(_persistence.Port);

                string logPath = LogFilePath();

                try
                {
                    // restrict Test or Scan path and backup directory to the maximum number of backup files
                    ShrinkSizeOfDir(_persistence.ScanBackupPath, _persistence.MaxBackupFiles);
                    // The constancy-test folder under the plugin directory is trimmed to the same
                    // file limit as the scan backup folder.
                    ShrinkSizeOfDir(CentralPluginDirectory + "ConstancyTests\\", _persistence.MaxBackupFiles);

                    _Device.StateChanged += new EventHandler(StateChanged);
                    _log.Debug("Register Event _Device.ImageAvailAfterEarseChanged");
                    _Device.ImageAvailAfterEarseChanged += new EventHandler(ImageAvailable);
                    _log.Debug(String.Format("_Device.InitializeAndSelect({0}, {1}, {2})",
                        _persistence.IP_Address.ToString(), _persistence.Port.ToString(), logPath));
                    // Connects with IP, subnet mask and port from persistence and passes the log
                    // path to the device API.
                    Boolean result = _Device.InitializeAndSelect(IPAddress.Parse(_persistence.IP_Address),
                        IPAddress.Parse(_persistence.SubnetMask), int.Parse(_persistence.Port), logPath);
                    if (!result)
                    {
                        // A false result is treated as a possible lock by another computer;
                        // CheckLock decides whether this machine owns the lock and continues only
                        // if it does.
                        _log.Warn("InitializeAndSelect returned false");
                        // this MessageBox is to notify the user to stop trying to access
                        if (!CheckLock())
                        {
                            DotNetPluginReady = true;
                            return false;
                        }
                    }
                    _Device.ErrorChanged += new EventHandler(ErrorChanged);
                    _log.Debug("_Device.SetAlivePollingTime( " + _persistence.AliveTime.ToString() + " )");
                    // The alive polling interval comes from persistence.AliveTime.
                    _Device.SetAlivePollingTime(_persistence.AliveTime);

                    // Firmware update - if the API-Version of this plugin and the firmware of IO-Scanner mismatch
                    String currentPluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    if (PluginVersion != currentPluginVersion)
                    {
                        _log.Warn("Different XIOS Scan plugin versions detected: Plugin version used: "
                            + currentPluginVersion + " Plugin version on scanner: " + PluginVersion);

                        string[] arrScanner = PluginVersion.Split('.');
                        string[] arrPlugin = currentPluginVersion.Split('.');
                        // split major and minor version; build version and revision can be different
                        if ((arrScanner.Length < 2)
                            || ((arrScanner[0] != arrPlugin[0]) || (arrScanner[1] != arrPlugin[1])))
                        {
                            // Outside the service workflow a mismatch only shows the update
                            // message and marks the plugin ready; Start then returns false.
                            if (_ServiceDialog == null)
                            {
                                System.Windows.Forms.MessageBox.Show(StringResource.SERVICE_UPDATE_NEEDED,
                                    StringResource.WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                DotNetPluginReady = true;
                            }
                            else
                            {
                                // When the service dialog requests scanner initialisation, Start
                                // returns true despite the mismatch so the service workflow can go
                                // on.
                                if (_ServiceDialog.InitScanner)
                                {
                                    return true;
                                }
                                System.Windows.Forms.MessageBox.Show(StringResource.SERVICE_UPDATE_NEEDED,
                                    StringResource.WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            }
                            return false;
                        }
                    }
                }
                catch (Obroria.Api.DentalScanner741.Exceptions.DeviceCapturedFromAnotherComputer ex)
                {
                    // The device API reports by this exception that another computer holds the
                    // scanner; the user is told and the plugin marked ready.
                    _log.Info("Scanner ist locked");
                    System.Windows.Forms.MessageBox.Show("Scanner is locked. " + ex.Message);
                    DotNetPluginReady = true;
                    return false;
                }
                catch (System.Exception ex)
                {
                    // Any other failure during connect is logged with the address, port and log
                    // path, and shown with the exception source and message.
                    _log.Fatal(String.Format("Could not initialize device driver with Initialize({0}, {1}, {2})", 
                        _persistence.IP_Address.ToString(), _persistence.Port.ToString(), logPath));
                    _log.Fatal("Exception from " + ex.Source + " -> " + ex.ToString());
                    System.Windows.Forms.MessageBox.Show(String.Format(StringResource.SCANNER_ERROR_IP_ADR,
                        _persistence.IP_Address.ToString(), _persistence.Port.ToString()) + "\n\n Detailed description from " + ex.Source + " --> " + ex.Message,
                        StringResource.SCANNER_ERROR_IP_ADR, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    DotNetPluginReady = true;
                    return false;
                }

                _log.Debug("_Device.State: " + _Device.State);
                // A connection that succeeds but leaves the scanner in Error state prompts the
                // user with the error number, asking whether to reset it; only a Yes answer calls
                // ClearDeviceErrors.
                if(ScannerState.Error == _Device.State)
                {
                    _log.Error("Initialize successfull, but scanner is in state Error" + _Device.State);
                    if (DialogResult.Yes == System.Windows.Forms.MessageBox.Show(
                        ("Error number: " + _Device.Error.Number + "\nSoll der Fehler zurückgesetzt werden?"),
                        _Device.State.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly ))
                    {
                        _log.Info("Call ClearDeviceErrors");
                        // clear error
                        _Device.ClearDeviceErrors();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Outer catch for failures outside the inner block: Init, dialog creation, address
                // parsing or the error-state prompt. The host's _ShowError callback, when set,
                // receives the message too.
                string source = ex.Source;
                string message = ex.Message;
                _log.Fatal("Exception from " + source + " -> " + message);
                string errorText = "Error while connecting to IO-Scanner!\n\n"
                + "Exception from " + source + " -> " + message;
                if (_ShowError != null)
                {
                    _ShowError(message);
                }
                DotNetPluginReady = true;
                System.Windows.Forms.MessageBox.Show(errorText, 
                    StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return false;
            }
            try
            {
                // subscribe to shared-device events to get informed, if other client or device changed relevant parameters
                _log.Debug("add event handlers");
                // Handlers are added only after a successful connect; the lambdas ignore the event
                // arguments and just refresh the connected-PC state or the displayed info.
                _Device.KeyStateChanged += new EventHandler(ProcessKey);
                _Device.ConnectedPcIpAddressChanged += new EventHandler((para, dummy) => ConnectedPcIpAddressChanged());
                _Device.GainChanged += new EventHandler((para, dummy) => UpdateInfo());
                _Device.ResolutionChanged += new EventHandler((para, dummy) => UpdateInfo());
                _Device.ImagePlateTypeChanged += new EventHandler((para, dummy) => UpdateInfo());

                return true;
            }
            catch (FormatException)
            {
                System.Windows.Forms.MessageBox.Show("IP-Adress/ Port has wrong format", StringResource.DisplayMemoryPage_18,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
            catch (CommunicationTimeoutException ext)
            {
                System.Windows.Forms.MessageBox.Show(ext.Message, StringResource.DisplayMemoryPage_18, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1
                , MessageBoxOptions.DefaultDesktopOnly);
            }
            catch (InproperImagePlateException exi)
            {
                System.Windows.Forms.MessageBox.Show(exi.Message, StringResource.DisplayMemoryPage_18, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1
                , MessageBoxOptions.DefaultDesktopOnly);
            }
            catch (System.Exception expl)
            {
                System.Windows.Forms.MessageBox.Show(expl.Message, StringResource.DisplayMemoryPage_18, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1
                , MessageBoxOptions.DefaultDesktopOnly);
            }
            return false;
        }

        /// <summary>
        /// Decides whether this computer owns the scanner lock by comparing the lock host IP from
        /// PollInfo with every address of the local host name. When none matches, it stops the task
        /// queue, disposes the device and sets it to null, marks the plugin ready, shows who holds
        /// the lock and shuts down. Returns true only when a local address matches.
        /// </summary>
        private bool CheckLock()
        {
            // see if this user is the lock owner
            IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());
            IScannerPollInfo poll = _Device.PollInfo;

            bool lockOwner = false;
            foreach (IPAddress localIP in ((null != poll) && (null != poll.HostIp)) ? localIPs : new IPAddress[0])
            {
                _log.Debug("compare IP " + localIP.ToString() + " with lock-IP " + poll.HostIp.ToString());
                if (poll.HostIp.Equals(localIP))
                {
                    _log.Debug("Own lock found");
                    lockOwner = true;
                    break;
                }
            }
            if ((false == lockOwner))
            {
                _taskQueue.Stop();
                _Device.Dispose();
                _Device = null;
                _DotNetPluginReady = true;
                String dlgInfo = "Scanner is locked by ";
                String logInfo = StringResource.SCANNER_IS_LOCKED;
                // The lock holder's address is appended to the message only when poll and HostIp
                // are present.
                if ((null != poll) && (null != poll.HostIp))
                {
                    dlgInfo += poll.HostIp.ToString();
                    logInfo += poll.HostIp.ToString();
                }
                _log.Warn(logInfo);
                System.Windows.Forms.MessageBox.Show(logInfo, StringResource.WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                ShutDown();
            }
            return lockOwner;
        }


        /// <summary>
        /// Steps the foil size through 0..3 with wrap-around: increasing from 3 gives 0, decreasing
        /// from 0 gives 3, and values outside the range are pulled back into it the same way. The
        /// new value is written to persistence as a string; the method returns false.
        /// </summary>
        private Boolean SetFoilSize(Boolean increase)
        {
            if (true == increase)
            {
                if (3 <= _FoilSize)
                {
                    _FoilSize = 0;
                }
                else
                {
                    _FoilSize++;
                }
            }
            else
            {
                if (0 >= _FoilSize)
                {
                    _FoilSize = 3;
                }
                else
                {
                    _FoilSize--;
                }
            }
            _log.Debug("Set foil size to " + _FoilSize.ToString());
            _persistence.CurrentFoilSize = _FoilSize.ToString();
            return false;
        }

        /// <summary>
        /// Runs OmegaFilter on an input file with an XML configuration and writes the result file.
        /// Console output is redirected into the log for the duration of the call.
        /// </summary>
        public static int Filter(string inPath, string outPath, string xmlPath)
        {
            _log.Debug(String.Format("Omega config file: {0}", xmlPath));
            _log.Debug("Omega Input : " + inPath);
            _log.Debug("Omega Output : " + outPath);
            ConsoleRedirector.Attach(_log);
            // Stays 99 when OmegaFilter throws, so the caller sees 99 as the result of a failed
            // call.
            int result = 99;
            try
            {
                _log.Debug("Calling OmegaFilter()");
                result = OmegaFilter(inPath, outPath, xmlPath);
            }
            catch (Exception e)
            {
                _log.Error("Exception occured: " + e.Message);
            }
            // Placed after the catch, so the redirection is undone whether or not OmegaFilter
            // threw.
            ConsoleRedirector.Detach();
            return result;
        }

        public void ScanDialogFinalRequest(object sender, EventArgs e)
        {
            _log.Debug("ScanDialogFinalRequest received. Set ReadyCountdown = 0;");
            // Sets the ready countdown to zero once the scan dialog makes its final request.
            ReadyCountdown = 0;
        }

        public void LogStatusPlugin(String status)
        {
            _log.Info("Plugin status: " + status);
        }

        /// <summary>
        /// Polled by the host for image number no; the reply is either a file path or a status
        /// string. In the scan workflow it returns the path once the dialog is ready and no is
        /// within ScannedImages, "ready" when no is past the last image, and "wait" before that.
        /// </summary>
        public String GetImage(int no)
        {
            _log.Info("IDentalScannerWrapper->GetImage(" + no + ") called");
            switch (_Workflow)
            {
                case Workflow.Scan:
                    if (_ScanDialog == null)
                    {
                        _log.Error("IDentalScannerWrapper->GetImage: Wait for created ScanDialog");
                        return "wait for created ScanDialog";
                    }
                    if (_ScanDialog.Ready)
                    {
                        if (_ScanDialog.ScannedImages.Count > no)
                        {
                            _log.Info("IDentalScannerWrapper->GetImage returns path " + _ScanDialog.ImagePath(no));
                            return (_ScanDialog.ImagePath(no));
                        }
                        else
                        {
                            return ("ready");
                        }
                    }
                    else
                    {
                        return ("wait");
                    }

                // In the constancy check, index 0 returns the single check image; other indexes
                // return a wait text until Ready() is true and then drop through to "ready".
                // Ready() can queue ShutDown as a side effect.
                case Workflow.ConstCheck:
                    if (ConstCheckImage == null)
                    {
                        if (this.Ready())
                        {
                            return ("ready");
                        }
                        else
                        {
                            _log.Debug("IDentalScannerWrapper->GetImage: Wait for finished ConstCheck - workflow");
                            return ("wait for ConstCheck image");
                        }
                    }
                    else
                    {
                        if (0 == no)
                        {
                            return (ConstCheckImage);
                        }
                        else if (!Ready())
                        {
                            _log.Debug("IDentalScannerWrapper->GetImage: Wait for finished ConstCheck - workflow");
                            return ("wait for finished ConstCheck - workflow");
                        }
                    }
                    break;
                default:
                    break;
            }
            // Every other workflow, and a constancy check that is finished, returns "ready".
            return "ready"; // old behavior

        }

        /// <summary>
        /// Stores the host window handle and dialog position that Start() later uses to show the
        /// scan dialog, so it must be called before Start for the placement to apply.
        /// </summary>
        public void SetDialog(int hParentWnd, int x, int y, int width, int height)
        {
            _log.Info("IDentalScannerWrapper->SetDialog(" + hParentWnd + x + y + width + height + ") called");
            // C# window will be a child of C++ parent window (CSI_APP)
            _hParentWnd = new IntPtr(hParentWnd);
            _ScanDlgLocation = new Point(x, y);
            // ScanDialog will be opened in  CDentalScannerController.Start(); 
        }

        /// <summary>
        /// Counters that thin out the Ready() debug and info logs while the host polls repeatedly.
        /// </summary>
        int _LogReadyLimiter = 0;
        int _LogCompletedLimiter = 0;

        /// <summary>
        /// Called by ConstancyCheck
        /// </summary>
        public bool Ready()
        {
            // The || short-circuits, so the counter only advances while not ready. Trace: calls 1
            // to 10 log, call 11 finds 10, fails and resets to 0, so about ten of every eleven
            // waiting polls are logged.
            if (DotNetPluginReady || _LogReadyLimiter++ < 10)
            {
                _log.Debug("Ready check, DotNetPluginReady = " + DotNetPluginReady);
            }
 			else
            {
                // reset the trace limiter
                _LogReadyLimiter = 0;
            }
           
            if (DotNetPluginReady)
            {
                // A ShutDown task is queued on every poll once the plugin is ready, not just the
                // first one.
                _taskQueue.AddTask(() => ShutDown());

                // Each workflow returns the shutdown state only when its own dialog reports ready;
                // otherwise it falls through to the common return below.
                switch (_Workflow)
                {
                    case Workflow.Scan:
                        if ((_ScanDialog != null) && (_ScanDialog.Ready))
                        {
                            _log.Info("IDentalScannerWrapper->Ready() Because _ScanDialog.Ready is true this returns _ShutDownCompleted == " + _ShutDownCompleted);
                            return (_ShutDownCompleted);
                        }
                        break;
                    case Workflow.Service:
                        if (_StatusDialog != null)
                        {
                            _log.Info("IDentalScannerWrapper->Ready() Call _StatusDialog.Ready");
                            if (_StatusDialog.Ready)
                            {
                                _log.Info("IDentalScannerWrapper->Ready() Because _ScanDialog.Ready is true this returns _ShutDownCompleted == " + _ShutDownCompleted);
                                return (_ShutDownCompleted);
                            }
                        }
                        else
                        {
                            // A service workflow without a status dialog answers true at once,
                            // without waiting for shutdown.
                            _log.Info("IDentalScannerWrapper->Ready() returns true, because _StatusDialog was not created (Cancel or error occured)");
                            return true;
                        }
                        break;
                    case Workflow.Properies:
                        if ((_ConfigurationDialog != null) && (_ConfigurationDialog.Ready))
                        {
                            _log.Info("IDentalScannerWrapper->Ready() Because _ScanDialog.Ready is true this returns _ShutDownCompleted == " + _ShutDownCompleted);
                            return (_ShutDownCompleted);
                        }
                        break;
                    case Workflow.ConstCheck:
                        _log.Info("IDentalScannerWrapper->Ready() returns true, because ConstCheck is ready");
                        // A constancy check needs no dialog, so readiness depends only on finished
                        // shutdown.
                        return (_ShutDownCompleted);   // ConstCheck to GO ( means: ConstancyCheckStop can be called)
                }
            }
            // else wait for DotNetPluginReady = true
            if (_ShutDownCompleted || _LogCompletedLimiter++ < 10)
            {
                _log.Info("In workflow " + _Workflow + " IDentalScannerWrapper->Ready() returns _ShutDownCompleted == " + _ShutDownCompleted);
            }
            else
            {
                _LogCompletedLimiter = 0;
            }
            // Until DotNetPluginReady is set, this returns _ShutDownCompleted.
            return (_ShutDownCompleted);
        }

        public void SetCount(int count)
        {
            _log.Info("IDentalScannerWrapper->SetCount(" + count + ") called");
            // The host's template size is stored for the scan workflow to use later.
            _ScanTemplateSize = count;
        }

        /// <summary>
        /// Takes a Windows locale ID as a decimal string, e.g. "1033". Convert.ToInt32 throws on
        /// non-numeric text, and the exception reaches the host.
        /// </summary>
        public void SetLanguage(String languageCode)
        {
            _log.Info("IDentalScannerWrapper->SetLanguage(" + languageCode + ") called");
            _LanguageCode = languageCode;
            Int32 LCId = Convert.ToInt32(languageCode);
            String culture = "";
            if (TranslateLCId.TranslateLCIdToCountryAbbr(LCId, ref culture))
            {
                // Only the language part before the dash is kept, e.g. "en-US" gives "en" and the
                // screen folder Screens\1033_en. If the translation fails, the previous
                // LanguageAbbr stays unchanged.
                LanguageAbbr = culture.Split('-')[0];
                _log.Info("Use culture " + LanguageAbbr);
                _ScreenDirectory = @"Screens\" + _LanguageCode + "_" + LanguageAbbr;
            }
            // The folder is checked relative to CentralPluginDirectory, so
            // SetCentralPluginDirectory should be called first; a missing folder forces the
            // English screens.
            if (!Directory.Exists(CentralPluginDirectory + _ScreenDirectory))
            {
                _log.Info("Screens for language " + LanguageAbbr + " not found. Fall back to English (EN)");
                _LanguageCode = "1033"; // English
                LanguageAbbr = "en"; // English
            }
            // Rebuilt after the possible fallback so the directory always matches the final code
            // and abbreviation.
            _ScreenDirectory = @"Screens\" + _LanguageCode + "_" + LanguageAbbr;
            // use it right now
            UseSetLanguage();
        }

        /// <summary>
        /// Stores one patient field at an index given by the PatientData enum. Positions outside 0
        /// to enum count minus 1 are rejected with a message and not stored.
        /// </summary>
        public void SetPatientData(int position, String data)
        {
            _log.Info("IDentalScannerWrapper->SetPatientData(" + position + ", '" + data + "') called");
            if ((position < 0) || (position >= Enum.GetValues(typeof(PatientData)).Length))
            {
                System.Windows.Forms.MessageBox.Show(String.Format("Invalid patient data position: {0} (data='{1}')",
                    position, data), StringResource.DisplayMemoryPage_18,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return;
            }
            // The birth date arrives as year-month-day and is stored in the current culture's
            // short date form, e.g. "1980-07-15" becomes the local short date. Fewer than three
            // parts, non-numeric parts or an invalid date throw to the caller.
            if ((int)PatientData.DateOfBirth == position)
            {
                // convert Date from YYYY-MM-DD to the short date format
                string[] dateComponents = data.Split('-');
                int year = Convert.ToUInt16(dateComponents[0]);
                int month = Convert.ToUInt16(dateComponents[1]);
                int day = Convert.ToUInt16(dateComponents[2]);
                DateTime tmpDate = new DateTime(year, month, day);
                _Patient[position] = tmpDate.ToShortDateString();
                return;
            }
            _Patient[position] = data;

        }

        /// <summary>
        /// Guarantees a trailing separator so paths such as CentralPluginDirectory +
        /// "ConstancyTests\\" join correctly, then makes the given directory the process working
        /// directory, which relative paths used later resolve against.
        /// </summary>
        public void SetCentralPluginDirectory(String centralPluginDirectory)
        {
            _log.Info("IDentalScannerWrapper->SetCentralPluginDirectory(" + centralPluginDirectory + ") called");
            if (centralPluginDirectory.EndsWith("\\") || centralPluginDirectory.EndsWith("/"))
            {
                CentralPluginDirectory = centralPluginDirectory;
            }
            else
            {
                CentralPluginDirectory = centralPluginDirectory + "\\";
            }
            Directory.SetCurrentDirectory(centralPluginDirectory);
        }

        public String State()
        {
            _log.Info("IDentalScannerWrapper->State() called");
            // Returns the last stored status text; this call does not query the device.
            return _Status;
        }

        /// <summary>
        /// Begins the service workflow from Workflow.None only. It creates the service dialog and
        /// raises _RequestAuthorize, which the host reads through Authorize() before calling
        /// SetAuthorized; the device itself is opened later, in SetAuthorized.
        /// </summary>
        public Boolean StartService()
        {
            _log.Info("IDentalScannerWrapper->StartService() called");
            Boolean ret = true;
            if (Workflow.None == _Workflow)
            {
                _Workflow = Workflow.Service;
                if (Init())
                {
                    _ServiceDialog = new Resources.ServiceDialog(ref _persistence);
                    _RequestAuthorize = true;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                // Any active workflow makes the request fail with a busy warning, and _Workflow is
                // left unchanged.
                String text = StringResource.MSG_BUSY;
                System.Windows.Forms.MessageBox.Show(text, StringResource.MSG_WARNING, 
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Begins the scan workflow from Workflow.None only; Init() runs here and again inside
        /// Start(), and ret is Start()'s result.
        /// </summary>
        public Boolean StartScan()
        {
            _log.Info("IDentalScannerWrapper->StartScan() called");
            Boolean ret = true;
            if (Workflow.None == _Workflow)
            {
                _Workflow = Workflow.Scan;
                // return value applies only to dialog; not to device
                if (Init())
                {
                    ret = Start(); 
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                String text = StringResource.MSG_BUSY;
                System.Windows.Forms.MessageBox.Show(text, StringResource.MSG_WARNING,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The address, gateway, port, mask, name and DHCP getters reread the persistence store on
        /// each call, so they return the stored values rather than device state.
        /// </summary>
        public String GetIpAddress()
        {
            _log.Info("IDentalScannerWrapper->GetIpAddress() called");
            _persistence.Read(false);
            return _persistence.IP_Address;
        }

        public String GetIpGateway()
        {
            _log.Info("IDentalScannerWrapper->GetIpGateway() called");
            _persistence.Read(false);
            return _persistence.IP_Gateway;
        }

        public String GetPort()
        {
            _log.Info("IDentalScannerWrapper->GetPort() called");
            _persistence.Read(false);
            return _persistence.Port;
        }

        public String GetSubnetMask()
        {
            _log.Info("IDentalScannerWrapper->GetSubnetMask() called");
            _persistence.Read(false);
            return _persistence.SubnetMask;
        }

        public String GetName()
        {
            _persistence.Read(false);
            return _persistence.ScannerName;
        }

        public Boolean GetDHCP()
        {
            _persistence.Read(false);
            // DHCP is detected by comparing the stored admin type text with the enum name of
            // adminType.DHCP.
            return (_persistence.AdminType == Resources.ServiceDialog.adminType.DHCP.ToString());
        }

        public Boolean HideScanDlg()
        {
            _log.Info("IDentalScannerWrapper->HideScanDlg() called");
            if (_ScanDialog != null)
            {
                // Only hides the scan dialog; it stays alive and can be shown again.
                _ScanDialog.Hide();
                return (true);
            }
            return false;
        }

        public void SetSidexisPath(String path)
        {
            // used for validation of Omega files
            _log.Info("IDentalScannerWrapper->SetSidexisPath(" + path + ") called");
            SidexisPath = path;
            // The plugin is marked ready when OmegaWrapper.dll is absent from the Omega subfolder
            // of the given path, but the path is still stored and added to the DLL search path.
            if (!File.Exists(SidexisPath + @"\Omega\OmegaWrapper.dll"))
            {
                _log.Fatal("File " + SidexisPath 
                    + @"\Omega\OmegaWrapper.dll does not exist");
                DotNetPluginReady = true;
            }
            // make Intel DLLs at least Sidexis-path visible (OmegaWrapper and dependent libraries)
            SetDllDirectory(SidexisPath);
        }

        /// <summary>
        /// From IDentalScannerWrapper: Authorize is to be called from StartService() to see if the 
        /// Window must be started for userName and Password by the plugin to get authorization
        /// to change Administrator settings.
        /// </summary>
        public Boolean Authorize()
        {
            _log.Info("IDentalScannerWrapper->Authorize() called");
            // Reports the flag raised by StartService; SetAuthorized clears it.
            return _RequestAuthorize;
        }

        /// <summary>
        /// Continues the service workflow after the host checked the password. On success it shows
        /// the service dialog modally; OK writes any new IP settings, opens the device through
        /// Start() and, if requested, runs the firmware update. Each later step runs only if the
        /// previous one succeeded, and a cancelled dialog or refused authorisation marks the plugin
        /// ready.
        /// </summary>
        public Boolean SetAuthorized(Boolean password_ok)
        {
            _log.Info("IDentalScannerWrapper->SetAuthorized(" + password_ok + ") called");
            _RequestAuthorize = false;
            Boolean success = _persistence.SetAuthorized(password_ok);
            if (success)
            {
                if (_ServiceDialog != null)
                {
                    if (DialogResult.OK == _ServiceDialog.ShowDialog())
                    {
                        // new installation by IO-Scans installer -> remove directory read-only attribute in bin and installer folder
                        if (_persistence.NewServerInstallation)
                        {
                            // The flag is cleared before the read-only attributes are removed, so
                            // this runs once per new installation; the installer folder is
                            // Setup\XIOScan two directory levels above the plugin directory.
                            _persistence.NewServerInstallation = false;
                            // remove read-only attribute to avoid a change of the installers XioScan entry dialog (no installer file found)
                            RemoveReadOnly(CentralPluginDirectory);
                            DirectoryInfo directory = new DirectoryInfo(CentralPluginDirectory);
                            string dirInstaller = directory.Parent.Parent.FullName + @"\Setup\XIOScan";
                            RemoveReadOnly(dirInstaller);
                        }
                        // With DHCP no IP data is taken from the dialog, and success stays true.
                        if(_ServiceDialog.AdminType != ServiceDialog.adminType.DHCP)
                        {
                            success = _ServiceDialog.GetResult(ref _persistence); // write IP-data to persistence file
                        }
                        if (success)
                        {
                            success = Start(); // open device here, so it is done just once
                        }
                        if (success && true == _ServiceDialog.FirmwareUpdate)
                        {
                            success = SoftwareUpdate();
                            DotNetPluginReady = true;
                        }
                    }
                    else
                    {
                        success = false;
                        DotNetPluginReady = true;
                    }
                }
            }
            else
            {
                // The warning text is German and says the changes are not authorised.
                System.Windows.Forms.MessageBox.Show("Änderungen nicht autorisiert", StringResource.WARNING,
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                DotNetPluginReady = true;
            }
            return (success);
        }

        /// <summary>
        /// Requires a successful Init() and then writes the new scanner name to the persistence
        /// store.
        /// </summary>
        public Boolean SetUserName(String name)
        {
            _log.Info("IDentalScannerWrapper->SetUserName(" + name + ") called");
            if (!Init())
            {
                return false;
            }
            _persistence.ScannerName = name;
            _persistence.Write(false);
            return true;
        }

        /// <summary>
        /// The out parameter is always assigned: an error text when Init() fails, otherwise the
        /// stored scanner name read back through GetName().
        /// </summary>
        public Boolean GetUserName(out String name)
        {
            _log.Info("IDentalScannerWrapper->GetUserName() called");
            if (!Init())
            {
                name = "unable to initialize";
                System.Windows.Forms.MessageBox.Show(
                    "GetUserName: " + name, StringResource.DisplayMemoryPage_18,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, MessageBoxDefaultButton.Button1
                , MessageBoxOptions.DefaultDesktopOnly);
                return false;
            }
            name = GetName();
            return true;
        }
    }
}
