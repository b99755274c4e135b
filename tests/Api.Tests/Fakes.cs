/*
 * Test doubles for the scanner API. Hex turns space-separated hex text into bytes and back, so
 * tests can write frames as text. MemoryDriver and MemoryDevice let a telegram be sent without a
 * socket. FakeScanner is a loopback TCP peer that records every frame it receives and answers
 * through a replaceable Respond function. One background thread accepts connections and each
 * connection gets its own thread, so the recorded frames are shared across threads under a lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obroria.Api.DentalScanner741.Communication;
using Obroria.DeviceCommunication;

namespace Api.Tests
{
    internal static class Hex
    {
        /// <summary>
        /// Splits on spaces and drops empty entries, so double spaces do no harm, then parses each
        /// token as hex: "0A FF" gives { 10, 255 }.
        /// </summary>
        public static byte[] Bytes(string hex)
        {
            return hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => byte.Parse(h, NumberStyles.HexNumber)).ToArray();
        }

        public static string String(IEnumerable<byte> bytes)
        {
            // BitConverter writes uppercase pairs joined by dashes, such as "0A-FF"; replacing the
            // dashes gives "0A FF", the form Bytes reads and the tests compare against.
            return BitConverter.ToString(bytes.ToArray()).Replace("-", " ");
        }
    }

    /// <summary>Driver without a wire: keeps the last request, answers with <see cref="Answer"/> (null: no answer read).</summary>
    internal class MemoryDriver : DentalScannerDeviceDriver
    {
        public byte[] Request { get; private set; }

        public byte[] Answer { get; set; }

        public override void Connect(IPAddress localPcIp, IPAddress ipAddress, int port, int timeout)
        {
        }

        /// <summary>
        /// The id and the timeouts are ignored; only the request array is kept, so a test can
        /// compare its bytes.
        /// </summary>
        protected override byte[] Exchange(byte[] request, ushort id, TelegramBase answer, int sendTimeout, int receiveTimeout)
        {
            Request = request;
            return answer == null ? null : Answer;
        }
    }

    internal class MemoryDevice : DeviceBase
    {
        public MemoryDevice(DeviceDriver driver) : base(driver)
        {
        }
    }

    /// <summary>
    /// TCP peer on 127.0.0.1 speaking the scanner frame [type][sub][id u16][len u32] + payload;
    /// <see cref="Respond"/> turns a request ([type][sub] + payload) into the answer.
    /// </summary>
    internal sealed class FakeScanner : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back once the constructor
        /// has called Start.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<byte[]> _frames = new List<byte[]>();

        public FakeScanner(Func<byte[], byte[]> respond)
        {
            Respond = respond;
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public Func<byte[], byte[]> Respond { get; set; }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public byte[][] Frames
        {
            // Copies the list under the same lock Serve adds under, so a test can enumerate it
            // while connection threads keep appending.
            get { lock (_frames) return _frames.ToArray(); }
        }

        public void Dispose()
        {
            // Stopping the listener makes the blocked AcceptTcpClient in Accept throw, which ends
            // that thread.
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    while (true)
                    {
                        // Bytes 0-1 are type and subtype, 2-3 the id and 4-7 the payload length,
                        // read big-endian: 00 00 00 04 means a 4-byte payload.
                        var header = Read(stream, 8);
                        var payload = Read(stream, header[4] << 24 | header[5] << 16 | header[6] << 8 | header[7]);
                        lock (_frames) _frames.Add(header.Concat(payload).ToArray());
                        var answer = Respond(new[] { header[0], header[1] }.Concat(payload).ToArray());
                        // The answer's first two bytes become type and subtype, and the rest
                        // becomes the payload; the request id is echoed. For 01 02 50 00 43 00 the
                        // length is 4, giving 01 02, the id, 00 00 00 04, then 50 00 43 00.
                        var length = answer.Length - 2;
                        var frame = new[] { answer[0], answer[1], header[2], header[3], (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }.Concat(answer.Skip(2)).ToArray();
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (var offset = 0; offset < count;)
            {
                var read = stream.Read(buffer, offset, count - offset);
                // A zero-byte read means the peer closed; throwing IOException ends Serve's loop,
                // and the using block disposes the client.
                if (read == 0) throw new IOException("closed");
                offset += read;
            }
            return buffer;
        }
    }
}
