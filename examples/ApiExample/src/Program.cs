// Example of the scanner API (Obroria.Api.DentalScanner741): runs its jobs against the stand-in
// scanner device (stubs/ScannerDevice) on 127.0.0.1 and prints their results.
//   mono ApiExample.exe [port, 6668] [--attach]
// Without --attach the example starts the stand-in itself and plays the person at its console
// (plate insertion, key presses); with --attach it uses a stand-in already running on the port and
// asks you to type those lines at the stand-in's console.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using Obroria.Api.DentalScanner741;

namespace ApiExample
{
    internal static class Program
    {
        private static readonly IPAddress Loopback = IPAddress.Parse("127.0.0.1");
        private static readonly IPAddress Mask = IPAddress.Parse("255.0.0.0");
        private static Process _device;

        private static int Main(string[] args)
        {
            var port = args.Length > 0 && args[0] != "--attach" ? int.Parse(args[0]) : 6668;
            // driver.config is read from the working directory; it lies beside this program.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var work = Path.Combine(Path.GetTempPath(), "ApiExample");
            Directory.CreateDirectory(work);

            if (!args.Contains("--attach"))
            {
                StartDevice(port);
            }

            try
            {
                Run(port, work);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED: " + ex);
                return 1;
            }
            finally
            {
                if (_device != null)
                {
                    _device.StandardInput.WriteLine("quit");
                    _device.WaitForExit(3000);
                }
            }
        }

        private static void Run(int port, string work)
        {
            var scanner = new DentalScanner();
            scanner.StateChanged += (s, e) => Console.WriteLine("   event StateChanged: " + scanner.State);
            scanner.KeyStateChanged += (s, e) => Console.WriteLine("   event KeyStateChanged: " + scanner.KeyState);
            scanner.ProcessPercentChanged += (s, e) => Console.WriteLine("   event ProcessPercentChanged: " + scanner.ProcessPercent);
            scanner.ConnectedPcIpAddressChanged += (s, e) => Console.WriteLine("   event ConnectedPcIpAddressChanged: " + scanner.ConnectedPcIpAddress);
            scanner.ErrorChanged += (s, e) => Console.WriteLine("   event ErrorChanged: " + scanner.Error.Number + "/" + scanner.Error.Source);
            scanner.ResolutionChanged += (s, e) => Console.WriteLine("   event ResolutionChanged: " + scanner.Resolution);
            scanner.ImagePlateTypeChanged += (s, e) => Console.WriteLine("   event ImagePlateTypeChanged: " + scanner.ImagePlateType);
            scanner.ImageAvailAfterEarseChanged += (s, e) => Console.WriteLine("   event ImageAvailAfterEarseChanged");

            Job("Connect and lock");
            Console.WriteLine("InitializeAndSelect(127.0.0.1, " + port + "): " + scanner.InitializeAndSelect(Loopback, Mask, port, work));
            Console.WriteLine("State " + scanner.State + ", IsConnected " + scanner.IsConnected + ", locked by " + scanner.ConnectedPcIpAddress + " (" + scanner.ConnectedPcName + ")");
            var second = new DentalScanner();
            Console.WriteLine("second client InitializeAndSelect: " + Try(() => second.InitializeAndSelect(Loopback, Mask, port, work)) + ", error " + second.Error.Number);
            second.Dispose();

            Job("Info");
            var info = scanner.Info;
            Console.WriteLine("serial {0}, main firmware {1}, FPGA {2}, scans {3}, hardware {4}", info.SerialNumber, info.MainFirmware, info.FpgaVersion, info.ScanCounter, info.HardwareInfo);
            Console.WriteLine("Name " + scanner.Name);
            scanner.Name = "Room 2";
            Console.WriteLine("Name after set " + scanner.Name);

            Job("Settings");
            scanner.Gain = 700;
            scanner.ResolutionMode = ImagePlateResolutionMode.FastReadMode;
            scanner.ImagePlateType = 2;
            scanner.ImagePlateSize = 1;
            scanner.ButtonSensitivity = 2;
            scanner.DiplayStandByTime = 600;
            scanner.DisplayBacklightBrightness = 55;
            scanner.SetBuzzerOn(false);
            scanner.SetKeyboardOn(true);
            scanner.SetProximityOn(false);
            scanner.SetDisplayOn(true);
            WaitFor(() => scanner.Gain == 700 && scanner.Resolution == 44, 3000);
            Console.WriteLine("Gain {0}, ResolutionMode {1}, Resolution {2}, ImagePlateType {3}", scanner.Gain, scanner.ResolutionMode, scanner.Resolution, scanner.ImagePlateType);
            Console.WriteLine("ButtonSensitivity {0}, DiplayStandByTime {1}, DisplayBacklightBrightness {2}", scanner.ButtonSensitivity, scanner.DiplayStandByTime, scanner.DisplayBacklightBrightness);
            scanner.ResolutionMode = ImagePlateResolutionMode.StandardReadMode;
            scanner.ChangeDeviceIpAddress(Loopback, Mask, Loopback, port);
            Console.WriteLine("ChangeDeviceIpAddress sent (active after the device restarts)");

            Job("User area and patient data");
            var userArea = Enumerable.Range(0, 1024).Select(i => (byte)(i * 7)).ToArray();
            scanner.UserArea = userArea;
            Console.WriteLine("user area read back equal: " + scanner.UserArea.SequenceEqual(userArea));
            var patient = System.Text.Encoding.UTF8.GetBytes("Doe^John|1970-01-01|tooth 36");
            scanner.PatientData = patient;
            Console.WriteLine("patient data read back equal: " + scanner.PatientData.SequenceEqual(patient));

            Job("Flat-field correction");
            var table = scanner.FlatFieldCorrection;
            Console.WriteLine("table: serial {0}, version {1}, range {2}..{3}, {4} values", table.SerialNumber, table.FlatfieldCorrVersion, table.MinRange, table.MaxRange, table.BufferSize);
            var vector = scanner.FlatfieldCorrectionVector;
            Console.WriteLine("vector: shift {0}, a {1}, b {2}", vector[0], vector[1], vector[2]);
            scanner.FlatfieldCorrectionVector = new[] { 2.0, 0.5, 0.25 };
            Console.WriteLine("vector after set: " + string.Join(", ", scanner.FlatfieldCorrectionVector));

            Job("Scan and GetImage");
            DeviceConsole("insert");
            WaitFor(() => scanner.State == ScannerState.ReadyForScanning, 60000);
            Console.WriteLine("Scan(): " + scanner.Scan());
            WaitFor(() => scanner.State == ScannerState.ScanCompleted, 10000);
            var target = Path.Combine(work, "scan.tif");
            scanner.GetImage(target);
            Console.WriteLine("transfer time {0} ms, stored patient data: {1}", scanner.GetImageTransferTime(), System.Text.Encoding.UTF8.GetString(scanner.AllStoredData.TakeWhile(b => b != 0).ToArray()));
            foreach (var file in new[] { target, Path.Combine(work, "scan_Raw.tif") })
            {
                using (var tiff = Tiff.Open(file, "r"))
                {
                    var line = new byte[tiff.ScanlineSize()];
                    tiff.ReadScanline(line, 0);
                    Console.WriteLine("{0}: {1}x{2}, first pixel {3}", Path.GetFileName(file), tiff.GetField(TiffTag.IMAGEWIDTH)[0], tiff.GetField(TiffTag.IMAGELENGTH)[0], BitConverter.ToUInt16(line, 0));
                }
            }

            WaitFor(() => scanner.State == ScannerState.Locked, 10000);
            scanner.ClearPatientData();
            Console.WriteLine("patient data after ClearPatientData: " + scanner.PatientData.Length + " bytes");

            Job("Erase");
            DeviceConsole("insert");
            WaitFor(() => scanner.State == ScannerState.ReadyForScanning, 60000);
            scanner.Erase();
            WaitFor(() => scanner.State == ScannerState.Erasing, 3000);
            WaitFor(() => scanner.State == ScannerState.Locked, 5000);

            Job("Slider, tray and cleaning position");
            scanner.MoveToCleaningPosition();
            WaitFor(() => scanner.State == ScannerState.Cleaning, 3000);
            scanner.EndCleaningPosition();
            WaitFor(() => scanner.State == ScannerState.Locked, 3000);
            scanner.MoveToLoadingPosition();
            WaitFor(() => scanner.State == ScannerState.WaitingForImagePlate, 3000);
            scanner.UnloadImagePlate();
            WaitFor(() => scanner.State == ScannerState.Locked, 3000);
            scanner.RetractSlider();
            scanner.ManualMode(true);
            WaitFor(() => scanner.State == ScannerState.ManualMode, 3000);
            scanner.ManualMode(false);
            WaitFor(() => scanner.State == ScannerState.Locked, 3000);

            Job("Display");
            using (var page = new Bitmap(64, 32))
            {
                using (var g = Graphics.FromImage(page))
                {
                    g.Clear(Color.Navy);
                    g.FillEllipse(Brushes.Gold, 8, 4, 48, 24);
                }

                scanner.SetDisplayPage(5, new Point(10, 20), page, 1, 2, 3, 4);
                scanner.DisplayPage(5);
                scanner.DisplayOnScreen(new Point(0, 0), page, 0, 0, 0, 0);
            }

            scanner.ClearDisplay();
            scanner.SetDisplayLed(true);
            scanner.SetDisplayLed(128);
            Console.WriteLine("page 5 uploaded and shown, page 200 shown, display cleared, LED set");

            Job("Keys and device errors");
            DeviceConsole("key 1");
            WaitFor(() => scanner.KeyState == 1, 60000);
            DeviceConsole("error 3 17");
            WaitFor(() => scanner.State == ScannerState.Error, 60000);
            Console.WriteLine("Error {0}/{1} ({2})", scanner.Error.Number, scanner.Error.Source, scanner.Error.Type);
            scanner.ClearDeviceErrors();
            WaitFor(() => scanner.State == ScannerState.Locked, 3000);

            Job("Firmware update");
            var firmware = Path.Combine(work, "firmware.bin");
            File.WriteAllBytes(firmware, Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray());
            // The API sends firmware to port 6668 whatever port was given.
            scanner.UpdateFirmware(firmware);
            WaitFor(() => scanner.State == ScannerState.FirmwareUpdatePassed, 5000);
            WaitFor(() => scanner.State == ScannerState.Locked, 5000);

            Job("Reset and release");
            scanner.Reset();
            WaitFor(() => scanner.State == ScannerState.Ready, 5000);
            Console.WriteLine("SelectDevice: " + scanner.SelectDevice());
            Console.WriteLine("ReleaseDevice: " + scanner.ReleaseDevice() + ", IsConnected " + scanner.IsConnected);
            scanner.Dispose();

            Job("No device");
            var free = FreePort();
            var nobody = new DentalScanner();
            var watch = Stopwatch.StartNew();
            Console.WriteLine("InitializeAndSelect(127.0.0.1, {0}): {1}, error {2}, after {3} ms", free, Try(() => nobody.InitializeAndSelect(Loopback, Mask, free, work)), nobody.Error.Number, watch.ElapsedMilliseconds);
            nobody.Dispose();
        }

        private static void Job(string name)
        {
            Console.WriteLine();
            Console.WriteLine("== " + name);
        }

        private static string Try(Func<bool> call)
        {
            try
            {
                return call().ToString();
            }
            catch (Exception ex)
            {
                return ex.GetType().Name;
            }
        }

        private static void WaitFor(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    throw new TimeoutException("condition not reached");
                }

                Thread.Sleep(50);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void StartDevice(int port)
        {
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/ScannerDevice/bin/Debug/net48/ScannerDevice.exe"));
            _device = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            var line = _device.StandardOutput.ReadLine();
            Console.WriteLine("device: " + line);
            new Thread(() => _device.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        }

        /// <summary> A line for the stand-in's console: typed by the example or by you (--attach). </summary>
        private static void DeviceConsole(string line)
        {
            if (_device != null)
            {
                _device.StandardInput.WriteLine(line);
                _device.StandardInput.Flush();
            }
            else
            {
                Console.WriteLine(">>> type at the device console: " + line);
            }
        }
    }
}
