using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DentalScannerWrapper;
using Host;
using Tests.Shared;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// The plug-in's jobs as the host example runs them (new object by ProgId, host window, the
    /// host's call order), against the stand-in scanner device on a free loopback port. Needs a
    /// display (xvfb-run) and MONO_IOMAP=all for the plug-in's Windows paths.
    /// </summary>
    [Collection("Controller statics")]
    public class ScanJobTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Wrapper.ScanJobTests." + Guid.NewGuid().ToString("N"));
        private readonly string _pluginDir;
        private readonly StringWriter _hostOutput = new StringWriter();
        private StandIn _device;

        public ScanJobTests()
        {
            _pluginDir = Path.Combine(_dir, "PluginDirectory") + "/";
            TestFiles.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginDirectory"), _pluginDir);
        }

        public void Dispose()
        {
            _device?.Dispose();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ScanHandsOverTheFilteredImagesOfTwoPlatesNumberedInTurnThenIsReady()
        {
            string plate = Path.Combine(_dir, "plate.tif");
            ushort[] input = StandIn.WriteTiff(plate, 48, 30, (x, y) => (ushort)(1000 + x * 700 + y * 11));
            StartDevice(plate);

            var results = new List<bool>();
            var service = NewJob("service");
            var scan = NewJob("scan");
            scan.DonePlates = 2;
            var host = RunHost(window => service.Run(window, "Evvovik.DentalScannerWrapper", ok =>
            {
                results.Add(ok);
                scan.Run(window, "Evvovik.DentalScannerWrapper", ok2 =>
                {
                    results.Add(ok2);
                    window.Close();
                });
            }));

            // the user at the scanner: start key, a plate when the tray is out, a second plate
            // when it is out again, escape
            WaitFor(() => HostSaid("StartScan() = True"), "the scan to start");
            WaitFor(() => _device.Has("display shows page 29"), "the start screen");
            _device.Send("key 1");
            for (int plateNo = 1; plateNo <= 2; plateNo++)
            {
                int sent = _device.Count(" sent");
                // the tray is out and the scanner shows the plug-in's insert screen
                WaitFor(() => Regex.IsMatch(_device.State(), "^state 70 .* page 205$"), "the tray to wait for plate " + plateNo);
                _device.Send("insert");
                WaitFor(() => _device.Count(" sent") > sent, "image " + plateNo + " to be fetched");
            }
            WaitFor(() => Regex.IsMatch(_device.State(), "^state 70 .* page 205$"), "the tray to wait for a plate");
            _device.Send("key 8");

            Assert.True(host.Join(60000), "the host did not finish: " + _hostOutput);
            Assert.Equal(new[] { true, true }, results);
            Assert.Equal(2, scan.Images.Count);
            var names = scan.Images.Select(p => Path.GetFileName(p.Replace('\\', '/'))).ToArray();
            int first = int.Parse(names[0].Substring(names[0].LastIndexOf('#') + 1).Replace(".tif", ""));
            Assert.Equal(Environment.MachineName + "_scan_#" + (first + 1) + ".tif", names[1]);
            foreach (string image in scan.Images)
            {
                string path = image.Replace('\\', '/');
                Assert.Equal(Path.Combine(_pluginDir, "Scans"), Path.GetDirectoryName(path));
                // the filter stand-in hands over the scanner's image unchanged
                string raw = Path.Combine(_pluginDir, "RawScans", Path.GetFileName(path));
                Assert.Equal(File.ReadAllBytes(raw), File.ReadAllBytes(path));
                int width, height;
                Assert.Equal(input, StandIn.ReadTiff(raw.Replace(".tif", "_Raw.tif"), out width, out height));
                Assert.Equal(new[] { 48, 30 }, new[] { width, height });
            }
            Assert.Equal(4, Directory.GetFiles(Path.Combine(_pluginDir, "ScanBackup")).Length);
            Assert.Contains("Ready() = True", _hostOutput.ToString());
        }

        private HostJob NewJob(string job)
        {
            return new HostJob
            {
                Job = job,
                PluginDirectory = _pluginDir,
                HostDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/",
                Patient = new[] { "Erika", "Muster", "1970-01-31", "ID42", "", "Praxis" },
                Output = TextWriter.Synchronized(_hostOutput),
                AutoUser = true,
                PollInterval = 200,
            };
        }

        private void StartDevice(string plate)
        {
            _device = new StandIn(0, plate);
            string settings = File.ReadAllText(_pluginDir + "ScanDialog.xml").Replace("<Port>6668</Port>", "<Port>" + _device.Port + "</Port>");
            File.WriteAllText(_pluginDir + "ScanDialog.xml", settings);
        }

        /// <summary> The host: an STA thread with a window and a message loop. </summary>
        private static Thread RunHost(Action<Form> jobs)
        {
            System.Reflection.Assembly.Load("DentalScannerWrapper");
            var thread = new Thread(() =>
            {
                var window = new Form { Text = "Host" };
                window.Shown += (sender, e) => jobs(window);
                Application.Run(window);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        private bool HostSaid(string text)
        {
            lock (_hostOutput) return _hostOutput.ToString().Contains(text);
        }

        private void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 60000, "timed out waiting for " + what + "; host: " + _hostOutput + "; device: " + _device.Tail());
                Thread.Sleep(50);
            }
        }
    }
}
