/*
 * Checks the controller's rules without a host. The tests work on CDentalScannerController's
 * statics directly, using reflection for private fields and non-public setters, and swap the
 * scanner for a UserAreaDevice proxy that only stores its user area. Sharing the "Controller
 * statics" collection with the host tests keeps xUnit from running them in parallel with tests
 * that change the same statics. The settings test sets the central plug-in directory and restores
 * it in finally; the shrink test works in its own temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DentalScannerWrapper;
using DentalScannerWrapper.Config;
using DentalScannerWrapper.Resources;
using Obroria.Api.DentalScanner741;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// The rules the scan job rests on: the scanner user area codec, the task queue, the settings
    /// file, file names, language and state texts.
    /// </summary>
    [Collection("Controller statics")]
    public class RuleTests
    {
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        [Fact]
        public void TheUserAreaHoldsLanguageWorkflowAndPluginVersionAndABlankOneReadsAsUnset()
        {
            var device = new UserAreaDevice();
            // Layout used below: language text from 0, a zero byte at 2, the workflow at 3, and a
            // nine-character version from 5.
            var area = new byte[1024];
            Encoding.UTF8.GetBytes("de").CopyTo(area, 0);
            area[3] = (byte)CDentalScannerController.Workflow.Erase;
            Encoding.UTF8.GetBytes("1.0.0.100").CopyTo(area, 5);
            device.UserArea = area;
            // UseDevice clears the cached area, so the getters below decode this area freshly from
            // the proxy.
            UseDevice(device);

            Assert.Equal("de", CDentalScannerController.ScannerLanguageAbbr);
            Assert.Equal(CDentalScannerController.Workflow.Erase, CDentalScannerController.ScannerWorkflow);
            Assert.Equal("1.0.0.100", CDentalScannerController.PluginVersion);

            // the setters edit the cached area and write all of it back to the device
            SetStatic("ScannerLanguageAbbr", "en");
            // These setters are reached through reflection, as SetStatic looks them up with
            // non-public binding flags.
            SetStatic("ScannerWorkflow", CDentalScannerController.Workflow.Scan);
            SetStatic("PluginVersion", "2.1.0.123");
            Assert.Equal("en", Encoding.UTF8.GetString(device.UserArea, 0, 2));
            Assert.Equal(new byte[] { 0, (byte)CDentalScannerController.Workflow.Scan }, new[] { device.UserArea[2], device.UserArea[3] });
            Assert.Equal("2.1.0.123", Encoding.UTF8.GetString(device.UserArea, 5, 9));
            // a version that is not nine characters long is refused
            SetStatic("PluginVersion", "1.0.0.0");
            Assert.Equal("2.1.0.123", CDentalScannerController.PluginVersion);

            // an area shorter than the scanner's is read as a blank one
            device.UserArea = new byte[10];
            // The cache is cleared again so that the 10-byte area is read from the device instead
            // of the cached copy.
            UseDevice(device);
            Assert.Equal("?\0", CDentalScannerController.ScannerLanguageAbbr);
            Assert.Equal(new string('\0', 9), CDentalScannerController.PluginVersion);

            // a read that fails is repeated by the next one
            UseDevice(device);
            // With no device the read fails and gives null; the assertion after that shows the
            // failed read was not cached.
            CDentalScannerController._Device = null;
            Assert.Null(CDentalScannerController.ScannerUserArray);
            CDentalScannerController._Device = device.Scanner;
            // Once the device is back, the next read goes to it and decodes the short area as
            // blank again.
            Assert.Equal("?\0", CDentalScannerController.ScannerLanguageAbbr);
        }

        [Fact]
        public void TheTaskQueueRunsTasksInOrderAndAStopFromATaskEndsItWithoutWaiting()
        {
            var queue = new TaskQueue();
            var done = new List<int>();
            var stopped = new ManualResetEventSlim();
            for (int i = 0; i < 5; i++)
            {
                int n = i;
                queue.AddTask(() =>
                {
                    // Task n sleeps 5 − n ms, so later tasks finish sooner; if they ran at the
                    // same time, the list would come out in reverse.
                    Thread.Sleep(5 - n);
                    lock (done) done.Add(n);
                });
            }
            // Stop runs on the queue's own thread; if it waited for that thread, stopped would
            // never be set and the Wait would time out.
            queue.AddTask(() => { queue.Stop(); stopped.Set(); });
            // This task is queued behind the stop and must never run, so 99 must not appear in the
            // list.
            queue.AddTask(() => { lock (done) done.Add(99); });

            Assert.True(stopped.Wait(5000), "Stop inside a task did not return");
            Thread.Sleep(100);
            // A task added after the stop is not run either, so 100 must be missing too.
            queue.AddTask(() => { lock (done) done.Add(100); });
            Thread.Sleep(100);
            lock (done) Assert.Equal(new[] { 0, 1, 2, 3, 4 }, done);
        }

        [Fact]
        public void SettingsWrittenAreReadBackAndOnlyAnAuthorizedWriteChangesTheNetwork()
        {
            string dir = Path.Combine(Path.GetTempPath(), "Wrapper.Tests." + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            string previous = CDentalScannerController.CentralPluginDirectory;
            // The directory setter is reached by reflection, and the old value is restored in
            // finally so other tests see the plug-in directory they expect.
            SetStatic("CentralPluginDirectory", dir);
            try
            {
                var settings = new Persistence { IP_Address = "127.0.0.1", Port = "7001", AliveTime = 250, MaxBackupFiles = 3, DemoMode = true, Filter = "Neutral", ScanBackupPath = "/tmp/backup/" };
                // Write(true) is the authorized write, so the address and port are stored as well.
                settings.Write(true);
                Assert.True(File.Exists(dir + "ScanDialog.xml"));

                var read = new Persistence();
                read.Read(false);
                Assert.Equal(new object[] { "127.0.0.1", "7001", (ushort)250, 3, true, "Neutral", "/tmp/backup/" },
                    new object[] { read.IP_Address, read.Port, read.AliveTime, read.MaxBackupFiles, read.DemoMode, read.Filter, read.ScanBackupPath });

                read.IP_Address = "10.1.2.3";
                read.ScannerName = "Room 2";
                // An unauthorized write keeps the stored address but still stores the scanner
                // name, as the two checks below show.
                read.Write(false);
                var again = new Persistence();
                again.Read(true);
                Assert.Equal("127.0.0.1", again.IP_Address);
                Assert.Equal("Room 2", again.ScannerName);
                // a relative backup folder lies in the plugin directory
                XDocument file = XDocument.Load(dir + "ScanDialog.xml");
                file.Root.Element("ScanBackupPath").Value = "Backup/";
                file.Save(dir + "ScanDialog.xml");
                again.Read(false);
                // The relative "Backup/" from the file is resolved against the plug-in directory
                // when it is read.
                Assert.Equal(dir + "Backup/", again.ScanBackupPath);
                Assert.True(again.SetAuthorized(true));
                Assert.True(again.Authorized);
            }
            finally
            {
                SetStatic("CentralPluginDirectory", previous);
                Directory.Delete(dir, true);
            }
        }

        [Theory]
        [InlineData("a/b.tif", null, "a_b.tif")]
        [InlineData("ID 42\0.tif", null, "ID 42_.tif")]
        [InlineData("my scan/1.tif", " ", "my_scan_1.tif")]
        public void ToValidFileNameReplacesInvalidAndExtraCharacters(string name, string extra, string expected)
        {
            // Each case shows one replacement: '/' and '\0' are not allowed in file names, and the
            // extra ' ' is replaced only when it is passed.
            Assert.Equal(expected, CDentalScannerController.ToValidFileName(name, '_', extra == null ? null : extra.ToCharArray()));
        }

        [Theory]
        [InlineData(1033, true, "en-US")]
        [InlineData(12297, true, "en-US")]
        [InlineData(1031, true, "de-DE")]
        [InlineData(2052, true, "zh-CN")]
        [InlineData(1044, true, "nb-NO-NO")]
        [InlineData(10250, true, "es-PE")]
        [InlineData(18441, true, "en-SG")]
        [InlineData(0, false, "unknown")]
        [InlineData(99999, false, "unknown")]
        public void TranslateLCIdGivesTheCultureOrUnknown(int lcid, bool known, string culture)
        {
            string result = "previous";
            // The ref value starts as "previous"; the unknown cases show it is overwritten with
            // "unknown", not left as it was.
            Assert.Equal(known, TranslateLCId.TranslateLCIdToCountryAbbr(lcid, ref result));
            Assert.Equal(culture, result);
        }

        [Fact]
        public void ShrinkingTheBackupFolderDeletesOnlyTheOldestScans()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            foreach (string name in new[] { "notes.txt", "1.tif", "2.tif", "3.tif" })
            {
                File.WriteAllText(dir + name, name);
                // The pause gives each file a later timestamp, so their age follows the order in
                // which they were written.
                Thread.Sleep(50);
            }
            // With a limit of 2, only the oldest scan 1.tif goes; notes.txt stays because only the
            // scans are counted.
            new CDentalScannerController().ShrinkSizeOfDir(dir, 2);
            Assert.Equal(new[] { "2.tif", "3.tif", "notes.txt" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName).OrderBy(n => n));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TranslateScannerStateGivesEachStateItsTextAndUnknownStatesAFixedOne()
        {
            // The invariant culture makes StringResource give the same texts for the expected
            // values and for the translator.
            StringResource.Culture = System.Globalization.CultureInfo.InvariantCulture;
            Assert.Equal(StringResource.SCANNER_READY_FOR_SCANNING, TranslateScannerState.ScannerStateToString(ScannerState.ReadyForScanning));
            Assert.Equal(StringResource.FIRMWARE_DOWNLOAD_STARTED, TranslateScannerState.ScannerStateToString(ScannerState.FirmwareUpdateStarted));
            Assert.Equal(StringResource.SCANNER_TRAY_OPEN, TranslateScannerState.ScannerStateToString(ScannerState.WaitingForImagePlate));
            Assert.Equal(StringResource.SCANNER_LOCKED, TranslateScannerState.ScannerStateToString(ScannerState.Locked));
            // the filter error shares the general error text
            Assert.Equal(StringResource.SCANNER_ERROR, TranslateScannerState.ScannerStateToString(ScannerState.FilterError));
            Assert.Equal(StringResource.SCANNER_ERROR, TranslateScannerState.ScannerStateToString(ScannerState.Error));
            Assert.Equal("Unknown state", TranslateScannerState.ScannerStateToString(ScannerState.Undefined));
            // The two texts must differ, or the checks above could not tell the states apart.
            Assert.NotEqual(StringResource.SCANNER_READY_FOR_SCANNING, StringResource.FIRMWARE_DOWNLOAD_STARTED);
        }

        /// <summary>
        /// Clears the cached user area and its have-flag, then installs the proxy, so the next
        /// getter reads from the device.
        /// </summary>
        private static void UseDevice(UserAreaDevice device)
        {
            typeof(CDentalScannerController).GetField("_haveScannerUserArray", Statics).SetValue(null, false);
            typeof(CDentalScannerController).GetField("_ScannerUserArray", Statics).SetValue(null, null);
            CDentalScannerController._Device = device.Scanner;
        }

        private static void SetStatic(string property, object value)
        {
            typeof(CDentalScannerController).GetProperty(property, Statics).SetValue(null, value);
        }

        /// <summary> A scanner that only keeps its user area. </summary>
        private class UserAreaDevice : RealProxy
        {
            /// <summary>
            /// Any interface call other than the two user-area accessors throws
            /// NotSupportedException, so a rule test fails if the controller uses any other device
            /// member.
            /// </summary>
            public UserAreaDevice() : base(typeof(IDentalScanner))
            {
            }

            public byte[] UserArea { get; set; }

            public IDentalScanner Scanner
            {
                get { return (IDentalScanner)GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "get_UserArea")
                {
                    // Both accessors clone the array, so neither the controller nor the test
                    // changes the stored area except through the setter.
                    result = UserArea == null ? null : (byte[])UserArea.Clone();
                }
                else if (call.MethodName == "set_UserArea")
                {
                    UserArea = (byte[])((byte[])call.InArgs[0]).Clone();
                }
                else
                {
                    throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
