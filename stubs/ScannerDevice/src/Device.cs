// Stand-in for the network image-plate scanner (device 741): the state the device keeps and the
// answers it gives, written from the protocol (answers big-endian, request parameters little-endian).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using BitMiracle.LibTiff.Classic;

namespace ScannerDevice
{
    internal class Device
    {
        // telegram types
        private const byte TypeAlive = 1;
        private const byte TypeCommand = 3;
        private const byte TypeImage = 5;
        private const byte TypeData = 7;
        private const byte TypeFirmware = 9;
        private const byte TypeError = 0xFF;

        // acknowledge codes
        private const byte AckOk = 0;
        private const byte AckFailed1 = 1;
        private const byte AckBusy = 13;
        private const byte AckUnknown = 255;
        private const byte AckParameterCount = 254;
        private const byte AckParameterValue = 253;
        private const byte AckBlockLength = 252;
        private const byte AckTypeNotDefined = 247;
        private const byte AckSubTypeNotDefined = 246;

        // internal states of the scanner's state machine
        private const int Back = -2; // Ready or HostBound, whichever fits the binding
        private const int Initialization = 1;
        private const int RetractSlider = 4;
        private const int Dispatch = 5;
        private const int Ready = 11;
        private const int HostBound = 21;
        private const int MoveToLoadingPosition = 50;
        private const int LoadImagePlate = 60;
        private const int WaitForImagePlate = 70;
        private const int ReadyForScanning = 79;
        private const int Scanning = 81;
        private const int ScanCompleteHostLostMessage = 87;
        private const int ScanComplete = 90;
        private const int ScanCompleteHostLost = 91;
        private const int Erase = 110;
        private const int ErasePhysically = 117;
        private const int EraseImageRam = 118;
        private const int Unload = 120;
        private const int Cleaning = 130;
        private const int CleaningWait = 131;
        private const int CleaningRetractSlider = 132;
        private const int ErrorWait = 242;
        private const int Manual = 255;

        private const int HostLostAfterMs = 10000;
        private const int PatientDataLength = 10240;
        private const int FlatFieldVersion = 1; // as in the API's driver.config

        private static readonly int[,] PlateSizes = { { 22, 35 }, { 24, 40 }, { 31, 41 }, { 27, 54 } };

        private readonly object _sync = new object();

        // alive block
        private IPAddress _hostIp;
        private int _errorSource;
        private int _errorReason;
        private int _state = Ready;
        private bool _imageOfEarlierScan;
        private int _keyState;
        private int _plateActualSize;
        private int _plateType = 1;
        private int _plateSize;
        private bool _plateInserted;
        private int _hv = 600;
        private int _laserPower = 70;
        private int _resolutionMode;
        private int _scanCount = 1234;
        private int _processPercent;
        private int _imageAvail;

        // info block
        private const int Serial = 42;
        private string _clientName = "Scanner 741";
        private string _hostName = string.Empty;

        private readonly byte[] _userArea = new byte[1024];
        private byte[] _patientData = new byte[0];

        // flat-field correction table and vector
        private int _ffSerial = Serial;
        private int _ffVersion = FlatFieldVersion;
        private double _ffMin = 0.8;
        private double _ffMax = 1.2;
        private byte[] _ffBytes;
        private double[] _ffVector = { 1.5, 0.25, -0.125 };

        // display and settings
        private readonly Dictionary<int, byte[]> _pages = new Dictionary<int, byte[]>();
        private int _shownPage = -1;
        private int _led;
        private int _brightness = 80;
        private int _standbyTime = 300;
        private bool _standbyOn = true;
        private int _buttonSensitivity = 1;
        private bool _buzzer = true;
        private bool _keyboard = true;
        private bool _proximity = true;
        private string _network = "10.0.0.1/255.0.0.0 gw 0.0.0.0 port 6668";

        // the plate's image (what a scan reads) and the image held after a scan
        private readonly ushort[] _plateImage;
        private readonly int _width;
        private readonly int _height;
        private bool _hasImage;

        private readonly Queue<KeyValuePair<int, int>> _steps = new Queue<KeyValuePair<int, int>>();
        private DateTime _stepAt;
        private DateTime _keyUntil;
        private DateTime _hostContact;
        private int _loggedAliveState = -1;

        public Device(string tiffFile)
        {
            // Every scan returns this same stored image, taken from the TIFF file or generated
            // below, whereas the real scanner reads the plate that was exposed.
            if (tiffFile != null)
            {
                _plateImage = ReadTiff(tiffFile, out _width, out _height);
            }
            else
            {
                // Without a TIFF file, the plate holds a generated gradient. With 320 columns and
                // 400 rows, pixel (160, 0) gets 160 * 40000 / 320 + 0 + 1000 = 21000.
                _width = 320;
                _height = 400;
                _plateImage = new ushort[_width * _height];
                for (var y = 0; y < _height; y++)
                {
                    for (var x = 0; x < _width; x++)
                    {
                        _plateImage[y * _width + x] = (ushort)(x * 40000 / _width + y * 20000 / _height + 1000);
                    }
                }
            }

            // One correction value per 22 units of width, enough for the image at both resolutions.
            _ffBytes = new byte[2 * _width + 4];
            for (var i = 0; i < _ffBytes.Length; i++)
            {
                _ffBytes[i] = (byte)(127 + (i * 37) % 101 - 50);
            }

            new Thread(Tick) { IsBackground = true }.Start();
        }

        private int Resolution
        {
            get { return _resolutionMode == 1 ? 44 : 22; }
        }

        private static ushort[] ReadTiff(string file, out int width, out int height)
        {
            using (var tiff = Tiff.Open(file, "r"))
            {
                if (tiff == null)
                {
                    throw new IOException("cannot open " + file);
                }

                width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                var bits = tiff.GetField(TiffTag.BITSPERSAMPLE);
                if (bits != null && bits[0].ToInt() != 16)
                {
                    throw new IOException("16-bit grayscale TIFF expected: " + file);
                }

                var pixels = new ushort[width * height];
                var line = new byte[tiff.ScanlineSize()];
                for (var y = 0; y < height; y++)
                {
                    tiff.ReadScanline(line, y);
                    Buffer.BlockCopy(line, 0, pixels, y * width * 2, width * 2);
                }

                return pixels;
            }
        }

        /// <summary> A console line: plate insertion, key presses, lost image, errors. </summary>
        public string Console(string line)
        {
            var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }

            lock (_sync)
            {
                // Plate insertion, key presses, an image left over from an earlier scan, and
                // device errors arrive here as typed console lines, whereas the device itself
                // senses these from its hardware.
                switch (parts[0])
                {
                    case "insert":
                        if (_state != Ready && _state != HostBound && _state != WaitForImagePlate)
                        {
                            return "insert refused in state " + _state;
                        }

                        _plateInserted = true;
                        _plateActualSize = parts.Length > 1 ? int.Parse(parts[1]) & 3 : _plateSize;
                        Go(LoadImagePlate, 0, ReadyForScanning, 300);
                        return "plate inserted (size " + _plateActualSize + ")";
                    case "key":
                        _keyState = int.Parse(parts[1]);
                        _keyUntil = DateTime.Now.AddMilliseconds(1000);
                        if (_state == CleaningWait)
                        {
                            // a key ends the cleaning: the tray goes back in
                            Go(CleaningRetractSlider, 0, Back, 500);
                        }

                        return "key " + _keyState;
                    case "lostimage":
                        _imageOfEarlierScan = true;
                        _hasImage = true;
                        _imageAvail = 1;
                        _scanCount++;
                        Go(ScanCompleteHostLost, 0);
                        return "image of an earlier scan left on the device";
                    case "error":
                        _errorSource = int.Parse(parts[1]);
                        _errorReason = int.Parse(parts[2]);
                        Go(ErrorWait, 0);
                        return "error " + _errorSource + "/" + _errorReason;
                    case "state":
                        return string.Format("state {0} host {1} image {2} scans {3} page {4}", _state, _hostIp, _imageAvail, _scanCount, _shownPage);
                    default:
                        return "commands: insert [size], key <n>, lostimage, error <src> <reason>, state, quit";
                }
            }
        }

        /// <summary> Sets the state now, then the following (state, delay ms) steps in turn. </summary>
        private void Go(int state, int delay, params int[] next)
        {
            _steps.Clear();
            _stepAt = DateTime.Now.AddMilliseconds(delay);
            _steps.Enqueue(new KeyValuePair<int, int>(state, delay));
            for (var i = 0; i + 1 < next.Length; i += 2)
            {
                _steps.Enqueue(new KeyValuePair<int, int>(next[i], next[i + 1]));
            }

            Step();
        }

        private void Step()
        {
            while (_steps.Count > 0 && DateTime.Now >= _stepAt)
            {
                var step = _steps.Dequeue();
                _state = step.Key == Back ? (_hostIp != null ? HostBound : Ready) : step.Key;
                if (_steps.Count > 0)
                {
                    _stepAt = DateTime.Now.AddMilliseconds(_steps.Peek().Value);
                }
            }
        }

        private void Tick()
        {
            while (true)
            {
                Thread.Sleep(50);
                lock (_sync)
                {
                    Step();
                    if (_state == Scanning)
                    {
                        _processPercent = Math.Min(100, _processPercent + 5);
                        if (_processPercent == 100)
                        {
                            _hasImage = true;
                            _imageAvail = 1;
                            _scanCount++;
                            // the plate is then erased; the image stays until it is fetched
                            Go(ScanComplete, 0, Erase, 1000, ErasePhysically, 1500);
                            Program.Log("scan completed, image available");
                        }
                    }

                    if (_keyState != 0 && DateTime.Now > _keyUntil)
                    {
                        _keyState = 0;
                    }

                    if (_hostIp != null && (DateTime.Now - _hostContact).TotalMilliseconds > HostLostAfterMs)
                    {
                        _hostIp = null;
                        Go(_state == ScanComplete ? ScanCompleteHostLost : _state == HostBound ? Ready : _state, 0);
                        Program.Log("host lost");
                    }
                }
            }
        }

        /// <summary> Answers one request; null sends no answer. </summary>
        public Answer Handle(byte type, byte sub, byte[] data, IPAddress remote)
        {
            lock (_sync)
            {
                if (_hostIp != null && _hostIp.Equals(remote))
                {
                    _hostContact = DateTime.Now;
                }

                switch (type)
                {
                    case TypeAlive:
                        return HandleAlive(sub, remote);
                    case TypeCommand:
                        if (data.Length == 0)
                        {
                            return Error(AckParameterCount);
                        }

                        return HandleCommand(data[0], data.Skip(1).ToArray());
                    case TypeImage:
                        return HandleImage(sub, data);
                    case TypeData:
                        return sub == 1 ? UploadPage(data) : Error(AckSubTypeNotDefined);
                    case TypeFirmware:
                        Program.Log(string.Format("9/{0} firmware upload, {1} bytes", sub, data.Length));
                        // The uploaded firmware is only logged here. The update states then pass
                        // on fixed delays and nothing is installed, unlike a real device, which
                        // installs the firmware it accepts.
                        Go(201, 0, 203, 300, 205, 300, 207, 300, 209, 300, Back, 500);
                        return new Answer(TypeFirmware, sub, new byte[] { AckOk });
                    default:
                        Program.Log(string.Format("{0}/{1} unknown type", type, sub));
                        return Error(AckTypeNotDefined);
                }
            }
        }

        private static Answer Error(byte ack)
        {
            return new Answer(TypeError, ack, null);
        }

        private Answer HandleAlive(byte sub, IPAddress remote)
        {
            switch (sub)
            {
                case 0:
                    if (_loggedAliveState != _state)
                    {
                        _loggedAliveState = _state;
                        Program.Log("1/0 alive: state " + _state);
                    }

                    return new Answer(TypeAlive, sub, AliveBlock());
                case 1:
                    Program.Log("1/1 info");
                    var info = new Writer().U16(Serial).U16(741).U16(1).U16(0).I32(_scanCount)
                        .U8(1).U8(5).U8(0).U8(3)      // main firmware 1.5.0.3
                        .U8(2).U8(1).U8(0).U8(7)      // FPGA 2.1.0.7
                        .U16(0x00A5)
                        .Bytes(Encoding.Unicode.GetBytes(_clientName));
                    return new Answer(TypeAlive, sub, info.ToArray());
                case 2:
                    Program.Log("1/2 host name: " + _hostName);
                    return new Answer(TypeAlive, sub, Encoding.Unicode.GetBytes(_hostName));
                case 252:
                    // A bound device keeps its host; a free one binds the asking host.
                    if (_hostIp == null)
                    {
                        _hostIp = remote;
                        _hostContact = DateTime.Now;
                        if (_state == Ready)
                        {
                            Go(HostBound, 0);
                        }
                    }

                    Program.Log("1/252 lock: bound to " + _hostIp);
                    return new Answer(TypeAlive, sub, AliveBlock());
                case 253:
                    if (_hostIp != null && _hostIp.Equals(remote))
                    {
                        _hostIp = null;
                        _hostName = string.Empty;
                        if (_state == HostBound)
                        {
                            Go(Ready, 0);
                        }
                    }

                    Program.Log("1/253 unlock: bound to " + (_hostIp == null ? "none" : _hostIp.ToString()));
                    return new Answer(TypeAlive, sub, AliveBlock());
                default:
                    Program.Log("1/" + sub + " unknown");
                    return Error(AckSubTypeNotDefined);
            }
        }

        private byte[] AliveBlock()
        {
            var w = new Writer().U16(_hostIp != null ? 1 : 0).Bytes(_hostIp != null ? _hostIp.GetAddressBytes() : new byte[4])
                .U16(_errorSource).U16(_errorReason).U16(_state).U16(_keyState)
                .U16(_plateInserted ? _plateActualSize : 0).U16(_plateType)
                .U16(_plateInserted ? PlateSizes[_plateActualSize, 0] : 0).U16(_plateInserted ? PlateSizes[_plateActualSize, 1] : 0)
                .U16(_hv).U16(_laserPower).U16(Resolution).I32(_scanCount).U16(_processPercent).U16(_imageAvail);
            return w.ToArray();
        }

        private Answer Ok(byte command, Writer payload = null)
        {
            var w = new Writer().U8(command).U8(AckOk);
            if (payload != null)
            {
                w.Bytes(payload.ToArray());
            }

            return new Answer(TypeCommand, 0, w.ToArray());
        }

        private Answer Nak(byte command, byte ack, string why)
        {
            Program.Log(string.Format("   refused ({0}): {1}", ack, why));
            return new Answer(TypeCommand, 0, new[] { command, ack });
        }

        private Answer HandleCommand(byte command, byte[] p)
        {
            Program.Log(string.Format("3/0 command {0:X2} {1}", command, BitConverter.ToString(p.Take(16).ToArray())));
            switch (command)
            {
                case 0x05:
                case 0x07:
                    {
                        var name = Encoding.Unicode.GetString(p, 1, Math.Min(p.Length > 0 ? p[0] : 0, p.Length - 1));
                        if (command == 0x07 && name.Length > 32)
                        {
                            return Nak(command, AckParameterValue, "client name too long");
                        }

                        if (command == 0x05)
                        {
                            _hostName = name;
                        }
                        else
                        {
                            _clientName = name;
                        }

                        Program.Log("   " + (command == 0x05 ? "host" : "client") + " name: " + name);
                        return Ok(command);
                    }

                case 0x62:
                    if (p.Length < 14)
                    {
                        return Nak(command, AckParameterCount, "network settings");
                    }

                    _network = string.Format("{0}/{1} gw {2} port {3}", new IPAddress(p.Take(4).ToArray()), new IPAddress(p.Skip(4).Take(4).ToArray()),
                        new IPAddress(p.Skip(8).Take(4).ToArray()), Writer.U16Le(p, 12));
                    Program.Log("   network settings after restart: " + _network);
                    return Ok(command);
                case 0x70:
                case 0x71:
                    return Settings(command, p);
                case 0xA8:
                    return Ok(command, new Writer().U16(_state).U16(_errorSource).U16(_errorReason).U16(0));
                case 0xA9:
                    return p.Length < 2 ? Nak(command, AckParameterCount, "state") : SetState(command, Writer.U16Le(p, 0));
                case 0xAA:
                    if (p.Length < 2 || Writer.U16Le(p, 0) > 2)
                    {
                        return Nak(command, AckParameterValue, "resolution mode");
                    }

                    _resolutionMode = Writer.U16Le(p, 0);
                    Program.Log("   resolution mode " + _resolutionMode + " (" + Resolution + ")");
                    return Ok(command);
                case 0xAB:
                    return Ok(command, new Writer().U16(_resolutionMode).U16(Resolution).U16(_resolutionMode == 1 ? 2 : 4));
                case 0xAC:
                    if (p.Length < 3)
                    {
                        return Nak(command, AckParameterCount, "gain");
                    }

                    _hv = Writer.U16Le(p, 0);
                    Program.Log("   gain " + _hv + (p[2] == 1 ? " (stored)" : string.Empty));
                    return Ok(command);
                case 0xAD:
                    return Ok(command, new Writer().U16(_hv));
                case 0xAE:
                    if (p.Length < 1 || p[0] < 1 || p[0] > 2)
                    {
                        return Nak(command, AckParameterValue, "image plate type");
                    }

                    _plateType = p[0];
                    Program.Log("   image plate type " + _plateType);
                    return Ok(command);
                case 0xAF:
                    if (p.Length < 1 || p[0] > 3)
                    {
                        return Nak(command, AckParameterValue, "image plate size");
                    }

                    _plateSize = p[0];
                    Program.Log("   image plate size " + _plateSize);
                    return Ok(command);
                case 0xB1:
                    return GetSettings(command, p);
                case 0xB2:
                    {
                        if (p.Length < 3)
                        {
                            return Nak(command, AckParameterCount, "user area");
                        }

                        int position = Writer.U16Le(p, 0), length = p[2];
                        if (p.Length - 3 != length || position + length > _userArea.Length)
                        {
                            return Nak(command, AckParameterValue, "user area block");
                        }

                        Array.Copy(p, 3, _userArea, position, length);
                        return Ok(command);
                    }

                case 0xB3:
                    {
                        int position = p.Length >= 3 ? Writer.U16Le(p, 0) : -1, length = p.Length >= 3 ? p[2] : 0;
                        if (position < 0 || position + length > _userArea.Length)
                        {
                            return Nak(command, AckParameterValue, "user area block");
                        }

                        return Ok(command, new Writer().U16(position).Bytes(_userArea.Skip(position).Take(length)));
                    }

                case 0xB4:
                    _errorSource = 0;
                    _errorReason = 0;
                    if (_state >= 240 && _state <= 242)
                    {
                        Go(Back, 0);
                    }

                    Program.Log("   device errors cleared");
                    return Ok(command);
                case 0xDD:
                    if (p.Length < 24)
                    {
                        return Nak(command, AckParameterCount, "flat-field vector");
                    }

                    _ffVector = new[] { Writer.F64Le(p, 0), Writer.F64Le(p, 8), Writer.F64Le(p, 16) };
                    Program.Log(string.Format("   flat-field vector {0} {1} {2}", _ffVector[0], _ffVector[1], _ffVector[2]));
                    return Ok(command);
                case 0xDE:
                    return Ok(command, new Writer().F64(_ffVector[0]).F64(_ffVector[1]).F64(_ffVector[2]));
                case 0xFD:
                    // Answers, then restarts: the binding and errors are gone, the state machine starts again.
                    _hostIp = null;
                    _errorSource = 0;
                    _errorReason = 0;
                    _processPercent = 0;
                    Go(Initialization, 0, Back, 1000);
                    Program.Log("   reset");
                    return Ok(command);
                default:
                    return Nak(command, AckUnknown, "unknown command");
            }
        }

        private Answer SetState(byte command, int state)
        {
            Program.Log("   set state " + state + " (in " + _state + ")");
            switch (state)
            {
                case Scanning:
                    if (_state != WaitForImagePlate && _state != ReadyForScanning)
                    {
                        return Nak(command, AckBusy, "no plate ready to scan");
                    }

                    _processPercent = 0;
                    _imageAvail = 0;
                    Go(Scanning, 0);
                    break;
                case Erase:
                case EraseImageRam:
                    if (state == EraseImageRam && _state != ErasePhysically && _state != ScanComplete
                        && _state != ScanCompleteHostLost && _state != ScanCompleteHostLostMessage)
                    {
                        return Ok(command);
                    }

                    _imageAvail = 0;
                    _hasImage = false;
                    _processPercent = 0;
                    _plateInserted = false;
                    var imageOfEarlierScan = _imageOfEarlierScan;
                    _imageOfEarlierScan = false;
                    // a host that fetched the image of its own scan gets the tray out again for the next plate
                    if (state == EraseImageRam && _hostIp != null && !imageOfEarlierScan)
                        Go(Erase, 0, MoveToLoadingPosition, 800, WaitForImagePlate, 300);
                    else
                        Go(Erase, 0, Back, 800);
                    break;
                case Cleaning:
                    Go(Cleaning, 0, CleaningWait, 500);
                    break;
                case CleaningRetractSlider:
                    Go(CleaningRetractSlider, 0, Back, 500);
                    break;
                case MoveToLoadingPosition:
                    Go(MoveToLoadingPosition, 0, WaitForImagePlate, 300);
                    break;
                case Unload:
                    _plateInserted = false;
                    Go(Unload, 0, Back, 500);
                    break;
                case RetractSlider:
                    Go(RetractSlider, 0, Back, 300);
                    break;
                case Manual:
                    Go(Manual, 0);
                    break;
                case Dispatch:
                    Go(Dispatch, 0, Back, 300);
                    break;
                default:
                    return Nak(command, AckParameterValue, "state " + state);
            }

            return Ok(command);
        }

        /// <summary> Set-settings (0x70) and transmission configuration (0x71), told apart by subcommand. </summary>
        private Answer Settings(byte command, byte[] p)
        {
            if (p.Length < 2)
            {
                return Nak(command, AckParameterCount, "settings");
            }

            var value = p.Length >= 3 ? Writer.U16Le(p, 1) : p[1];
            switch (p[0])
            {
                case 0x03:
                    if (value > 255)
                    {
                        return Nak(command, AckParameterValue, "LED");
                    }

                    _led = value;
                    Program.Log("   display LED " + _led);
                    break;
                case 0x04:
                    if (value > 2)
                    {
                        return Nak(command, AckParameterValue, "button sensitivity");
                    }

                    _buttonSensitivity = value;
                    Program.Log("   button sensitivity " + value);
                    break;
                case 0x05:
                    _keyboard = p[1] != 0;
                    Program.Log("   keyboard " + _keyboard);
                    break;
                case 0x06:
                    if (command == 0x70)
                    {
                        if (p.Length < 4)
                        {
                            return Nak(command, AckParameterCount, "clear display");
                        }

                        _shownPage = -1;
                        Program.Log(string.Format("   display cleared to {0},{1},{2}", p[1], p[2], p[3]));
                    }
                    else
                    {
                        _proximity = p[1] != 0;
                        Program.Log("   proximity sensor " + _proximity);
                    }

                    break;
                case 0x07:
                    _buzzer = p[1] != 0;
                    Program.Log("   buzzer " + _buzzer);
                    break;
                case 0x08:
                    if (value > 100)
                    {
                        return Nak(command, AckParameterValue, "brightness");
                    }

                    _brightness = value;
                    Program.Log("   brightness " + value);
                    break;
                case 0x09:
                    if (value > 1400)
                    {
                        return Nak(command, AckParameterValue, "standby time");
                    }

                    _standbyTime = value;
                    Program.Log("   standby time " + value);
                    break;
                case 0x0D:
                    _standbyOn = p[1] != 0;
                    Program.Log("   standby " + _standbyOn);
                    break;
                case 0x10:
                    if (value > 249 || !_pages.ContainsKey(value))
                    {
                        return Nak(command, AckParameterValue, "no display page " + value);
                    }

                    _shownPage = value;
                    Program.Log("   display shows page " + value);
                    break;
                default:
                    return Nak(command, AckParameterValue, "settings subcommand " + p[0]);
            }

            return Ok(command);
        }

        private Answer GetSettings(byte command, byte[] p)
        {
            var sub = p.Length >= 2 ? Writer.U16Le(p, 0) : -1;
            var w = new Writer().U8(command).U8(AckOk);
            switch (sub)
            {
                case 0x04:
                    w.U16(_buttonSensitivity);
                    break;
                case 0x08:
                    w.U16Le(_brightness);
                    break;
                case 0x09:
                    w.U16(_standbyTime);
                    break;
                default:
                    return Nak(command, AckParameterValue, "settings subtype " + sub);
            }

            return Ok(command, w);
        }

        private Answer HandleImage(byte sub, byte[] data)
        {
            Program.Log(string.Format("5/{0} image channel, {1} bytes", sub, data.Length));
            switch (sub)
            {
                case 1:
                    if (data.Length > PatientDataLength)
                    {
                        return Error(AckParameterValue);
                    }

                    _patientData = data;
                    Program.Log(data.Length == 0 ? "   patient data cleared" : "   patient data stored");
                    return new Answer(TypeImage, sub, null);
                case 2:
                    return new Answer(TypeImage, sub, _patientData);
                case 3:
                    return GetImage();
                case 5:
                    if (data.Length < 22 || Writer.U16Le(data, 18) != data.Length - 22)
                    {
                        return Error(AckBlockLength);
                    }

                    _ffSerial = Writer.U16Le(data, 0);
                    _ffMin = Writer.F64Le(data, 2);
                    _ffMax = Writer.F64Le(data, 10);
                    _ffVersion = Writer.U16Le(data, 20);
                    _ffBytes = data.Skip(22).ToArray();
                    Program.Log("   flat-field table stored, " + _ffBytes.Length + " values");
                    return new Answer(TypeImage, sub, null);
                case 6:
                    var table = new Writer().I32(_ffSerial).I32(_ffVersion).Bytes(new byte[32]).F64(_ffMin).F64(_ffMax).Bytes(_ffBytes);
                    return new Answer(TypeImage, sub, table.ToArray());
                default:
                    return Error(AckSubTypeNotDefined);
            }
        }

        private Answer GetImage()
        {
            if (!_hasImage)
            {
                Program.Log("   no image");
                return Error(AckFailed1);
            }

            var patient = new byte[PatientDataLength];
            Array.Copy(_patientData, patient, _patientData.Length);
            var w = new Writer().U16(_width).U16(_height).U8(Resolution).U8(_plateActualSize).U8(_plateType).U8(1).Bytes(patient);
            var pixels = new byte[_width * _height * 2];
            for (var y = 0; y < _height; y++)
            {
                // The plate is read from its back, so each row leaves the device mirrored.
                for (var x = 0; x < _width; x++)
                {
                    var value = _plateImage[y * _width + (_width - 1 - x)];
                    pixels[(y * _width + x) * 2] = (byte)(value >> 8);
                    pixels[(y * _width + x) * 2 + 1] = (byte)value;
                }
            }

            w.Bytes(pixels);
            if (_state == ScanComplete || _state == ScanCompleteHostLost || _state == ScanCompleteHostLostMessage)
            {
                Go(ErasePhysically, 0);
            }

            Program.Log(string.Format("   image {0}x{1} sent", _width, _height));
            return new Answer(TypeImage, 3, w.ToArray());
        }

        /// <summary> Display page upload (7/1): little-endian header, CRC-16/CCITT, zlib RGB565 data. </summary>
        private Answer UploadPage(byte[] d)
        {
            const int HeaderLength = 30;
            if (d.Length < HeaderLength)
            {
                return Error(AckParameterCount);
            }

            int show = Writer.U16Le(d, 0), page = Writer.U16Le(d, 2), x = Writer.U16Le(d, 4), y = Writer.U16Le(d, 6);
            int width = Writer.U16Le(d, 8), height = Writer.U16Le(d, 10), compressed = Writer.U16Le(d, 12);
            var length = Writer.I32Le(d, 14);
            var crc = (uint)Writer.I32Le(d, 26);
            Program.Log(string.Format("7/1 display page {0} upload {1}x{2} at {3},{4}, {5} bytes", page, width, height, x, y, length));

            if (length != d.Length - HeaderLength || length > 261120)
            {
                Program.Log("   wrong data length");
                return Error(AckBlockLength);
            }

            var checkedBytes = d.Skip(2).Take(24).Concat(d.Skip(HeaderLength)).ToArray();
            if (Crc16(checkedBytes) != crc)
            {
                Program.Log(string.Format("   wrong CRC {0:X4}, computed {1:X4}", crc, Crc16(checkedBytes)));
                return Error(AckParameterValue);
            }

            if (page > 230 || x > 272 || y > 480 || compressed != 1)
            {
                Program.Log("   page, position or compression out of range");
                return Error(AckParameterValue);
            }

            byte[] rgb565;
            try
            {
                rgb565 = Ionic.Zlib.ZlibStream.UncompressBuffer(d.Skip(HeaderLength).ToArray());
            }
            catch (Exception ex)
            {
                Program.Log("   zlib data unreadable: " + ex.Message);
                return Error(AckParameterValue);
            }

            // RGB565 rows of two bytes per pixel, each row padded to four bytes.
            if (rgb565.Length != height * ((width * 2 + 3) / 4 * 4))
            {
                Program.Log("   unpacked size " + rgb565.Length + " does not fit the page size");
                return Error(AckBlockLength);
            }

            _pages[page] = rgb565;
            if (show == 1)
            {
                _shownPage = page;
            }

            Program.Log("   page " + page + " stored" + (show == 1 ? " and shown" : string.Empty));
            return new Answer(TypeData, 1, new byte[] { 0xFF, AckOk });
        }

        /// <summary> CRC-16/CCITT, polynomial 0x1021, initial value 0xFFFF, most significant bit first. </summary>
        private static uint Crc16(byte[] bytes)
        {
            var crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b << 8;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }

            return (uint)crc;
        }
    }
}
