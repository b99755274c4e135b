// Example of the scanner API (Obroria.Api.DentalScanner741): connects to the scanner on 127.0.0.1
// and locks it, prints its info, scans one plate and writes the corrected and the raw TIFF, then
// releases the scanner. Start the stand-in scanner device (stubs/ScannerDevice) first:
//   mono stubs/ScannerDevice/bin/Debug/net48/ScannerDevice.exe 6668 001_DentalScannerWrapper/SimulatorFolder/Foil1.tif
//   mono examples/ApiExample/bin/Debug/net48/ApiExample.exe [port, 6668]
// and type "insert" at the stand-in's console when the example asks for a plate.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using Obroria.Api.DentalScanner741;

namespace ApiExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 6668;
            // driver.config is read from the working directory; it lies beside this program.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var work = Path.Combine(Path.GetTempPath(), "ApiExample");
            Directory.CreateDirectory(work);

            var scanner = new DentalScanner();
            try
            {
                var locked = scanner.InitializeAndSelect(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), port, work);
                Console.WriteLine("InitializeAndSelect(127.0.0.1, {0}): {1}, state {2}, error {3}", port, locked, scanner.State, scanner.Error.Number);
                if (!locked)
                {
                    return 1;
                }

                var info = scanner.Info;
                Console.WriteLine("serial {0}, main firmware {1}, FPGA {2}, scans {3}", info.SerialNumber, info.MainFirmware, info.FpgaVersion, info.ScanCounter);

                Console.WriteLine("Insert a plate: type \"insert\" at the scanner's console.");
                WaitFor(() => scanner.State == ScannerState.ReadyForScanning, 120000);
                Console.WriteLine("Scan(): " + scanner.Scan());
                WaitFor(() => scanner.State == ScannerState.ScanCompleted, 10000);
                var target = Path.Combine(work, "scan.tif");
                scanner.GetImage(target);
                foreach (var file in new[] { target, Path.Combine(work, "scan_Raw.tif") })
                {
                    using (var tiff = Tiff.Open(file, "r"))
                    {
                        Console.WriteLine("{0}: {1}x{2} pixels, {3} bytes", file, tiff.GetField(TiffTag.IMAGEWIDTH)[0], tiff.GetField(TiffTag.IMAGELENGTH)[0], new FileInfo(file).Length);
                    }
                }

                // Once the image is fetched, the scanner brings the tray out for the next plate.
                WaitFor(() => scanner.State == ScannerState.WaitingForImagePlate, 10000);
                Console.WriteLine("ReleaseDevice: " + scanner.ReleaseDevice());
            }
            finally
            {
                scanner.Dispose();
            }

            return 0;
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
    }
}
