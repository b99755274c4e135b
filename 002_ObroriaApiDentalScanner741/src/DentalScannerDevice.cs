using Obroria.Api.DentalScanner741.Communication;
using Obroria.Api.DentalScanner741.Communication.Telegrams;
using Obroria.Api.DentalScanner741.Exceptions;
using Obroria.DeviceCommunication;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using BitMiracle.LibTiff.Classic;
using Gurock.SmartInspect;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace Obroria.Api.DentalScanner741
{
    /// <summary>
    /// Represents a Dental Scanner Device.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class DentalScannerDevice : DeviceBase, IDisposable
    {
        public const int MaxNameLength = 32;

        public const int MaxPcNameLength = 64;

        public const int DefaultPort = 6668;

        public static readonly IPAddress DefaultIpAddress = IPAddress.Parse("10.0.0.1");

        public static readonly IPAddress DefaultSubNetMask = IPAddress.Parse("255.0.0.0");

        private const string CommunicationLogFileName = "ScannerComm_";

        private const int MaxDispWidth = 272;
        private const int MaxDispHeight = 480;
        private const int MaxNumberOfPages = 230;
        private const int MaxPicSize = 261120;

        /// <summary> Event raised when the property Hv changes. </summary>
        public event EventHandler HvChanged;

        /// <summary> Event raised when the property ImagePlateType changes. </summary>
        public event EventHandler ImagePlateTypeChanged;

        /// <summary> Event raised when the property ImageAvailAfterEarse changes. </summary>
        public event EventHandler ImageAvailAfterEarseChanged;

        /// <summary> Event raised when the property ImageAvail changes. </summary>
        public event EventHandler ImageAvailChanged;

        private ushort _keystate;
        private int _imagePlateType;
        private int _processPercent;
        private int _imageAvail;
        private IPAddress _pcip;
        private ScannerState _state;
        private ErrorInfo _error;
        private string _name;
        private IPAddress _connectedPcIp;
        private string _connectedPcName;
        private string _pcName;
        private bool _disposed = false;
        private int _imageTransferTime;

        /// <summary>
        /// Returns null, not a relative path, when either part is null or empty.
        /// </summary>
        private static string PathCombine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
            {
                return null;
            }
            else
            {
                return Path.Combine(path1, path2);
            }
        }

        private readonly object _telegramLock = new object();
        private int _resolution;
        private bool _imageWasPickedUp = false;
        private bool _getImagePending = false;
        private FlatFieldCorrection _flatFieldCorrection;

        private int _hv;
        private string _currentLogFilePath;

        private ScannerInternalState previousInternalState = ScannerInternalState.Undefined;
        private Session greenLines;

        /// <summary>
        /// Initializes a new instance of the DentalScannerDevice class with specified log file path.
        /// </summary>
        /// <param name="logFilePath">Specifies the directory and the file name where the application log is saved.</param>
        public DentalScannerDevice(string logFilePath)
            : base(new NetworkDeviceDriverTcp(PathCombine(logFilePath, CommunicationLogFileName + DateTime.UtcNow.ToFileTimeUtc() + "_.log")))
        {
            greenLines = SiAuto.Si.AddSession("Client #111");
            greenLines.Color = Color.GreenYellow;
            _currentLogFilePath = PathCombine(logFilePath, string.Format(CommunicationLogFileName + DateTime.UtcNow.ToFileTimeUtc() + "_.log"));
        }

        /// <summary> Gets the current value of the scanner's high voltage. </summary>
        public int Hv
        {
            get
            {
                return _hv;
            }

            private set
            {
                // Raised only on a real change, so repeated polls with the same value raise
                // nothing.
                if (_hv != value)
                {
                    _hv = value;
                    OnHvChanged();
                }
            }
        }

        #region Initialization
        /// <summary> Called when the value of the scanner's high voltage changes. </summary>
        protected virtual void OnHvChanged()
        {
            EventsHelper.RaiseAsync(HvChanged, this, EventArgs.Empty);
        }

        /// <summary> Gets the type of the inserted image plate. </summary>
        public int ImagePlateType
        {
            get
            {
                return _imagePlateType;
            }

            private set
            {
                if (_imagePlateType != value)
                {
                    _imagePlateType = value;
                    OnImagePlateTypeChanged();
                }
            }
        }

        /// <summary> Gets the image availability reported by the scanner. </summary>
        public int ImageAvail
        {
            get
            {
                return _imageAvail;
            }

            private set
            {
                if (_imageAvail != value)
                {
                    // A new image restarts the pick-up cycle: no read pending and nothing read
                    // yet.
                    if (value == 1)
                    {
                        _getImagePending = false;
                        _imageWasPickedUp = false;
                    }

                    _imageAvail = value;
                    this.OnImageAvailChanged();
                }
            }
        }

        /// <summary> Called when the value ImageAvail changes. </summary>
        protected virtual void OnImageAvailChanged()
        {
            EventsHelper.RaiseAsync(ImageAvailChanged, this, EventArgs.Empty);
        }

        /// <summary> Called when the value ImagePlateType changes. </summary>
        protected virtual void OnImagePlateTypeChanged()
        {
            EventsHelper.RaiseAsync(ImagePlateTypeChanged, this, EventArgs.Empty);
        }

        /// <summary> Called when erasing starts. </summary>
        protected virtual void OnImageAvailAfterEraseChanged()
        {
            EventsHelper.RaiseAsync(ImageAvailAfterEarseChanged, this, EventArgs.Empty);
        }

        /// <summary> Gets the state of the scanner's keys. </summary>
        public ushort KeyState
        {
            get
            {
                return _keystate;
            }

            private set
            {
                if (_keystate != value)
                {
                    _keystate = value;
                    // A return to 0 is stored without KeyStateChanged, so only presses are
                    // reported, and a repeat press after release raises again.
                    if (value != 0)
                    {
                        OnKeyStateChanged();
                    }
                }
            }
        }

        /// <summary> Called when a key was pressed. </summary>
        protected virtual void OnKeyStateChanged()
        {
            EventsHelper.RaiseAsync(KeyStateChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Activates the connection to the physical device by using the specified network informations.
        /// </summary> 
        /// <param name="ipAddress">The IP address of the physical device.</param>
        /// <param name="subNetMask">The subnet mask of the physical device.</param>
        /// <param name="port">The port number of the physical device.</param>
        /// <param name="configDirectory">The configuration directory.</param>
        public void Initialize(IPAddress ipAddress, IPAddress subNetMask, int port, string configDirectory = null)
        {
            _state = ScannerState.Undefined;

            IpAddress = ipAddress;
            SubNetMask = subNetMask;
            Port = port;

            if (ipAddress == null)
            {
                throw new ArgumentNullException("ipAddress");
            }

            if (subNetMask == null)
            {
                throw new ArgumentNullException("subNetMask");
            }


            // Without a directory, driver.config is read from the process's current directory.
            if (configDirectory == null)
            {
                configDirectory = System.Environment.CurrentDirectory;
            }

            try
            {
                var tempconfig = new DentalScannerConfig(Path.Combine(configDirectory, "driver.config"));

                this.ImageTimeout = tempconfig.ImageTimeout;
                this.ConnectionTimeout = tempconfig.ConnectTimeout;
                this.SendTimeout = tempconfig.SendTimeout;
                this.ReceiveTimeout = tempconfig.ReceiveTimeout;
                this.FlatFieldCorrectionVersion = tempconfig.FlatFieldCorrectionVersion;
                this.AlivePollingTime = tempconfig.AlivePollingTime;

                ((NetworkDeviceDriverTcp)DeviceDriver).SendTimeout = SendTimeout;
                ((NetworkDeviceDriverTcp)DeviceDriver).ReceiveTimeout = ReceiveTimeout;

                // Cut to MaxPcNameLength characters. A 70-character machine name keeps its first
                // 64.
                _pcName = Environment2.MachineName.Substring(0, Math.Min(Environment2.MachineName.Length, MaxPcNameLength));

                this.Info = new ScannerInfo(this);

                // Subscribed before Connect, so answers arriving after the connection reach the
                // handler.
                DeviceDriver.TelegramReceived += this.TelegramReceived;

                SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage(
                    "Initialize (PCIp{0}, ScannerIp{1}, SSubnetMask{2}, {3}, {4})",
                    this.PcIp,
                    ipAddress,
                    subNetMask,
                    port,
                    this._currentLogFilePath);

                // PcIp is resolved here from IpAddress and SubNetMask set above. It is null when
                // no local address shares the scanner's subnet.
                Driver.Connect(this.PcIp, this.IpAddress, this.Port, this.ConnectionTimeout);

                // A failed alive query gives null, which CheckLock rejects.
                var scannerInfo = GetPollingInfo();
                if (!this.CheckLock(scannerInfo))
                {
                    throw new DeviceCapturedFromAnotherComputer(string.Format("The scanner is connected to the following IP: {1}", PcIp, scannerInfo?.HostIp));
                }

                this.SetAlivePollingTime(AlivePollingTime);
            }
            finally
            {
                // Runs on success and after any exception above, so polling resumes even when
                // connecting or the lock check fails.
                this.Driver.ResumeStatePolling();
            }
        }

        /// <summary>
        /// Returns true when the scanner reports no locking host, or when the locking host IP is
        /// one of this machine's addresses. Only the second case loads and checks the flat-field
        /// correction. Any exception, including a flat-field mismatch, is logged and becomes false,
        /// which Initialize reports as the scanner being held by another computer. An empty local
        /// address list also gives false.
        /// </summary>
        private bool CheckLock(IScannerPollInfo scannerInfo)
        {
            try
            {
                var arr = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress ipAddress in arr)
                {
                    SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage("Check IP " + ipAddress);
                    if (scannerInfo == null)
                    {
                        SiAuto.Si.GetSession("DentalScannerDrivers").LogError("scannerInfo == null");
                        return false;
                    }
                    // No host holds the lock. This is accepted without loading the correction,
                    // which Select loads later.
                    if (scannerInfo.HostIp == null)
                    {
                        SiAuto.Si.GetSession("DentalScannerDrivers").LogDebug("cannerInfo.HostIp == null");
                        return true;
                    }
                    if (scannerInfo.HostIp.Equals(ipAddress))
                    {
                        SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage("Locking IP found: " + ipAddress);
                        LoadFlatFieldCorrectionAndAssert();
                        return true;
                    }
                }
                SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage("IP not found");
                return false;
            }
            catch (Exception ex)
            {
                SiAuto.Si.GetSession("DentalScannerDrivers").LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the alive query fails.
        /// </summary>
        internal IScannerPollInfo GetPollingInfo()
        {
            SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage("UpdatePollingInfo");
            try
            {
                var telegram = this.SendAlive();

                return new ScannerPollInfo(telegram);
            }
            catch (Exception ex)
            {
                SiAuto.Si.GetSession("DentalScannerDrivers").LogException(ex);

                return null;
            }
        }
        #endregion
        #region Finalization

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        ~DentalScannerDevice()
        {
            // Runs on the finalizer thread when Dispose was not called.
            this.Dispose();
        }

        /// <summary />
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Disconnect and dispose errors are swallowed, so disposal never throws, including
            // from the finalizer.
            try
            {
                if (Driver != null)
                {
                    Driver.Disconnect();
                    Driver.Dispose();
                }
            }
            catch (Exception)
            {
            }

            GC.SuppressFinalize(this);
            _disposed = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the scanner's state changed.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary> Event raised when the property ConnectedPcIpAddress changes. </summary>
        public event EventHandler ConnectedPcIpAddressChanged;

        /// <summary> Event raised when the property ConnectedPcName changes. </summary>
        public event EventHandler ConnectedPcNameChanged;

        /// <summary> Event raised when the value KeyState changes. </summary>
        public event EventHandler KeyStateChanged;

        /// <summary> Event raised when the property Resolution changes. </summary>
        public event EventHandler ResolutionChanged;

        /// <summary> Event raised when the property Error changes. </summary>
        public event EventHandler ErrorChanged;
        #endregion
        #region Properties
        #region Device

        /// <summary>
        /// Gets or sets the name of the scanner.
        /// </summary>
        /// <exception cref="ArgumentException">thrown when value is too long.</exception>
        public string Name
        {
            get
            {
                // Loaded on first read. If the query fails, GetScannerInfo sets State to
                // NotAvailable and null is returned.
                if (_name == null)
                {
                    this.GetScannerInfo(); // Force an update.
                }

                return _name;
            }

            set
            {
                if (value.Length > MaxNameLength)
                {
                    throw new ArgumentException("Length limitation exceeded.");
                }

                // Re-read after sending, so _name holds what the scanner stored.
                this.SendTelegram(TelegramFactory.SetClientName(value));
                this.GetScannerInfo(); // Force an update after the telegram was sent.
            }
        }

        /// <summary>
        /// Gets the IP address of the scanner.
        /// </summary>
        public IPAddress IpAddress { get; private set; }

        /// <summary>
        /// Gets the sub net mask of the scanner.
        /// </summary>
        public IPAddress SubNetMask { get; private set; }

        /// <summary>
        /// Gets the port number of the scanner.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Gets the ScannerState according to DeviceState and DeviceError answers.
        /// </summary>
        public ScannerState State
        {
            get
            {
                return _state;
            }

            set
            {
                lock (_telegramLock)
                {
                    if (_state != value)
                    {
                        SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage(string.Format("Fired External State: {0} -> {1}", _state, value));
                        _state = value;
                        OnStateChanged();
                    }
                }
            }
        }

        public void SetHv(int gain)
        {
            // The gain must fit an unsigned 16-bit value, 0 to 65535.
            if (gain < 0 || gain > UInt16.MaxValue)
            {
                throw new ArgumentException(nameof(gain));
            }

            this.SendTelegram(TelegramFactory.SetGain(gain));
        }

        public int Resolution
        {
            get
            {
                return _resolution;
            }

            private set
            {
                if (_resolution != value)
                {
                    _resolution = value;
                    this.OnResolutionChanged();
                }
            }
        }


        /// <summary>
        /// Gets scanner information.
        /// </summary>
        public ScannerInfo Info
        {
            get; private set;
        }

        #endregion

        #region ConnectedClient

        /// <summary><c>PC IpAddress</c>can't locked.</summary>
        public IPAddress ConnectedPcIpAddress
        {
            get
            {
                return _connectedPcIp;
            }

            private set
            {
                if (Equals(_connectedPcIp, value))
                {
                    return;
                }

                // Only a change to a non-null address raises ConnectedPcIpAddressChanged. Clearing
                // to null is silent.
                if (value != null)
                {
                    SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage(
                        string.Format("ConnectedPcIpAddress changed from :{0} to {1}", _connectedPcIp, value));

                    _connectedPcIp = value;
                    OnConnectedPcIpChanged();
                }
                else
                {
                    _connectedPcIp = null;
                }
            }
        }

        public string ConnectedPcName
        {
            get
            {
                return _connectedPcName;
            }

            private set
            {

                // Filling a null or empty name stores it without an event, because the compare
                // below then sees equal strings. Only a change away from a non-empty name raises
                // ConnectedPcNameChanged. The compare ignores case in the current culture.
                if (string.IsNullOrEmpty(_connectedPcName))
                {
                    _connectedPcName = value;
                    if (value == null)
                    {
                        return;
                    }
                }

                if (!_connectedPcName.Equals(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    string oldValue = _connectedPcName;
                    _connectedPcName = value;

                    SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage(
                        string.Format("ConnectedPcName changed from :{0} to {1}", oldValue, _connectedPcName));

                    this.OnConnectedPcNameChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets PC-Name.
        /// </summary>
        /// <exception cref="ArgumentException">thrown when value is too long.</exception>
        public string PcName
        {
            get
            {
                return _pcName;
            }

            set
            {
                if (value.Length > MaxPcNameLength)
                {
                    throw new ArgumentException("PCName length limitation exceeded.");
                }

                if (_pcName != value)
                {
                    // While unlocked the name is only stored. SelectCore sends it to the scanner
                    // on the next lock.
                    if (this.IsConnected)
                    {
                        SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage(
                            string.Format("PcName changed from :{0} to {1}", _pcName, value));
                        this.SendTelegram(TelegramFactory.SetHostName(value));
                    }
                    _pcName = value;
                }
            }
        }

        /// <summary />
        public ErrorInfo Error
        {
            get
            {
                return _error;
            }

            internal set /* internal because of pollingnotavailable error*/
            {
                if (_error != value)
                {
                    SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage(
                            string.Format("Error changed from :{0} to {1}", _error, value));
                    _error = value;
                    OnErrorChanged();
                }
            }
        }

        /// <summary />
        public bool IsConnected
        {
            get
            {
                // True when the last poll reported one of this PC's addresses as the locking host.
                return ConnectedPcIpAddress != null && Dns.GetHostAddresses(Dns.GetHostName()).Contains(ConnectedPcIpAddress);
            }
        }

        /// <summary />
        public ErrorType ErrorType
        {
            get; set;
        }

        private DentalScannerDeviceDriver Driver
        {
            get
            {
                // Null when the device driver is not a DentalScannerDeviceDriver.
                return DeviceDriver as DentalScannerDeviceDriver;
            }
        }

        private int ImageTimeout { get; set; }

        private int ConnectionTimeout { get; set; }

        private int SendTimeout { get; set; }

        private int ReceiveTimeout { get; set; }

        private int FlatFieldCorrectionVersion { get; set; }

        private ushort AlivePollingTime { get; set; }

        /// <summary>
        /// Picks the local address that shares the scanner's subnet and caches it. If several
        /// match, the last one wins. If none match, null is returned and the search repeats on the
        /// next read.
        /// </summary>
        private IPAddress PcIp
        {
            get
            {
                if (_pcip != null)
                {
                    return _pcip;
                }

                var hosts = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

                foreach (IPAddress ipAddress in hosts)
                {
                    var ip = BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0);
                    var scannerIp = BitConverter.ToInt32(this.IpAddress.GetAddressBytes(), 0);
                    var scannerMask = BitConverter.ToInt32(this.SubNetMask.GetAddressBytes(), 0);

                    if ((ip & scannerMask) == (scannerIp & scannerMask))
                    {
                        _pcip = ipAddress;
                    }
                }

                return _pcip;
            }
        }

        private ScannerInternalState _internalState;
        private ScannerInternalState InternalState
        {
            get
            {
                return _internalState;
            }
            set
            {
                // Each transition is logged to the greenLines session.
                if (_internalState != value)
                {
                    this.greenLines.LogMessage("+++3InternalState -- InternalState was: " + _internalState + " is: " + value);
                    _internalState = value;
                }
            }
        }
        private int ImagingPlateType { get; set; }
        private int LastScanNumber { get; set; }
        #endregion
        #endregion
        #region FlatFieldCorrectionInternal

        /// <summary>
        /// Reads the correction table from the scanner, then checks its version against
        /// driver.config and its serial number against the connected scanner. Either mismatch
        /// throws FlatFieldInconsistencyException.
        /// </summary>
        internal void LoadFlatFieldCorrectionAndAssert()
        {
            this._flatFieldCorrection = this.GetFlatfieldCorrection();
            AssertFlatFieldCorrectionVersionCorrectness();
            AssertScannerSerialNumberCorrectness();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Acquires and locks the scanner.
        /// </summary>
        /// <returns>True when the scanner is successfully acquired, otherwise false.</returns>
        public bool Select()
        {
            // Already locked: the correction is still reloaded and rechecked on every call.
            if (this.IsConnected)
            {
                LoadFlatFieldCorrectionAndAssert();
                return true;
            }

            this.SelectCore();
            LoadFlatFieldCorrectionAndAssert();
            // IsConnected changes only with alive answers, so this reflects the last poll, which
            // may predate the lock.
            return this.IsConnected;
        }

        /// <summary>
        /// Releases the scanner.
        /// </summary>
        /// <returns>True when the scanner is successfully released, otherwise false.</returns>
        public bool Release()
        {
            if (!this.IsConnected)
            {
                return true;
            }

            this.ReleaseCore();
            // Reflects the last poll, as in Select.
            return !this.IsConnected;
        }

        /// <summary>
        /// Changes the IP address of the scanner.
        /// </summary>
        /// <remarks>
        /// The property can only be changed if there is no application connected.
        /// The property gets active only after the next start of the scanner.
        /// So you have to replug the cable to the scanner before using it in your program.
        /// New settings are only valid if you have plugged back the cable!
        /// </remarks>
        /// <param name="ipAddress">The IP address of the scanner.</param>
        /// <param name="subNetMask">The subnet mask of the scanner.</param>
        /// <param name="gateway">The gateway of the scanner.</param>
        /// <param name="port">The port number of the scanner.</param>
        public void ChangeIpAddress(IPAddress ipAddress, IPAddress subNetMask, IPAddress gateway, int port)
        {
            if (ipAddress == null)
            {
                throw new ArgumentNullException("ipAddress");
            }

            if (subNetMask == null)
            {
                throw new ArgumentNullException("subNetMask");
            }

            if (gateway == null)
            {
                throw new ArgumentNullException("gateway");
            }

            // Only negative ports are rejected. The cast below keeps the low 16 bits, so 65536 is
            // sent as 0.
            if (port < 0)
            {
                throw new ArgumentException("Invalid port number.");
            }

            try
            {
                // Polling is paused so no alive telegram interleaves with this request, and it
                // resumes even if sending fails.
                this.Driver.SuspendStatePolling();

                var telegram = TelegramFactory.SetNetworkParameters(ipAddress, subNetMask, gateway, (ushort)port);
                // Sent directly, not through SendTelegram, so a failure is not followed by the
                // error-state query.
                telegram.Send(this);
            }
            finally
            {
                this.Driver.ResumeStatePolling();
            }
        }

        private byte[] RecalcFlatFieldBuffer(byte[] correctionBufferBytes, int relolution)
        {
            var workpointer = new UInt32[this.FlatFieldCorrection.BufferSize];

            if (this.FlatFieldCorrection.BufferSize > 0)
            {
                var zwischen = 22;

                for (var i = 0; i < this.FlatFieldCorrection.BufferSize; i++)
                {
                    workpointer[i] = (UInt32)(zwischen * i);
                }

                var test= workpointer[this.FlatFieldCorrection.BufferSize - 1];
            }

            for (var i = 0; i < this.FlatFieldCorrection.BufferSize; i++)
            {
                workpointer[i] = (UInt32)(22 * i);
            }

            byte[] buffer = new byte[]{1,2,3};
            return buffer;
        }

        /// <summary>
        /// Gets an Image from the scanning plate into a TIFF file.
        /// </summary>
        /// <param name="targetLocationandFilename">Path and the filename where the image from the scanning plate will be saved.</param>
        public void GetImage(string targetLocationandFilename)
        {
            GetImage(targetLocationandFilename, true);
        }

        /// <summary>
        /// Any extension is replaced by .tif, so C:\img\scan.png becomes C:\img\scan.tif. A bare
        /// file name has an empty directory part and fails the existence check.
        /// </summary>
        private string GetTargetImageFilenameOrThrow(string targetLocationandFilename)
        {
            if (targetLocationandFilename == null)
            {
                throw new ArgumentNullException("targetLocationandFilename", "Path must not be null.");
            }

            var sDir = Path.GetDirectoryName(targetLocationandFilename);
            // Null for a root path such as C:\.
            if (sDir == null)
            {
                throw new ArgumentException("Path must point to a directory.");
            }

            if (!Directory.Exists(sDir))
            {
                throw new ArgumentException("Directory does not exist.");
            }

            var filename = Path.GetFileNameWithoutExtension(targetLocationandFilename);
            if (filename == null)
            {
                throw new ArgumentException("Path without exception is null");
            }

            return Path.Combine(sDir, filename + ".tif");
        }

        private void AssertFlatFieldCorrectionVersionCorrectness()
        {
            var scannerFlatFieldCorrectionVersion = this.FlatFieldCorrection.FlatfieldCorrVersion;

            if (scannerFlatFieldCorrectionVersion != FlatFieldCorrectionVersion)
            {
                throw new FlatFieldInconsistencyException(
                    "ProcessFlatFieldCorrection - Invalid FlatFieldCorrVersion!!");
            }
        }

        private void AssertScannerSerialNumberCorrectness()
        {
            var connectedScannerInfo = this.GetScannerInfo();
            var scannerSerialNumber = connectedScannerInfo.SerialNumber;

            if (this.FlatFieldCorrection.SerialNumber != scannerSerialNumber)
            {
                var debug = string.Format("(got: {0}, expected: {1})",
                    this.FlatFieldCorrection.SerialNumber,
                    scannerSerialNumber);
                throw new FlatFieldInconsistencyException(
                    "ProcessFlatFieldCorrection - Invalid Scanner Serial Number: " + debug);
            }
        }

        /// <summary>
        /// Gets an Image from the scanning plate into a TIFF file.
        /// </summary>
        /// <param name="targetLocationandFilename">Path and the filename where the image from the scanning plate will be saved.</param>
        /// <param name="flipImage">Flip the image or not</param>
        public void GetImage(string targetLocationandFilename, bool flipImage)
        {
            greenLines.LogMessage("---GetImage -GET IMAGE STARTET ImageAvail=" + this.ImageAvail + " ImageAvail="+this.ImageAvail);

            var targetImageFilename = GetTargetImageFilenameOrThrow(targetLocationandFilename);

            // While set, ErasePhysicallyWaitforinteraction does not report HaveAImage. A failed
            // read clears it again; the ImageAvail setter also clears it when a new image becomes
            // available.
            this._getImagePending = true;

            try
            {
                var imageRawData = QueryImageFromScanner(flipImage);

                this.ProcessImageAndStore(imageRawData, targetImageFilename);

                // Set only after both TIFF files are written. The following polls then ask the
                // scanner to erase its image memory.
                this._imageWasPickedUp = true;
            }
            catch (Exception ex)
            {
                SiAuto.Si.GetSession("DentalScannerDrivers").LogException(ex);
                this._getImagePending = false;
                // Every failure, including FlatFieldInconsistencyException, reaches the caller as
                // ImageReadException with the original as inner exception.
                throw new ImageReadException(ex.Message, ex);
            }

            this._getImagePending = false;
        }

        private void ProcessImageAndStore(
            ImageRawData imageRawData,
            string targetFileName)
        {
            var rawSuffix = "_Raw";
            var newExtension = Path.GetExtension(targetFileName);
            var filePath = Path.GetDirectoryName(targetFileName);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(targetFileName);
            // Example: C:\img\scan.tif gives C:\img\scan_Raw.tif.
            var rawTargetFileName = filePath + Path.DirectorySeparatorChar + fileNameWithoutExtension + rawSuffix+newExtension;

            // Written first, and kept even when the correction check below throws.
            StoreImageAsTiff(
                rawTargetFileName,
                imageRawData.Width,
                imageRawData.Height,
                imageRawData.PixelRawData,
                this.Resolution,
                this.Resolution);

            var correctedImageData = FlatFieldCorrectionProcessor.Process(imageRawData, this.FlatFieldCorrection);

            // Checks the image's own resolution and width against the loaded correction table.
            if (FlatFieldCorrection.CanProcessesImage(imageRawData.Resolution, imageRawData.Width))
            {
                StoreImageAsTiff(
                    targetFileName,
                    imageRawData.Width,
                    imageRawData.Height,
                    correctedImageData,
                    this.Resolution,
                    this.Resolution);
            }
            else
            {
                greenLines.LogArray(Level.Error, "imageRawData.PixelRawData", imageRawData.PixelRawData);
                greenLines.LogArray(Level.Error, "FlatFieldCorrection.CorrectionBufferBytes", FlatFieldCorrection.CorrectionBufferBytes);
                throw new FlatFieldInconsistencyException(
                    "FlatFieldInconsistency wrong: " +
                    string.Format(
                        "imageRawData.Resolution = {0}, imageRawData.Width ={1}, imageRawData = {2}, FlatFieldCorrection.BufferSize= {3},  FlatFieldCorrection.FlatfieldCorrVersion = {4}",
                        imageRawData.Resolution,
                        imageRawData.Width,
                        imageRawData.PixelRawData.Length,
                        FlatFieldCorrection.BufferSize,
                        FlatFieldCorrection.FlatfieldCorrVersion));
            }
        }

        private ImageRawData QueryImageFromScanner(bool flipImage)
        {
            var start = Environment.TickCount;

            var telegram = (GetImageAnswerTelegram)this.SendTelegram(TelegramFactory.GetImage());

            // Milliseconds from request to answer. TickCount subtraction stays correct across its
            // wrap.
            this._imageTransferTime = Environment.TickCount - start;

            int width;
            int height;
            UInt16[] buffer = telegram.Data;
            {
                var size = telegram.Size;
                width = size.Width;
                height = telegram.Size.Height;

                // The patient data arrives with the image answer and is kept in
                // ReceivedPatientData.
                ReceivedPatientData = telegram.PatientData;

                var line = new UInt16[width];

                // Mirrors each row in place. The buffer holds height rows of width pixels.
                // Example: a row 1, 2, 3 becomes 3, 2, 1.
                if (flipImage)
                {
                    for (var rows = 0; rows < height; rows++)
                    {
                        Array.Copy(buffer, rows * line.Length, line, 0, line.Length);
                        Array.Reverse(line);
                        Array.Copy(line, 0, buffer, rows * line.Length, line.Length);
                    }
                }
            }
                        
            var rawData= new ImageRawData
            {
                Height = height,
                Width = width,
                PixelRawData = buffer,
                Resolution = this.Resolution
            };
            return rawData;
        }

        public byte[] ReceivedPatientData
        {
            get; private set;
        }

        /// <summary> Stores an 16 bit image to a tiff file. </summary>
        /// <param name="targetFileName">Name of the target file.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="imageData">The image data.</param>
        /// <param name="xRes">The x resource.</param>
        /// <param name="yRes">The y resource.</param>
        private static void StoreImageAsTiff(string targetFileName, int width, int height, UInt16[] imageData, int xRes, int yRes)
        {
            using (var output = Tiff.Open(targetFileName, "w"))
            {
                output.SetField(TiffTag.IMAGEWIDTH, width);
                output.SetField(TiffTag.IMAGELENGTH, height);
                output.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                output.SetField(TiffTag.BITSPERSAMPLE, 16);
                // One strip holds the whole image, matching the single WriteRawStrip call below.
                output.SetField(TiffTag.ROWSPERSTRIP, height);
                output.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                output.SetField(TiffTag.DATETIME, Encoding.ASCII.GetBytes(DateTime.Now.ToString("s")));
                output.SetField(TiffTag.XRESOLUTION, xRes);
                output.SetField(TiffTag.YRESOLUTION, yRes);

                // Two bytes per pixel, so 1000 x 800 pixels give 1,600,000 bytes. BlockCopy keeps
                // the machine's byte order.
                var byteArray = new byte[imageData.Length * 2];
                Buffer.BlockCopy(imageData, 0, byteArray, 0, byteArray.Length);

                // Raw write: the bytes go to the file as given, with no compression tag set.
                output.WriteRawStrip(0, byteArray, byteArray.Length);
            }
        }

        public int GetImageTransferTime()
        {
            return _imageTransferTime;
        }

        public int GetImagingPlateType()
        {
            return this.ImagingPlateType;
        }
        #endregion

        #region Private Methods

        /// <summary> Called when state changed. Throws StateChanged event. </summary>
        protected virtual void OnStateChanged()
        {
            EventsHelper.RaiseAsync(StateChanged, this, EventArgs.Empty);
            greenLines.LogMessage("StCh3 OnStateChanged -- InternalState is: " + this.InternalState + " ID=" + this.InternalState.ToString("D") + " ImageAvail=" + this.ImageAvail);
        }

        /// <summary> Called when pc connected changed. Throws ConnectedPcChanged event. </summary>
        protected virtual void OnConnectedPcIpChanged()
        {
            EventsHelper.RaiseAsync(ConnectedPcIpAddressChanged, this, EventArgs.Empty);
        }

        protected virtual void OnConnectedPcNameChanged()
        {
            EventsHelper.RaiseAsync(ConnectedPcNameChanged, this, EventArgs.Empty);
        }

        /// <summary> Called when ResolutionChanged changed. Throws ResolutionChanged event. </summary>
        protected virtual void OnResolutionChanged()
        {
            EventsHelper.RaiseAsync(ResolutionChanged, this, EventArgs.Empty);
        }

        /// <summary> Called when Error changed. Throws Error event. </summary>
        protected virtual void OnErrorChanged()
        {
            EventsHelper.RaiseAsync(ErrorChanged, this, EventArgs.Empty);
        }

        /// <summary> he current devicestate is quested,
        /// and the property State set corresponding to the current devicestate. 
        /// </summary>
        private void UpdateState()
        {
            this.SendAlive();
        }

        private AliveAnswerTelegram SendAlive()
        {
            return (AliveAnswerTelegram)this.SendTelegram(TelegramFactory.Alive());
        }

        private void SelectCore()
        {
            this.SendTelegram(TelegramFactory.LockScanner());
            this.SendTelegram(TelegramFactory.SetHostName(this.PcName));
        }

        private void ReleaseCore()
        {
            this.SendTelegram(TelegramFactory.UnlockScanner());
        }

        private void ClearImagePlate()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.Erase));
        }

        /// <summary>
        /// Gets subnetmask matching the given address (from current network interfaces) in IPv4-Adress-Form.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>Subnetmask in IPv4-Adress.</returns>
        /// <exception cref="ArgumentException">thrown when no subnetmask is found.</exception>
        public static IPAddress GetSubnetMask(IPAddress address)
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in interfaces)
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses match. The first interface that holds the address wins.
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork
                        && address.Equals(unicastIPAddressInformation.Address))
                    {
                        return unicastIPAddressInformation.IPv4Mask;
                    }
                }
            }

            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }

        /// <summary>
        /// Gets ip gateway address matching the given address (from current network interfaces) in IPv4-Adress-Form.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>Ip gateway address in IPv4-Adress.</returns>
        /// <exception cref="ArgumentException">thrown when no subnetmask is found.</exception>
        public static IPAddress GetGateWay(IPAddress address)
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in interfaces)
            {
                foreach (GatewayIPAddressInformation unicastIpGateWay in networkInterface.GetIPProperties().GatewayAddresses)
                {
                    // Returns the first gateway of the first interface that holds the address, in
                    // any address family.
                    if (networkInterface.GetIPProperties().UnicastAddresses.Any(x => x.Address.Equals(address)))
                    {
                        return unicastIpGateWay.Address;
                    }
                }
            }

            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }

        private IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] broadcastBytes = address.GetAddressBytes();
            byte[] maskBytes = subnetMask.GetAddressBytes();

            // An IPv4 address with an IPv6 mask, or the reverse, throws.
            if (broadcastBytes.Length != maskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            var subnetMaskedAddress = new byte[broadcastBytes.Length];
            for (int i = 0; i < subnetMaskedAddress.Length; i++)
            {
                subnetMaskedAddress[i] = (byte)(broadcastBytes[i] & maskBytes[i]);
            }

            return new IPAddress(subnetMaskedAddress);
        }

        private void TelegramReceived(object sender, TelegramEventArgs e)
        {
            // This answer unsubscribes the handler for good. Later alive answers update no
            // property, and Error is set to the code pair shown.
            if (e.Telegram is DummyAnswerTelegram)
            {
                this.DeviceDriver.TelegramReceived -= this.TelegramReceived;
                this.Error = new ErrorInfo(7101, 1000);
                return;
            }

            if (!(e.Telegram is AliveAnswerTelegram))
            {
                return;
            }

            var answer = e.Telegram as AliveAnswerTelegram;
            if (answer == null)
            {
                return;
            }

            // Shares the lock with the State setter. Monitor locks are reentrant, so setting State
            // inside this block does not block on itself.
            lock (_telegramLock)
            {
                this.KeyState = answer.KeyState;

                if (!InternalState.Equals(answer.ScannerState))
                    SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage($"State : {InternalState}, --> {answer.ScannerState}");

                this.InternalState = answer.ScannerState;

                // No stored IP counts as a change. While the scanner reports no host, every poll
                // re-enters this block and leaves both the IP and the name null.
                var connectionChanged = ConnectedPcIpAddress == null || !this.ConnectedPcIpAddress.Equals(answer.HostIp);

                if (connectionChanged)
                {
                    this.ConnectedPcIpAddress = answer.HostIp;
                    // The host name is queried from the scanner only when the IP changes. A failed
                    // query gives an empty string, not null.
                    this.ConnectedPcName = this.ConnectedPcIpAddress != null ? GetHostName() : null;

                    // Follows IsConnected, which is true while this PC holds the lock.
                    this.Driver.LockedConnection = this.IsConnected;
                }

                this.ImagingPlateType = answer.ImagingPlateType;
                this.Hv = answer.Hv;
                this.Resolution = answer.Resolution;
                this.ImagePlateType = answer.ImagingPlateType;
                this.ProcessPercent = answer.ProcessPercent;
                // When ImageAvail turns to 1, the setter clears _getImagePending and
                // _imageWasPickedUp before the state mapping below reads them.
                this.ImageAvail = answer.ImageAvail;

                // A reason of 0 leaves Error as it is, so polling never clears a stored error
                // here.
                if (answer.ErrorReason != 0) // no error takes precedence
                {
                    UpdateErrorStateProperty(answer.ErrorSource, answer.ErrorReason);
                }

                // Runs last because the mapping reads ImageAvail, the pick-up flags and
                // ConnectedPcIpAddress as just updated from this answer.
                UpdateStateProperty(answer.ScanCount);
            }
        }

        /// <summary> Gets the process percentage. </summary>
        public int ProcessPercent
        {
            get
            {
                return this._processPercent;
            }

            private set
            {
                if (this._processPercent == value)
                {
                    return;
                }

                this._processPercent = value;
                this.OnProcessPercentChanged();
            }
        }

        /// <summary> Event raised when the property ProcessPercent changes. </summary>
        public event EventHandler ProcessPercentChanged;

        /// <summary> Called when the value ProcessPercent changes. </summary>
        protected virtual void OnProcessPercentChanged()
        {
            EventsHelper.RaiseAsync(this.ProcessPercentChanged, this, EventArgs.Empty);
        }
        private void UpdateErrorStateProperty(int source, int reason)
        {
            // A stored error is replaced when none is set or when the reason or the source differs.
            // With Number 5 and Source 2 stored, a report of reason 6 from source 2 replaces it.
            if (Error == null || reason != Error.Number || source != Error.Source)
            {
                Error = new ErrorInfo { Number = reason, Source = source };
            }
        }

        /// <summary> Gets dental scanners state. </summary>
        private void UpdateStateProperty(int scanCount)
        {
            // Kept only to log the external transition at the end. State itself logs and raises
            // StateChanged on each change.
            var previousState = this.State;
            if (this.previousInternalState != this.InternalState)
                this.greenLines.LogMessage("+++2 UpdateStateProperty -- InternalState is: " + this.InternalState + " ID=" + this.InternalState.ToString("D") + " ImageAvail=" + this.ImageAvail);
            this.previousInternalState = this.InternalState;

            switch (InternalState)
            {
                case ScannerInternalState.Undefined:
                case ScannerInternalState.None:
                    State = ScannerState.Undefined;
                    break;
                case ScannerInternalState.Initialization:
                case ScannerInternalState.Dispatch:
                    State = ScannerState.Initialization;
                    break;
                // These internal states leave State at whatever the last poll produced.
                case ScannerInternalState.RetractSlider:
                case ScannerInternalState.HostlostShowmessage:
                case ScannerInternalState.HostlostWaitforinteraction:
                case ScannerInternalState.EraseImageram:
                    break;
                case ScannerInternalState.WaitForHostBindingShowMessage:
                case ScannerInternalState.WaitForHostBindingWaitForInteraction:
                case ScannerInternalState.Menu:
                    State = ScannerState.Ready;
                    break;
                case ScannerInternalState.HostBoundShowMessage:
                case ScannerInternalState.HostBound:
                    State = ScannerState.Locked;
                    break;
                case ScannerInternalState.Cleaning:
                    State = ScannerState.MovingToCleaningPosition;
                    break;
                case ScannerInternalState.CleaningWaitForInteraction:
                    State = ScannerState.Cleaning;
                    break;
                case ScannerInternalState.ScanprocessWaitforImagePlateInteraction:
                case ScannerInternalState.ImagePlateTypeSelectionFailureShowMessage:
                    State = ScannerState.WaitingForImagePlate;
                    break;
                case ScannerInternalState.ScanprocessMoveToLoadingPosition:
                case ScannerInternalState.ScanprocessLoadImagePlate:
                case ScannerInternalState.ImagePlateOrientationCheck:
                    State = ScannerState.WaitingForImagePlateBusy;
                    break;
                case ScannerInternalState.ImagePlateTypeSelectionFailureWaitForInteraction:
                    State = ScannerState.ImagePlateTypeSelectionFailure;
                    break;
                case ScannerInternalState.ImagePlateOrientationWaitForInteraction:
                    State = ScannerState.ImagePlateOrientationFailure;
                    break;
                case ScannerInternalState.ScanprocessReady:
                    State = ScannerState.ReadyForScanning;
                    break;
                case ScannerInternalState.ScanprocessMain:
                    State = ScannerState.Scanning;
                    break;
                case ScannerInternalState.ScanprocessCompleteWaitForInteraction:
                    {

                        // LastScanNumber only grows. A lower or equal count from the scanner is
                        // ignored.
                        if (scanCount > LastScanNumber)
                        {
                            LastScanNumber = scanCount;
                        }

                        // Without an available image the previous State is kept, so ScanCompleted
                        // appears only once the image is ready.
                        if (this.ImageAvail == 1)
                        {
                            State = ScannerState.ScanCompleted;
                        }
                        break;
                    }
                case ScannerInternalState.Erase:
                    {
                        // ImageAvailAfterEarseChanged fires once per entry into Erasing, not on
                        // every poll that still reports Erase.
                        bool firstTime = State != ScannerState.Erasing;

                        State = ScannerState.Erasing;

                        if (firstTime)
                        {
                            this.OnImageAvailAfterEraseChanged();
                        }

                        break;
                    }
                case ScannerInternalState.EraseErrorShowMessage:
                case ScannerInternalState.EraseErrorWaitForInteraction:
                case ScannerInternalState.ErrorBreakerror:
                case ScannerInternalState.ErrorIniterror:
                case ScannerInternalState.ErrorWaitForInteraction:
                case ScannerInternalState.NoResponse:
                    State = ScannerState.Error;
                    break;
                case ScannerInternalState.ErasePhysicallyWaitforinteraction:
                    {
                        // Once an image was read, EraseImageram is requested on every poll that
                        // still reports this state.
                        if (this._imageWasPickedUp)
                        {
                            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.EraseImageram));
                        }

                        // HaveAImage means an image is waiting that no read has started or
                        // finished. During a running GetImage the previous State is kept.
                        if(!this._getImagePending && !this._imageWasPickedUp && this.ImageAvail != 0)
                        {
                            State = ScannerState.HaveAImage;
                        }

                        break;
                    }
                case ScannerInternalState.UnloadImagePlate:
                    State = ScannerState.Unloading;
                    break;
                case ScannerInternalState.ScanprocessCompleteShowMessageHostLost:
                case ScannerInternalState.ScanprocessCompleteWaitForInteractionHostLost:
                    {
                        // An image left after losing the host is reported as LostImageFound. After
                        // it is read, the image memory erase is requested as above.
                        if (this.ImageAvail == 1)
                        {
                            this.State = ScannerState.LostImageFound;
                        }
                        if (this._imageWasPickedUp)
                            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.EraseImageram));
                        break;
                    }
                case ScannerInternalState.StatemachineSuspended:
                    State = ScannerState.ManualMode;
                    break;
                case ScannerInternalState.FirmwaredownloadStartedShowMessage:
                case ScannerInternalState.FirmwaredownloadStarted:
                    State = ScannerState.FirmwareUpdateStarted;
                    break;
                case ScannerInternalState.FirmwaredownloadFlashEraseShowMessage:
                case ScannerInternalState.FirmwaredownloadFlashErase:
                    State = ScannerState.FirmwareUpdateFlashErase;
                    break;
                case ScannerInternalState.FirmwaredownloadProgrammingShowMessage:
                case ScannerInternalState.FirmwaredownloadProgramming:
                    State = ScannerState.FirmwareUpdateProgramming;
                    break;
                case ScannerInternalState.FirmwaredownloadVerifyShowMessage:
                case ScannerInternalState.FirmwaredownloadVerify:
                    State = ScannerState.FirmwareUpdateVerify;
                    break;
                case ScannerInternalState.FirmwaredownloadPassedShowMessage:
                case ScannerInternalState.FirmwaredownloadPassed:
                    State = ScannerState.FirmwareUpdatePassed;
                    break;
                case ScannerInternalState.FirmwaredownloadFailedShowMessage:
                case ScannerInternalState.FirmwaredownloadFailed:
                    State = ScannerState.FirmwareUpdateFailed;
                    break;
                // Test moves have no external state of their own.
                case ScannerInternalState.TestmodeDelay:
                case ScannerInternalState.Testmove1:
                case ScannerInternalState.Testmove2:
                case ScannerInternalState.Testmove3:
                case ScannerInternalState.Testmove4:
                case ScannerInternalState.Testmove5:
                case ScannerInternalState.Testmove6:
                case ScannerInternalState.Testmove7:
                case ScannerInternalState.Testmove8:
                case ScannerInternalState.Testmove9:
                    State = ScannerState.Undefined;
                    break;
                // Any internal state not listed, such as CleaningRetractSlider, maps to selection
                // status from the last polled host IP.
                default:
                    State = ConnectedPcIpAddress != null ? ScannerState.IsSelected : ScannerState.IsDeselected;
                    break;

            }

            if (!previousState.Equals(State))
            {
                SiAuto.Si.GetSession("DentalScannerDrivers").LogMessage(
                    string.Format("External State: {0} -> {1}", previousState, State));
            }
        }
        #endregion

        #region Public (Method)

        /// <summary> Gets scanner info. </summary>
        public GetScannerInfoAnswerTelegram GetScannerInfo()
        {
            try
            {
                var telegram = (GetScannerInfoAnswerTelegram)this.SendTelegram(TelegramFactory.GetScannerInfo());
                _name = telegram.ClientName;
                return telegram;
            }
            catch (Exception)
            {

                // Failures are not thrown. Callers get an empty answer, and State becomes
                // NotAvailable.
                this.State = ScannerState.NotAvailable;
            }

            return new GetScannerInfoAnswerTelegram();
        }

        private string GetHostName()
        {
            try
            {
                var telegram = (GetHostNameAnswerTelegram)this.SendTelegram(TelegramFactory.GetHostName());
                return telegram.HostName;
            }
            catch (Exception e)
            {
                this.State = ScannerState.NotAvailable;
                SiAuto.Si.GetSession("DentalScannerDrivers").LogException(e);
            }

            // An empty string marks a failed query, so ConnectedPcName becomes empty rather than
            // null.
            return string.Empty;
        }

        /// <summary>
        /// Sets and returns the ImagePlateResolutionMode.
        /// </summary>
        /// <returns>Changes resolution mode.</returns>
        public ImagePlateResolutionMode ImagePlateResolution
        {
            get
            {
                var answerTelegeram = (GetResolutionAnswerTelegram)this.SendTelegram(TelegramFactory.GetResolution());
                return answerTelegeram.ResolutionMode;
            }

            set
            {
                this.SendTelegram(TelegramFactory.SetResolution(value));
            }
        }

        private FlatFieldCorrection FlatFieldCorrection
        {
            get
            {
                return this._flatFieldCorrection;
            }
        }

        #endregion

        #region internal

        /// <summary />
        public ErrorInfo InternalError
        {
            // Sets the error without logging or ErrorChanged.
            set { _error = value; }
        }

        /// <summary />
        public void KillConnectedPcIpAddress()
        {
            // Clears the address without an event. The next alive answer sees a change and sets it
            // again from the polled host IP.
            _connectedPcIp = null;
        }

        #endregion

        /// <summary>
        /// On failure the scanner is asked for its error state. If that query is answered, null is
        /// returned instead of an exception, so casting callers get null. If it fails too, the
        /// original exception is rethrown with its stack.
        /// </summary>
        private TelegramBase SendTelegram(TelegramBase telegram)
        {
            try
            {
                return telegram.Send(this);
            }
            catch (Exception ex)
            {
                SiAuto.Si.GetSession("DentalScannerDrivers").LogException(ex);
                try
                {

                    var answer = TelegramFactory.GetErrorState().Send(this);
                    // The stored Error gates this update, not the answer. A null Error throws here
                    // and leads to the rethrow below.
                    if (Error.Number > 0 && Error.Source > 0)
                    {
                        this.Error = new ErrorInfo { Number = answer.ErrorReason, Source = answer.ErrorSource };
                        State = ScannerState.Error;
                    }

                    return null;
                }
                catch (Exception ex2)
                {
                    SiAuto.Si.GetSession("DentalScannerDrivers").LogException(ex2);
                }
                throw;
            }
        }

        public double[] GetFlatfieldCorrectionParams()
        {
            var answerTelegeram = (GetFlatfieldCorrectionAnswerTelegram)this.SendTelegram(TelegramFactory.GetFlatfieldCorrection());
            return new[] { answerTelegeram.Shift, answerTelegeram.A, answerTelegeram.B };
        }

        public void SetFlatfieldCorrectionParams(double shift, double a, double b)
        {
            this.SendTelegram(TelegramFactory.SetFlatfieldCorrection(shift, a, b));
        }

        public void SetImagePlateType(int value)
        {
            this.SendTelegram(TelegramFactory.SetImagePlateType(value));
        }

        public void SetImagePlateSize(int value)
        {
            this.SendTelegram(TelegramFactory.SetImagePlateSize(value));
        }

        public void SetPatientData(byte[] data)
        {
            this.SendTelegram(TelegramFactory.WritePatientData(data));
        }

        public byte[] GetPatientData()
        {
            var telegram = (ReadPatientDataAnswerTelegram)this.SendTelegram(TelegramFactory.ReadPatientData());
            return telegram.Data;
        }

        public void ClearDisplay()
        {
            this.SendTelegram(TelegramFactory.ClearDisplay());
        }

        public void UploadImage(int pageNo, Point position, Image imageIn, bool showDirectly, short key1, short key2, short key3, short key4)
        {
            // Only the top-left position is checked, and 272 and 480 themselves pass.
            if (position.X > MaxDispWidth || position.Y > MaxDispHeight) // 272 480
            {
                throw new ArgumentOutOfRangeException($"position= X,Y:  {position.X}, {position.Y}");
            }
            // Only the upper page limit is checked.
            if (pageNo > MaxNumberOfPages) // 1 - 230
            {
                throw new ArgumentOutOfRangeException($"position= X,Y:  {position.X}, {position.Y}");
            }

            var src = new Bitmap(imageIn);
            // The uploaded pixels are RGB565, two bytes per pixel (little-endian), rows top-down and
            // padded to 4 bytes: the pixel rows of a 16-bit BMP of the vertically flipped image.
            // They are built by hand, since drawing into a Format16bppRgb565 bitmap fails under
            // libgdiplus.
            var stride = (src.Width * 2 + 3) & ~3;
            var pixels = new byte[stride * src.Height];
            for (var i = 0; i < src.Width * src.Height; i++)
            {
                var c = src.GetPixel(i % src.Width, i / src.Width);
                var rgb565 = (c.R >> 3) << 11 | (c.G >> 2) << 5 | c.B >> 3;
                pixels[i / src.Width * stride + i % src.Width * 2] = (byte)rgb565;
                pixels[i / src.Width * stride + i % src.Width * 2 + 1] = (byte)(rgb565 >> 8);
            }
            var stream = new MemoryStream(pixels);

            byte[] data;
            using (var compresseddestination = new MemoryStream())
            {
                // ZlibStream adds zlib framing around the deflate data. Disposing it flushes the
                // last block, and ToArray still works on the closed MemoryStream.
                using (Ionic.Zlib.ZlibStream zlibStream = new Ionic.Zlib.ZlibStream(compresseddestination, Ionic.Zlib.CompressionMode.Compress, Ionic.Zlib.CompressionLevel.Default))
                {
                    stream.CopyTo(zlibStream);
                }

                data = compresseddestination.ToArray();
                // The limit applies to the compressed size, not the bitmap size.
                if (data.Length > MaxPicSize) // 261120
                {
                    throw new ArgumentOutOfRangeException($"imageIn CurrentSize, MaxSize:  {data.Length}, {MaxPicSize}");
                }
            }

            this.SendTelegram(TelegramFactory.UploadImage(pageNo,
                position,
                src.Size,
                true,
                showDirectly,
                data,
                key1:key1,
                key2:key2,
                key3:key3,
                key4: key4));
        }

        public void DisplayImage(int page)
        {
            this.SendTelegram(TelegramFactory.DisplayImage(page));
        }

        public void SetDisplayBacklightBrightness(ushort value)
        {
            this.SendTelegram(TelegramFactory.SetDisplayBacklightBrightness(value));
        }

        public ushort GetDisplayBacklightBrightness()
        {
            var telegram = this.SendTelegram(TelegramFactory.GetDisplayBacklightBrightness());
            return ((GetDisplayBacklightBrightnessAnswerTelegram)telegram).Brightness;
        }

        internal void SetDisplayLed(int value)
        {
            this.SendTelegram(TelegramFactory.SetDisplayLed(value));
        }

        public void SetButtonSensitivity(ushort value)
        {
            this.SendTelegram(TelegramFactory.SetButtonSensitivity(value));
        }

        public ushort GetButtonSensitivity()
        {
            var telegram = (GetButtonSensitivityAnswerTelegram)this.SendTelegram(TelegramFactory.GetButtonSensitivity());
            return telegram.KeySensitivity;
        }

        public ushort GetStandByTimeout()
        {
            var telegram = (GetDisplayStandbyTimeAnswerTelegram)this.SendTelegram(TelegramFactory.GetStandbyTimeout());
            return telegram.StandbyTime;
        }

        public void SetStandByTimeout(ushort time)
        {
            this.SendTelegram(TelegramFactory.SetStandbyTimeout(time));
        }

        internal void ArbitraryUserCommand(List<byte> bytes)
        {
            this.ArbitraryUserCommandWithAnswer(bytes);
        }

        internal byte[] ArbitraryUserCommandWithAnswer(List<byte> bytes)
        {
            var answerTelegeram = (UntypedAnswerTelegram)this.SendTelegram(TelegramFactory.Untyped(TelegramType.Command, 0, bytes));
            return answerTelegeram.Data;
        }

        public void MoveToCleaningPosition()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.Cleaning));
        }

        public void EndCleaningPosition()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.CleaningRetractSlider));
        }

        public void ManualMode(bool b)
        {
            // False returns the state machine to Dispatch, which maps to Initialization.
            this.SendTelegram(TelegramFactory.SetState(b ? ScannerInternalState.StatemachineSuspended : ScannerInternalState.Dispatch));
        }

        public void MoveToLoadingPosition()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.ScanprocessMoveToLoadingPosition));
        }

        public void UnloadImagePlate()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.UnloadImagePlate));
        }

        public void Erase()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.Erase));
        }

        public void Scan()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.ScanprocessMain));
        }

        public void SetDisplayStandbyOn(bool state)
        {
            this.SendTelegram(TelegramFactory.SetDisplayStandbyOn(state));
        }

        public void SetBuzzerOn(bool state)
        {
            this.SendTelegram(TelegramFactory.SetBuzzerOn(state));
        }

        public void SetProximityOn(bool state)
        {
            this.SendTelegram(TelegramFactory.SetProximityOn(state));
        }

        public void SetKeyboardOn(bool state)
        {
            this.SendTelegram(TelegramFactory.SetKeyboardOn(state));
        }


        public void RetractSlider()
        {
            this.SendTelegram(TelegramFactory.SetState(ScannerInternalState.RetractSlider));
        }

        public void ClearPatientData()
        {
            this.SendTelegram(TelegramFactory.ClearPatientData());
        }

        public void Reset()
        {
            this.SendTelegram(TelegramFactory.ResetDevice());
        }

        public void ClearDeviceErrors()
        {
            this.SendTelegram(TelegramFactory.ClearDeviceErrors());
        }

        public void WriteUserArea(byte[] userData)
        {
            
            // The user area is 1024 bytes, sent as four 250-byte blocks and one 24-byte block.
            // Bytes past 1024 are ignored. Shorter input gives shorter or empty blocks, while the
            // stated lengths stay fixed.
            var userData1 = userData.Take(250);
            var userData2 = userData.Skip(250).Take(250);
            var userData3 = userData.Skip(500).Take(250);
            var userData4 = userData.Skip(750).Take(250);
            var userData5 = userData.Skip(1000).Take(24);
            this.SendTelegram(TelegramFactory.WrieUserArea(userData1.ToArray(), offset: 0, length: 250));
            this.SendTelegram(TelegramFactory.WrieUserArea(userData2.ToArray(), offset: 250, length: 250));
            this.SendTelegram(TelegramFactory.WrieUserArea(userData3.ToArray(), offset: 500, length: 250));
            this.SendTelegram(TelegramFactory.WrieUserArea(userData4.ToArray(), offset: 750, length: 250));
            this.SendTelegram(TelegramFactory.WrieUserArea(userData5.ToArray(), offset: 1000, length: 24));
        }

        public byte[] ReadUserArea()
        {
            var userData1 = ((ReadUserAreaAnswerTelegram)this.SendTelegram(TelegramFactory.ReadUserArea(offset: 0, length: 250))).UserData;
            var userData2 = ((ReadUserAreaAnswerTelegram)this.SendTelegram(TelegramFactory.ReadUserArea(offset: 250, length: 250))).UserData;
            var userData3 = ((ReadUserAreaAnswerTelegram)this.SendTelegram(TelegramFactory.ReadUserArea(offset: 500, length: 250))).UserData;
            var userData4 = ((ReadUserAreaAnswerTelegram)this.SendTelegram(TelegramFactory.ReadUserArea(offset: 750, length: 250))).UserData;
            var userData5 = ((ReadUserAreaAnswerTelegram)this.SendTelegram(TelegramFactory.ReadUserArea(offset: 1000, length: 24))).UserData;
            // Joined in offset order. The result is 1024 bytes when every answer is full.
            return userData1.Concat(userData2).Concat(userData3).Concat(userData4).Concat(userData5).ToArray();
        }

        public void SetAlivePollingTime(ushort time)
        {
            this.DeviceDriver.SetAlivePollingTime(time);
        }

        public FlatFieldCorrection GetFlatfieldCorrection()
        {
            var telegram =
                (ReadFlatFieldCorrectionAnswerTelegram)
                    this.SendTelegram(TelegramFactory.FlatFieldCorrection());
            return telegram.FlatFieldCorrection;
        }

        public void SetFlatfieldCorrection(FlatFieldCorrection value)
        {
            this.SendTelegram(TelegramFactory.WrieFlatFieldCorrection(value));
        }

        public void SuspendStatePolling()
        {
            this.Driver.SuspendStatePolling();
        }
    }
}
