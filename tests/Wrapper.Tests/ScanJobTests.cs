using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
using DentalScannerWrapper;
using Host;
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
            ushort[] input = WriteTiff(plate, 48, 30, (x, y) => (ushort)(1000 + x * 700 + y * 11));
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
                Assert.Equal(input, ReadTiff(raw.Replace(".tif", "_Raw.tif"), out width, out height));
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
            _device = new StandIn(plate);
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

        private static ushort[] WriteTiff(string file, int width, int height, Func<int, int, ushort> pixel)
        {
            var pixels = new ushort[width * height];
            using (var tiff = Tiff.Open(file, "w"))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, width);
                tiff.SetField(TiffTag.IMAGELENGTH, height);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                var line = new byte[width * 2];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                        pixels[y * width + x] = pixel(x, y);
                    Buffer.BlockCopy(pixels, y * width * 2, line, 0, line.Length);
                    tiff.WriteScanline(line, y);
                }
            }
            return pixels;
        }

        private static ushort[] ReadTiff(string file, out int width, out int height)
        {
            using (var tiff = Tiff.Open(file, "r"))
            {
                width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                var pixels = new ushort[width * height];
                var line = new byte[tiff.ScanlineSize()];
                for (int y = 0; y < height; y++)
                {
                    tiff.ReadScanline(line, y);
                    Buffer.BlockCopy(line, 0, pixels, y * width * 2, width * 2);
                }
                return pixels;
            }
        }

        /// <summary> The stand-in scanner device (stubs/ScannerDevice), driven through its console. </summary>
        private sealed class StandIn : IDisposable
        {
            private readonly Process _process;
            private readonly List<string> _lines = new List<string>();

            public StandIn(string image)
            {
                // tests/Wrapper.Tests/bin/<configuration>/net48 -> stubs/ScannerDevice/bin/<configuration>/net48
                var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                var exe = Environment.GetEnvironmentVariable("SCANNER_DEVICE_EXE")
                    ?? Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "ScannerDevice", "bin", output.Parent.Name, output.Name, "ScannerDevice.exe");
                _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" 0 \"{1}\"", exe, image))
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                });
                var first = _process.StandardOutput.ReadLine() ?? string.Empty;
                Assert.StartsWith("listening on 127.0.0.1:", first);
                Port = int.Parse(first.Substring(first.LastIndexOf(':') + 1));
                new Thread(() =>
                {
                    string line;
                    while ((line = _process.StandardOutput.ReadLine()) != null)
                        lock (_lines) _lines.Add(line);
                }) { IsBackground = true }.Start();
            }

            public int Port { get; private set; }

            public string Tail()
            {
                lock (_lines) return string.Join("\n", _lines.Skip(Math.Max(0, _lines.Count - 400)));
            }

            public bool Has(string text)
            {
                return Count(text) > 0;
            }

            public int Count(string text)
            {
                lock (_lines) return _lines.Count(l => l.Contains(text));
            }

            /// <summary> The device's state line: internal state, host, image, scans and the page shown. </summary>
            public string State()
            {
                Func<int> answers = () => { lock (_lines) return _lines.Count(l => l.StartsWith("state ")); };
                int asked = answers();
                Send("state");
                for (int i = 0; i < 100 && answers() == asked; i++)
                    Thread.Sleep(10);
                string line;
                lock (_lines) line = _lines.Last(l => l.StartsWith("state "));
                return line;
            }

            public void Send(string line)
            {
                _process.StandardInput.WriteLine(line);
                _process.StandardInput.Flush();
            }

            public void Dispose()
            {
                Send("quit");
                if (!_process.WaitForExit(5000))
                    _process.Kill();
                _process.Dispose();
            }
        }
    }
}
