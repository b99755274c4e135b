/*
 * Runs the scanner API's jobs against a StandIn device started by Connect for each test on
 * loopback, then steers the device through Send and checks what it logged through Lines and Has.
 * Each test follows the same order: Connect (or NewScanner alone), a call on the DentalScanner,
 * then WaitFor until the polled State, a property or a log line catches up, since the device
 * answers asynchronously. Every scanner made here goes into _scanners so that Dispose can release
 * it, then the device, then the per-test temp directory holding the written images and firmware
 * file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Obroria.Api.DentalScanner741;
using Obroria.Api.DentalScanner741.Communication;
using Obroria.Api.DentalScanner741.Exceptions;
using Tests.Shared;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// The API's jobs run against the stand-in scanner device (stubs/ScannerDevice), started for
    /// each test on a free loopback port and driven through its console.
    /// </summary>
    public class DeviceJobTests : IDisposable
    {
        private static readonly IPAddress Loopback = IPAddress.Parse("127.0.0.1");
        private static readonly IPAddress Mask = IPAddress.Parse("255.0.0.0");

        /// <summary>
        /// A fresh GUID per instance keeps test folders apart; xUnit builds a new instance for each
        /// test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Api.DeviceJobTests." + Guid.NewGuid().ToString("N"));
        private readonly List<DentalScanner> _scanners = new List<DentalScanner>();
        /// <summary>
        /// Set by Connect and left null by tests that never call it, which is why Dispose uses the
        /// null-conditional call.
        /// </summary>
        private StandIn _device;

        public DeviceJobTests()
        {
            Directory.CreateDirectory(_dir);
            // driver.config is read from the working directory
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(DentalScanner).Assembly.CodeBase).LocalPath);
        }

        public void Dispose()
        {
            foreach (var scanner in _scanners)
            {
                scanner.Dispose();
            }

            _device?.Dispose();
            // Recursive delete removes the TIFFs and firmware file the tests write into the
            // folder.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Port 0 is the default and is passed to StandIn as is; the port actually used is read
        /// back from _device.Port. A failed InitializeAndSelect fails the test right here, so
        /// callers can use the returned scanner directly.
        /// </summary>
        private DentalScanner Connect(int port = 0, string image = null)
        {
            _device = new StandIn(port, image);
            var scanner = NewScanner();
            Assert.True(scanner.InitializeAndSelect(Loopback, Mask, _device.Port, _dir));
            return scanner;
        }

        /// <summary>
        /// Registering every scanner means Dispose releases it even when an assertion fails partway
        /// through a test.
        /// </summary>
        private DentalScanner NewScanner()
        {
            var scanner = new DentalScanner();
            _scanners.Add(scanner);
            return scanner;
        }

        /// <summary>
        /// Polls every 20 ms and fails after 10 s, so a condition gets about 500 checks before the
        /// test reports "timed out waiting for" plus the given text.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        private static void WaitForState(DentalScanner scanner, ScannerState state)
        {
            WaitFor(() => scanner.State == state, state.ToString());
        }

        [Fact]
        public void InitializeAndSelectLocksTheScannerForThisComputer()
        {
            var scanner = Connect();

            Assert.Equal(ScannerState.Locked, scanner.State);
            Assert.True(scanner.IsConnected);
            // The reported PC address must be one of this host's DNS addresses.
            Assert.Contains(scanner.ConnectedPcIpAddress, Dns.GetHostAddresses(Dns.GetHostName()));
            WaitFor(() => _device.Lines.Any(l => l.Contains("host name: " + Environment.MachineName)), "host name");

            // the lock is per computer address: a second client from this computer is not refused
            var second = NewScanner();
            // Same machine, same address, so the device's per-computer lock lets this second
            // client in with error number 0.
            Assert.True(second.InitializeAndSelect(Loopback, Mask, _device.Port, _dir));
            Assert.Equal(0, second.Error.Number);
        }

        [Fact]
        public void StatePollingFollowsTheDeviceAndRaisesTheChangedEvents()
        {
            var scanner = Connect();
            // A concurrent queue, because the handlers run on the polling side while the test
            // thread reads the queue.
            var events = new ConcurrentQueue<string>();
            scanner.StateChanged += (s, e) => events.Enqueue("State");
            scanner.KeyStateChanged += (s, e) => events.Enqueue("Key");
            scanner.ProcessPercentChanged += (s, e) => events.Enqueue("Percent");
            scanner.ErrorChanged += (s, e) => events.Enqueue("Error");
            scanner.ResolutionChanged += (s, e) => events.Enqueue("Resolution");
            scanner.ImagePlateTypeChanged += (s, e) => events.Enqueue("PlateType");
            scanner.ImageAvailChanged += (s, e) => events.Enqueue("ImageAvail");
            // Handlers are attached and polling is set before any device command, so no change is
            // missed.
            scanner.SetAlivePollingTime(50);

            _device.Send("key 4");
            WaitFor(() => scanner.KeyState == 4, "key 4");
            _device.Send("insert");
            WaitForState(scanner, ScannerState.ReadyForScanning);
            Assert.True(scanner.Scan());
            WaitForState(scanner, ScannerState.ScanCompleted);
            Assert.Equal(100, scanner.ProcessPercent);
            Assert.Equal(1, scanner.ImageAvail);
            // Setting these two here is what raises ResolutionChanged and ImagePlateTypeChanged,
            // which the seven-event wait below needs.
            scanner.ResolutionMode = ImagePlateResolutionMode.FastReadMode;
            scanner.ImagePlateType = 2;
            _device.Send("error 5 33");
            WaitForState(scanner, ScannerState.Error);

            Assert.Equal(33, scanner.Error.Number);
            Assert.Equal(5, scanner.Error.Source);
            // a new reason from the same source replaces the stored error
            _device.Send("error 5 34");
            WaitFor(() => scanner.Error.Number == 34, "the new reason");
            // Each handler enqueues its own name, so seven distinct names means every one of the
            // seven events fired at least once.
            WaitFor(() => events.Distinct().Count() == 7, "the seven events");
            // One more than the 1234 that Info.ScanCounter reports at connect in
            // InfoAndNameComeFromTheDevice, after the single scan done here.
            Assert.Equal(1235, scanner.PollInfo.ScanCount);
        }

        [Fact]
        public void InfoAndNameComeFromTheDevice()
        {
            var scanner = Connect();

            Assert.Equal("741-0042", scanner.Info.SerialNumber);
            Assert.Equal(new Version(1, 5, 0, 3), scanner.Info.MainFirmware);
            Assert.Equal(new Version(2, 1, 0, 7), scanner.Info.FpgaVersion);
            Assert.Equal(1234, scanner.Info.ScanCounter);
            Assert.Equal("00A5", scanner.Info.HardwareInfo);
            Assert.Equal("Scanner 741", scanner.Name);
            scanner.Name = "Room 2";
            Assert.Equal("Room 2", scanner.Name);
        }

        [Fact]
        public void ScanAndGetImageWriteTheRawAndTheFlatFieldCorrectedTiff()
        {
            var input = Path.Combine(_dir, "plate.tif");
            // Pixel value 500 + 1000x + 37y; the largest, at x 39 and y 23, is 500 + 39000 + 851 =
            // 40351, which still fits a ushort.
            var plate = StandIn.WriteTiff(input, 40, 24, (x, y) => (ushort)(500 + x * 1000 + y * 37));
            var scanner = Connect(image: input);
            var patient = new byte[] { 1, 2, 3, 4, 5 };
            scanner.PatientData = patient;

            _device.Send("insert");
            WaitForState(scanner, ScannerState.ReadyForScanning);
            Assert.True(scanner.Scan());
            WaitForState(scanner, ScannerState.ScanCompleted);
            // a read into a folder that does not exist fails, and the image still waits
            Assert.ThrowsAny<ArgumentException>(() => scanner.GetImage(Path.Combine(_dir, "missing", "scan.tif")));
            WaitForState(scanner, ScannerState.HaveAImage);
            scanner.GetImage(Path.Combine(_dir, "scan.tif"));

            int width, height;
            // Writing scan.tif also produces scan_Raw.tif, which must hold the plate's pixels
            // unchanged.
            Assert.Equal(plate, StandIn.ReadTiff(Path.Combine(_dir, "scan_Raw.tif"), out width, out height));
            Assert.Equal(40, width);
            Assert.Equal(24, height);
            var table = scanner.FlatFieldCorrection;
            // Each stored byte maps linearly from 0..254 onto MinRange..MaxRange; with the 0.8 and
            // 1.2 of FlatFieldTableAndVectorAreReadAndWritten, byte 127 gives 1.0 and byte 254
            // gives 1.2.
            var factors = table.CorrectionBufferBytes.Select(b => table.MinRange + b * (table.MaxRange - table.MinRange) / 254).ToArray();
            // i % width is the column, so there is one factor per column shared by all rows; the
            // quotient is capped at 65535 before the cast.
            var corrected = plate.Select((p, i) => (ushort)Math.Min(ushort.MaxValue, (uint)(p / factors[i % width]))).ToArray();
            // Guards against a table of all-neutral factors, which would let the next check pass
            // on the raw image.
            Assert.NotEqual(plate, corrected);
            Assert.Equal(corrected, StandIn.ReadTiff(Path.Combine(_dir, "scan.tif"), out width, out height));
            Assert.Equal(patient, scanner.AllStoredData.Take(5));
            // The stored block is 10240 bytes long with the patient data at its start.
            Assert.Equal(10240, scanner.AllStoredData.Length);

            // the fetched image is erased on the device, which then waits for the next plate
            WaitForState(scanner, ScannerState.Erasing);
            WaitForState(scanner, ScannerState.WaitingForImagePlate);
            Assert.Equal(0, scanner.ImageAvail);
        }

        [Fact]
        public void AnImageLeftFromAnEarlierScanIsFoundFetchedAndErased()
        {
            var scanner = Connect();

            _device.Send("lostimage");
            WaitForState(scanner, ScannerState.LostImageFound);
            scanner.GetImage(Path.Combine(_dir, "lost.tif"));

            Assert.True(File.Exists(Path.Combine(_dir, "lost.tif")));
            WaitForState(scanner, ScannerState.Erasing);
            WaitForState(scanner, ScannerState.Locked);
        }

        [Fact]
        public void EraseClearsAnInsertedPlate()
        {
            var scanner = Connect();
            var erased = 0;
            scanner.ImageAvailAfterEarseChanged += (s, e) => Interlocked.Increment(ref erased);
            _device.Send("insert");
            WaitForState(scanner, ScannerState.ReadyForScanning);

            scanner.Erase();

            WaitForState(scanner, ScannerState.Erasing);
            WaitForState(scanner, ScannerState.Locked);
            WaitFor(() => erased == 1, "ImageAvailAfterEarseChanged");
            // After the erase no plate is ready, so Scan returns false.
            Assert.False(scanner.Scan());
        }

        [Fact]
        public void SliderTrayAndCleaningMovesGoThroughTheirStates()
        {
            var scanner = Connect();

            scanner.MoveToCleaningPosition();
            WaitForState(scanner, ScannerState.MovingToCleaningPosition);
            WaitForState(scanner, ScannerState.Cleaning);
            scanner.EndCleaningPosition();
            WaitForState(scanner, ScannerState.Locked);
            scanner.MoveToLoadingPosition();
            WaitForState(scanner, ScannerState.WaitingForImagePlate);
            scanner.UnloadImagePlate();
            WaitForState(scanner, ScannerState.Unloading);
            WaitForState(scanner, ScannerState.Locked);
            scanner.RetractSlider();
            // RetractSlider has no state of its own to wait for, so the device log line is
            // checked.
            WaitFor(() => _device.Lines.Any(l => l.Contains("set state 4 ")), "retract slider");
            scanner.ManualMode(true);
            WaitForState(scanner, ScannerState.ManualMode);
            scanner.ManualMode(false);
            WaitForState(scanner, ScannerState.Locked);
        }

        [Fact]
        public void DisplayPagesAreUploadedCheckedShownAndCleared()
        {
            var scanner = Connect();
            // A 31x9 image filled with one colour is used for both the stored page and the direct
            // screen draw.
            using (var image = new Bitmap(31, 9))
            {
                using (var g = Graphics.FromImage(image))
                {
                    g.Clear(Color.Teal);
                }

                scanner.SetDisplayPage(5, new Point(10, 20), image, 1, 2, 3, 4);
                scanner.DisplayPage(5);
                scanner.DisplayOnScreen(new Point(0, 0), image, 0, 0, 0, 0);
            }

            scanner.ClearDisplay();
            scanner.DisplayBacklightBrightness = 55;
            scanner.DiplayStandByTime = 1200;
            scanner.SetDisplayOn(false);
            scanner.SetDisplayLed(200);

            Assert.Equal(55, scanner.DisplayBacklightBrightness);
            Assert.Equal(1200, scanner.DiplayStandByTime);
            // Waits for the line of the last command sent before taking one snapshot of the log
            // for the checks below.
            WaitFor(() => _device.Lines.Contains("   display LED 200"), "display LED");
            var log = _device.Lines;
            Assert.Contains("   page 5 stored", log);
            Assert.Contains("   display shows page 5", log);
            // Besides page 5, the log must show page 200 stored and shown.
            Assert.Contains("   page 200 stored", log);
            Assert.Contains("   display shows page 200", log);
            Assert.Contains("   display cleared to 0,0,0", log);
            Assert.Contains("   standby False", log);
            Assert.Contains("   display LED 200", log);
        }

        [Fact]
        public void SettingsReachTheDevice()
        {
            var scanner = Connect();

            scanner.Gain = 720;
            scanner.ResolutionMode = ImagePlateResolutionMode.FastReadMode;
            scanner.ImagePlateType = 2;
            scanner.ImagePlateSize = 3;
            scanner.ButtonSensitivity = 2;
            scanner.SetBuzzerOn(false);
            scanner.SetKeyboardOn(false);
            scanner.SetProximityOn(false);
            scanner.ChangeDeviceIpAddress(IPAddress.Parse("127.0.0.2"), Mask, Loopback, 7000);

            // ResolutionMode and ButtonSensitivity read back at once; the values in the next wait
            // only appear after polling.
            Assert.Equal(ImagePlateResolutionMode.FastReadMode, scanner.ResolutionMode);
            Assert.Equal(2, scanner.ButtonSensitivity);
            WaitFor(() => scanner.Gain == 720 && scanner.Resolution == 44 && scanner.ImagePlateType == 2, "polled settings");
            WaitFor(() => _device.Lines.Any(l => l.StartsWith("   network settings after restart")), "network settings");
            var log = _device.Lines;
            Assert.Contains("   image plate size 3", log);
            Assert.Contains("   buzzer False", log);
            Assert.Contains("   keyboard False", log);
            Assert.Contains("   proximity sensor False", log);
            // The new address, mask, gateway and port are only logged as settings for after a
            // restart; the connection stays on loopback.
            Assert.Contains("   network settings after restart: 127.0.0.2/255.0.0.0 gw 127.0.0.1 port 7000", log);
        }

        [Fact]
        public void UserAreaAndPatientDataAreWrittenReadBackAndCleared()
        {
            var scanner = Connect();
            // The casts to byte wrap modulo 256, so both buffers repeat patterns rather than hold
            // constant bytes.
            var userArea = Enumerable.Range(0, 1024).Select(i => (byte)(i * 13 + 1)).ToArray();
            var patient = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

            scanner.UserArea = userArea;
            scanner.PatientData = patient;

            Assert.Equal(userArea, scanner.UserArea);
            Assert.Equal(patient, scanner.PatientData);
            scanner.ClearPatientData();
            Assert.Empty(scanner.PatientData);
        }

        [Fact]
        public void FlatFieldTableAndVectorAreReadAndWritten()
        {
            var scanner = Connect();

            var table = scanner.FlatFieldCorrection;
            Assert.Equal(42, table.SerialNumber);
            Assert.Equal(1, table.FlatfieldCorrVersion);
            Assert.Equal(0.8, table.MinRange);
            Assert.Equal(1.2, table.MaxRange);
            table.MinRange = 0.5;
            // Reversing the buffer and changing MinRange makes the written table differ from what
            // was read, so the read-back proves the write.
            table.CorrectionBufferBytes = new List<byte>(table.CorrectionBufferBytes.Reverse());
            scanner.FlatFieldCorrection = table;
            var read = scanner.FlatFieldCorrection;
            Assert.Equal(0.5, read.MinRange);
            Assert.Equal(table.CorrectionBufferBytes, read.CorrectionBufferBytes);

            // 2.0, -0.5 and 0.125 are exact in binary, so exact equality holds after the round
            // trip.
            scanner.FlatfieldCorrectionVector = new[] { 2.0, -0.5, 0.125 };
            Assert.Equal(new[] { 2.0, -0.5, 0.125 }, scanner.FlatfieldCorrectionVector);
        }

        [Fact]
        public void FirmwareUpdateIsUploadedToTheLockedScannerOnPort6668()
        {
            // The firmware job needs the device on port 6668, so this test fixes the port instead
            // of taking a free one.
            var scanner = Connect(6668);
            var firmware = Path.Combine(_dir, "firmware.bin");
            File.WriteAllBytes(firmware, new byte[5000]);

            scanner.UpdateFirmware(firmware);

            WaitForState(scanner, ScannerState.FirmwareUpdatePassed);
            WaitForState(scanner, ScannerState.Locked);
            WaitFor(() => _device.Lines.Contains("9/1 firmware upload, 5000 bytes"), "firmware upload");
            scanner.ManualMode(true);
            WaitForState(scanner, ScannerState.ManualMode);
            // In manual mode the same upload is refused with DeviceNotStartedException.
            Assert.Throws<DeviceNotStartedException>(() => scanner.UpdateFirmware(firmware));
        }

        [Fact]
        public void ClearDeviceErrorsAndResetBringTheScannerBack()
        {
            var scanner = Connect();
            _device.Send("error 3 17");
            WaitForState(scanner, ScannerState.Error);

            scanner.ClearDeviceErrors();
            WaitForState(scanner, ScannerState.Locked);
            scanner.Reset();

            // Reset drops the connection while the device passes through Initialization to Ready;
            // SelectDevice then locks it again without another InitializeAndSelect.
            WaitForState(scanner, ScannerState.Initialization);
            WaitForState(scanner, ScannerState.Ready);
            Assert.False(scanner.IsConnected);
            Assert.True(scanner.SelectDevice());
        }

        [Fact]
        public void ReleaseDeviceUnlocksTheScannerForAnotherClient()
        {
            var scanner = Connect();

            Assert.True(scanner.ReleaseDevice());

            Assert.False(scanner.IsConnected);
            // The device records the lock as bound to no one after the release.
            WaitFor(() => _device.Lines.Contains("1/253 unlock: bound to none"), "unlock");
            scanner.Dispose();
            // Disposing the first scanner and connecting a new one shows the released device
            // accepts another client.
            Assert.True(NewScanner().InitializeAndSelect(Loopback, Mask, _device.Port, _dir));
        }

        [Fact]
        public void SelectingAScannerThatAnotherComputerLockedIsRefused()
        {
            var scanner = Connect();
            Assert.True(scanner.ReleaseDevice());

            // the stand-in takes 127.0.0.2 for another computer
            using (var other = new System.Net.Sockets.TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                other.Connect(Loopback, _device.Port);
                // A raw eight-byte message sent straight to the device; the wait below checks that
                // the device logs a lock bound to 127.0.0.2.
                other.GetStream().Write(new byte[] { 1, 252, 0, 1, 0, 0, 0, 0 }, 0, 8);
                WaitFor(() => _device.Has("1/252 lock: bound to 127.0.0.2"), "the other computer's lock");
            }

            // Unlike the same-address case in InitializeAndSelectLocksTheScannerForThisComputer, a
            // lock held for another address makes SelectDevice return false.
            Assert.False(scanner.SelectDevice());
        }

        [Fact]
        public void ConnectingWhereNoDeviceAnswersFailsWithTheApisError()
        {
            var scanner = NewScanner();
            var watch = Stopwatch.StartNew();

            // Nothing listens on a free port, so the connect fails with
            // CommunicationTimeoutException and error 7002 well inside 10 s.
            Assert.Throws<CommunicationTimeoutException>(() => scanner.InitializeAndSelect(Loopback, Mask, StandIn.FreePort(), _dir));

            Assert.Equal(7002, scanner.Error.Number);
            Assert.True(watch.ElapsedMilliseconds < 10000);
        }

        [Fact]
        public void ConnectingWhereTheAliveQueryIsNotAnsweredIsRefusedAsCaptured()
        {
            // This listener accepts and closes each connection at once, so TCP connects but
            // nothing ever answers the scanner.
            var listener = new System.Net.Sockets.TcpListener(Loopback, 0);
            listener.Start();
            var closer = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // The loop only ends when listener.Stop makes AcceptTcpClient throw a
                        // SocketException, which is caught so the thread exits and Join returns.
                        listener.AcceptTcpClient().Close();
                    }
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
            });
            closer.Start();
            try
            {
                var scanner = NewScanner();

                Assert.False(scanner.InitializeAndSelect(Loopback, Mask, ((IPEndPoint)listener.LocalEndpoint).Port, _dir));

                // Unlike the timeout case, this refusal returns false with error 7004 instead of
                // throwing.
                Assert.Equal(7004, scanner.Error.Number);
            }
            finally
            {
                listener.Stop();
                closer.Join();
            }
        }
    }
}
