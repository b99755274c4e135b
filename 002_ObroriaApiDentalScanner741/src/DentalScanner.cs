namespace Obroria.Api.DentalScanner741
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;

    using Obroria.Api.DentalScanner741.Exceptions;
    using Obroria.Api.DentalScanner741.Communication;

    using Gurock.SmartInspect;

    using static Gurock.SmartInspect.SiAuto;

    /// <summary>
    /// Interface to communicate with the dental scanner device
    /// </summary>
    public class DentalScanner : IDentalScanner
    {
        /// <summary>
        /// Name of the logging session.
        /// </summary>
        private const string SessionName = "DentalScannerApplication";

        /// <summary>
        /// Dispplay Address of RAM
        /// </summary>
        private const int DispRAMOffset = 200;

        /// <summary>
        /// The device being communicated.
        /// </summary>
        private DentalScannerDevice _device;

        /// <summary>
        /// Whether this instance is initialized.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Set true only by InitializeAndSelect. Cleared by ReleaseDevice, Reset, any exception
        /// passing through LogException, and device error 7101.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Gets or sets the name assigned to the scanner.
        /// </summary>
        public string Name
        {
            get
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("Name");
                return this._device.Name;
            }

            set
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("Name " + value);

                this._device.Name = value;
            }
        }

        /// <summary>
        /// Gets the IP address of the scanner.
        /// </summary>
        public IPAddress IpAddress
        {
            get
            {
                this.CheckInit();

                // _device is null here only while a network setter is rebuilding the device, or if
                // creating it in Initialize threw. CheckInit runs first, so the default is only
                // returned on an instance where Initialize has begun.
                var ipAddress = this._device != null
                                    ? this._device.IpAddress
                                    : DentalScannerDevice.DefaultIpAddress;

                Si.GetSession(SessionName).LogMessage("IPAddress=" + ipAddress);

                return ipAddress;
            }

            set
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("IPAddress " + value);
                // The old device is disposed and a new one is built with the previous device's
                // subnet mask and port.
                var subnetMask = this.SubnetMask;
                var port = this.Port;
                this._device.Dispose();
                this._device = null;
                this.Initialize(value, subnetMask, port, this.LogFilePath);
            }
        }

        /// <summary>
        /// Gets or sets the subnet mask assigned to the scanner.
        /// </summary>
        public IPAddress SubnetMask
        {
            get
            {
                this.CheckInit();

                Main.LogMessage("SubnetMask=" + (this._device != null ? this._device.SubNetMask : DentalScannerDevice.DefaultSubNetMask));

                if (this._device == null)
                {
                    return DentalScannerDevice.DefaultSubNetMask;
                }

                return this._device.SubNetMask;
            }

            set
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("SubnetMask " + value);
                // As in the IpAddress setter, the other arguments come from the previous device.
                var ipAddress = this.IpAddress;
                var port = this.Port;
                this._device.Dispose();
                this._device = null;
                this.Initialize(ipAddress, value, port, this.LogFilePath);
            }
        }

        /// <summary>
        /// Gets or sets the port for the dental scanner device.
        /// </summary>
        public int Port
        {
            get
            {
                this.CheckInit();
                // 6668 is the port reported when no device exists, and the port UpdateFirmware
                // always connects to.
                Si.GetSession(SessionName).LogMessage("Port=" + (this._device != null ? this._device.Port : DentalScannerDevice.DefaultPort));


                if (this._device == null)
                {
                    return DentalScannerDevice.DefaultPort;
                }

                return this._device.Port;
            }

            set
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("Port " + value);

                // The range is checked before the device is disposed, so a rejected value leaves
                // the current connection untouched. Both ends pass: 0 and 65535 are accepted, -1
                // and 65536 are not.
                if (value < 0 || value > 65535)
                {
                    throw new ArgumentException("Invalid port.");
                }

                // IpAddress and SubnetMask come from the previous device.
                var ipAddress = this.IpAddress;
                var subnetMask = this.SubnetMask;
                this._device.Dispose();
                this._device = null;
                this.Initialize(ipAddress, subnetMask, value, this.LogFilePath);
            }
        }

        /// <summary>
        /// Gets the current state of the device.
        /// </summary>
        public ScannerState State
        {
            get
            {
                var state = this._device.State;
                Si.GetSession(SessionName).LogMessage("State=" + state);

                return state;
            }
        }

        /// <summary>
        /// Gets or sets the user area.
        /// </summary>
        public byte[] UserArea
        {
            get
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("Begin Method GetUserArea");
                    var userData = this.ReadUserArea();
                    Si.GetSession(SessionName).LogArray(Level.Message, "GetUserArea=" + userData, new object[0]);
                    return userData;
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }

                return new byte[0];
            }

            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("SetUserArea={0}", value);
                    this.WriteIntoUserArea(value);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        /// <summary>
        /// Gets or sets the HV.
        /// </summary>
        /// <value>
        /// The HV.
        /// </value>
        public int Gain
        {
            get
            {
                try
                {
                    Si.GetSession(SessionName).LogMessage("Gain()");
                    this.CheckInit();
                    // Gain is the device's Hv value under another name. The setter writes it with
                    // SetHv.
                    var hv = this._device.Hv;
                    Si.GetSession(SessionName).LogMessage("Gain=" + hv);

                    return hv;

                }
                catch (Exception e)
                {
                    this.LogException(e);
                }

                return 0;
            }

            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("SetGain ({0})", value);
                    this._device.SetHv(value);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        /// <summary>
        /// Gets the resolution between 1 - 100.
        /// </summary>
        public int Resolution
        {
            get
            {
                Si.GetSession(SessionName).LogMessage("Begin Method Resolution!");
                this.CheckInit();
                var resolution = this._device.Resolution;
                Si.GetSession(SessionName).LogMessage("Resolution=" + resolution);

                return resolution;
            }
        }

        /// <summary>
        /// Gets or sets an image plate type.
        /// </summary>
        public int ImagePlateType
        {
            get
            {
                Si.GetSession(SessionName).LogMessage("ImagePlateType!");
                this.CheckInit();
                var imagePlateType = this._device.ImagePlateType;
                Si.GetSession(SessionName).LogMessage("GetImagePlateType="+imagePlateType);

                return imagePlateType;
            }

            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("ImagePlateType ({0})", value);
                    this._device.SetImagePlateType(value);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        /// <summary>
        /// Set the Alive sending time stick
        /// </summary>
        /// <param name="timeInMilliSeconds">Time in milliseconds</param>
        public void SetAlivePollingTime(ushort timeInMilliSeconds)
        {
            try
            {
                Si.GetSession(SessionName).LogMessage("SetAlivePollingTime ({0})", timeInMilliSeconds);
                this.CheckInit();
                // The ushort limits the interval to 0–65535 ms, about 65.5 s at most.
                this._device.SetAlivePollingTime(timeInMilliSeconds);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Sets the image plate size.
        /// </summary>
        public int ImagePlateSize
        {
            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("ImagePlateSize ({0})", value);
                    this._device.SetImagePlateSize(value);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        /// <summary>
        /// Suspends and Terminates the polling of the Scanner State.
        /// This can be used to increase speed of image Reading.
        /// </summary>
        public void SuspendStatePolling()
        {
            Si.GetSession(SessionName).LogMessage("SuspendStatePolling");
            this._device.SuspendStatePolling();
        }

        /// <summary>
        /// Gets scanner info for this instance.
        /// </summary>
        public IScannerInfo Info
        {
            get
            {
                Si.GetSession(SessionName).LogMessage("Begin Method Info!");
                this.CheckInit();
        
                
                var info = this._device.Info;
                Si.GetSession(SessionName).LogObject(Level.Message, "this._device.Info=", info);
                
                return info;
            }
        }

        /// <summary>
        /// Gets the polling info for this instance.
        /// </summary>
        public IScannerPollInfo PollInfo
        {
            get
            {
                Si.GetSession(SessionName).LogMessage("Begin Method PollInfo!");
                var pollInfo = this._device.GetPollingInfo();

                Si.GetSession(SessionName).LogObject(Level.Message, "pollInfo", pollInfo);

                return pollInfo;
            }
        }

        /// <summary>
        /// Gets the connected pc name .
        /// </summary>
        public string ConnectedPcName
        {
            get
            {
                this.CheckInit();
                return this._device.ConnectedPcName;
            }
        }

        /// <summary>
        /// Gets the connected pc IP address.
        /// </summary>
        public IPAddress ConnectedPcIpAddress
        {
            get
            {
                Si.GetSession(SessionName).LogMessage("Begin Method ConnectedPcIpAddress!");
                this.CheckInit();

                var address = this._device.ConnectedPcIpAddress;
                Si.GetSession(SessionName).LogMessage("ConnectedPcIpAddress=" + address);

                return address;
            }
        }

        /// <summary>
        /// Gets Error.
        /// </summary>
        public IErrorInfo Error
        {
            get
            {
                Si.GetSession(SessionName).LogMessage("Error");
                this.CheckInit();
                var errorInfo = this._device.Error;
                Si.GetSession(SessionName).LogMessage("Error=" + errorInfo);
                return errorInfo;
            }
        }

        public ushort KeyState
        {
            get
            {
                this.CheckInit();
                return this._device.KeyState;
            }
        }

        #region Events

        /// <summary>
        /// Occurrs when state changed.
        /// </summary>
        public event EventHandler StateChanged;
        public event EventHandler ConnectedPcIpAddressChanged;
        public event EventHandler GainChanged;
        public event EventHandler ResolutionChanged;
        public event EventHandler ErrorChanged;
        public event EventHandler KeyStateChanged;
        public event EventHandler ProcessPercentChanged;
        public event EventHandler ImagePlateTypeChanged;
        public event EventHandler ImageAvailChanged;
        public event EventHandler ImageAvailAfterEarseChanged;

        #endregion Events

        public bool IsConnected
        {
            get
            {
                Si.GetSession(SessionName).LogMessage("IsConnected" + _isConnected);

                return this._isConnected;
            }
        }

        /// <summary>
        /// Kept so the network setters can rebuild the device with the same log location.
        /// </summary>
        private string LogFilePath { get; set; }

        public int ImageAvail
        {
            get
            {
                var imageAvail = this._device.ImageAvail;

                Si.GetSession(SessionName).LogMessage("ImageAvail" + imageAvail);
                return imageAvail;
            }
        }


        #region public Functions


        /// <summary>Initializes a new instance of the <see cref="DentalScanner"/> class.</summary>
        public DentalScanner()
        {
            this._isInitialized = false;
            // Each instance adds its own subscription to this static handler, so with several
            // instances an unhandled exception is logged once per instance.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        /// <summary>Initializes the connection to the dental scanner with the specified IP address.</summary>
        /// <param name="ipAddress">The IP Address of the of the dental scanner to connect to.</param>
        /// <param name="logFilePath">The Path where log should be generated</param>
        public void Initialize(IPAddress ipAddress, string logFilePath)
        {
            this.LogFilePath = logFilePath;
            this.Initialize(ipAddress, this._device != null ? this.SubnetMask : DentalScannerDevice.DefaultSubNetMask, this._device != null ? this.Port : DentalScannerDevice.DefaultPort, logFilePath);
        }

        ///<summary>Initializes the connection to the dental scanner with the specified IP address and port.</summary>
        ///<param name="ipAddress">The IP Address of the of the dental scanner to connect to.</param>
        ///<param name="port">The port of the of the dental scanner to connect to.</param>
        ///<param name="logFilePath">The Path where log should be generated</param>
        public void Initialize(IPAddress ipAddress, int port, string logFilePath)
        {
            this.LogFilePath = logFilePath;
            this.Initialize(ipAddress, this._device != null ? this.SubnetMask : DentalScannerDevice.DefaultSubNetMask, port, logFilePath);
        }

        /// <summary>Initializes the connection to the dental scanner with the specified network settings.</summary>
        /// <param name="ipAddress">The IP Address of the of the dental scanner to connect to.</param>
        /// <param name="subNetMask">The subnet mask to use.</param>
        /// <param name="port">The port to connect to.</param>
        /// <param name="logFilePath">The Path where log should be generated</param>
        public void Initialize(IPAddress ipAddress, IPAddress subNetMask, int port, string logFilePath)
        {


            // CreateLog must run first, because every Si.GetSession(SessionName) call below
            // depends on the session it adds. It also runs on every rebuild triggered by the
            // IpAddress, SubnetMask and Port setters, reconfiguring the SmartInspect connections
            // each time.
            CreateLog(logFilePath);
            // Set before the device is created. From here on CheckInit passes even if the rest of
            // this method throws.
            this._isInitialized = true;
            Si.GetSession(SessionName).EnterMethod(this, "Initialize");
            Si.GetSession(SessionName).LogMessage("IP: " + ipAddress.ToString());
            Si.GetSession(SessionName).LogMessage("SubNet: " + subNetMask.ToString());
            Si.GetSession(SessionName).LogMessage("port: " + port);
            Si.GetSession(SessionName).LogMessage("logFilePath: " + logFilePath);
            this.LogFilePath = logFilePath;

            this._device = new DentalScannerDevice(logFilePath);

            // Register Events
            this._device.StateChanged += this.OnStateChanged;
            this._device.ConnectedPcIpAddressChanged += this.OnConnectedPcIpAddressAddressChanged;
            this._device.ResolutionChanged += this.OnResolutionChanged;
            this._device.HvChanged += this.OnHvChanged;
            this._device.ErrorChanged += this.OnErrorChanged;
            this._device.KeyStateChanged += this.OnDeviceKeyStateChanged;
            this._device.ProcessPercentChanged += this.OnProcessPercentChanged;
            this._device.ImagePlateTypeChanged += this.OnImagePlateTypeChanged;
            this._device.ImageAvailAfterEarseChanged += this.OnImageAvailAfterEraseChanged;
            this._device.ImageAvailChanged += this.OnImageAvailChanged;

            // Kept after all the subscriptions above, so any event the device raises while
            // initializing is already forwarded to this wrapper's handlers.
            this._device.Initialize(ipAddress, subNetMask, port, null);
            Si.GetSession(SessionName).LeaveMethod(this, "Initialize");

        }

        /// <summary>
        /// Initialize the scanner.
        /// </summary>
        /// <param name="ipAddress">IP Address of the scanner</param>
        /// <param name="subNetMask">The sub net mask that should be used</param>
        /// <param name="port">The port that should be used</param>
        /// <param name="logFilePath">The file the log should be printed to</param>
        /// <returns>Whether the scanner was initialized and selected successfully.</returns>
        public bool InitializeAndSelect(IPAddress ipAddress, IPAddress subNetMask, int port, string logFilePath)
        {
            // _isConnected becomes true only once Initialize returns, or when the device is
            // reported as captured from another computer.
            var selectResult = false;
            this._isConnected = false;

            try
            {
                // Only the first call on an instance does any work. Once _isInitialized is set, a
                // later call skips initialization and selection, leaves _isConnected false and
                // returns false.
                if (!this._isInitialized)
                {
                    try
                    {
                        this.Initialize(ipAddress, subNetMask, port, logFilePath);
                        this._isConnected = true;

                    }
                    finally
                    {
                        // The finally clears any earlier internal error whether or not Initialize
                        // threw, so the error numbers set below start from a clean state.
                        this._device.InternalError = new ErrorInfo();
                    }

                    // Selection is attempted only after Initialize returned. A false result is
                    // recorded as an internal error, so the final check also returns false.
                    selectResult = this.SelectDevice();

                    if (!selectResult)
                    {
                        this._device.InternalError = new ErrorInfo(7100, 1000);
                    }

                }

            }
            catch (FlatFieldInconsistencyException e)
            {
                // Each catch records its own error number with source 1000, but only when no error
                // is recorded yet, so the earliest error is the one kept.
                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.InternalError = new ErrorInfo(7000, 1000);
                }

                // LogException rethrows, so the caller sees this exception with the error number
                // above already stored on the device.
                this.LogException(e);
            }
            catch (DeviceNotInitializedException e)
            {
                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.InternalError = new ErrorInfo(7001, 1000);
                }

                this.LogException(e);
            }
            catch (CommunicationTimeoutException e)
            {
                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.InternalError = new ErrorInfo(7002, 1000);
                }

                this.LogException(e);
            }
            catch (AcknowledgeException e)
            {
                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.InternalError = new ErrorInfo(50104, 1000);
                }

                this.LogException(e);
            }
            catch (InproperImagePlateException e)
            {
                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.InternalError = new ErrorInfo(50105, 1000);
                }

                this.LogException(e);
            }
            catch (InvalidOperationException e)
            {
                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.InternalError = new ErrorInfo(7003, 1000);
                }

                this.LogException(e);
            }
            catch (DeviceCapturedFromAnotherComputer)
            {
                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.InternalError = new ErrorInfo(7004, 1000);
                }

                // This is the only exception handled without rethrowing. The method returns false,
                // because the error set above is nonzero, and IsConnected reports true.
                this._isConnected = true;
                selectResult = false;
            }
            catch (Exception e)
            {

                if (this.Error.Number == 0 && this._device != null)
                {
                    this._device.Error = new ErrorInfo
                    {
                        Number = 7004,
                        Source = 1000
                    };
                }

                this.LogException(e);
            }


            // true needs both a successful select and an error number of 0 on the device. Any
            // recorded error turns the result into false.
            if (this._device != null)
            {
                if (this._device.Error.Number == 0)
                {
                    return selectResult;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Selects and initializes the dental scanner.
        /// </summary>
        /// <returns>Whether the scanner was selected and initialized successfully.</returns>
        public bool SelectDevice()
        {
            this.CheckInit();
            Si.GetSession(SessionName).EnterMethod(this, "SelectDevice");
            var result = this._device.Select();
            Si.GetSession(SessionName).LeaveMethod(this, "SelectDevice="+result);
            return result;

        }

        /// <summary>
        /// Releases the dental scanner.
        /// </summary>
        public bool ReleaseDevice()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "ReleaseDevice");
                // _isConnected is cleared first, so it stays false whatever Release returns or
                // throws. State polling is stopped before the release is sent.
                this._isConnected = false;
                this._device.SuspendStatePolling();
                var releaseResult = this._device.Release();
                Si.GetSession(SessionName).LeaveMethod(this, "ReleaseDevice="+releaseResult);
                return releaseResult;
            }
            catch (Exception e)
            {
                this.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Clears the patient data on the device.
        /// </summary>
        public void ClearPatientData()
        {
            this.CheckInit();
            Si.GetSession(SessionName).EnterMethod(this, "ClearPatientData");

            try
            {
                this._device.ClearPatientData();
            }
            catch (Exception e)
            {
                this.LogException(e);
            }

            Si.GetSession(SessionName).LeaveMethod(this, "ClearPatientData");
        }

        /// <summary>
        /// Changes the ip address of the connected device.
        /// </summary>
        /// <param name="ipAddress">The ip address in the form "xxx.xxx.xxx.xxx".</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress)
        {
            Si.GetSession(SessionName).EnterMethod(this, "ChangeDeviceIpAddress =" + ipAddress);

            try
            {
                // Each overload in this chain wraps the next in its own catch. Since LogException
                // rethrows, one failure is logged once per level, up to three times.
                this.ChangeDeviceIpAddress(ipAddress, this.SubnetMask);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }

            Si.GetSession(SessionName).LeaveMethod(this, "ChangeDeviceIpAddress" + ipAddress);
        }

        /// <summary>
        /// Changes the IP address of the connected dental scanner.
        /// </summary>
        /// <param name="ipAddress">The ip address to change to.</param>
        /// <param name="subNetMask">THe subnet mask to use.</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask)
        {
            Si.GetSession(SessionName).EnterMethod(
                this, "ChangeDeviceIpAddress" + ipAddress + " SubNetMask=" + subNetMask);

            try
            {
                this.CheckInit();
                // Uses the current Port, which is 6668 when no device exists.
                this.ChangeDeviceIpAddress(ipAddress, subNetMask, this.Port);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }

            Si.GetSession(SessionName).LeaveMethod(
                this, "ChangeDeviceIpAddress" + ipAddress + " SubNetMask=" + subNetMask);
        }

        /// <summary>
        /// Changes the IP address of the connected dental scanner.
        /// </summary>
        /// <param name="ipAddress">The ip address to change to.</param>
        /// <param name="subNetMask">THe subnet mask to use.</param>
        /// <param name="port">The port to communicate through.</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask, int port)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "ChangeDeviceIpAddress");
                Si.GetSession(SessionName).LogMessage(
                    "ChangeDeviceIP ({0}, {1}, {2})", ipAddress, subNetMask, port);
                // The new address is also passed as the gateway. The four-argument overload takes
                // a separate gateway.
                this._device.ChangeIpAddress(ipAddress, subNetMask, ipAddress, port);
                Si.GetSession(SessionName).LeaveMethod(this, "ChangeDeviceIpAddress");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Changes the IP address of the connected dental scanner.
        /// </summary>
        /// <param name="ipAddress">The ip address to change to.</param>
        /// <param name="subNetMask">THe subnet mask to use.</param>
        /// <param name="gateway">The gateway to use.</param>
        /// <param name="port">The port to communicate through.</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask, IPAddress gateway, int port)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "ChangeDeviceIpAddress");
                Si.GetSession(SessionName).LogMessage(
                    "ChangeDeviceIP ({0}, {1}, {2})", ipAddress, subNetMask, port);
                this._device.ChangeIpAddress(ipAddress, subNetMask, gateway, port);
                Si.GetSession(SessionName).LeaveMethod(this, "ChangeDeviceIpAddress");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Scans a loaded imaging plate.
        /// </summary>
        public bool Scan()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "Scan");

                // A scan is only started from WaitingForImagePlate or ReadyForScanning. In any
                // other state the method returns false without calling _device.Scan.
                if (this._device.State != ScannerState.WaitingForImagePlate
                    && this._device.State != ScannerState.ReadyForScanning)
                {
                    Si.GetSession(SessionName).LogMessage("Scan problem: reutrn fasle");
                    return false;
                }

                this._device.Scan();

                Si.GetSession(SessionName).LeaveMethod(this, "Scan");

                // true only means _device.Scan returned without throwing.
                return true;
            }
            catch (Exception e)
            {
                this.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Gets the current image data from the device.
        /// </summary>
        public void GetImage(string path)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "GetImage");
                Si.GetSession(SessionName).LogMessage("GetImage ({0})", path);
                this._device.GetImage(path);
                Si.GetSession(SessionName).LeaveMethod(this, "GetImage");
            }
            catch (ImageReadException e)
            {
                this.LogException(e);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Erases the Image Plate
        /// </summary>
        public void Erase()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "Erase");
                this._device.Erase();
                Si.GetSession(SessionName).LeaveMethod(this, "Erase");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Gets the Imaging Plate Type
        /// </summary>
        public int GetImagingPlateType()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "GetImagingPlateType");
                var imagingPlateType = this._device.GetImagingPlateType();
                Si.GetSession(SessionName).LeaveMethod(this, "GetImagingPlateType");
                return imagingPlateType;
            }
            catch (Exception e)
            {
                this.LogException(e);
            }

            return 0;
        }

        /// <summary>
        /// Gets the Imaging Plate Transfer Time
        /// </summary>
        public int GetImageTransferTime()
        {
            try
            {
                Si.GetSession(SessionName).EnterMethod(this, "GetImageTransferTime");
                this.CheckInit();
                var imageTransferTime = this._device.GetImageTransferTime();
                Si.GetSession(SessionName).LogMessage("GetImageTransferTime = " + imageTransferTime);
                Si.GetSession(SessionName).LeaveMethod(this, "GetImageTransferTime");
                return imageTransferTime;
            }
            catch (Exception e)
            {
                this.LogException(e);
            }

            return 0;
        }

        public ImagePlateResolutionMode ResolutionMode
        {
            get
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("Begin ResolutionMode");
                    var imagePlateResolution = this._device.ImagePlateResolution;
                    Si.GetSession(SessionName).LogMessage("imagePlateResolution=" + imagePlateResolution);
                    return imagePlateResolution;
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
                return ImagePlateResolutionMode.StandardReadMode;
            }
            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("ResolutionMode ({0})", value);
                    this._device.ImagePlateResolution = value;
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        ~DentalScanner()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            // Null when no Initialize call has created a device yet.
            if (this._device != null)
            {
                this._device.Dispose();
            }
        }

        public void DisplayPage(int page)
        {
            try
            {
                Si.GetSession(SessionName).EnterMethod(this, "DisplayPage");
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("Displaying Source " + page);
                this._device.DisplayImage(page);
                Si.GetSession(SessionName).LeaveMethod(this, "DisplayPage");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        public int ProcessPercent
        {
            get
            {
                try
                {
                    return this._device.ProcessPercent;
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }

                return -1;
            }
        }

        public ushort DisplayBacklightBrightness
        {
            get
            {
                this.CheckInit();
                var backLightBrightness = this._device.GetDisplayBacklightBrightness();
                Si.GetSession(SessionName).LogMessage("Getting DisplayBacklightBrightness: " + backLightBrightness);

                return backLightBrightness;
            }

            set
            {
                this.CheckInit();

                Si.GetSession(SessionName).LogMessage("Setting Back light intensity to" + value);

                this._device.SetDisplayBacklightBrightness(value);
            }
        }

        public FlatFieldCorrection FlatFieldCorrection
        {
            get
            {

                Si.GetSession(SessionName).LogMessage("Begin Getting FlatFieldCorrection!");
                this.CheckInit();
                var flatfieldCorrection = this._device.GetFlatfieldCorrection();
                Si.GetSession(SessionName).LogMessage("Getting FlatFieldCorrection: " + flatfieldCorrection);
                return flatfieldCorrection;
            }

            set
            {
                Si.GetSession(SessionName).LogMessage("Begin Setting FlatFieldCorrection!");
                this.CheckInit();

                Si.GetSession(SessionName).LogMessage("FlatFieldCorrection" + value);

                this._device.SetFlatfieldCorrection(value);

            }
        }

        /// <summary>
        /// Set the display image page
        /// </summary>
        /// <param name="pageNo">Page number of the image</param>
        /// <param name="point">Starting point of the image</param>
        /// <param name="image">Image that should be send and be stored on the page</param>
        public void SetDisplayPage(int pageNo, System.Drawing.Point point, System.Drawing.Image image, short key1, short key2, short key3, short key4)
        {
            Si.GetSession(SessionName).EnterMethod(this, "SetDisplayPage");
            this.CheckInit();

            // showDirectly is false here, so the image is only stored on the page until
            // DisplayPage shows it.
            this.SetDisplayPage(pageNo, point, image, false, key1, key2, key3, key4);
            Si.GetSession(SessionName).LeaveMethod(this, "SetDisplayPage");
        }


        /// <summary>
        /// Set the display image page
        /// </summary>
        /// <param name="pageNo">Page number of the image</param>
        /// <param name="point">Starting point of the image</param>
        /// <param name="image">Image that should be send and be stored on the page</param>
        /// <param name="showDirectly">Show the image right away </param>
        public void SetDisplayPage(int pageNo, System.Drawing.Point point, System.Drawing.Image image, bool showDirectly, short key1, short key2, short key3, short key4)
        {
            try
            {

                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "SetDisplayPage");
                Si.GetSession(SessionName).LogMessage(string.Format(
                    "Uploading Image ({0}x{1}@{2},{3}) to Page {4}{5}",
                    image.Width,
                    image.Height,
                    point.X,
                    point.Y,
                    pageNo,
                    showDirectly ? " (Direct display)" : string.Empty));
                this._device.UploadImage(pageNo, point, image, showDirectly, key1, key2, key3, key4);
                Si.GetSession(SessionName).LeaveMethod(this, "SetDisplayPage");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }

        }


        /// <summary>
        /// Resets the scanner.
        /// </summary>
        public void Reset()
        {
            this.CheckInit();
            Si.GetSession(SessionName).EnterMethod(this, "Reset");
            // _isConnected is cleared before the device calls, so it stays false even if Reset or
            // KillConnectedPcIpAddress throws. Those exceptions propagate without being logged
            // here.
            this._isConnected = false;
            this._device.Reset();
            this._device.KillConnectedPcIpAddress();
            Si.GetSession(SessionName).LeaveMethod(this, "Reset");
        }

        public void DisplayOnScreen(System.Drawing.Point startPosition, System.Drawing.Image image, short key1, short key2, short key3, short key4)
        {

            this.CheckInit();
            Si.GetSession(SessionName)
              .EnterMethod(this, "DisplayOnScreen");
            Si.GetSession(SessionName).LogMessage("DisplayOnScreen " + startPosition + " " + image.RawFormat);
            // The image is uploaded to the fixed page DispRAMOffset (200) and then that page is
            // shown, so each call overwrites what that page held. The upload has to come first, or
            // the page's previous contents would be displayed.
            this.SetDisplayPage(DispRAMOffset, startPosition, image, key1, key2, key3, key4);
            this.DisplayPage(DispRAMOffset);
            Si.GetSession(SessionName).LeaveMethod(this, "DisplayOnScreen");
        }

        /// <summary>
        /// Clears the Screen
        /// </summary>
        public void ClearDisplay()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod(this, "ClearDisplay");
                this._device.ClearDisplay();
                Si.GetSession(SessionName).LeaveMethod(this, "ClearDisplay");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        public double[] FlatfieldCorrectionVector
        {
            get
            {
                double[] data;
                try
                {
                    Si.GetSession(SessionName).LogMessage("Begin Reading GC Vector");

                    this.CheckInit();

                    data = this._device.GetFlatfieldCorrectionParams();
                    Si.GetSession(SessionName).LogArray(Level.Message, "FlatfieldCorrectionVector", data);

                    return data;
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }


                Si.GetSession(SessionName).LogFatal(" Exception in FlatfieldCorrectionVector!");

                var flatfieldCorrectionVector = new double[3];

                return flatfieldCorrectionVector;
            }

            set
            {
                try
                {
                    Si.GetSession(SessionName).LogMessage("Begin Writing GC Vector");
                    this.CheckInit();

                    // value must hold at least three elements, and any extra elements are ignored.
                    // A null or shorter array throws inside the try, so it is logged and rethrown.
                    Si.GetSession(SessionName).LogMessage(
                        "Reading GC Vector value[0] {0}, value[1] {1}, value[2] {2}",
                        value[0],
                        value[1],
                        value[2]);

                    this._device.SetFlatfieldCorrectionParams(value[0], value[1], value[2]);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        public byte[] PatientData
        {
            get
            {

                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage(" Begin set PatientData");
                    byte[] receivedPatientData = this._device.GetPatientData();
                    Si.GetSession(SessionName).LogArray(Level.Message, "PatientData", receivedPatientData);
                    return receivedPatientData;
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }

                Si.GetSession(SessionName).LogFatal(" PatientData was not set!");
                return new byte[10240];
            }

            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogArray(Level.Message, "PatientData", value);
                    this._device.SetPatientData(value);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        /// <summary>
        /// Move the slider into the cleaning position.
        /// </summary>
        public void MoveToCleaningPosition()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod("MoveToCleaningPosition");
                this._device.MoveToCleaningPosition();
                Si.GetSession(SessionName).LeaveMethod("MoveToCleaningPosition");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// End the cleaning position.
        /// </summary>
        public void EndCleaningPosition()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod("EndCleaningPosition");
                this._device.EndCleaningPosition();
                Si.GetSession(SessionName).LeaveMethod("EndCleaningPosition");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Set the brightness of the display LED
        /// </summary>
        public void SetDisplayLed(int value)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod("EndCleaningPosition");
                Si.GetSession(SessionName).LogMessage("Setting Display-LED to " + value);
                this._device.SetDisplayLed(value);
                Si.GetSession(SessionName).LeaveMethod("EndCleaningPosition");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        ///<summary>
        /// Wrapper for SetDisplayLed
        /// </summary>
        public void SetDisplayLed(bool onOff)
        {
            this.CheckInit();
            Si.GetSession(SessionName).EnterMethod("SetDisplayLed");
            Si.GetSession(SessionName).LogMessage("SetDisplayLed " + onOff);
            // true maps to 255 and false to 0 in the int overload.
            this.SetDisplayLed(onOff ? 255 : 0);
            Si.GetSession(SessionName).LeaveMethod("SetDisplayLed");
        }
        /// <summary>Configures the button sensitivity</summary>
        public ushort ButtonSensitivity
        {
            get
            {
                this.CheckInit();
                var sensitivity = this._device.GetButtonSensitivity();
                Si.GetSession(SessionName).LogMessage("GetButtonSensitivity: " + sensitivity);
                return sensitivity;
            }

            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("Setting Button Sensitivity to " + value);
                    this._device.SetButtonSensitivity(value);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        /// <summary>
        /// Set the stand by time for the display.
        /// </summary>
        public ushort DiplayStandByTime
        {
            get
            {
                this.CheckInit();
                var standByTime = this._device.GetStandByTimeout();
                Si.GetSession(SessionName).LogMessage("GetStandByTimeout: " + standByTime);
                return standByTime;
            }
            set
            {
                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).LogMessage("Setting stand by time to " + value);
                    this._device.SetStandByTimeout(value);
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }
            }
        }

        /// <summary>
        /// Manual mode turned on/off
        /// </summary>
        public void ManualMode(bool mode)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage((mode ? "Switchting to" : "Returning from") + " Manual mode");
                this._device.ManualMode(mode);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// In manual mode moves to loading ppsition
        /// </summary>
        public void MoveToLoadingPosition()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("MoveToLoadingPosition()");
                this._device.MoveToLoadingPosition();
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Unloads Image Place
        /// </summary>
        public void UnloadImagePlate()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("UnloadImagePlate()");
                this._device.UnloadImagePlate();
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        public void ClearDeviceErrors()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod("ClearDeviceErrors()");
                this._device.ClearDeviceErrors();
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        public void UpdateFirmware(string filename)
        {
            // Checks run in this order: the file must exist, then the scanner must be Locked. The
            // file is read only after both pass.
            if (!File.Exists(filename))
            {
                throw new ArgumentException("The firmware file not exist: + {0}", filename);
            }

            // Firmware goes over a separate TcpApi connection to the device address on port 6668.
            // It does not go through _device and ignores the Port setting. Reading IpAddress runs
            // CheckInit, so an uninitialized instance throws here.
            var tcpApi = new TcpApi(new IPEndPoint(this.IpAddress, 6668));

            if (this.State != ScannerState.Locked)
            {
                throw new DeviceNotStartedException("Scanner not locked! To perform this process you have to lock the scanner first!");
            }

            // The whole file is loaded into memory and sent as a single telegram.
            var fileList = File.ReadAllBytes(filename).ToList();

            tcpApi.SendReceiveTelegramm(0x09, 0x01, fileList);
        }

        /// <summary>
        /// Display on/off.
        /// </summary>
        public void SetDisplayOn(bool state)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod("SetDisplayStandbyOn");
                Si.GetSession(SessionName).LogMessage("Turning display " + (state ? "on" : "off"));
                this._device.SetDisplayStandbyOn(state);
                Si.GetSession(SessionName).LeaveMethod("SetDisplayStandbyOn");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Proximity sensor on/off.
        /// </summary>
        public void SetProximityOn(bool onOff)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod("SetDisplayStandbyOn");
                Si.GetSession(SessionName).LogMessage(
                    "Turning proximity sensor " + (onOff ? "on" : "off"));
                this._device.SetProximityOn(onOff);
                Si.GetSession(SessionName).LeaveMethod("SetProximityOn");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Buzzer on/off.
        /// </summary>
        public void SetBuzzerOn(bool onOff)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("Turning display " + (onOff ? "on" : "off"));
                this._device.SetBuzzerOn(onOff);
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Keyboard on/off.
        /// </summary>
        public void SetKeyboardOn(bool onOff)
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).EnterMethod("SetKeyboardOn");
                Si.GetSession(SessionName).LogMessage("Turning display " + (onOff ? "on" : "off"));

                this._device.SetKeyboardOn(onOff);
                Si.GetSession(SessionName).LeaveMethod("SetKeyboardOn");
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        /// <summary>
        /// Gets the entire patient data.
        /// </summary>
        public byte[] AllStoredData
        {
            get
            {

                try
                {
                    this.CheckInit();
                    Si.GetSession(SessionName).EnterMethod(this, "AllStoredData");
                    // Returns ReceivedPatientData as held by the device object. Unlike
                    // PatientData, it does not call GetPatientData.
                    var data = this._device.ReceivedPatientData;
                    Si.GetSession(SessionName).LogArray("Fetching Patient Data", data);
                    Si.GetSession(SessionName).LeaveMethod(this, "AllStoredData");
                    return data;
                }
                catch (Exception e)
                {
                    this.LogException(e);
                }

                return new byte[10240];
            }

        }

        /// <summary>
        /// Sets the position of the slider to an invisible spot.
        /// This spot is far enough outside the scanner so that its IR-light
        /// cannot be detected by the scanner.
        /// </summary>
        public void RetractSlider()
        {
            try
            {
                this.CheckInit();
                Si.GetSession(SessionName).LogMessage("RetractSlider");
                this._device.RetractSlider();
            }
            catch (Exception e)
            {
                this.LogException(e);
            }
        }

        #endregion

        /// <summary>
        /// Process the change in the device state.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            Si.GetSession(SessionName).LogMessage("OnStateChanged" + e);
            // Every device event is forwarded this way, with this wrapper as the sender instead of
            // the device.
            EventsHelper.RaiseAsync(this.StateChanged, this, e);
        }

        /// <summary>
        /// Process the change in the device ip address.
        /// </summary>
        private void OnConnectedPcIpAddressAddressChanged(object sender, EventArgs e)
        {
            EventsHelper.RaiseAsync(this.ConnectedPcIpAddressChanged, this, e);
        }

        private void OnHvChanged(object sender, EventArgs e)
        {
            // The device's HvChanged is exposed as GainChanged, matching the Gain property that
            // wraps Hv.
            EventsHelper.RaiseAsync(this.GainChanged, this, e);
        }

        private void OnErrorChanged(object sender, EventArgs e)
        {
            // Only error number 7101 clears _isConnected here; any other error leaves it
            // unchanged. The event is forwarded either way.
            if (this._device != null && this._device.Error != null && this._device.Error.Number == 7101)
            {
                this._isConnected = false;
            }

            EventsHelper.RaiseAsync(this.ErrorChanged, this, e);
        }

        /// <summary>
        /// Creates the log with the parameters writes it to disk.
        /// </summary>
        /// <param name="logFilePath">The file path where the log should be created.</param>
        private static void CreateLog(string logFilePath)
        {
            Si.AppName = SessionName;
            // Two targets: a SmartInspect viewer on localhost with a 10000 ms timeout, and a
            // rotating file. logFilePath is taken as a directory with no trailing separator, so
            // C:\Logs gives C:\Logs\DentalScanner.log; a path that already ends in a separator
            // gets a doubled one.
            Si.Connections = "tcp(host=localhost, timeout=10000), " +
                             "file(filename=" + logFilePath + Path.DirectorySeparatorChar +
                             "DentalScanner.log, maxparts=5, maxsize=4024, rotate=daily, reconnect=true, reconnect.interval=5, append=true)";
            Si.Enabled = true;
            // Registers the session under SessionName so Si.GetSession(SessionName) can find it.
            // Until this has run, that lookup yields no session, which is why LogException and the
            // unhandled-exception handler check for null.
            var session = Si.AddSession(SessionName, true);
            session.Active = true;
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            session.LogMessage("Session DentalScannerApplication V " + version);
        }

        private void OnImagePlateTypeChanged(object sender, EventArgs eventArgs)
        {
            Si.GetSession(SessionName).LogMessage("OnImagePlateTypeChanged " + eventArgs);
            EventsHelper.RaiseAsync(ImagePlateTypeChanged, this, eventArgs);
        }
        private void OnImageAvailChanged(object sender, EventArgs eventArgs)
        {
            Si.GetSession(SessionName).LogMessage("OnImageAvailChanged " + eventArgs);
            EventsHelper.RaiseAsync(ImageAvailChanged, this, eventArgs);
        }

        private void OnImageAvailAfterEraseChanged(object sender, EventArgs eventArgs)
        {
            Si.GetSession(SessionName).LogMessage("OnImageAfterEraseAvailChanged " + eventArgs);
            EventsHelper.RaiseAsync(ImageAvailAfterEarseChanged, this, eventArgs);
        }

        private void OnDeviceKeyStateChanged(object sender, EventArgs eventArgs)
        {
            Si.GetSession(SessionName).LogMessage("OnDeviceKeyStateChanged " + this.KeyState);
            EventsHelper.RaiseAsync(this.KeyStateChanged, this, eventArgs);
        }

        private void OnProcessPercentChanged(object sender, EventArgs eventArgs)
        {
            Si.GetSession(SessionName).LogMessage("OnProcessPercentChanged " + eventArgs);
            EventsHelper.RaiseAsync(this.ProcessPercentChanged, this, eventArgs);
        }

        private void OnResolutionChanged(object sender, EventArgs e)
        {
            EventsHelper.RaiseAsync(this.ResolutionChanged, this, e);
        }

        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs ex)
        {
            var exception = (Exception)ex.ExceptionObject;

            var log = Si.GetSession(SessionName);

            // Same fallback as LogException. Without a session from CreateLog, the Main session is
            // used.
            if (log != null)
            {
                Si.GetSession(SessionName).LogMessage("MyHandler caught : " + exception.Message);
                Si.GetSession(SessionName).LogMessage("Runtime terminating: {0}", ex.IsTerminating);
                Si.GetSession(SessionName).LogException(exception);
            }
            else
            {
                // This replaces any connections CreateLog configured. It is reached only when the
                // session lookup came back null.
                Si.Connections = "tcp(host=localhost, timeout=10000)";
                Main.LogMessage("MyHandler caught : " + exception.Message);
                Main.LogMessage("Runtime terminating: {0}", ex.IsTerminating);
                Main.LogException(exception);
            }
        }

        /// <summary>
        /// Writes the supplied data into the images user area.
        /// </summary>
        /// <param name="userData">The user data to write.</param>
        private void WriteIntoUserArea(byte[] userData)
        {
            this.CheckInit();
            Si.GetSession(SessionName).EnterMethod("WriteIntoUserArea");
            Si.GetSession(SessionName).LogArray(Level.Message, "WriteIntoUserArea", userData);
            this._device.WriteUserArea(userData);
            Si.GetSession(SessionName).LeaveMethod("WriteIntoUserArea");
        }

        /// <summary>
        /// Reads the user data from the user area.
        /// </summary>
        /// <returns>The data read from the user area.</returns>
        private byte[] ReadUserArea()
        {
            this.CheckInit();
            Si.GetSession(SessionName).EnterMethod("ReadUserArea");

            var result = this._device.ReadUserArea();

            Si.GetSession(SessionName).LogArray(Level.Message, "ReadUserArea", result);

            Si.GetSession(SessionName).LeaveMethod("ReadUserArea");

            return result;
        }

        /// <summary>
        /// Sets the StandByTimeout for the Display
        /// </summary>
        public void SetStandByTimeout(ushort time)
        {
            // Same device call as the DiplayStandByTime setter, but without the try/catch.
            // Exceptions reach the caller unlogged and _isConnected is left as it was.
            this.CheckInit();
            Si.GetSession(SessionName).EnterMethod("SetStandByTimeout");
            Si.GetSession(SessionName).LogMessage("SetStandByTimeout = " + time);
            this._device.SetStandByTimeout(time);
            Si.GetSession(SessionName).LeaveMethod("SetStandByTimeout");
        }

        /// <summary>
        /// Checks whether the scanner is initialized.
        /// </summary>
        private void CheckInit()
        {
            // _isInitialized is set at the start of Initialize, before the device exists, and
            // nothing resets it. Once any Initialize call has begun, this check passes for the
            // life of the instance, even if that call threw.
            if (!this._isInitialized)
            {
                throw new DeviceNotInitializedException("Please call the Initialize method before using this class.");
            }
        }

        /// <summary>
        /// Log an exception thrown while using this scanner.
        /// </summary>
        /// <param name="e">The exception to log.</param>
        private void LogException(Exception e)
        {
            var log = Si.GetSession(SessionName);

            // Any exception routed through here marks the scanner disconnected, whatever its
            // cause, including a bad argument or an uninitialized instance.
            this._isConnected = false;

            // Before the first Initialize there is no session. In that case the exception goes to
            // the SiAuto Main session over a local TCP connection instead.
            if (log != null)
            {

                log.LogException(e);
            }
            else
            {
                Si.Connections = "tcp(host=localhost, timeout=10000)";
                Main.LogException(e);
            }

            // LogException always ends by rethrowing. Every catch block that calls it therefore
            // still lets the exception reach the caller; it only adds logging and clears
            // _isConnected on the way out.
            throw e;
        }
    }
}
