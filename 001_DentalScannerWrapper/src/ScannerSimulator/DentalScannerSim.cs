using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
using Obroria.Api.DentalScanner741;
using DentalScannerWrapper;
using Resources = DentalScannerWrapper.Resources;

namespace ScannerSimulator
{
    public partial class DentalScanner : Form, IDentalScanner
    {
        private readonly object _LockThis = new object();

        /// <summary>
        /// The simulator's fixed folder C:\Calronor\ScannerSimulator, joined with the system's
        /// separator. Where there is no drive C: (Mono on Linux) it is the folder
        /// C:/Calronor/ScannerSimulator below the working directory at first use.
        /// </summary>
        public static readonly string SimulatorFolder = Path.GetFullPath(Path.Combine("C:" + Path.DirectorySeparatorChar, "Calronor", "ScannerSimulator"));

        private readonly ScannerInfoDemo _info = new ScannerInfoDemo();
        private double[] _FlatfieldCorrectionVector = new double[1024];

        private IEnumerable<string> _fileList;
        private IEnumerator<string> _filePos;


        public DentalScanner()
        {
            InitializeComponent();
            try
            {
                DisplaySize = new Size(480, 272);
                Display.Size = DisplaySize;
                ConnectedPCName = Dns.GetHostName();
                var address = Dns.GetHostAddresses(Dns.GetHostName());
                // Only the last address of the host lookup is kept; an empty lookup throws into
                // the catch below.
                _HostIPAddress = address[address.Length - 1];
                Location = new Point(50, 50);

                // hier muss die congfiguration des simulators eingelsen werden
                ReadXML();

                // Pages 0..199 are backed by files in the Pages folder. Pages 200..229 live only
                // in memory and have no Clip or Previews until SetDisplayPage fills them.
                // DisplayOnScreen uses 200 and the lost-image buttons use 201..204.
                _DisplayMemory = new Page[230];
                for (var i = 0; i < 200; i++)
                {
                    _DisplayMemory[i] = new Page();
                    var pathpraefix = Path.Combine(SimulatorFolder, "Pages") + Path.DirectorySeparatorChar;
                    var path = pathpraefix + "DisplayMemoryPage_" + i + ".xio";
                    _DisplayMemory[i].Origin = new Point(0, 0);
                    _DisplayMemory[i].Previews = new short[4];
                    try
                    {
                    if (System.IO.File.Exists(path))
                    {
                        Bitmap tmp = null;
                        // Image.FromStream detects the format from the content, so the .xio
                        // extension does not matter; new pages are written as BMP below.
                        using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open))
                        {
                            tmp = (Bitmap)Image.FromStream(stream);
                            _DisplayMemory[i].Clip = new Bitmap(tmp);
                            tmp.Dispose();
                        }
                    }
                    else
                    {
                        // A missing page becomes a blank 480 x 272 bitmap and is written at
                        // once, so the next start loads it from disk. 24 bpp, since libgdiplus
                        // (Mono) cannot draw RGB565 bitmaps.
                        _DisplayMemory[i].Clip = new Bitmap(DisplaySize.Width, DisplaySize.Height,
                            System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                        System.IO.Directory.CreateDirectory(pathpraefix);
                        _DisplayMemory[i].Clip.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
                    }
                    //read location
                    path = pathpraefix + "DisplayMemoryPage_" + i + ".ori";

                    if (System.IO.File.Exists(path))
                    {
                        _DisplayMemory[i].Origin  = CDentalScannerController.ReadPointFromFile(path);
                    }
                    else
                    {
                        _DisplayMemory[i].Origin = new Point(0, 0);
                    }

                    //read key values
                    path = pathpraefix + "DisplayMemoryPage_" + i + ".key";

                    // Without a .key file all four preview keys are 255.
                    if (System.IO.File.Exists(path))
                    {
                        _DisplayMemory[i].Previews  = ReadPreviewsFromFile(path);
                    }
                    else
                    {
                        _DisplayMemory[i].Previews[0] = 255;
                        _DisplayMemory[i].Previews[1] = 255;
                        _DisplayMemory[i].Previews[2] = 255;
                        _DisplayMemory[i].Previews[3] = 255;
                    }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error: DentalScanner throwed an exception: " + ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        if (_DisplayMemory[i].Clip == null)
                            _DisplayMemory[i].Clip = new Bitmap(DisplaySize.Width, DisplaySize.Height,
                                System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    }
                }

                for (var i = 200; i < 230; i++)
                {
                    _DisplayMemory[i] = new Page();
                }

                _KeyPressed = Key.NoKey;
                TrayPos = SlidePos.In;
                // The bar starts one step out. The timerProgressBar running from start walks it
                // back and ends in the tray-in branch, which sets the tray image and stops the
                // timer.
                if (progressBarTray.Value < progressBarTray.Maximum)
                    progressBarTray.Value += 1;
                // _Display must exist before DisplayPageIntern, which draws every page onto a copy
                // of it.
                _Display = new Bitmap(_DisplayMemory[0].Clip);
                Display.Image = _Display;
                DisplayPageIntern(0);
                Show();

                var enc = new System.Text.UTF8Encoding();

                // Rewrites ScannerData.byt on every start, replacing whatever was stored there.
                const string _TEST_DATA_FOR_SCANNER_INFO = "Any Scanner data";
                AllStoredData = enc.GetBytes(_TEST_DATA_FOR_SCANNER_INFO);

                // Statbildmodus lesen
                if (textBoxPath4.Text != "")
                {
                    // Only *.tif files directly in the folder are listed; subfolders are not
                    // searched.
                    _fileList = Directory.EnumerateFiles(textBoxPath4.Text, "*.tif");
                    _filePos = _fileList.GetEnumerator();
                }

            }

            catch (Exception ex)
            {
                // Inside the constructor no subscriber can have attached yet, so this reaches only
                // the empty default handler. All steps after the failing one are skipped.
                MessageBox.Show("Error: DentalScanner throwed an exception: " + ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                ErrorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the resolution mode.
        /// </summary>
        /// <value>The resolution mode.</value>
        public ImagePlateResolutionMode IPResolutionMode { get; set; }

        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <value>The info.</value>
        public IScannerInfo Info
        {
            get { return _info; }
        }

        /// <summary>
        /// Gets the connected PC IP.
        /// </summary>
        /// <value>The connected PC IP.</value>
        public IPAddress ConnectedPCIP { get; private set; }

        /// <summary>
        /// Gets the name of the connected PC.
        /// </summary>
        /// <value>The name of the connected PC.</value>
        public string ConnectedPCName { get; private set; }

        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>The error.</value>
        public IErrorInfo Error { get; private set; }

        /// <summary>
        /// Gets or sets the gain.
        /// </summary>
        /// <value>The gain.</value>
        public int Gain { get; set; }

        /// <summary>
        /// Gets the IP address.
        /// </summary>
        /// <value>The IP address.</value>
        public IPAddress IPAddress { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        /// <value>The resolution.</value>
        public int Resolution 
        {
            get
            {
                return _Resolution;
            }
            set
            {
                _Resolution = value;
                // Raised on every set, even when the value is unchanged.
                ResolutionChanged(this, EventArgs.Empty);
            }
        }

        private ushort AlivePollingTime { get; set; }

        private bool BuzzerOn { get; set; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        public ScannerState State { get; private set; }

        /// <summary>
        /// Gets or sets the subnet mask.
        /// </summary>
        /// <value>The subnet mask.</value>
        public IPAddress SubnetMask { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [keyboard on].
        /// </summary>
        /// <value><c>true</c> if [keyboard on]; otherwise, <c>false</c>.</value>
        private bool KeyboardOn { get; set; }

        #region public events

        /// <summary>
        /// Occurs when [connected pc ip address changed].
        /// </summary>
        public event EventHandler ConnectedPcIpAddressChanged = (s, e) => { };

        /// <summary>
        /// Occurs when [error changed].
        /// </summary>
        public event EventHandler ErrorChanged = delegate { };

        /// <summary>
        /// Occurs when [gain changed].
        /// </summary>
        public event EventHandler GainChanged = delegate { };

        /// <summary>
        /// Occurs when [resolution changed].
        /// </summary>
        public event EventHandler ResolutionChanged = delegate { };

        /// <summary>
        /// Occurs when [state changed].
        /// </summary>
        public event EventHandler StateChanged = delegate { };

        public event EventHandler ImageAvailAfterEarseChanged = delegate { };

        #endregion

        #region public methods

        /// <summary>
        /// Changes the device ip address.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress)
        {
            // These overloads keep the values only in private fields; the public IPAddress,
            // SubnetMask and Port properties do not change.
            _DeviceIP = ipAddress;
            ConnectedPcIpAddressChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Changes the device ip address.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="subNetMask">The sub net mask.</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask)
        {
            _DeviceIP = ipAddress;
            _SubNetMask = subNetMask;
            ConnectedPcIpAddressChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Changes the device ip address.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="subNetMask">The sub net mask.</param>
        /// <param name="port">The port.</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask, int port)
        {
            _DeviceIP = ipAddress;
            _SubNetMask = subNetMask;
            _Port = port;
            ConnectedPcIpAddressChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Changes the device ip address.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        /// <param name="subNetMask">The sub net mask.</param>
        /// <param name="gateway">The gateway.</param>
        /// <param name="port">The port.</param>
        public void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask, IPAddress gateway, int port)
        {
            _DeviceIP = ipAddress;
            _SubNetMask = subNetMask;
            _Port = port;
            _Gateway = gateway;
            ConnectedPcIpAddressChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closes the simulator's window on its UI thread, which also stops its timers, so that
        /// a device replaced by the wrapper leaves no window behind.
        /// </summary>
        public void Dispose()
        {
            if (IsHandleCreated)
                Invoke(new MethodInvoker(Close));
        }
        /// <summary>
        /// Gets the gain.
        /// </summary>
        /// <returns></returns>
        public int GetGain()
        {
            return _Gain;
        }

        /// <summary>
        ///Gets the image.
        /// </summary>
        /// <param name="path">The path.</param>
        public void GetImage(string path)
        {
            try
            {
                var sourcePath = _UsedFoilFile;
                // Nothing is copied when no foil was chosen or the target is the source file
                // itself; ImageAvail is still reset to 0. An existing target is overwritten. On a
                // copy failure the dialog is shown and ImageAvail keeps its value.
                if (_UsedFoilFile != null && _UsedFoilFile != "" && _UsedFoilFile != path)
                {

                    System.IO.File.Copy(sourcePath, path, true);
                }
                ImageAvail = 0;
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: Could not copy file from disk. Original error: " + ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        /// <summary>
        /// Gets the image transfer time.
        /// </summary>
        /// <returns></returns>
        public int GetImageTransferTime()
        {
            return _ImageTransferTime;
        }

        /// <summary>
        /// Initializes and selects the specified ip address.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        /// <param name="subNetMask">The sub net mask.</param>
        /// <param name="port">The port.</param>
        /// <param name="logFilePath">The log file path.</param>
        /// <returns></returns>
        public bool InitializeAndSelect(IPAddress ipAddress, IPAddress subNetMask, int port, string logFilePath)
        {
            // Ready is set first and replaced by Locked when SelectDevice
            // connects. If already connected, the state stays Ready and false is returned.
            _DeviceIP = ipAddress;
            _SubNetMask = subNetMask;
            _Port = port;
            _LogFilePath = logFilePath;
            ChangeState(ScannerState.Ready);
            // Stops the start-up timer so it does not later draw page 17 over the host's display.
            timerInit.Enabled = false;
            return SelectDevice();
        }
        /// <summary>
        /// Changes the state to ReleaseDevice
        /// </summary>
        /// <returns></returns>
        public bool ReleaseDevice()
        {
            if (IsConnected)
            {
                IsConnected = false;
                // Page 17 is the same page timerInit shows 3 s after start.
                DisplayPage(17);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the device.
        /// </summary>
        /// <returns></returns>
        public bool SelectDevice()
        {
            if (IsConnected == false)
            {
                IsConnected = true;
                ChangeState(ScannerState.Locked);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Sets the gain.
        /// </summary>
        /// <param name="gain">The gain.</param>
        public void SetGain(int gain)
        {
            _Gain = gain;
            Gain = gain;
            GainChanged(this, EventArgs.Empty);
        }

        public void RetractSlider()
        {
            MoveSlider(SlidePos.In);
            ChangeState(ScannerState.Locked);
        }

        private int _Resolution;

        public ImagePlateResolutionMode ResolutionMode
        {
            get;
            set;
        }

        public double[] FlatfieldCorrectionVector
        {
            get { return _FlatfieldCorrectionVector; }
            set { _FlatfieldCorrectionVector = value; }
        }



        /// <summary>
        /// Like the other events, this starts with an empty handler so it can be raised without a
        /// null check.
        /// </summary>
        public event EventHandler KeyStateChanged = (s, e) => { };
        public ushort KeyState
        {
            get
            {
                return (ushort)_KeyPressed;
            }
            private set
            {
                _KeyPressed = (Key)value;
            }
        }


        public event EventHandler ImagePlateTypeChanged = (s, e) => { };

        private int _ImagePlateType;
        public int ImagePlateType
        {
            get
            {
                return _ImagePlateType;
            }
            set
            {
                _ImagePlateType = value;
                ImagePlateTypeChanged(this, EventArgs.Empty);
            }
        }

        public int ImagePlateSize
        {
            get;
            set;
        }

        public void LoadImagePlate()
        {
            MoveSlider(SlidePos.In);
        }

        public void UnloadImagePlate()
        {
            MoveSlider(SlidePos.Out);
        }

        /// <summary>
        /// The first call starts the tray moving in. The second finds timerProgressBar running,
        /// blocks the UI thread for 500 ms and then reverses the direction, so the net movement is
        /// outward.
        /// </summary>
        public void Erase()
        {
            ChangeState(ScannerState.Erasing);
            MoveSlider(SlidePos.In);
            MoveSlider(SlidePos.Out);
        }

        public void UpdateFirmware(string fileName)
        {
            MessageBox.Show("Update Firmware mit Datei " + fileName, Resources.StringResource.WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }

        public void ClearPatientData()
        {
            // Writes an empty file, so PatientData then reads back an empty array rather than the
            // one-byte error value.
            PatientData = new Byte[0];
        }

        public Byte[] PatientData
        {
            get
            {
                string path = Path.Combine(SimulatorFolder, "PatientData.byt");

                // A missing or unreadable file shows a dialog and yields a single zero byte, which
                // AllStoredData then appends as patient data.
                try
                {
                    return System.IO.File.ReadAllBytes(path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return new byte[1];
                }
            }
            set
            {
                string path = Path.Combine(SimulatorFolder, "PatientData.byt");
                try
                {
                    System.IO.File.WriteAllBytes(path, value);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

        }
        public Byte[] AllStoredData
        {       

            get
            {
                string path = Path.Combine(SimulatorFolder, "ScannerData.byt");

                try
                {
                    // The result is scanner data, one zero byte, then patient data. With the
                    // 16-byte text from the constructor and 5 patient bytes, the array has 22
                    // bytes, with the zero at index 16 and patient data from index 17.
                    Byte[] data1 = System.IO.File.ReadAllBytes(path);
                    Byte[] data2 = PatientData;
                    Byte[] data = new byte[data1.Length + 1 + data2.Length];
                    System.Buffer.BlockCopy(data1, 0, data, 0, data1.Length);
                    data[data1.Length] = 0;
                    System.Buffer.BlockCopy(data2, 0, data, data1.Length + 1, data2.Length);
                    return data;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return new byte[1];
                }
            }
            private set
            {
                string path = Path.Combine(SimulatorFolder, "ScannerData.byt");
                try
                {
                    System.IO.File.WriteAllBytes(path, value);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }

        }

        public event EventHandler ProcessPercentChanged = (s, e) => { };

        private int _ProcessPercent;
        public int ProcessPercent
        {
            get
            {
                return _ProcessPercent;
            }
            set
            {
                _ProcessPercent = value;
                ProcessPercentChanged(this, EventArgs.Empty);
            }
        }

        public void SetDisplayBacklightBrightness(int value)
        {
            _DisplayBacklightBrightness = value;
        }

        public void SetDisplayPage(int page, Point point, Image image, short key1, short key2, short key3, short key4)
        {
            // A page outside 0..229 throws here.
            _DisplayMemory[page].Clip = new Bitmap(image);
            _DisplayMemory[page].Origin = point;
            // Pages below 200 are saved to three files named after the page: .xio for the image,
            // .ori for the origin as Point.ToString text, and .key for the keys.
            if (page < 200)
            {


                string pathpraefix = Path.Combine(SimulatorFolder, "Pages") + Path.DirectorySeparatorChar;
                string path = pathpraefix + "DisplayMemoryPage_" + page + ".xio";
                _DisplayMemory[page].Clip.Save(path);

                 path = pathpraefix + "DisplayMemoryPage_" + page + ".ori";
                 System.IO.File.WriteAllText(path, point.ToString());

                 // The keys are written as "{k1,k2,k3,k4}" for ReadPreviewsFromFile. They go only
                 // to the file; the page's in-memory Previews keep their loaded values until the
                 // next start.
                 path = pathpraefix + "DisplayMemoryPage_" + page + ".key";
                 var keyvalues = new short[4];
                 keyvalues[0] = key1;
                 keyvalues[1] = key2;
                 keyvalues[2] = key3;
                 keyvalues[3] = key4;
                 System.IO.File.WriteAllText(path, "{" + keyvalues[0] + "," + keyvalues[1] + "," + keyvalues[2] + "," + keyvalues[3] + "}");

            }
        }

        public void ClearDisplay()
        {
        }

        public void SetDisplayPage(int page, Point point, Image image, bool showDirectly, short key1, short key2, short key3, short key4)
        {
            SetDisplayPage(page, point, image, key1,key2,key3,key4);
            if (showDirectly)
                DisplayPage(page);
        }

        public void DisplayOnScreen(Point p, Image i, short key0, short key1, short key2, short key3)
        {
            // Page 200 is shown but never saved to disk.
            SetDisplayPage(200, p, i, true, key0, key1, key2, key3);
        }

        public void MoveToCleaningPosition()
        {
            MoveSlider(SlidePos.Cleaning);
        }

        public void EndCleaningPosition()
        {
            MoveSlider(SlidePos.In);
        }



        public void SetDisplayLed(int value)
        {
            _ledIntervall = value;
        }

        public void SetButtonSensitivity(int value)
        {
            _SetButtonSensitivity = value;
        }

        public void ManualMode(bool b)
        {

        }


        public void MoveToLoadingPosition()
        {
            MoveSlider(SlidePos.Out);
        }

        #endregion

        #region fields
        private IPAddress _HostIPAddress;
        private IPAddress _DeviceIP;
        private IPAddress _SubNetMask;
        private IPAddress _Gateway;
        private int _Port;
        private int _Gain;
        private int _ImageTransferTime;
        private string _LogFilePath;

        Key _KeyPressed
        {
            get;
            set;
        }

        private string _UsedFoilFile;


        private SlidePos TrayPos
        {
            get;
            set;
        }

        private Image _Display;

        #endregion

        #region properties

        public Size DisplaySize { get; protected set; }

        #endregion




        #region dentalScannerMethods

        public ushort ButtonSensitivity
        {
            get;
            set;
        }

        public ushort DiplayStandByTime
        {
            get;
            set;
        }

        public void SetStandByTimeout(ushort time)
        {
            DiplayStandByTime = time;
        }

        public ushort DisplayBacklightBrightness
        {
            get;
            set;
        }

        public bool SetFoilSize(int size)
        {
            // Only 0..3 is accepted; any other value leaves _FoilSize unchanged and returns false.
            if (size >= 0 && size <= 3)
            {
                _FoilSize = size;
                return true;
            }
            else
                return false;
        }

        public bool MoveSlider(SlidePos pos)
        {
            MethodInvoker X = null;
            if (X == null) X = () =>

                   {
                       MoveSliderIntern(pos);
                   };
            // Invoke runs the move on the UI thread and waits for it; called from the UI thread it
            // runs directly. It needs the window handle, so it throws before the handle exists.
            this.Invoke(X);
            return true;
        }

        public enum SlidePos { In, Out, Cleaning };
        private bool SliderGoesOut { get; set; }

        private void MoveSliderIntern(SlidePos pos)
        {
            // Asking for the position the tray already has does nothing, so the timer is not
            // restarted and no state change follows.
            if (TrayPos != pos)
            {
                if (timerProgressBar.Enabled == true)
                {
                    System.Threading.Thread.Sleep(500);
                }
                buttonFoile1.Enabled = false;
                buttonFoile2.Enabled = false;
                buttonFoile3.Enabled = false;
                buttonFoile4.Enabled = false;

                TrayPos = pos;
                switch (TrayPos)
                {
                    case SlidePos.Cleaning:
                        SliderGoesOut = true;
                        break;
                    case SlidePos.In:
                        SliderGoesOut = false;
                        break;
                    case SlidePos.Out:
                        SliderGoesOut = true;
                        break;
                }
                timerProgressBar.Enabled = true;
            }
        }
        public bool Scan()
        {
            MethodInvoker X = null;
            if (this.InvokeRequired)
            {
                if (X == null) X = () =>
                         {
                             ScanIntern();
                         };
                this.Invoke(X);
            }
            else
            {
                ScanIntern();
            }
            return true;
        }
        private void ScanIntern()
        {
            // The foil buttons are disabled so no foil can be changed mid-scan. The tray is moved
            // in, and the scan completes 2 s later in timerScan_Tick.
            ChangeState(ScannerState.Scanning);

            // Stopping timerWork keeps key presses from being reported while a scan runs. It
            // restarts only when the tray animation reaches either end.
            timerWork.Enabled = false;
            buttonFoile1.Enabled = false;
            buttonFoile2.Enabled = false;
            buttonFoile3.Enabled = false;
            buttonFoile4.Enabled = false;
            timerScan.Enabled = true;

            _KeyPressed = Key.NoKey;

            MoveSlider(SlidePos.In);
        }

        public void DisplayPage(int page)
        {
            this.Invoke(new MethodInvoker(() => {DisplayPageIntern(page);}));
        }

        /// <summary>
        /// A page is drawn over a copy of the current screen at its Origin, so a page smaller than
        /// the screen leaves earlier content visible around it. A page without Clip, such as an
        /// unset page from 200 up, leaves the screen unchanged.
        /// </summary>
        private void DisplayPageIntern(int page)
        {
            if (_DisplayMemory[page].Clip != null)
            {
                var img = new Bitmap(_Display);
                var gr = Graphics.FromImage(img);
                gr.DrawImage(_DisplayMemory[page].Clip, _DisplayMemory[page].Origin);
                gr.Dispose();
                _Display = img;

                Display.Image = _Display;
                Display.Show();
            }
        }

        public bool SoftwareUpdate(string fileName)
        {
            MessageBox.Show("Software update with file " + fileName, Resources.StringResource.WARNING, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            return true;
        }

        public void Reset()
        {
        }

        public bool CaptureDevice()
        {
            return true;
        }

        public void ClearDeviceErrors()
        {
        }

        public int GetImagingPlateType()
        {
            return 1;
        }

        public void SetDisplayOn(bool onOff)
        {
        }

        public void SetDisplayLed(bool onOff)
        {
        }

        public IPAddress ConnectedPcIpAddress
        {
            get;
            set;
        }

        public string ConnectedPcName
        {
            get;
            set;
        }

        public IPAddress IpAddress
        {
            get;
            set;
        }

        private int _FoilSize = default(int);

        public byte[] UserArea
        {
            get
            {

                string path = Path.Combine(SimulatorFolder, "UserArea.txt");

                // UserArea is always 1024 bytes. A file of 3 bytes or more is copied to the front
                // and the rest is zero; e.g. 5 bytes fill 0..4 and 5..1023 stay zero. A shorter
                // file gives all zeros. A missing file, or one over 1024 bytes, ends in the dialog
                // below.
                var data = new byte[1024];

                try
                {
                    Array.ForEach(data, x => { x = 0; });
                    var fi = new System.IO.FileInfo(path);

                    if (fi.Length >= 3)
                    {
                        Byte[] data1 = System.IO.File.ReadAllBytes(path);
                        int i = 0;
                        while (i < data1.Length)
                        {
                            data[i] = data1[i++];
                        }
                        while (i < 1024)
                        {
                            data[i++] = 0;
                        }

                    }
                    return data;
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                return data;
            }
            set
            {
                // The array is written as given, with no padding and no catch, so errors reach the
                // caller.
                string path = Path.Combine(SimulatorFolder, "UserArea.txt");
                System.IO.File.WriteAllBytes(path, value);
            }

        }

        public void SetAlivePollingTime(ushort timeInMilliSeconds)
        {
            AlivePollingTime = timeInMilliSeconds;
        }

        public void SetBuzzerOn(bool onOff)
        {
            BuzzerOn = onOff;
        }

        public void SetKeyboardOn(bool onOff)
        {
            KeyboardOn = onOff;
        }

        public FlatFieldCorrection FlatFieldCorrection
        {
            get;
            set;
        }

        public int ImageAvail
        {
            get;
            set;
        }







        public void SuspendStatePolling()
        {
            MessageBox.Show("Not available", Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }

        public IScannerPollInfo PollInfo
        {
            get { return new ScannerPollInfoDemo(this); }
        }

        #endregion

        #region private methods

        /// <summary>
        /// StateChanged handlers run while _LockThis is held, the same lock timerWork_Tick takes.
        /// </summary>
        public void ChangeState(ScannerState newState)
        {
            lock (_LockThis)
            {
                State = newState;
                if (StateChanged != null)
                {
                    StateChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Polls the key latch on every tick; no interval is set, so the Timer default of 100 ms
        /// applies. A press is reported once and then cleared, so KeyStateChanged handlers must
        /// read KeyState inside the handler. Two presses within one tick leave only the later key.
        /// </summary>
        private void timerWork_Tick(object sender, EventArgs e)
        {
            lock (_LockThis)
            {
                if (_KeyPressed != Key.NoKey)
                {
                    var args = new EventArgs();
                    if (KeyStateChanged != null)
                    {
                        KeyStateChanged(this, args);
                    }
                    _KeyPressed = Key.NoKey;
                }

            }
        }
        #endregion

        private string GetFileName(string currentFile)
        {
            Stream myStream = null;
            var openFileDialog1 = new OpenFileDialog();

            // Returns "" on cancel or a read error, so the caller clears its path box and saves
            // that empty value. Opening the file only checks that it can be read.
            openFileDialog1.InitialDirectory = (currentFile == "") ? @"C:\" : currentFile;

            openFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    if ((myStream = openFileDialog1.OpenFile()) != null)
                    {
                        using (myStream)
                        {
                            myStream.Close();
                            return openFileDialog1.FileName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }
            return "";
        }

        private void buttonSelect1_Click(object sender, EventArgs e)
        {
            textBoxPath1.Text = GetFileName(textBoxPath1.Text);
            WriteXML();
        }
        private void buttonSelect2_Click(object sender, EventArgs e)
        {
            textBoxPath2.Text = GetFileName(textBoxPath2.Text);
            WriteXML();
        }
        private void buttonSelect3_Click(object sender, EventArgs e)
        {
            textBoxPath3.Text = GetFileName(textBoxPath3.Text);
            WriteXML();
        }

        private void buttonSelect4_Click(object sender, System.EventArgs e)
        {
            // A newly chosen folder restarts the series at its first file. The settings are
            // written even when the dialog is cancelled.
            var folderBrowserDialog1 = new FolderBrowserDialog();

            // Sets the root folder where the browsing starts from
            folderBrowserDialog1.SelectedPath = textBoxPath4.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                textBoxPath4.Text = folderBrowserDialog1.SelectedPath;
                _fileList = Directory.EnumerateFiles(textBoxPath4.Text,"*.tif");
                _filePos = _fileList.GetEnumerator();
            }
            WriteXML();
        }

        /// <summary>
        /// The scan ends with ScanCompleted and ImageAvail = 1. Erase then sends the tray out,
        /// and when it reaches the out end the state moves on to ScanCompleted and
        /// WaitingForImagePlate. ImageAvail stays 1 until GetImage resets it.
        /// </summary>
        private void FoilScanCompleted()
        {
            ChangeState(ScannerState.ScanCompleted);

            ImageAvail = 1;
            ImageAvailAfterEarseChanged(this, new EventArgs());
            Erase();
        }

        private void buttonFoile1_Click(object sender, EventArgs e)
        {
            // An empty path is accepted here; GetImage then copies nothing.
            _UsedFoilFile = textBoxPath1.Text;
            textBoxInsertedFoil.Text = "Folie " + _UsedFoilFile + " ist eingelegt";
            ChangeState(ScannerState.ReadyForScanning);
        }
        private void buttonFoile2_Click(object sender, EventArgs e)
        {
            _UsedFoilFile = textBoxPath2.Text;
            textBoxInsertedFoil.Text = "Folie " + _UsedFoilFile + " ist eingelegt";
            ChangeState(ScannerState.ReadyForScanning);
        }
        private void buttonFoile3_Click(object sender, EventArgs e)
        {
            _UsedFoilFile = textBoxPath3.Text;
            textBoxInsertedFoil.Text = "Folie " + _UsedFoilFile + " ist eingelegt";
            ChangeState(ScannerState.ReadyForScanning);
        }
        private void buttonFoile4_Click(object sender, EventArgs e)
        {
            // Count re-reads the folder on every click, since EnumerateFiles is evaluated lazily.
            // The series cycles; with a.tif, b.tif and c.tif the clicks give a, b, c, a.
            int anzahl = _fileList == null ? 0 : _fileList.Count<string>();
            if (anzahl > 0)
            {
                // After the last file the enumerator is replaced, which re-reads the folder and so
                // also picks up files added meanwhile.
                if (!_filePos.MoveNext())
                {
                    _filePos = _fileList.GetEnumerator();
                    _filePos.MoveNext();
                }
                _UsedFoilFile = _filePos.Current;
                textBoxInsertedFoil.Text = "Folie " + _UsedFoilFile + " ist eingelegt";
                ChangeState(ScannerState.ReadyForScanning);
            }
            else
            {
                MessageBox.Show("No .tif - files in folder " + textBoxPath4.Text, Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }
        }

        #region XML
        public bool WriteXML()
        {
            try
            {
                // Writes the four paths as UTF-16 XML. Only IO and XML errors are caught, giving
                // false; other exceptions, such as access denied, reach the caller.
                var settings = new System.Xml.XmlWriterSettings();
                settings.Encoding = Encoding.Unicode;
                settings.Indent = true;
                settings.IndentChars = ("    ");
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(Path.Combine(SimulatorFolder, "Pages", "DentalScannerSimulator.xml"), settings))
                {
                    writer.WriteStartElement("CALRONOR_SIMULATOR");
                    writer.WriteElementString("File1", textBoxPath1.Text);
                    writer.WriteElementString("File2", textBoxPath2.Text);
                    writer.WriteElementString("File3", textBoxPath3.Text);
                    writer.WriteElementString("File4", textBoxPath4.Text);
                    writer.WriteEndElement();
                    writer.Flush();
                }
                return true;
            }
            catch (System.IO.IOException e)
            {
                Console.WriteLine("Cannot write file.");
                Console.WriteLine(e.Message);
            }
            catch (System.Xml.XmlException e)
            {
                Console.WriteLine("XML parse error");
                Console.WriteLine(e.Message);
            }
            return false;
        }
        void ReadXML()
        {
            try
            {
                using (var reader = new System.Xml.XmlTextReader(Path.Combine(SimulatorFolder, "Pages", "DentalScannerSimulator.xml")))
                {
                    reader.XmlResolver = null;
                    // MoveToContent stops on the root element and the first Read moves past it, so
                    // name only ever holds child element names.
                    reader.MoveToContent();
                    string name = "";
                    // Parse the file and read each of the nodes.
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case System.Xml.XmlNodeType.Element:
                                name = reader.Name;
                                break;
                            // Whitespace between elements is not a Text node, so only element
                            // content lands here. An empty element leaves its box unchanged.
                            case System.Xml.XmlNodeType.Text:
                                if (name == "File1") textBoxPath1.Text = reader.Value;
                                else if (name == "File2") textBoxPath2.Text = reader.Value;
                                else if (name == "File3") textBoxPath3.Text = reader.Value;
                                else if (name == "File4") textBoxPath4.Text = reader.Value;
                                else MessageBox.Show("Wrong entry in xml-file", Resources.StringResource.DisplayMemoryPage_18, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                break;
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // A missing file is created from the current path boxes, which are still empty at
                // start.
                WriteXML();
            }
            catch (System.Xml.XmlException e)
            {
                MessageBox.Show(e.Message, "XML parse error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
            }

        }

        
        #endregion

        private void button0_Click(object sender, EventArgs e)
        {
            _KeyPressed = Key.Key0;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            _KeyPressed = Key.Key1;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            _KeyPressed = Key.Key2;
        }

        private void button3_Click(object sender, EventArgs e)
        {
            _KeyPressed = Key.Key3;
        }

 
        /// <summary>
        /// timerScan acts as a one-shot 2000 ms delay. It disables itself before completing the
        /// scan, so each Scan call completes exactly once.
        /// </summary>
        private void timerScan_Tick(object sender, EventArgs e)
        {
            timerScan.Enabled = false;
            FoilScanCompleted();
        }

        /// <summary>
        /// Runs every 10 ms and moves the bar one step. With the ProgressBar default range 0..100,
        /// a full travel takes at least 100 ticks, about one second. Cleaning and Out both count as
        /// going out.
        /// </summary>
        private void timerProgressBar_Tick(object sender, EventArgs e)
        {
            if (SliderGoesOut)
            {
                if (progressBarTray.Value < progressBarTray.Maximum)
                {
                    progressBarTray.Value += 1;
                    progressBarTray.Update();
                }
                else
                {
                    // The foil buttons start disabled and are disabled again by every move and
                    // scan; reaching the out end is the only place that enables them.
                    timerProgressBar.Enabled = false;
                    textBoxInsertedFoil.Text = "Es ist keine Folie eingelegt";
                    buttonFoile1.Enabled = true;
                    buttonFoile2.Enabled = true;
                    buttonFoile3.Enabled = true;
                    buttonFoile4.Enabled = true;
                    timerWork.Enabled = true;

                    Tray.Image = Resources.Resources.TrayOut;
                    Tray.Show();

                    // Subscribers see ScanCompleted and then WaitingForImagePlate in two
                    // separate events; only the second remains in State.
                    ChangeState(ScannerState.ScanCompleted);
                    ChangeState(ScannerState.WaitingForImagePlate);
                }
            }
            else
            {
                if (progressBarTray.Value > progressBarTray.Minimum)
                {
                    progressBarTray.Value -= 1;
                }
                else
                {
                    // Reaching the in end changes no state and leaves the foil buttons disabled.
                    timerProgressBar.Enabled = false;
                    timerWork.Enabled = true;
                    Tray.Image = Resources.Resources.TrayIn;
                    Tray.Show();
                }
            }
        }


        /// <summary>
        /// Reads the preview keys from a key file.
        /// </summary>
        short[] ReadPreviewsFromFile(string fileNameOrigin)
        {
            // Expects the text written by SetDisplayPage, e.g. "{3,7,255,255}" gives {3, 7, 255,
            // 255}. Int16.Parse accepts spaces around each value. Fewer than four values or a
            // non-number throws, which the constructor reports before going on to the next page.
            var txt = System.IO.File.ReadAllText( fileNameOrigin);

            var delimiters = new char[] { '{', '}' };
            var values = txt.Trim(delimiters).Trim(delimiters).Split(new char[] { ',' });
            var keys = new short[4];

            for (int i = 0; i < 4; i++)
            {
                keys[i] = Int16.Parse(values[i]);
            }

            return keys;
        }



        private void buttonNoLAN_Lock_Click(object sender, EventArgs e)
        {
            DisplayPage(202);
        }

        private void buttonNoHostLock_Click(object sender, EventArgs e)
        {
            DisplayPage(201);
        }

        private void buttonNoLAN_Click(object sender, EventArgs e)
        {
            DisplayPage(204);
        }

        private void buttonNoHost_Click(object sender, EventArgs e)
        {
            DisplayPage(203);
        }

        /// <summary>
        /// Fires once, 3 s after start, unless InitializeAndSelect stops it first.
        /// </summary>
        private void timerInit_Tick(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    DisplayPageIntern(17);
                }));
            }
            else
            {
                DisplayPageIntern(17);
            }
            timerInit.Enabled = false;
        }


    }
}
