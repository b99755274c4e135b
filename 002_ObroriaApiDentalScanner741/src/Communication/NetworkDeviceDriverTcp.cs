/*
 * A TCP transport for the scanner driver. Connect stores the endpoint and opens the first client
 * under SendLock, then starts the base class's alive polling. The base class's SendTelegramCore
 * calls Exchange while holding SendLock, so this class's socket state is touched by one telegram
 * at a time. Any socket failure closes the client and surfaces as CommunicationTimeoutException,
 * and the next Exchange reconnects on demand.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obroria.Api.DentalScanner741.Exceptions;
using Obroria.DeviceCommunication;

namespace Obroria.Api.DentalScanner741.Communication
{
    /// <summary>
    /// Scanner driver over TCP. Each telegram goes out in a frame [type][subtype][id BE u16]
    /// [length BE u32] + payload, and the answer comes back in the same frame. While the
    /// connection is locked it stays open between telegrams; otherwise every telegram uses its own
    /// connection. Every frame is written as hex to the communication log file, if there is one.
    /// </summary>
    internal class NetworkDeviceDriverTcp : DentalScannerDeviceDriver
    {
        private const int HeaderLength = 8;

        private readonly string _commLogFile;
        private TcpClient _client;
        private IPAddress _localPcIp;
        private IPEndPoint _scanner;
        private int _connectTimeout;

        public NetworkDeviceDriverTcp(string commLogFile)
        {
            _commLogFile = commLogFile;
            SendTimeout = 15000;
            ReceiveTimeout = 30000;
        }

        /// <summary>Gets or sets the least send timeout in milliseconds.</summary>
        public int SendTimeout { get; set; }

        /// <summary>Gets or sets the least receive timeout in milliseconds.</summary>
        public int ReceiveTimeout { get; set; }

        public override void Connect(IPAddress localPcIp, IPAddress ipAddress, int port, int timeout)
        {
            // Stops the poll timer and closes any earlier client first, so a second Connect leaves
            // neither an old socket nor a second timer running.
            Disconnect();
            lock (SendLock)
            {
                _localPcIp = localPcIp;
                _scanner = new IPEndPoint(ipAddress, port);
                _connectTimeout = timeout;
                // If this throws, StartPolling is never reached and the driver stays unpolled.
                OpenClient();
            }

            // Called outside SendLock: each poll sends an AliveTelegram, which takes SendLock
            // inside the base class.
            StartPolling();
        }

        public override void Disconnect()
        {
            base.Disconnect();
            lock (SendLock)
            {
                CloseClient();
            }
        }

        protected override byte[] Exchange(byte[] request, ushort id, TelegramBase answer, int sendTimeout, int receiveTimeout)
        {
            // _scanner is set only by Connect and never cleared by Disconnect, so after a
            // Disconnect the next telegram simply reopens a client.
            if (_scanner == null)
            {
                throw new InvalidOperationException("The driver is not connected.");
            }

            try
            {
                if (_client == null)
                {
                    OpenClient();
                }

                // A telegram's own timeout can only raise the property value. For example, a
                // receive timeout of 60000 on the telegram gives 60000, while 0 keeps 30000.
                _client.SendTimeout = Math.Max(SendTimeout, sendTimeout);
                _client.ReceiveTimeout = Math.Max(ReceiveTimeout, receiveTimeout);
                var stream = _client.GetStream();

                // The length counts only the payload after the two type bytes. A 10-byte request
                // gives length 8 (bytes 00 00 00 08) and a 16-byte frame.
                var length = request.Length - 2;
                var frame = new byte[] { request[0], request[1], (byte)(id >> 8), (byte)id, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }
                    .Concat(request.Skip(2)).ToArray();
                stream.Write(frame, 0, frame.Length);
                WriteCommLog(">>", frame);

                if (answer == null)
                {
                    // a possible late answer must not be taken for the answer of the next telegram
                    CloseClient();
                    return null;
                }

                var header = Read(stream, HeaderLength);
                // The expected answer object decides the payload size from the header; the
                // header's own length field is not checked here.
                var payload = Read(stream, answer.GetExtraDataLength(header));
                WriteCommLog("<<", header.Concat(payload));

                if (!LockedConnection)
                {
                    CloseClient();
                }

                // The id and length bytes are dropped, leaving the [type][subtype] + payload shape
                // that DeserializeTelegram reads.
                return new[] { header[0], header[1] }.Concat(payload).ToArray();
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                // The stream may have stopped in the middle of a frame, so it is discarded rather
                // than reused.
                CloseClient();
                throw new CommunicationTimeoutException("No answer from the scanner " + _scanner + ": " + ex.Message, ex);
            }
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            var offset = 0;
            // NetworkStream.Read may return fewer bytes than asked, so the loop repeats until
            // count bytes have arrived.
            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    throw new IOException("The scanner closed the connection.");
                }
                offset += read;
            }
            return buffer;
        }

        private void OpenClient()
        {
            // Port 0 binds the chosen local address and lets the system pick the local port.
            var client = _localPcIp != null ? new TcpClient(new IPEndPoint(_localPcIp, 0)) : new TcpClient();
            try
            {
                var result = client.BeginConnect(_scanner.Address, _scanner.Port, null, null);
                // A timeout of zero or less waits without limit.
                if (!result.AsyncWaitHandle.WaitOne(_connectTimeout > 0 ? _connectTimeout : Timeout.Infinite))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
                client.EndConnect(result);
                client.NoDelay = true;
                _client = client;
            }
            catch (SocketException ex)
            {
                client.Close();
                throw new CommunicationTimeoutException("Can't connect to the scanner " + _scanner + ": " + ex.Message, ex);
            }
        }

        private void CloseClient()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        private void WriteCommLog(string direction, System.Collections.Generic.IEnumerable<byte> frame)
        {
            if (_commLogFile == null)
            {
                return;
            }

            try
            {
                // Only IOException is caught, so a failed log write does not break the exchange,
                // while other exceptions still propagate.
                File.AppendAllText(_commLogFile, string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, direction, BitConverter.ToString(frame.ToArray()).Replace("-", " "), Environment.NewLine));
            }
            catch (IOException ex)
            {
                Log.LogException(ex);
            }
        }
    }
}
