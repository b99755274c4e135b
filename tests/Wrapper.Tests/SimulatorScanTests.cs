using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DentalScannerWrapper.Resources;
using Host;
using Tests.Shared;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// A scan on the plug-in's in-process scanner simulator (the host example's --simulate): the
    /// test presses the simulator window's buttons as the user at the scanner would. Needs a display
    /// (xvfb-run) and MONO_IOMAP=all.
    /// </summary>
    [Collection("Controller statics")]
    public class SimulatorScanTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Wrapper.SimulatorScanTests." + Guid.NewGuid().ToString("N"));
        private readonly string _pluginDir;
        private readonly StringWriter _hostOutput = new StringWriter();

        public SimulatorScanTests()
        {
            // The plug-in makes its directory the working directory, so on Mono the simulator's
            // folder C:\Calronor\ScannerSimulator is C:/Calronor/ScannerSimulator below it (shipped
            // there with the plug-in: user area, foil 1 = Foil1.tif).
            _pluginDir = Path.Combine(_dir, "PluginDirectory") + "/";
            TestFiles.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PluginDirectory"), _pluginDir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ScanOnTheSimulatorHandsOverTheImageOfTheInsertedFoil()
        {
            var scan = new HostJob
            {
                Job = "scan",
                PluginDirectory = _pluginDir,
                HostDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/",
                Patient = new[] { "Erika", "Muster", "1970-01-31", "ID42", "", "Praxis" },
                Output = TextWriter.Synchronized(_hostOutput),
                AutoUser = true,
                PollInterval = 200,
                Simulate = true,
            };
            bool? result = null;
            var host = new Thread(() =>
            {
                var window = new Form { Text = "Host" };
                window.Shown += (sender, e) => scan.Run(window, "Evvovik.DentalScannerWrapper", ok =>
                {
                    result = ok;
                    // the plug-in keeps its device for the next start, which disposes it through
                    // the window's thread; this host's thread ends here, so it is disposed now
                    DentalScannerWrapper.CDentalScannerController._Device.Dispose();
                    DentalScannerWrapper.CDentalScannerController._Device = null;
                    window.Close();
                });
                Application.Run(window);
            });
            host.SetApartmentState(ApartmentState.STA);
            host.IsBackground = true;
            host.Start();

            // the user at the simulated scanner: the start key (first key) until the tray is out,
            // "Folie 1 einlegen", and once the image is listed the escape key (last key)
            Form scanner = null;
            WaitFor(() => (scanner = Application.OpenForms.OfType<ScannerSimulator.DentalScanner>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed)) != null, "the simulator window");
            WaitFor(() =>
            {
                if (Press("buttonFoile1"))
                {
                    return true;
                }
                Press("button0");
                Thread.Sleep(300);
                return false;
            }, "the tray to come out");
            WaitFor(() => Application.OpenForms.OfType<ScanDialog>().Any(dialog => dialog.ScannedImages.Count > 0), "the image to be listed");
            // the host's user presses done in the scan dialog once the escape key has allowed it
            WaitFor(() =>
            {
                if (!Application.OpenForms.OfType<ScanDialog>().Any())
                {
                    return true;
                }
                Press("button3");
                Thread.Sleep(300);
                return false;
            }, "the scan dialog to be done");
            Assert.True(host.Join(60000), "the host did not finish: " + _hostOutput);

            Assert.True(result, _hostOutput.ToString());
            string image = scan.Images.Single();
            Assert.Equal(Path.Combine(_pluginDir, "Scans"), Path.GetDirectoryName(image.Replace('\\', '/')));
            int width, height;
            Assert.Equal(StandIn.ReadTiff(_pluginDir + "C:/Calronor/ScannerSimulator/Foil1.tif", out width, out height), StandIn.ReadTiff(image, out width, out height));
        }

        /// <summary>
        /// Clicks the button of the current simulator window on its thread if it is enabled; returns
        /// whether it was. The plug-in may replace the window while it starts, so it is looked up each time.
        /// </summary>
        private static bool Press(string name)
        {
            var form = Application.OpenForms.OfType<ScannerSimulator.DentalScanner>().LastOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
            try
            {
                return form != null && (bool)form.Invoke((Func<bool>)(() =>
                {
                    var found = form.Controls.Find(name, true);
                    bool enabled = found.Length > 0 && found[0].Enabled;
                    if (enabled)
                    {
                        ((Button)found[0]).PerformClick();
                    }
                    return enabled;
                }));
            }
            catch (InvalidOperationException)
            {
                // the window closed in between
                return false;
            }
        }

        private void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 60000, "timed out waiting for " + what + "; host: " + _hostOutput);
                Thread.Sleep(50);
            }
        }
    }
}
