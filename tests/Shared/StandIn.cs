using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using Xunit;

namespace Tests.Shared
{
    /// <summary>
    /// The stand-in scanner device (stubs/ScannerDevice) as a child process, driven through its
    /// console, with its log lines; and the 16-bit TIFF files it scans. Linked into the tests of
    /// the network API and of the plug-in.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        /// <summary> Port 0: a free one. image: the file it scans (none: its own test pattern). </summary>
        public StandIn(int port, string image = null)
        {
            // tests/<X>.Tests/bin/<configuration>/net48 -> stubs/ScannerDevice/bin/<configuration>/net48
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var exe = Path.Combine(output.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "ScannerDevice", "bin", output.Parent.Name, output.Name, "ScannerDevice.exe");
            string first;
            var watch = Stopwatch.StartNew();
            do
            {
                // a fixed port may still be held by another run for a moment
                _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", exe, port, image != null ? "\"" + image + "\"" : string.Empty))
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                });
                first = _process.StandardOutput.ReadLine() ?? string.Empty;
                if (!first.StartsWith("listening on 127.0.0.1:"))
                {
                    _process.WaitForExit();
                    Thread.Sleep(500);
                }
            }
            while (!first.StartsWith("listening on 127.0.0.1:") && watch.ElapsedMilliseconds < 30000);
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

        public string[] Lines
        {
            get { lock (_lines) return _lines.ToArray(); }
        }

        /// <summary> The last lines of its log, for a failure's message. </summary>
        public string Tail()
        {
            lock (_lines) return string.Join("\n", _lines.Skip(Math.Max(0, _lines.Count - 30)));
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
            lock (_lines) return _lines.Last(l => l.StartsWith("state "));
        }

        public static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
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

        /// <summary> Writes a 16-bit grey TIFF with the given pixels and returns them. </summary>
        public static ushort[] WriteTiff(string file, int width, int height, Func<int, int, ushort> pixel)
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

        /// <summary> The pixels of a 16-bit grey TIFF. </summary>
        public static ushort[] ReadTiff(string file, out int width, out int height)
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
    }
}
