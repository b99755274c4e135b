/*
 * Links the host application to the scanner device held in the static _Device, and records all
 * activity in a size-rolling log4net file. Language, workflow and plugin version are stored in the
 * device's user area. That area is read once into a static byte cache; each property edits its
 * bytes in place and then writes the whole cache back to the device. Init creates the device
 * object, the ready timer and the restored persistence state. The dialog closing handlers detach
 * their event subscriptions and set DotNetPluginReady. ShutDown detaches the device handlers,
 * returns the scanner to its idle settings and releases it, and it runs only once per instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Obroria.Api.DentalScanner741;
using DentalScannerWrapper.Config;
using DentalScannerWrapper.Resources;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace DentalScannerWrapper
{
    [ComVisible(true)]
    [ProgId("Evvovik.DentalScannerWrapper")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class CDentalScannerController : IDentalScannerWrapper
    {
        #region Fields

        #region Constants
            
        /// <summary>
        /// Both switches are compile-time constants, so any branch that tests them is fixed when
        /// the assembly is built.
        /// </summary>
        public const bool _Simulator = false;
        public const bool _OmegaExe = false;

        private int _CountdownTimerIntervall = 333; // [ms]
        /// <summary>
        /// 24 ticks at the 333 ms timer interval come to 24 × 333 = 7992 ms, which is the "~8s" in
        /// the comment.
        /// </summary>
        private const int _ReadyCountDownInit = 24; // ~8s [in intervalls]

        /// <summary>
        /// Size in kilobytes, as the trailing comment states.
        /// </summary>
        public const int _ConstCheckPlateSize = 2; // KB

        private string _LanguageCode = "1031";

        /// <summary>
        /// One slot per member of PatientData, so the array tracks that enum's size automatically.
        /// </summary>
        private string[] _Patient = new string[Enum.GetValues(typeof(PatientData)).Length];

        /// <summary>
        /// Starts as the text form of ScannerState.Ready, not as the enum value itself.
        /// </summary>
        private string _Status = ScannerState.Ready.ToString();
        /// <summary>
        /// Stays -1 until Init copies the persisted foil size into it.
        /// </summary>
        private int _FoilSize = -1;
        /// <summary>
        /// ShutDown writes this value back to the device's display standby time before releasing
        /// the device.
        /// </summary>
        private ushort _StandbyTime = 3;
        /// <summary>
        /// Set once InitialSettings has saved the device's standby time in _StandbyTime, so that a
        /// later run in the same job does not save the 0 it wrote.
        /// </summary>
        private bool _StandbyTimeSaved;
        private ushort _oldKeySensibility = 4;
        private ushort _newKeySensibility = 4;
        private object thisLock = new object();

        private int _ScanTemplateSize = -1;
        /// <summary> Set by CreateSimulation: the device is the scanner simulator. </summary>
        private bool _UseSimulator = _Simulator;

        #endregion

        #region Screen Index

        /// <summary>
        /// Indexes of the screens within the scanner's screen set. The body of the Open screen (17)
        /// is the one ShutDown loads.
        /// </summary>
        private const int _ScreenOffsetFoilSizes = 1;
        private const int _ScreenOffsetFootNokSelect = 5;
        private const int _ScreenOffsetFootOkSelect = 6;
        private const int _ScreenOffsetStartClean = 7;
        private const int _ScreenOffsetHeadErase = 8;
        private const int _ScreenOffsetHeadPatient = 9;
        private const int _ScreenOffsetCleaning = 11;
        private const int _ScreenOffsetScannerInfo = 13;
        private const int _ScreenOffsetHostConnectionLost = 14;
        private const int _ScreenOffsetImageLost = 15;
        private const int _ScreenOffsetInvalidFoil = 16;
        private const int _ScreenOffsetOpen = 17;
        private const int _ScreenOffsetLANConnectionLost = 20;
        private const int _ScreenOffsetReady = 21;
        private const int _ScreenOffsetService = 22;
        private const int _ScreenOffsetEraseInProgress = 23;
        private const int _ScreenOffsetScanInProgress = 24;
        private const int _ScreenOffsetProperties = 25;
        private const int _ScreenOffsetStandbyTime = 26;
        private const int _ScreenOffsetDisplayLight = 27;
        private const int _ScreenOffsetKeySensibility = 28;
        private const int _ScreenOffsetStart = 29;
        private const int _ScreenOffsetFirmware1 = 30;
        private const int _ScreenOffsetFirmware2 = 31;
        private const int _ScreenOffsetFirmware3 = 32;
        private const int _ScreenOffsetFirmware4 = 33;
        private const int _ScreenOffsetFirmware5 = 34;
        private const int _ScreenOffsetFirmware6 = 35;
        private const int _ScreenOffsetOrientationFailure = 36;
        private const int _ScreenOffsetRescue = 37;
        private const int _ScreenOffsetConstCheckStart = 38;
        private const int _ScreenOffsetConstCheckInsert = 39;
        private const int _ScreenOffsetStartErase = 40;
        private const int _ScreenOffsetConstAcceptanceStart = 41;
        private const int _ScreenOffsetConstAcceptanceInsert = 42;
        private const int _ScreenOffsetConstServiceStart = 43;
        private const int _ScreenOffsetConstServiceInsert = 46;
        /// <summary>
        /// Count of screen slots, so the highest screen index covered above is 46.
        /// </summary>
        private const int _NoOfScreens = 47;


        /// <summary>
        /// These public values start at 201, outside the 0–46 screen index range above.
        /// </summary>
        public const int _ScreenImageHostLostLock = 201;
        public const int _ScreenImageLinkLostLock = 202;
        public const int _ScreenImageHostLost = 203;
        public const int _ScreenImageLinkLost = 204;
        public const int _ScreenPatientDataHeadLine = 205;

        private string _ScreenDirectory;
        /// <summary>
        /// One file name per ScreenState value.
        /// </summary>
        private string[] _ScreenStateFiles = new string[Enum.GetValues(typeof(ScreenState)).Length];

        /// <summary>
        /// Only Open, Ready, Start and ScanWaitForInsert are tied to offset constants. Every later
        /// member counts up by one from 24, so ScanWaitForRemove is 25 and LANConnectionLost is 29,
        /// the same value as Start. Cast or compare these members by numeric value, not by matching
        /// name.
        /// </summary>
        private enum ScreenState
        {
            Open = _ScreenOffsetOpen,
            Ready = _ScreenOffsetReady,
            Start = _ScreenOffsetStart,
            ScanWaitForInsert = _ScreenOffsetScanInProgress,
            ScanWaitForRemove,
            EraseInProgress,
            Erased,
            Cleaning,
            LANConnectionLost,
            Properties,
            Service,
            LoadSoftware,
            HostConnectionLost,
            InvalidFoil,
            ImageLost,
            ScannerInfo,
            ConstCheckStart,
            ConstCheckInsert,
            ConstCheckResult,
            StartErase,
            StartClean,
            OkSelect,
            NokSelect,
            ConstAcceptanceStart,
            ConstAcceptanceInsert,
            ConstAcceptanceResult,
            ConstServiceStart, 
            ConstServiceInsert,
            ConstServiceResult,
            OrientationFailure,
            Rescue,
            StandbyTime,
            DisplayLight,
            KeySensibility,
            MissingImage,
            SoftwareUpdate,
            ToMuchSoftwareUpdate,
            MultiwramUpdate,
            InitScanner,
            MultiwramUpdateSuccess,
            PlateJam,
            Invalid,
            CleanTray,
            InsertErase,
            InterruptErase,
            Erasing,
            StandbyZeit,
            Displayhelligkeit,
            Tastenempfindlichkeit,
            Insert,
            Interrupt,
            Scanning,
            ConstCheckReady,
            InvalidEraseFoil,
            Error,
            Test
        };

#endregion

        #region Sidexis Specific XML

        /// <summary>
        /// Backing delegate for _ScannerStatusChangedEvent. ShutDown invokes it directly, so it may
        /// be null when nothing has subscribed.
        /// </summary>
        private CDentalScannerController.ScannerStatusChangedHandler statusChanged;
        private CDentalScannerController.PluginStatusChangedHandler pluginStatusChanged;
        private ScanDialog _ScanDialog = null;        
        private StatusDialog _StatusDialog = null;
        private ServiceDialog _ServiceDialog = null;
        private ConfigurationDialog _ConfigurationDialog = null;

        /// <summary>
        /// Window handle, zero until something assigns a parent window.
        /// </summary>
        private System.IntPtr _hParentWnd = System.IntPtr.Zero;
        public Persistence _persistence;


        /// <summary>
        /// Static, so every controller instance in the process shares one device.
        /// CreateScannerInterface disposes whatever instance is already stored here.
        /// </summary>
        public static Obroria.Api.DentalScanner741.IDentalScanner _Device { get; set; }

        /// <summary>
        /// The byte values follow declaration order: Scan = 0, Clean = 1, Erase = 2. This is the
        /// value stored in byte 3 of the user area.
        /// </summary>
        public enum Workflow
        {
            Scan,
            Clean,
            Erase,
            None,
            Service,
            Properies,
            ConstCheck,
            Test
        };
        public static string CentralPluginDirectory { get; private set; }
        public static string SidexisPath { get; private set; }
        public static string ConstCheckImage { get; private set; }
        public static string LanguageAbbr { get; private set; }
        /// <summary>
        /// Two-letter language code held in bytes 0 and 1 of the scanner user area. Reading it
        /// forces the user area to be loaded if it has not been yet.
        /// </summary>
        public static string ScannerLanguageAbbr
        {
            get
            {
                var enc = new System.Text.UTF8Encoding();
                return enc.GetString(ScannerUserArray, 0, 2);
            }
            private set
            {
                var enc = new System.Text.UTF8Encoding();
                var cc = enc.GetBytes(value);
                // The code must encode to exactly two UTF-8 bytes. "de" gives two bytes and is
                // stored. A single accented letter that encodes to two bytes also passes. Any
                // other length is logged, and the user area is left unchanged.
                if (2 != cc.Length)
                {
                    _log.Error("ScannerLanguageAbbr.set: Invalid Language Abbr. set: " + value);
                    return;
                }

                // The getter returns the cached array itself, so these edits change the cache
                // directly. The assignment then pushes the whole cache to the device.
                var ua = ScannerUserArray;
                ua[0] = cc[0];
                ua[1] = cc[1];
                ScannerUserArray = ua;
            }
        }
        public static Workflow ScannerWorkflow
        {
            get
            {
                // An all-zero user area reads back as Scan. A byte above 2 still casts without
                // error, giving an undefined Workflow value.
                return (Workflow)ScannerUserArray[3];
            }
            private set
            {
                var ua = ScannerUserArray;
                ua[3] = (byte)value;
                // Writing a workflow also clears byte 2 in the same device write.
                ua[2] = 0;
                ScannerUserArray = ua;
            }
        }
        /// <summary>
        /// Nine-byte version text stored in bytes 5 to 13 of the user area. Bytes that were never
        /// written decode as NUL characters.
        /// </summary>
        public static string PluginVersion
        {
            get
            {
                var enc = new System.Text.UTF8Encoding();
                // GetString(array, 5, 9) reads indexes 5 through 13 inclusive.
                return enc.GetString(ScannerUserArray, 5, 9);
            }
            private set
            {
                var enc = new System.Text.UTF8Encoding();
                var pv = enc.GetBytes(value);
                if (9 != pv.Length)
                {
                    _log.Error("PluginVersion.set: Invalid PluginVersion. Try to set to: " + value);
                    return;
                }

                var ua = ScannerUserArray;
                ua[5] = pv[0];
                ua[6] = pv[1];
                ua[7] = pv[2];
                ua[8] = pv[3];
                ua[9] = pv[4];
                ua[10] = pv[5];
                ua[11] = pv[6];
                ua[12] = pv[7];
                ua[13] = pv[8];
                // This clears byte 14, the one right after the version text.
                ua[14] = 0;
                ScannerUserArray = ua;
            }
        }

        private bool _InImageTransfer
        {
            get;
            set;
        }

        /// <summary>
        /// Lock-free add and remove. Each pass builds a new combined delegate and swaps it in only
        /// if the field still holds the value the pass started from. Otherwise it retries with the
        /// newer value, so concurrent subscribers are not lost.
        /// </summary>
        public event ScannerStatusChangedHandler _ScannerStatusChangedEvent
        {
            add
            {
                ScannerStatusChangedHandler _Original;
                ScannerStatusChangedHandler _Current;

                _Original = statusChanged;

                do
                {
                    _Current = _Original;

                    ScannerStatusChangedHandler _New = (ScannerStatusChangedHandler)Delegate.Combine(_Current, value);

                    // CompareExchange returns the field's value before the swap. Equality with
                    // _Current means the swap happened, which ends the loop.
                    _Original = System.Threading.Interlocked.CompareExchange(ref statusChanged, _New, _Current);

                } while (_Original != _Current);
            }
            remove
            {
                ScannerStatusChangedHandler _Original;
                ScannerStatusChangedHandler _Current;

                _Original = statusChanged;

                do
                {
                    _Current = _Original;

                    ScannerStatusChangedHandler _New = (ScannerStatusChangedHandler)Delegate.Remove(_Current, value);

                    _Original = System.Threading.Interlocked.CompareExchange(ref statusChanged, _New, _Current);

                } while (_Original != _Current);
            }
        }
        /// <summary>
        /// Same compare-and-swap pattern as the scanner status event, applied to
        /// pluginStatusChanged.
        /// </summary>
        public event PluginStatusChangedHandler _PluginStatusChangedEvent
        {
            add
            {
                PluginStatusChangedHandler _Original;
                PluginStatusChangedHandler _Current;

                _Original = pluginStatusChanged;

                do
                {
                    _Current = _Original;

                    PluginStatusChangedHandler _New = (PluginStatusChangedHandler)Delegate.Combine(_Current, value);

                    _Original = System.Threading.Interlocked.CompareExchange(ref pluginStatusChanged, _New, _Current);

                } while (_Original != _Current);
            }
            remove
            {
                PluginStatusChangedHandler _Original;
                PluginStatusChangedHandler _Current;

                _Original = pluginStatusChanged;

                do
                {
                    _Current = _Original;

                    PluginStatusChangedHandler _New = (PluginStatusChangedHandler)Delegate.Remove(_Current, value);

                    _Original = System.Threading.Interlocked.CompareExchange(ref pluginStatusChanged, _New, _Current);

                } while (_Original != _Current);
            }
        }
        #endregion

        #region Private properties
        /// <summary>
        /// Set false by Init and true by each dialog closing handler and by ErrorChanged.
        /// ErrorChanged shows its message box only while this is false.
        /// </summary>
        private bool DotNetPluginReady
        {
            get
            {
                return _DotNetPluginReady;
            }
            set
            {
                _DotNetPluginReady = value;
            }
        }

        /// <summary>
        /// Static, so the count is shared by all controller instances and starts at 1.
        /// </summary>
        static int _scanCount = 1;

        private bool _DotNetPluginReady = false;
        private int ReadyCountdown { get; set; }

        private ushort _oldDisplayBacklightBrightness;
        private ushort _newDisplayBacklightBrightness;

        /// <summary>
        /// Lazy, process-wide cache of the device user area. The first get reads it from _Device,
        /// and later gets return the same array. The set writes the cache to the device.
        /// </summary>
        public static byte[] ScannerUserArray
        {
            get
            {
                if (!_haveScannerUserArray)
                {
                    try
                    {
                        // The flag is set before the device read; a read that throws clears it
                        // again, so the next get repeats the read.
                        _haveScannerUserArray = true;
                        _log.Debug("ScannerUserArray = _Device.UserArea");
                        _ScannerUserArray = _Device.UserArea;
                        _log.Debug("_Device.UserArea.Length == " + _ScannerUserArray?.Length);
                        // A missing or too-short user area is replaced with a fresh zeroed array
                        // of _SizeOfScannerUserArray bytes. Byte 0 is set to '?', so the language
                        // code reads as '?' followed by a NUL.
                        if (null == _ScannerUserArray || _ScannerUserArray.Length < _SizeOfScannerUserArray)
                        {
                            // These assignments set bytes 0 to 14.
                            _ScannerUserArray = new byte[_SizeOfScannerUserArray];
                            _log.Info("Read empty scanner user array");
                            _ScannerUserArray[0] = (byte)'?';
                            _ScannerUserArray[1] = 0x00;
                            _ScannerUserArray[2] = 0x00;
                            _ScannerUserArray[3] = 0x00;
                            _ScannerUserArray[4] = 0x00;
                            _ScannerUserArray[5] = 0x00;
                            _ScannerUserArray[6] = 0x00;
                            _ScannerUserArray[7] = 0x00;
                            _ScannerUserArray[8] = 0x00;
                            _ScannerUserArray[9] = 0x00;
                            _ScannerUserArray[10] = 0x00;
                            _ScannerUserArray[11] = 0x00;
                            _ScannerUserArray[12] = 0x00;
                            _ScannerUserArray[13] = 0x00;
                            _ScannerUserArray[14] = 0x00;
                        }
                        else
                        {
                            // The log line shows bytes 0–1 as characters, bytes 2–3 as numbers,
                            // and from byte 4 on only the non-zero bytes as characters.
                            string txt = string.Format("Read scanner user array: {0}{1}, {2}{3}, ", (char)_ScannerUserArray[0], (char)_ScannerUserArray[1], _ScannerUserArray[2], _ScannerUserArray[3]);
                            for (int i = 4; i < _ScannerUserArray.Length; i++)
                            {
                                if (0 < _ScannerUserArray[i])
                                {
                                    txt += ((char)_ScannerUserArray[i]);
                                }
                            }
                            _log.Info(txt);
                        }
                    }
                    catch (Exception e)
                    {
                        _haveScannerUserArray = false;
                        _log.Error("Exception in ScannerUserArray.Get: " + e.Message);
                    }
                }
                return _ScannerUserArray;
            }
            // The setter sends the cached array to the device. The properties above rely on this,
            // because they pass back the same array reference they edited.
            set
            {
                //set initiated by persistency & at every pluginStop
                if (!_haveScannerUserArray)
                {
                    _log.Error("Called ScannerUserArray.Set before ScannerUserArray.Get");
                }
                try
                {
                    _log.Debug("_Device.UserArea = ScannerUserArray");
                    // Reading ScannerUserArray here goes through the getter, so an unread user
                    // area is loaded first and then written back.
                    _Device.UserArea = ScannerUserArray;
                    // The log text shows byte 14 after the version characters and leaves out byte
                    // 4.
                    _log.Info(String.Format("Wrote scanner user array: {0}{1}, {2}{3}, {4}{5}{6}{7}{8}{9}{10}{11}{12}{13}", (char)_ScannerUserArray[0], (char)_ScannerUserArray[1], _ScannerUserArray[2], _ScannerUserArray[3], (char)_ScannerUserArray[5], (char)_ScannerUserArray[6], (char)_ScannerUserArray[7], (char)_ScannerUserArray[8], (char)_ScannerUserArray[9], (char)_ScannerUserArray[10], (char)_ScannerUserArray[11], (char)_ScannerUserArray[12], (char)_ScannerUserArray[13], (char)_ScannerUserArray[14]));
                }
                catch (Exception e)
                {
                    _log.Error("Exception in ScannerUserArray.Get: " + e.Message);
                }
            }
        }

        private ScreenState _ScreenState = ScreenState.Open;
        public short _ScreenTest = 215;       // int and bows with CLI!!
        /// <summary>
        /// The three current page indexes start at -1, meaning no head, body or foot page has been
        /// chosen yet.
        /// </summary>
        private int _CurrentPageHead = -1;
        private int _CurrentPageBody = -1;
        private int _CurrentPageFoot = -1;
        #endregion

        #region Data

        private Point _ScanDlgLocation = new Point(0, 0);
        private string _FileNameBitmap;
        private int _HeadHeight = 60;
        private int _FootHeight = 60;
        private Bitmap _scannerScreenHead = null;
        private Bitmap _scannerScreenBody = null;
        private Bitmap _scannerScreenFoot = null;
        private Bitmap _DataSectionBitmap = null;
        private int _FrameWidthX = 15;
        private int _FrameWidthY = 8;
        private string[] _InfoScreenData = null;
        private System.Drawing.FontFamily fontFamily;

        /// <summary>
        /// ShutdownDeviceDriver stops this queue before it detaches the device handlers.
        /// </summary>
        private TaskQueue _taskQueue = new TaskQueue();

        private bool _RequestAuthorize = false;

        private bool _KeyboardOn = false;

        #endregion

        #endregion

        #region Scanner

        private bool _ImageRequested;
        private bool _InitRun;
        private bool _ShutdownCalled;
        private bool _ShutDownCompleted;
        private Workflow _Workflow = Workflow.None;
        private ServiceImageType _ServiceImageType;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool SetDllDirectory(string lpPathName);

        [DllImport("Omega\\OmegaWrapper.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int OmegaFilter([MarshalAs(UnmanagedType.LPTStr)] string pTiff_filein, [MarshalAs(UnmanagedType.LPTStr)] string pTiff_fileout, [MarshalAs(UnmanagedType.LPTStr)] string pXmlPath);

        /// <summary>
        /// Created and wired to timerReady_Tick in Init with the 333 ms interval. It is not started
        /// here.
        /// </summary>
        private System.Timers.Timer _timerReady;
        /// <summary>
        /// Backing store for ScannerUserArray, shared by all instances. It stays null until the
        /// first get.
        /// </summary>
        private static byte[] _ScannerUserArray = null;

        #endregion

        #region DebugLog
        #endregion

        #region ctor/dtor
        /// <summary>
        /// Configures logging before anything else, so the constructor's own messages already reach
        /// the rolling file. It then subscribes the plugin-status logger and sets the ready
        /// countdown and default paths. The device is not created here; that happens in Init.
        /// </summary>
        public CDentalScannerController()
        {
            //log4net Config
            var layout = new PatternLayout("%date [%-2thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();

            var appender = new RollingFileAppender();
            appender.Name = "MyRollingFileAppender";
            // The date is part of the folder name and is taken once, here. An instance that keeps
            // running past midnight goes on writing into the folder of the day it started.
            appender.File = LogFileName();
            // The active file keeps its fixed name. When it reaches 10 MB it rolls into numbered
            // backups, and at most 10 of them are kept; the .log extension stays at the end of
            // each backup name.
            appender.StaticLogFileName = true;
            appender.RollingStyle = RollingFileAppender.RollingMode.Size;
            appender.MaxSizeRollBackups = 10;       // default: 10
            appender.MaximumFileSize = "10MB";
            appender.PreserveLogFileNameExtension = true;
            appender.ImmediateFlush = true;
            appender.Threshold = log4net.Core.Level.Debug;
            appender.Layout = layout;
            appender.ActivateOptions();
            
            // Attaches the appender to the root logger, so every logger in the process writes to
            // this file.
            BasicConfigurator.Configure(appender);


            _log.Debug("*******************************************************************");
            _log.Debug("Constructor");

            string sVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _log.Debug("DentalScannerWrapper.dll: RELEASE build " + sVersion);

            // Lists each appender on the root logger, and for rolling file appenders also the file
            // path, as a check of where the log is going.
            log4net.Repository.Hierarchy.Hierarchy h = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            log4net.Appender.AppenderCollection collection = h.Root.Appenders;
            for (int i = 0; i < collection.Count; i++)
            {
                string message = "registered log4net appender: " + collection[i].GetType().ToString();
                _log.Debug(message);

                if (collection[i].GetType() == typeof(log4net.Appender.RollingFileAppender))
                {
                    message = "CDentalScannerController: log4net RollingFileAppender is logging to " + ((log4net.Appender.RollingFileAppender)collection[i]).File;
                    _log.Debug(message);
                }
            }

            // From now on every plugin status change is also sent to LogStatusPlugin.
            this._PluginStatusChangedEvent += new PluginStatusChangedHandler(LogStatusPlugin);
            // State() reports the last scanner status.
            this._ScannerStatusChangedEvent += new ScannerStatusChangedHandler(status => _Status = status);

            InitScreenData();
            // 24 ticks of the ready timer, about 8 seconds.
            ReadyCountdown = _ReadyCountDownInit;

            _ScreenDirectory = @"Screens\xxxx";
            SidexisPath = "Not set yet";
            _persistence = new Persistence();
        }

        /// <summary>
        /// Only logs. The device is released by ShutDown, not by finalization.
        /// </summary>
        ~CDentalScannerController()
        {
            _log.Debug("Destructor");
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Applies LanguageAbbr to the current thread's UI culture, its formatting culture and the
        /// string resources. Other threads keep their own cultures. LanguageAbbr must name a
        /// culture that CultureInfo accepts, or the constructor throws.
        /// </summary>
        public static void UseSetLanguage()
        {
            _log.Info("Use language " + LanguageAbbr);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(LanguageAbbr);
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(LanguageAbbr);
            StringResource.Culture = new CultureInfo(LanguageAbbr);
        }

        /// <summary>
        /// Note: <br/>
        /// use this file for logging
        /// </summary>
        /// <returns></returns>
        public static string LogFileName()
        {
            // Path of the log file: the dated log folder plus the logger's name with a .log
            // extension.
            string name = string.Format(@"{0}\{1}.log", LogFilePath(), _log.Logger.Name);
            return name;
        }

        public static string LogFilePath()
        {   
            //set directory to write log files to
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Under the all-users application data folder, each day gets its own folder named with
            // an eight-digit year, month and day.
            string pathString = programData + string.Format(@"\Evvovik\Log\XIOSScan\{0}", System.DateTime.Now.ToString("yyyyMMdd"));
            return pathString;
        }

        /// <summary>
        /// Disposes any device object already held before creating the new one. Because _Device is
        /// static, this also replaces a device that another instance created.
        /// </summary>
        private void CreateScannerInterface()
        {
            if (_Device != null)
            {
                _Device.Dispose();
            }

            _Device = _UseSimulator ? (IDentalScanner)new ScannerSimulator.DentalScanner() : new DentalScanner();
        }

        private void ShutdownDeviceDriver()
        {
            _log.Debug("ShutdownDeviceDriver entered");
            // The queue is stopped first, so no queued task runs against the device while its
            // handlers are being removed.
            _taskQueue.Stop();

            try
            {
                _log.Debug("Disconnecting event handlers ...");                   
                // Removing a new delegate built from the same method detaches the handler that was
                // added earlier, because delegates compare equal by target and method.
                _Device.StateChanged -= new EventHandler(StateChanged);

                _log.Debug("remove event handlers");
                _Device.KeyStateChanged -= new EventHandler(ProcessKey);

                _Device.GainChanged -= delegate (object param0, EventArgs param1) { UpdateInfo(); };
                _Device.ResolutionChanged -= delegate (object param0, EventArgs param1) { UpdateInfo(); };
                _Device.ImagePlateTypeChanged -= delegate (object param0, EventArgs param1) { UpdateInfo(); };
            }
            catch (Exception e)
            {
                _log.Error(e.ToString());
            }

            _log.Debug("ShutdownDeviceDriver finished");
        }
        /// <summary>
        /// The first call sets _ShutdownCalled, and any later call returns at once. Subscribers
        /// hear "disconnect" first and "not available" last. _ShutDownCompleted is set even when
        /// the device steps throw, because those exceptions are caught and logged.
        /// </summary>
        public void ShutDown()
        {
            if (_ShutdownCalled)
                return;

            _ShutdownCalled = true;

            // Status text is sent synchronously on the calling thread, before the dialogs are
            // allowed to close.
            if (statusChanged != null) statusChanged(StringResource.SCANNER_DISCONNECT);
            if (_ScanDialog != null)
            {
                _log.Debug("_ScanDialog.EnableClose(true)");
                _ScanDialog.EnableClose(true);
            }
            if (_StatusDialog != null)
            {
                _log.Debug("_StatusDialog.EnableClose(true)");
                _StatusDialog.EnableClose(true);
            }
            if (_ConfigurationDialog != null)
            {
                _log.Debug("_ConfigurationDialog.EnableClose(true)");
                _ConfigurationDialog.EnableClose(true);
            }

            if (_Device != null)
            {
                try
                {
                    ShutdownDeviceDriver();

                    // The standby time, reset and release steps run only while the device reports
                    // a connection. A disconnected device is left as it is.
                    if (_Device.IsConnected)
                    {
                        _log.Debug("ShutDown");

                        _log.Debug("_Device.DiplayStandByTime = _StandbyTime");
                        _Device.DiplayStandByTime = _StandbyTime;  

                        // With a status dialog open, the device is reset. Otherwise, except in the
                        // Clean workflow, the Open screen body (index 17) is loaded before
                        // release.
                        if (_StatusDialog != null)
                        {
                            _log.Debug("_Device.Reset()");
                            _Device.Reset();
                        }
                        else
                        {
                            if (Workflow.Clean != _Workflow)
                            {
                                LoadImageBody(_ScreenOffsetOpen);
                            }
                        }

                        _log.Debug("_Device.ReleaseDevice();");
                        // After this call the controller holds no connection to the scanner.
                        _Device.ReleaseDevice();
                        _log.Debug("_Device.ReleaseDevice() returned. No connection to scanner now");
                    }
                }
                catch (System.Exception e)
                {
                    _log.Fatal("An exception occured in ShutDown: " + e.Message);
                }
            }
            if (statusChanged != null) statusChanged(StringResource.SCANNER_NOT_AVAILABLE);

            _log.Debug("_ShutDownCompleted = true");
            _ShutDownCompleted = true;
        }

        /// <summary>
        /// Runs when the status dialog closes. It removes the dialog's device and status
        /// subscriptions and the key handler, then writes persistence with true. DotNetPluginReady
        /// is set even if the device or dialog is missing or detaching throws.
        /// </summary>
        private void StatusDialogClosing(Object sender, FormClosingEventArgs eArg)
        {
            _log.Debug("StatusDialogClosing");

            if ((_Device != null) && (_StatusDialog != null))
            {
                try
                {
                    _Device.ErrorChanged -= new EventHandler(_StatusDialog.DelegateUpdate);
                    _Device.StateChanged -= new EventHandler(_StatusDialog.DelegateUpdate);
                    _ScannerStatusChangedEvent -= new ScannerStatusChangedHandler(_StatusDialog.SetStatus);
                    _log.Debug("remove event handlers");
                    _Device.KeyStateChanged -= new EventHandler(ProcessKey);

                    _persistence.Write(true);
                }
                catch (System.Exception e)
                {
                    _log.Error(e.Message);
                }
            }
            DotNetPluginReady = true;
        }

        /// <summary>
        /// Detaches the configuration dialog from both status events and sets DotNetPluginReady. It
        /// uses _ConfigurationDialog directly, not the sender.
        /// </summary>
        private void ConfigurationDialogClosing(Object sender, FormClosingEventArgs eArg)
        {
            _log.Debug("ConfigurationDialogClosing");

            _ScannerStatusChangedEvent -= new ScannerStatusChangedHandler(_ConfigurationDialog.SetStatusScanner);
            _PluginStatusChangedEvent -= new PluginStatusChangedHandler(_ConfigurationDialog.SetStatusPlugin);

            DotNetPluginReady = true;
        }

        private void ScanDialogClosing(Object sender, FormClosingEventArgs eArg)
        {
            // A close that another handler cancelled leaves the subscriptions in place, so the
            // still-open dialog keeps getting status updates.
            if (!eArg.Cancel)
            {
                _log.Debug("ScanDialogClosing");

                _ScannerStatusChangedEvent -= new ScannerStatusChangedHandler(_ScanDialog.SetStatusScanner);
                _PluginStatusChangedEvent -= new PluginStatusChangedHandler(_ScanDialog.SetStatusPlugin);

                DotNetPluginReady = true;
            }
        }

        /// <summary>
        /// Returns false only when the first run throws; the exception is logged. _InitRun is set
        /// before the work starts, so every later call returns true without repeating it, whether
        /// or not the first run succeeded.
        /// </summary>
        private bool Init() //'bool' methode to catch exceptions
        {
            
            if (!_InitRun)
            {
                _InitRun = true;
                try
                {
                    CreateScannerInterface();

                    // The ready timer is created and connected here but not started.
                    _timerReady = new System.Timers.Timer();
                    _timerReady.Interval = _CountdownTimerIntervall;
                    _timerReady.Elapsed += new ElapsedEventHandler(timerReady_Tick);

                    // The plugin stays not-ready until a dialog closes or ErrorChanged runs.
                    DotNetPluginReady = false;

                    //use central config
                    string fileName = Dns.GetHostName() + ".xml";
                    if (!File.Exists(CentralPluginDirectory + fileName))
                        fileName = "ScanDialog.xml";

                    //restore persitence after unexpected restart/clash (reset Scanner to standBy screen)
                    _persistence.Read(true);

                    //refresh foilsize after windows password
                   _FoilSize = Convert.ToInt32(_persistence.FoilSize);
                }
                catch (System.Exception e) // 'finally'
                {
                    // Logs the exception's source and message as a fatal entry before returning
                    // false.
                    string source = e.Source;
                    string exeption = e.Message;
                    string result = "Exception caught." + source + " -> " + exeption;
                    _log.Fatal(result);

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Device error handler. The message box appears only while the plugin is not ready, and it
        /// is shown on the default desktop. Afterwards the plugin is always marked ready and
        /// persistence is written with false, even if showing the box threw.
        /// </summary>
        private void ErrorChanged(Object sender, EventArgs e)
        {
            try
            {
                // Error occured, scanner is malfunctioning, restart
                if (!DotNetPluginReady)
                {
                    MessageBox.Show(StringResource.DisplayMemoryPage_14_center + "\n" + StringResource.SERVICE_RESTART,
                        StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    _log.Error(string.Format("Error occured! \n ErrorType: {0} \n ErrorSource: {1} \n ErrorNumber {2}", _Device.Error.Type, _Device.Error.Source, _Device.Error.Number));
                }
            }
            catch (System.Exception ex)
            {
                _log.Fatal("An exception occured in ErrorChanged: " + ex.Message);
            }

            _log.Debug("Add Task DotNetPluginReady = true; ");
            DotNetPluginReady = true;
            _persistence.Write(false);

        }

        #endregion

        #region Helper functions
        /// <summary>
        /// Replaces every character that Path.GetInvalidFileNameChars lists, plus any in
        /// includeChars, with replaceChar. For example, "a:b?.tif" becomes "a_b_.tif". Passing ' '
        /// in includeChars also turns "my scan" into "my_scan".
        /// </summary>
        public static string ToValidFileName(string s, char replaceChar = '_', char[] includeChars = null)
        {
            var chars = System.IO.Path.GetInvalidFileNameChars();
            if (null != includeChars)
            {
                // Union removes duplicates, so an extra character that is already invalid is
                // replaced only once.
                chars = chars.Union(includeChars).ToArray();
            }
            foreach (char c in chars)
            {
                s = s.Replace(c, replaceChar);
            }
            
            return s;
        }

        /// <summary>
        /// Clears the read-only flag on the directory, then recurses into each subdirectory, then
        /// clears it on the directory's own files. As a result the whole tree under dest ends up
        /// writable.
        /// </summary>
        public static void RemoveReadOnly(string dest)
        {
            _log.Info("RemoveReadOnly(" + dest + ")");
            DirectoryInfo di = new DirectoryInfo(dest);
            // remove readonly flag for this directory
            if ((di.Attributes & FileAttributes.ReadOnly) != 0)
            {
                // Only the ReadOnly bit is cleared; other attributes such as Hidden are kept.
                di.Attributes &= ~FileAttributes.ReadOnly;
            }
            // call self for each subdirectory
            foreach (System.IO.DirectoryInfo d in di.GetDirectories())
            {
                RemoveReadOnly(d.FullName);
            }
            // remove readonly flag for each file
            foreach (System.IO.FileInfo f in di.GetFiles())
            {
                // Files that are already writable are skipped, so only real changes are logged.
                if ((f.Attributes & FileAttributes.ReadOnly) != 0)
                {
                    _log.Info("Remove ReadOnly-flag on file " + f.FullName);
                    f.Attributes &= ~FileAttributes.ReadOnly;
                }
            }
        }
        #endregion
    }

}
