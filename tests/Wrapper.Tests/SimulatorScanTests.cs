using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DentalScannerWrapper;
using Obroria.Api.DentalScanner741;
using DentalScannerWrapper.Resources;
using Tests.Shared;
using Xunit;

namespace Wrapper.Tests
{
    /// <summary>
    /// A scan on the plug-in's in-process scanner simulator (the host example's --simulate): the
    /// test presses the simulator window's buttons as the user at the scanner would.
    /// </summary>
    [Collection("Controller statics")]
    public class SimulatorScanTests : HostTest
    {
        [Fact]
        public void ScanOnTheSimulatorHandsOverTheImageOfTheInsertedFoilAndKeepsItsStandbyTime()
        {
            // a scan on the shipped simulator (blank user area) is refused and gives the standby
            // time back; the service initialises the simulator
            var refused = NewJob("scan");
            var service = NewJob("service");
            refused.Simulate = service.Simulate = true;
            var host = RunHost(refused, service);
            var scanner = StandByTime(5);
            Assert.True(host.Join(60000), "the service did not finish: " + _hostOutput);
            Assert.Equal(5, scanner.DiplayStandByTime);
            var scan = NewJob("scan");
            scan.Simulate = true;
            host = RunHost(scan);
            scanner = StandByTime(300);
            // the user at the simulated scanner: the start key (first key) until the tray is out,
            // "Folie 1 einlegen", and once the image is listed the escape key (last key)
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

            AssertResults(false, true, true);
            Assert.Equal(300, scanner.DiplayStandByTime);
            string image = scan.Images.Single();
            Assert.Equal(Path.Combine(_pluginDir, "Scans"), Path.GetDirectoryName(image.Replace('\\', '/')));
            // The plug-in makes its directory the working directory, so on Mono the simulator's
            // folder C:\Calronor\ScannerSimulator is C:/Calronor/ScannerSimulator below it (shipped
            // there with the plug-in: user area, foil 1 = Foil1.tif).
            int width, height;
            Assert.Equal(StandIn.ReadTiff(_pluginDir + "C:/Calronor/ScannerSimulator/Foil1.tif", out width, out height), StandIn.ReadTiff(image, out width, out height));
        }

        /// <summary>
        /// Sets the display standby time of the simulated scanner that the plug-in connects (Ready
        /// until it is locked), before the plug-in's settings reach it.
        /// </summary>
        private ScannerSimulator.DentalScanner StandByTime(ushort time)
        {
            ScannerSimulator.DentalScanner scanner = null;
            WaitFor(() => (scanner = CDentalScannerController._Device as ScannerSimulator.DentalScanner) != null && scanner.State == ScannerState.Ready, "the simulator");
            scanner.DiplayStandByTime = time;
            return scanner;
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
    }
}
