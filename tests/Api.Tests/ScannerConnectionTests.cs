/*
 * Drives the scanner API and its TCP driver over loopback. Most tests start a FakeScanner answered
 * by Respond, which keeps a lock flag between requests so that alive answers follow a preceding
 * lock or unlock. Each test gets a fresh temporary folder, created in the constructor and deleted
 * with its contents in Dispose, and the API's files are expected there. The TcpApi tests skip the
 * fake and script raw answer bytes through Exchange, including a split header and a reset
 * connection.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Obroria.Api.DentalScanner741;
using Obroria.Api.DentalScanner741.Communication;
using Obroria.Api.DentalScanner741.Communication.Telegrams;
using Obroria.DeviceCommunication;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// The API over TCP against a <see cref="FakeScanner"/> on 127.0.0.1.
    /// </summary>
    public class ScannerConnectionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Api.Tests." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Lock sets it, unlock clears it and alive keeps it; xUnit makes a new instance for each
        /// test, so it starts false every time.
        /// </summary>
        private bool _locked;

        public ScannerConnectionTests()
        {
            Directory.CreateDirectory(_dir);
            // driver.config is read from the working directory
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(DentalScanner).Assembly.CodeBase).LocalPath);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Answers as a scanner with serial 42 that is locked by this computer after 1/252.</summary>
        private byte[] Respond(byte[] request)
        {
            switch (request[0] << 8 | request[1])
            {
                case 0x0100:
                case 0x01FC:
                case 0x01FD:
                    // Trace: lock (FC) gives true, a following alive (00) gives true && true,
                    // still true, and unlock (FD) gives false until the next lock.
                    _locked = request[1] == 0xFC || (_locked && request[1] == 0);
                    // All three requests get an alive answer with header 01 00. Locked, the text
                    // starts 01 00 00 01, followed by the last address DNS returns for this
                    // computer, with state byte 15, which the layout tests read as HostBound.
                    // Unlocked, it starts 01 00 00 00 00 00 00 00, with state 0B.
                    return Hex.Bytes("01 00 00 0" + (_locked ? "1 " + Hex.String(Dns.GetHostAddresses(Dns.GetHostName()).Last().GetAddressBytes()) : "0 00 00 00 00") + " 00 00 00 00 00 " + (_locked ? "15" : "0B")
                        + " 00 00 00 00 00 01 00 00 00 00 00 00 00 00 00 16 00 00 00 00 00 00 00 00");
                case 0x0101:
                    return Hex.Bytes("01 01 00 2A 00 07 00 01 00 00 00 00 00 05 01 02 03 04 05 06 07 08 00 FF 4E 00 31 00");
                case 0x0102:
                    return Hex.Bytes("01 02 50 00 43 00");
                case 0x0506: // serial 42, version 1 (driver.config), 32 ignored bytes, min = max = 1.0, 2 bytes
                    return Hex.Bytes("05 06 00 00 00 2A 00 00 00 01" + string.Concat(Enumerable.Repeat(" 00", 32)) + " 3F F0 00 00 00 00 00 00 3F F0 00 00 00 00 00 00 80 80");
                case 0x0503: // 2 x 1 pixels at resolution 22, 10240 bytes patient data
                    return Hex.Bytes("05 03 00 02 00 01 16 00 01 01" + string.Concat(Enumerable.Repeat(" 00", 10240)) + " 12 34 AB CD");
                default:
                    // Any other request is echoed as [type][sub][first payload byte] plus
                    // acknowledge 0, so a command 03 00 B3 ... gets 03 00 B3 00, a command answer
                    // with no data.
                    return new byte[] { request[0], request[1], request[2], 0 };
            }
        }

        /// <summary>
        /// Telegrams of other types are discarded. Each take waits up to 5 s, so null means 5 s
        /// passed with nothing arriving at all.
        /// </summary>
        private static T WaitFor<T>(BlockingCollection<TelegramBase> received) where T : TelegramBase
        {
            TelegramBase telegram;
            while (received.TryTake(out telegram, 5000))
            {
                if (telegram is T)
                {
                    return (T)telegram;
                }
            }
            return null;
        }

        [Fact]
        public void DriverFramesTelegramsPollsAndReportsTheLostLink()
        {
            var device = new FakeScanner(Respond);
            var driver = new NetworkDeviceDriverTcp(null);
            var received = new BlockingCollection<TelegramBase>();
            // The queue lets the test thread wait for telegrams the driver raises.
            driver.TelegramReceived += (sender, e) => received.Add(e.Telegram);

            driver.Connect(null, IPAddress.Loopback, device.Port, 2000);
            var answer = TelegramFactory.ReadUserArea(0, 24).Send(new MemoryDevice(driver));

            var frame = device.Frames.Last();
            // Bytes 2-3 hold the id the driver picks, so they are skipped. What remains is 03 00,
            // length 00 00 00 04, and B3 00 00 18, that is, start 0 and count 24 (0x18).
            Assert.Equal("03 00 00 00 00 04 B3 00 00 18", Hex.String(frame.Take(2).Concat(frame.Skip(4))));
            Assert.Equal(0, answer.UserData.Length);
            // The test sends no alive request, so this answer comes from the driver polling on its
            // own.
            Assert.NotNull(WaitFor<AliveAnswerTelegram>(received));

            device.Dispose();
            // Once the fake is disposed, the driver is expected to report the lost link as a
            // DummyAnswerTelegram.
            Assert.NotNull(WaitFor<DummyAnswerTelegram>(received));
            driver.Dispose();
        }

        [Fact]
        public void InitializeWithPortOnAFreshScannerAndChangingTheAddressKeepMaskAndPort()
        {
            using (var device = new FakeScanner(Respond))
            {
                var scanner = new DentalScanner();
                scanner.Initialize(IPAddress.Loopback, device.Port, _dir);

                scanner.IpAddress = IPAddress.Loopback;

                Assert.Equal("255.0.0.0:" + device.Port, scanner.SubnetMask + ":" + scanner.Port);
                scanner.Dispose();
            }
        }

        [Fact]
        public void ImageFilesLandInTheGivenFolder()
        {
            using (var device = new FakeScanner(Respond))
            {
                var scanner = new DentalScanner();
                Assert.True(scanner.InitializeAndSelect(IPAddress.Loopback, IPAddress.Parse("255.0.0.0"), device.Port, _dir));

                // The assertion below expects scan.tif and scan_Raw.tif in _dir, even though a
                // .png path is passed.
                scanner.GetImage(Path.Combine(_dir, "scan.png"));

                // ScannerComm_ files are left out, and ordinal sorting fixes the order: 'D' (44)
                // comes before 's' (73), and '.' (2E) before '_' (5F), so scan.tif comes before
                // scan_Raw.tif.
                Assert.Equal(new[] { "DentalScanner.log", "scan.tif", "scan_Raw.tif" }, Directory.GetFiles(_dir, "*").Select(Path.GetFileName).Where(f => !f.StartsWith("ScannerComm_")).OrderBy(f => f, StringComparer.Ordinal));
                scanner.Dispose();
            }
        }
        [Fact]
        public void DisplayOnScreenUploadsRgb565RowsToPage200AndShowsIt()
        {
            using (var device = new FakeScanner(Respond))
            using (var image = new Bitmap(3, 1))
            {
                // In RGB565, red is F800, lime 07E0 and blue 001F. Written little-endian these
                // give 00 F8, E0 07 and 1F 00, six bytes that the padding brings to eight.
                image.SetPixel(0, 0, Color.Red);
                image.SetPixel(1, 0, Color.Lime);
                image.SetPixel(2, 0, Color.Blue);
                var scanner = new DentalScanner();
                scanner.Initialize(IPAddress.Loopback, device.Port, _dir);

                scanner.DisplayOnScreen(new Point(0, 0), image, 0, 0, 0, 0);

                // After the 8-byte header come the 14 parameter bytes checked next, then more
                // parameters up to byte 38, where the zlib stream starts. That is the same 30
                // parameter bytes the upload layout row has before its data.
                var upload = device.Frames.First(f => f[0] == 7);
                // show 0, page 200, x 0, y 0, width 3, height 1, compressed 1
                Assert.Equal("00 00 C8 00 00 00 00 00 03 00 01 00 01 00", Hex.String(upload.Skip(8).Take(14)));
                // RGB565 little-endian, the row padded to 4 bytes
                Assert.Equal("00 F8 E0 07 1F 00 00 00", Hex.String(Ionic.Zlib.ZlibStream.UncompressBuffer(upload.Skip(38).ToArray())));
                // The last command frame must display page 200, written C8 00.
                Assert.Equal("03 00 70 10 C8 00", Hex.String(device.Frames.Last(f => f[0] == 3).Take(2).Concat(device.Frames.Last(f => f[0] == 3).Skip(8))));
                scanner.Dispose();
            }
        }

        /// <summary>Answers one TcpApi request of <paramref name="type"/> and <paramref name="subtype"/> with <paramref name="parts"/>, 200 ms apart; resets the connection when <paramref name="reset"/>.</summary>
        private static byte[] Exchange(byte type, byte subtype, bool reset, out bool result, params string[] parts)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // Reads up to 9 bytes of the request and ignores them, since the scripted
                    // answer does not depend on it.
                    stream.Read(new byte[9], 0, 9);
                    foreach (var part in parts)
                    {
                        var bytes = Hex.Bytes(part);
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                        // The pause makes it likely that each part reaches the client as a
                        // separate read, so TcpApi has to join them.
                        Thread.Sleep(200);
                    }
                    if (reset)
                    {
                        // A zero linger time makes Close send a reset instead of a normal
                        // shutdown.
                        client.Client.LingerState = new LingerOption(true, 0);
                        client.Client.Close();
                    }
                }
            });
            var api = new TcpApi(new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port));
            result = api.SendReceiveTelegramm(type, subtype, new List<byte> { 0xAA });
            // Waiting at most 5 s keeps a stuck server task from hanging the test.
            server.Wait(5000);
            listener.Stop();
            return api.MessageData;
        }

        [Fact]
        public void TcpApiReadsAnAnswerWhoseHeaderArrivesInTwoParts()
        {
            bool result;
            // The header comes as 4 bytes, then 5. Length 00 00 00 01 announces one payload byte,
            // so these 9 bytes are the whole answer.
            var answer = Exchange(9, 1, false, out result, "09 01 00 00", "00 00 00 01 00");

            Assert.True(result);
            Assert.Equal("09 01 00 00 00 00 00 01 00", Hex.String(answer));
        }

        [Fact]
        public void TcpApiReportsAnAnswerCutOffByAReset()
        {
            bool result;
            // The header announces 0x0A = 10 payload bytes, but only 3 arrive before the reset.
            var answer = Exchange(9, 1, true, out result, "09 01 00 00 00 00 00 0A 00 00 00");

            Assert.False(result);
            Assert.Empty(answer);
        }

        [Fact]
        public void TcpApiChecksTheRawDataAfterTheImageBlock()
        {
            bool result;
            // 0x1400 words of image block, then the values 1 and 2 and their sum 3
            var answer = Exchange(5, 4, false, out result, "05 04 00 00 00 00 28 06 " + string.Join(" ", Enumerable.Repeat("00", 0x2800)) + " 01 00 02 00 03 00");

            Assert.True(result);
            // Length 0x2806 = 10246 is the 0x2800 image bytes plus the 6 bytes holding 1, 2 and 3;
            // adding the 8-byte header gives 0x2800 + 14.
            Assert.Equal(0x2800 + 14, answer.Length);
        }
    }
}
