/*
 * Runs the plug-in's non-scan jobs end to end on the HostTest host thread against a StandIn
 * scanner on a local port, then checks the job results, the host output, the device's logged lines
 * and the files the plug-in wrote. Most tests call StartDevice first, which points the copied
 * ScanDialog.xml at the StandIn's port, and run a "service" job before the job under test so that
 * the scanner is set up. While the host runs, the test thread waits for logged device lines and
 * plays the user at the scanner with Press and Send. The backup test skips the host and calls the
 * controller directly with an ImageDevice proxy. The rescue test drives a DentalScanner object
 * itself between two host runs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Xml.Linq;
using DentalScannerWrapper;
using DentalScannerWrapper.Resources;
using Obroria.Api.DentalScanner741;
using Tests.Shared;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// The plug-in's other jobs (service, configuration and its erase, clean and panel workflows,
    /// update, constancy check, display test, queries, lost-image rescue) as the host example runs
    /// them, against the stand-in scanner device; the test plays the user at the scanner.
    /// </summary>
    [Collection("Controller statics")]
    public class OtherJobTests : HostTest
    {
        [Fact]
        public void ServiceWritesTheNetworkSettingsAndInitialisesTheScannerAfterWhichAScanIsAccepted()
        {
            StartDevice();
            // This first scan meets the blank user area of a fresh StandIn and is expected to be
            // refused with the service-update message.
            var refused = NewJob("scan");
            refused.DonePlates = 0;
            var scan = NewJob("scan");
            scan.DonePlates = 0;
            // a blank user area refuses the scan; the service initialises the scanner; then it is accepted
            Thread host = RunHost(refused, NewJob("service"), scan);

            // The host thread ends only after the last job has reported, the device has been
            // disposed and the window has closed, so a successful Join means every result is in
            // _results.
            Assert.True(host.Join(90000), "the host did not finish: " + _hostOutput);
            // Results appear in job order because run() starts the next job only from the previous
            // job's completion callback.
            AssertResults(false, true, true);
            Assert.True(refused.Answered(StringResource.SERVICE_UPDATE_NEEDED));
            Assert.Contains("StartScan() = True", _hostOutput.ToString());
            // StartDevice() passes port 0, so the expected line is built from _device.Port rather
            // than from a fixed number.
            Assert.True(_device.Has("network settings after restart: 127.0.0.1/255.0.0.0 gw 127.0.0.1 port " + _device.Port));
            // language and plug-in version in the user area: "en" at 0, "1.0.0.10(0)" from 5
            Assert.True(_device.Has("command B2 00-00-FA-65-6E-00-04-00-31-2E-30-2E-30-2E-31-30"));
            // The service writes its network settings into the test's own copy of ScanDialog.xml,
            // so reading that copy back shows what it stored.
            var settings = XDocument.Load(_pluginDir + "ScanDialog.xml").Root;
            Assert.Equal("127.0.0.1", settings.Element("IP_Address").Value);
            Assert.Equal(_device.Port.ToString(), settings.Element("Port").Value);
            Assert.Equal("GetScannerIp", settings.Element("AdminType").Value);
            // the service authorization is given by the host for the session, not kept in the file
            Assert.Null(settings.Element("Authorized"));
        }

        [Fact]
        public void ConfigurationOkWritesTheSettingsAndReturnsTrue()
        {
            // No StartDevice here: the configuration job runs against the settings file as
            // shipped, with no scanner started.
            Thread host = RunHost(NewJob("config"));

            Assert.True(host.Join(30000), "the host did not finish: " + _hostOutput);
            AssertResults(true);
            Assert.Contains("StartConfiguration() = True", _hostOutput.ToString());
            var settings = XDocument.Load(_pluginDir + "ScanDialog.xml").Root;
            Assert.Equal("A", settings.Element("Filter").Value);
            Assert.Equal("1", settings.Element("FoilSize").Value);
        }

        [Fact]
        public void ErasePlateWorkflowScansThePlateAndWritesTheErasedImage()
        {
            StartDevice();
            var erase = NewJob("erase");
            Thread host = RunHost(NewJob("service"), erase);

            // Each step waits for a logged device line before acting, so a key or an insert is
            // sent only after the scanner has reached the screen or state the workflow expects
            // there.
            WaitFor(() => _device.Has("display shows page 40"), "the erase screen");
            Press(1);
            WaitFor(() => _device.Has("alive: state 70"), "the loading position");
            _device.Send("insert");
            string erased = Path.Combine(_pluginDir, "ErasedPlates", "erased.tif");
            WaitFor(() => File.Exists(erased) && _device.Has("set state 118"), "the erased image");
            // The flag is set only after both the erased file and the final state change have been
            // seen, so the job is told to confirm only once the erase has finished.
            erase.ConfigurationOk = true;

            Assert.True(host.Join(30000), "the host did not finish: " + _hostOutput);
            AssertResults(true, true);
            // TiffSize reads the width and length tags, so this also fails if the erased file is
            // not a readable TIFF.
            Assert.Equal(new Size(320, 400), TiffSize(erased));
        }

        [Fact]
        public void CleanTrayWorkflowMovesTheTrayToTheCleaningPositionAndBackWithTheEnglishScreensForAHostLanguageWithoutScreens()
        {
            StartDevice();
            var clean = NewJob("clean");
            // 1031 maps to de-DE (see the LCID test in RuleTests); the test expects LanguageAbbr
            // to fall back to "en" for it.
            clean.Language = "1031";
            Thread host = RunHost(NewJob("service"), clean);

            WaitFor(() => _device.Has("display shows page 7"), "the clean screen");
            Press(1);
            WaitFor(() => _device.Has("alive: state 131"), "the cleaning position");
            Press(1);
            WaitFor(() => _device.Has("alive: state 132"), "the tray going back");
            clean.ConfigurationOk = true;

            Assert.True(host.Join(30000), "the host did not finish: " + _hostOutput);
            AssertResults(true, true);
            Assert.Equal("en", CDentalScannerController.LanguageAbbr);
            Assert.True(_device.Has("display shows page 11"));
        }

        [Fact]
        public void PanelSettingsKeysChangeStandbyBrightnessAndSensitivityWithinTheirRangesAndEscapeRestores()
        {
            StartDevice();
            var panel = NewJob("panel");
            Thread host = RunHost(NewJob("service"), panel);

            WaitFor(() => _device.Has("display shows page 25"), "the properties screen");
            // Later checks skip the first start lines, so they only look at what the device logged
            // during this panel session.
            int start = _device.Lines.Length;
            // standby time: up (to at most 60), up, down by 10, back
            Press(1, 4, 4, 2, 1);
            // brightness: up, up, up (at most 100), escape restores
            Press(2, 4, 4, 4, 8);
            // sensitivity: up, up (at most 2), escape restores
            Press(4, 4, 4, 8);
            // escape ends the panel settings
            Press(8);
            panel.ConfigurationOk = true;

            Assert.True(host.Join(30000), "the host did not finish: " + _hostOutput);
            AssertResults(true, true);
            // Lines are trimmed before the prefix filters because device lines may carry
            // surrounding whitespace.
            var lines = _device.Lines.Skip(start).Select(l => l.Trim()).ToArray();
            // Trace: entering brightness logs 80, the ups give 90 and 100, the third up stays at
            // the cap of 100, and escape logs 80 again.
            Assert.Equal(new[] { "brightness 80", "brightness 90", "brightness 100", "brightness 100", "brightness 80" },
                lines.Where(l => l.StartsWith("brightness")));
            // The two lines show the sensitivity capped at 2 and then set back to 1 by escape.
            Assert.Equal(new[] { "button sensitivity 2", "button sensitivity 1" }, lines.Where(l => l.StartsWith("button sensitivity")));
            // the standby time is written when the plug-in shuts down
            Assert.Equal("standby time 50", lines.Last(l => l.StartsWith("standby time")));
        }

        [Fact]
        public void UpdateSendsTheFirmwareFileChosenInTheFileDialogToTheScanner()
        {
            // the scanner API sends firmware to port 6668, whatever the port setting
            StartDevice(6668);
            var update = NewJob("update");
            update.FirmwareFile = Path.Combine(_dir, "firmware.bin");
            // The upload line the device logs carries the byte count, so the 5000-byte size is
            // what ties the logged upload to this file.
            File.WriteAllBytes(update.FirmwareFile, new byte[5000]);
            Thread host = RunHost(NewJob("service"), update);

            // Join allows 60 seconds here, twice the other single-job tests, to cover the service
            // job plus the firmware upload.
            Assert.True(host.Join(60000), "the host did not finish: " + _hostOutput);
            AssertResults(true, true);
            Assert.Contains("StartSoftwareUpdate() = True", _hostOutput.ToString());
            Assert.True(update.Answered(StringResource.SERVICE_FW_UPDATE));
            Assert.True(_device.Has("9/1 firmware upload, 5000 bytes"));
        }

        [Fact]
        public void ConstancyCheckHandsOverItsImageAndASecondCheckANewOne()
        {
            StartDevice();
            var first = NewJob("const");
            var second = NewJob("const");
            Thread host = RunHost(NewJob("service"), first, second);

            foreach (var check in new[] { first, second })
            {
                // The second check shows the same page and state as the first, so each round takes
                // a count first and waits for it to grow instead of using Has.
                int shown = _device.Count("display shows page 38");
                WaitFor(() => _device.Count("display shows page 38") > shown, "the constancy check screen");
                int waiting = _device.Count("alive: state 70");
                Press(1);
                WaitFor(() => _device.Count("alive: state 70") > waiting, "the loading position");
                _device.Send("insert");
                // Images is filled when the job hands over its image; waiting for it keeps the
                // next round from pressing keys into this one.
                WaitFor(() => check.Images.Count > 0, "the constancy image");
            }

            Assert.True(host.Join(60000), "the host did not finish: " + _hostOutput);
            AssertResults(true, true, true);
            Assert.Contains("GetServiceImageTitle(C) = " + StringResource.CONSTANCY_TEST, _hostOutput.ToString());
            // The second check must hand over a new image, not the path of the first one again.
            Assert.NotEqual(first.Images[0], second.Images[0]);
            foreach (string image in first.Images.Concat(second.Images))
            {
                // The plug-in hands over paths with backslashes, so they are turned into forward
                // slashes before being compared with Path results.
                string path = image.Replace('\\', '/');
                Assert.Equal(Path.Combine(_pluginDir, "ConstancyTests"), Path.GetDirectoryName(path));
                Assert.Equal(new Size(320, 400), TiffSize(path));
            }
        }

        [Fact]
        public void DisplayTestShowsTheBitmapOnTheScannerUntilAKeyIsPressed()
        {
            StartDevice();
            var test = NewJob("test");
            test.TestBitmap = Path.Combine(_dir, "test.bmp");
            // The bitmap is 480 by 272, the size the upload line below expects, and is saved
            // before the host starts so the job can load it.
            using (var bitmap = new Bitmap(480, 272))
            {
                bitmap.Save(test.TestBitmap);
            }
            Thread host = RunHost(NewJob("service"), test);

            WaitFor(() => _device.Has("display shows page 215"), "the test page");
            Press(8);

            Assert.True(host.Join(30000), "the host did not finish: " + _hostOutput);
            AssertResults(true, true);
            Assert.True(_device.Has("7/1 display page 215 upload 480x272 at 0,0"));
        }

        [Fact]
        public void QueriesAnswerFromTheSettingsAndTheDeviceAndWithoutADeviceTheirOwnTexts()
        {
            StartDevice();
            var queries = NewJob("queries");
            // The queries job runs without a service job first, so its first answers come while
            // the controller has no device object.
            Thread host = RunHost(queries);

            Assert.True(host.Join(30000), "the host did not finish: " + _hostOutput);
            AssertResults(true);
            string output = _hostOutput.ToString();
            // no device object yet, then the scanner's answers once the (refused) update opened it
            foreach (string answer in new[]
            {
                "GetFpgaVersion() = \n", "GetMainFirmware() = Not available", "GetHardwareInfo() = \n", "GetScanCounter() = Unknown", "GetSerialNumber() = \n",
                "GetFpgaVersion() = 2.1.0.7", "GetMainFirmware() = 1.5.0.3", "GetScanCounter() = 1234",
                "GetIpAddress() = 127.0.0.1", "GetIpGateway() = 127.0.0.1", "GetSubnetMask() = 255.0.0.0", "GetPort() = " + _device.Port,
                "GetName() = XIOS Scan", "GetDHCP() = False", "name = Scanner 2", "HideScanDlg() = False",
                "PluginAlreadyRunning(1031) = XIOS Scan: " + StringResource.MSG_BUSY, "StartSoftwareUpdate() = False",
                "State() = " + StringResource.SCANNER_NOT_AVAILABLE,
            })
            {
                // Carriage returns are removed first, so the expected texts with a plain newline
                // match whichever line ending the output uses.
                Assert.Contains(answer, output.Replace("\r", ""));
            }
            Assert.True(queries.Answered(StringResource.TEMPLATES_NOT_SUPPORTED));
            // 9999 is no language: the one before (1031, German) stays
            Assert.Equal("de", CDentalScannerController.LanguageAbbr);
        }

        [Theory]
        [InlineData("Erika\0Muster\01/31/1970\0ID42\0\0Praxis\0", "Erika Muster 1/31/1970 ID42")]
        // the patient data a constancy check stores: one entry
        [InlineData("ConstCheck", "ConstCheck")]
        public void AnImageLeftOnTheScannerIsRescuedIntoLostImageWithItsPatientData(string patientData, string text)
        {
            StartDevice();
            // The service job initialises the scanner, and its host disposes the device on exit,
            // so the scanner is free for the direct client below.
            Thread host = RunHost(NewJob("service"));
            Assert.True(host.Join(60000), "the host did not finish: " + _hostOutput);

            // an earlier host scanned a plate and was gone before it fetched the image
            Directory.SetCurrentDirectory(_pluginDir);
            // The current directory was set to the plug-in directory just before; the scanner API
            // object is then opened straight on the StandIn's port.
            var earlier = new DentalScanner();
            Assert.True(earlier.InitializeAndSelect(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), _device.Port, _dir));
            byte[] area = earlier.UserArea;
            // Byte 3 of the user area holds the workflow (see the user-area test in RuleTests);
            // setting it to Scan makes the left-over image count as a scan.
            area[3] = (byte)CDentalScannerController.Workflow.Scan;
            earlier.UserArea = area;
            earlier.PatientData = System.Text.Encoding.UTF8.GetBytes(patientData);
            // The insert is resent every half second until the device logs the plate, so one lost
            // command cannot stall the test.
            WaitFor(() => { _device.Send("insert"); Thread.Sleep(500); return _device.Has("plate inserted"); }, "the plate");
            WaitFor(() => earlier.State == ScannerState.ReadyForScanning, "the plate");
            Assert.True(earlier.Scan());
            WaitFor(() => _device.Has("scan completed"), "the scan");
            earlier.ReleaseDevice();
            earlier.Dispose();
            _device.Send("lostimage");

            // the next host (a new process) scans for Max Mann
            typeof(CDentalScannerController).GetField("_haveScannerUserArray", Statics).SetValue(null, false);
            // Only the have-array flag is cleared, so the next host reads the user area from the
            // device again, as a new process would.
            var rescue = NewJob("rescue");
            rescue.Patient = new[] { "Max", "Mann", "1980-02-03", "ID7", "", "Praxis" };
            rescue.DonePlates = 0;
            host = RunHost(rescue);
            Assert.True(host.Join(60000), "the host did not finish: " + _hostOutput);

            // _results still holds the first host's service result, so two results are expected:
            // service and then rescue.
            AssertResults(true, true);
            string lost = Path.Combine(_pluginDir, "ScanBackup", "LostImage");
            // Single requires exactly one main image; the raw and filtered companions are told
            // apart by their name parts.
            string image = Directory.GetFiles(lost, "*.tif").Single(f => !f.Contains("_raw") && !f.Contains("_Filter"));
            Assert.Equal(new Size(320, 400), TiffSize(image));
            // Contains is used, so the text file may hold more than the expected patient fields.
            Assert.Contains(text, File.ReadAllText(Path.ChangeExtension(image, ".txt")));
            Assert.True(rescue.Answered(StringResource.SCANNER_LOST_IMAGE_FOUND));
        }

        [Fact]
        public void BackupsOfOneSecondAreNumberedInTurnWithTheirRawCompanions()
        {
            var controller = new CDentalScannerController();
            controller.SetCentralPluginDirectory(_pluginDir);
            string backup = Path.Combine(_dir, "backup") + "/";
            // The backup folder is set on the controller's settings object itself, so nothing is
            // read from or written to the settings file for this test.
            controller._persistence.ScanBackupPath = backup;
            CDentalScannerController._Device = new ImageDevice().Scanner;
            var now = DateTime.Now;
            // The stem uses the same time value that is passed to every call, so all three calls
            // collide on the same base name.
            string stem = string.Format("_{0:yyyy-MM-dd_HH.mm.ss}", now);

            // three images backed up with the same time
            var names = Enumerable.Range(0, 3).Select(i => controller.RetrieveAndBackupImage(Path.Combine(_pluginDir, "RawScans", "backup.tif"), now)).ToArray();

            // Trace: the first call takes the plain stem, the second finds it taken and adds (1),
            // the third adds (2); index 1 holds the filtered "_A" name numbered the same way.
            Assert.Equal(new[] { stem + ".tif", stem + "(1).tif", stem + "(2).tif" }, names.Select(n => n[0]));
            Assert.Equal(new[] { stem + "_A.tif", stem + "_A(1).tif", stem + "_A(2).tif" }, names.Select(n => n[1]));
            // Only GetImage writes files, so the folder holds the images and their raw copies, and
            // no "_A" files. Ordinal order puts '(' before '.' and '.' before '_', which lists the
            // numbered names first.
            Assert.Equal(new[] { stem + "(1).tif", stem + "(1)_raw.tif", stem + "(2).tif", stem + "(2)_raw.tif", stem + ".tif", stem + "_raw.tif" },
                Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary> A scanner that only delivers an image (and its raw companion) to the path asked for. </summary>
        private class ImageDevice : RealProxy
        {
            public ImageDevice()
                : base(typeof(IDentalScanner))
            {
            }

            /// <summary>
            /// Every member call on the returned proxy is routed to Invoke below.
            /// </summary>
            public IDentalScanner Scanner
            {
                get { return (IDentalScanner)GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // Only GetImage has an effect: it writes one-byte files for the requested path and
                // its "_raw" companion.
                if (call.MethodName == "GetImage")
                {
                    File.WriteAllBytes((string)call.Args[0], new byte[] { 1 });
                    File.WriteAllBytes(((string)call.Args[0]).Replace(".tif", "_raw.tif"), new byte[] { 2 });
                }
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                // A value type returns its default (false, 0), while void and reference types
                // return null, so every other call quietly succeeds or gives nothing.
                return new ReturnMessage(type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Rewrites the copied settings file before any host starts, setting the StandIn's actual
        /// port and an AliveTime of 100.
        /// </summary>
        private void StartDevice(int port = 0)
        {
            _device = new StandIn(port);
            var settings = XDocument.Load(_pluginDir + "ScanDialog.xml");
            settings.Root.Element("Port").Value = _device.Port.ToString();
            settings.Root.Add(new XElement("AliveTime", "100"));
            settings.Save(_pluginDir + "ScanDialog.xml");
        }

        /// <summary> The user at the scanner presses keys, one after the other. </summary>
        private void Press(params int[] keys)
        {
            // Each key is sent as a press followed by "key 0", with 400 ms after each, so Press(1,
            // 4, 4, 2, 1) takes about 4 seconds.
            foreach (int key in keys)
            {
                _device.Send("key " + key);
                Thread.Sleep(400);
                _device.Send("key 0");
                Thread.Sleep(400);
            }
        }

        /// <summary>
        /// Reads the first value of the image width and image length tags from the TIFF.
        /// </summary>
        private static Size TiffSize(string file)
        {
            using (var tiff = BitMiracle.LibTiff.Classic.Tiff.Open(file, "r"))
            {
                return new Size(tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGEWIDTH)[0].ToInt(), tiff.GetField(BitMiracle.LibTiff.Classic.TiffTag.IMAGELENGTH)[0].ToInt());
            }
        }
    }
}
