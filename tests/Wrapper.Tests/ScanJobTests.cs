using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Tests.Shared;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// The plug-in's scan job as the host example runs it, against the stand-in scanner device on
    /// a free loopback port.
    /// </summary>
    [Collection("Controller statics")]
    public class ScanJobTests : HostTest
    {
        [Fact]
        public void ScanHandsOverTheFilteredImagesOfTwoPlatesNumberedInTurnThenIsReady()
        {
            string plate = Path.Combine(_dir, "plate.tif");
            ushort[] input = StandIn.WriteTiff(plate, 48, 30, (x, y) => (ushort)(1000 + x * 700 + y * 11));
            StartDevice(plate);

            var scan = NewJob("scan");
            scan.DonePlates = 2;
            var host = RunHost(NewJob("service"), scan);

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
            AssertResults(true, true);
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

        private void StartDevice(string plate)
        {
            _device = new StandIn(0, plate);
            string settings = File.ReadAllText(_pluginDir + "ScanDialog.xml").Replace("<Port>6668</Port>", "<Port>" + _device.Port + "</Port>");
            File.WriteAllText(_pluginDir + "ScanDialog.xml", settings);
        }

        private bool HostSaid(string text)
        {
            lock (_hostOutput) return _hostOutput.ToString().Contains(text);
        }
    }
}
