/*
 * Sends one request to a scanner over a new TCP connection, reads back the reply, and writes a
 * decoded summary to the "TcpApi" logging session. TcpApi builds a ScannerRequest for each call
 * and gives it the scanner endpoint and the next message id. It routes the request's two events to
 * the session, then runs DoWork either inline or, for type 1 subtype 0, on a new thread. DoWork
 * frames the request as an 8-byte header plus payload, reads the 8-byte reply header, then reads
 * the payload that header announces into MessageData. A failure leaves MessageData empty, which
 * the synchronous caller sees as false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obroria.Api.DentalScanner741.Communication.Telegrams;
using static Gurock.SmartInspect.SiAuto;

namespace Obroria.Api.DentalScanner741.Communication
{
    /// <summary>
    /// Holds one request/response exchange: the request fields are set at construction, and after
    /// DoWork the whole reply (header and payload) is in MessageData.
    /// </summary>
    public class ScannerRequest
    {
        /// <summary>
        /// Size of the frame header in both directions: type, subtype, two message id bytes and a
        /// four-byte payload length.
        /// </summary>
        private const int HeaderLength = 8;

        /// <summary>
        /// Raised with the decoded summary after a reply has been read and, for type 5 subtypes 4
        /// and 6, after its checksum has passed.
        /// </summary>
        public event Action<ScannerRequest, string> MessageEvent;

        /// <summary>
        /// Raised with hex dumps: the outgoing frame, and the received frame for types 3 and 7.
        /// </summary>
        public event Action<ScannerRequest, string> LogEvent;

        /// <summary>
        /// Request payload; DoWork replaces null with an empty list, which gives a zero length
        /// field.
        /// </summary>
        public List<byte> Data { get; set; }

        /// <summary>
        /// Reply header followed by the payload bytes read; it is empty before the reply is stored
        /// and after any failure.
        /// </summary>
        public byte[] MessageData { get; set; }

        public IPEndPoint Scanner { get; set; }

        public byte Type { get; set; }

        public byte Subtype { get; set; }

        public ushort MessageId { get; set; }

        public ScannerRequest(IPEndPoint scanner, byte type, byte subtype, ushort messageId, List<byte> data)
        {
            Scanner = scanner;
            Type = type;
            Subtype = subtype;
            Data = data;
            MessageId = messageId;
        }

        /// <summary>
        /// Runs the whole exchange synchronously: connect, write the frame, read the header, read
        /// the announced payload, then decode for the log. Exceptions are caught at the end, so
        /// callers learn of a failure only through an empty MessageData.
        /// </summary>
        public void DoWork()
        {
            // The start time includes connecting, so Duration and Speed cover the whole exchange.
            var startTicks = DateTime.Now.Ticks;
            if (Data == null) Data = new List<byte>();
            try
            {
                // Cleared first so that a failure before the reply is stored still leaves an empty
                // array.
                MessageData = new byte[0];
                var receivedData = new List<byte>(HeaderLength);
                var dTelegram = new List<byte>(HeaderLength);

                // The 300000 ms (five minute) timeouts apply to each blocking read or write, not
                // to the exchange as a whole.
                using (var client = new TcpClient { ReceiveTimeout = 300000, SendTimeout = 300000 })
                {
                    client.Connect(Scanner.Address, Scanner.Port);
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = client.ReceiveTimeout;
                        stream.WriteTimeout = client.SendTimeout;

                        if (stream.CanWrite && stream.CanRead)
                        {
                            // Send request
                            dTelegram.AddRange(new[] {Type, Subtype, Utilities.HigherByte(MessageId), Utilities.LowerByte(MessageId), (byte)(Data.Count >> 24), (byte)(Data.Count >> 16), (byte)(Data.Count >> 8), (byte)(Data.Count)});
                            // The header just built holds type, subtype, the two MessageId bytes
                            // from Utilities, then the payload length most significant byte first;
                            // for example, 3 payload bytes give 00 00 00 03. The payload follows
                            // directly.
                            dTelegram.AddRange(Data);

                            // TcpApi subscribes to LogEvent before it calls DoWork; the hex dump
                            // shows spaces in place of BitConverter's dashes, e.g. "01 02 00 05".
                            LogEvent(this, ">> " + BitConverter.ToString(dTelegram.ToArray()).Replace("-", " ") + "\r\n");

                            stream.Write(dTelegram.ToArray(), 0, dTelegram.Count);
                            stream.Flush();

                            // Receive answer
                            var header = new byte[HeaderLength];
                            var headerRead = 0;
                            // One Read may return fewer bytes than asked for, so the header is
                            // read in a loop until all 8 bytes arrive; a zero return means the
                            // peer closed and aborts the exchange.
                            while (headerRead < HeaderLength)
                            {
                                var n = stream.Read(header, headerRead, HeaderLength - headerRead);
                                if (n == 0) throw new IOException("Connection closed");
                                headerRead += n;
                            }
                            // The payload length comes from header offset 4 through the ToUInt32
                            // extension. The header stays at the front of receivedData, so
                            // MessageData offsets match the wire frame.
                            var length = (int) header.ToUInt32(4);
                            receivedData.AddRange(header);


                            var totalBytesRead = 0;
                            try
                            {
                                // Reads in 2048-byte chunks until at least length payload bytes
                                // are in. If the peer closes earlier, the loop ends without an
                                // error and MessageData is shorter.
                                while (totalBytesRead < length)
                                {
                                    var buffer = new byte[2048];

                                    var bytesRead = stream.Read(buffer, 0, buffer.Length);
                                    if (bytesRead == 0) break;
                                    receivedData.AddRange(buffer.Take(bytesRead));
                                    totalBytesRead += bytesRead;
                                }
                            }
                            catch (IOException ex)
                            {
                                // Read errors are logged and rethrown, so the outer catch empties
                                // MessageData; socket error code 10060 also logs the message
                                // "Timeout error!".
                                if (ex.InnerException.GetType() == typeof(SocketException))
                                {
                                    var sockEx = (SocketException)ex.InnerException;
                                    if (sockEx.ErrorCode == 10060)
                                    {
                                        Si.GetSession("TcpApi").LogMessage(sockEx.ErrorCode + ": Timeout error!");
                                    }
                                }
                                Si.GetSession("TcpApi").LogException(ex);
                                throw;
                            }
                        }
                    }

                    // Measured before the log text is built, so decoding is not counted in
                    // Duration.
                    var duration = new TimeSpan(DateTime.Now.Ticks - startTicks);

                    MessageData = receivedData.ToArray();

                    var logOutput = "";

                    logOutput += $"     Duration: {duration.TotalMilliseconds:F2}\r\n";
                    // Size adds the reply payload length, the reply header and the whole request
                    // frame; for example, a 20-byte request frame and a 40-byte reply payload give
                    // 40 + 8 + 20 = 68.
                    logOutput += $"         Size: {MessageData.ToUInt32(4) + HeaderLength + dTelegram.Count()}\r\n";
                    // Speed divides that byte count by the elapsed seconds; 68 bytes in 0.5 s
                    // gives 136.00 b/s.
                    logOutput += $"        Speed: {(MessageData.ToUInt32(4) + HeaderLength + dTelegram.Count()) / duration.TotalSeconds:F2} b/s\r\n";
                    logOutput += "\r\n";
                    // Header fields are read at offsets 0, 1, 2 and 4; the header loop above
                    // guarantees these 8 bytes are present.
                    logOutput += $"         Type: {MessageData[0]}\r\n";
                    logOutput += $"      SubType: {MessageData[1]}\r\n";
                    logOutput += $"           ID: {MessageData.ToUInt16(2)}\r\n";
                    logOutput += $"       Length: {MessageData.ToUInt32(4)}\r\n";
                    logOutput += "\r\n";

                    // The decoding branch is chosen by this request's Type and Subtype, not by the
                    // type bytes in the reply.
                    switch (Type)
                    {
                        case 1:
                            switch (Subtype)
                            {
                                case 0:
                                case 251:
                                case 252:
                                case 253:
                                case 254:
                                    logOutput += "SUBTYPE_GET_ALIVE_STATE\r\n";

                                    // Payload fields are printed only when the reply is longer
                                    // than the bare header; offsets count from the start of the
                                    // frame, so 8 is the first payload byte.
                                    if (MessageData.Length > 8)
                                    {
                                        logOutput += $" host binding: {MessageData.ToUInt16(8)}\r\n";
                                        logOutput += $"      host IP: {MessageData.ToUInt8(10)}.{MessageData.ToUInt8(11)}.{MessageData.ToUInt8(12)}.{MessageData.ToUInt8(13)}\r\n";

                                        logOutput += $"  ErrorSource: {MessageData.ToUInt16(14)}\r\n";
                                        logOutput += $"  ErrorReason: {MessageData.ToUInt16(16)}\r\n";
                                        logOutput += $"      IPstate: {MessageData.ToUInt16(18)}\r\n";
                                        logOutput += $"     KEY_Code: {MessageData.ToUInt16(20)}\r\n";

                                        logOutput += $"      ActSize: {MessageData.ToUInt16(22)}\r\n";
                                        logOutput += $"      ActType: {MessageData.ToUInt16(24)}\r\n";
                                        logOutput += $"         LenX: {MessageData.ToUInt16(26)}\r\n";
                                        logOutput += $"         LenY: {MessageData.ToUInt16(28)}\r\n";

                                        logOutput += $" last HV-GAIN: {MessageData.ToUInt16(30)}\r\n";
                                        logOutput += $"   LaserPower: {MessageData.ToUInt16(32)}\r\n";
                                        logOutput += $"XY_Resolution: {MessageData.ToUInt16(34)}\r\n";

                                        logOutput += $"  ScanCounter: {MessageData.ToUInt32(36)}\r\n";
                                        logOutput += $"  ProgressPCT: {MessageData.ToUInt16(40)}\r\n";
                                    }
                                    break;

                                case 1:
                                    logOutput += "SUBTYPE_GET_SCANNER_INFO\r\n";

                                    if (MessageData.Length > 8)
                                    {
                                        logOutput += $"        SerNo: {MessageData.ToUInt16(8)}\r\n";
                                        logOutput += $"   Instr.Type: {MessageData.ToUInt16(10)}\r\n";
                                        logOutput += $"     VendorID: {MessageData.ToUInt16(12)}\r\n";
                                        logOutput += $"    RestrCode: {MessageData.ToUInt16(14)}\r\n";
                                        logOutput += $"  ScanCounter: {MessageData.ToUInt32(16)}\r\n";

                                        logOutput += $"      FW-Main: {MessageData.ToUInt8(20)}.{MessageData.ToUInt8(21)}.{MessageData.ToUInt8(22)} b{MessageData.ToUInt8(23)}\r\n";
                                        logOutput += $"      FW-FPGA: {MessageData.ToUInt8(24)}.{MessageData.ToUInt8(25)}.{MessageData.ToUInt8(26)} b{MessageData.ToUInt8(27)}\r\n";
                                        logOutput += $"      HW-Code: {MessageData.ToUInt16(28)}\r\n";

                                        // The scanner name is every byte from offset 30 to the
                                        // end, read as UTF-16 little-endian (Encoding.Unicode).
                                        logOutput += $"  ScannerName: {Encoding.Unicode.GetString(MessageData.Skip(30).ToArray())}\r\n";
                                    }
                                    break;

                                case 2:
                                    logOutput += "SUBTYPE_GET_HOST_NAME\r\n";
                                    // The host name is the whole payload from offset 8, read as
                                    // UTF-16 little-endian.
                                    logOutput += $"     HostName: {Encoding.Unicode.GetString(MessageData.Skip(8).ToArray())}\r\n";
                                    break;

                                default:
                                    logOutput += "Decoding not supported";
                                    break;
                            }
                            break;

                        case 3:
                            // Type 3 replies are not decoded; instead, the received frame goes to
                            // LogEvent as a hex dump together with its length.
                            LogEvent(this, $"<< RXlen: {MessageData.Length}\r\n<< {BitConverter.ToString(MessageData.ToArray()).Replace("-", " ")}\r\n");
                            logOutput += "Decoding not supported";
                            break;

                        case 7:
                            LogEvent(this, $"<< RXlen: {MessageData.Length}\r\n<< {BitConverter.ToString(MessageData.ToArray()).Replace("-", " ")}\r\n");
                            logOutput += "Decoding not supported";
                            break;

                        case 5:
                            switch (Subtype)
                            {
                                case 1:
                                case 2:
                                case 3:
                                case 5:
                                    // These subtypes add nothing to the summary beyond the header
                                    // fields.
                                    break;

                                case 4:
                                case 6:
                                    // Skips the 8-byte header plus 0x1400*2 = 10240 bytes, 10248
                                    // in total; the rest is read as 16-bit values followed by a
                                    // 16-bit checksum.
                                    var subarray = MessageData.Skip(0x1400*2+8).ToArray();
                                    // The last two bytes of subarray are left out of val because
                                    // the checksum is read from them separately.
                                    var val = new ushort[(subarray.Length - 2) / 2];
                                    for (var i = 0; i < val.Length; i++)
                                    {
                                        // Values are read low byte first; for example, a remainder
                                        // of 01 00 02 00 03 00 gives val = [1, 2].
                                        val[i] = (ushort)(subarray[i * 2] + (subarray[(i * 2) + 1] << 8));
                                    }

                                    logOutput += $"Data: {String.Join(",",val)}";

                                    // The sum of all values wraps modulo 65536 through the ushort
                                    // casts; for [1, 2] it is 3, which matches the trailing 03 00
                                    // read low byte first, so no exception is thrown.
                                    var checksum = val.Aggregate((ushort)0, (current, i) => (ushort)(current + i));
                                    var sourceChecksum = (ushort)(MessageData[MessageData.Length - 2] + (MessageData[MessageData.Length - 1] << 8));

                                    var differece = checksum - sourceChecksum;

                                    if (differece != 0)
                                    {
                                        // DoWork's own catch takes this exception, so a checksum
                                        // mismatch ends with an empty MessageData and no
                                        // MessageEvent.
                                        throw new IOException("Wrong Checksum");
                                    }
                                    break;

                                default:
                                    logOutput += "Decoding not supported";
                                    break;
                            }
                            break;
                    }

                    MessageEvent(this, logOutput);                    
                }
            }
            catch (Exception ex)
            {
                // Every failure lands here, whether in connecting, reading, decoding or the
                // checksum check. It is logged and not rethrown, and the empty MessageData is the
                // only signal the caller gets.
                MessageData = new byte[0];
                Si.GetSession("TcpApi").LogException(ex);
            }
        }
    }

    /// <summary>
    /// Numbers requests and runs them against Scanner; after a synchronous call, MessageData holds
    /// the reply frame.
    /// </summary>
    public class TcpApi
    {
        /// <summary>
        /// Id for the next request; it is incremented on every call and wraps from 65535 to 0 in
        /// the default unchecked context.
        /// </summary>
        private ushort messageId;

        public IPEndPoint Scanner { get; set; }

        /// <summary>
        /// Reply of the last synchronous request; the threaded type 1 subtype 0 path leaves it
        /// unchanged.
        /// </summary>
        public byte[] MessageData { get; set; }

        /// <summary>
        /// Registers the "TcpApi" logging session; ScannerRequest and LogMessageEvent later look it
        /// up by that name.
        /// </summary>
        public TcpApi()
        {
            var session = Si.AddSession("TcpApi", true);
            session.Color = Color.Tomato;
            session.LogMessage("TcpApi");
        }

        /// <summary>
        /// Chains to the default constructor, so the logging session exists whichever constructor
        /// is used.
        /// </summary>
        public TcpApi(IPEndPoint scanner) : this()
        {
            Scanner = scanner;
        }

        public bool SendReceiveTelegramm(byte type, byte subtype)
        {
            return SendReceiveTelegramm(type, subtype, new List<byte>());
        }

        public bool SendReceiveTelegramm(byte type, byte subtype, List<byte> data)
        {
            // The post-increment hands out the current value, so the first request goes out with
            // id 0.
            var request = new ScannerRequest(Scanner, type, subtype, messageId++, data);
            request.MessageEvent += (sender, message) => { LogMessageEvent(String.Format("MessageEvent: {0}", message)); };
            request.LogEvent += (sender, message) => { LogMessageEvent(String.Format("LogEvent: {0}", message)); };
            // Type 1 subtype 0 runs on its own thread, and the method returns true at once without
            // waiting; that reply is only logged and never reaches MessageData.
            if (type == 1 && subtype == 0)
            {
                var tr = new Thread(request.DoWork);
                tr.Start();
            }
            else
            {
                // Other requests block until DoWork finishes; the result is true only when a reply
                // was stored, since DoWork empties MessageData on any failure.
                request.DoWork();
                MessageData = request.MessageData;
                return MessageData.Length > 0;
            }

            return true;
        }

        /// <summary>
        /// Both request events are routed here, each prefixed with the name of its event.
        /// </summary>
        private void LogMessageEvent(string message)
        {
            Si.GetSession("TcpApi").LogMessage(message);
        }
    }

    /// <summary>
    /// Groups a TcpClient with a scanner telegram and its header bytes.
    /// </summary>
    internal class TelegramConnectionState
    {
        public TcpClient Client { get; set; }

        public DentalScannerTelegramBase Telegram { get; set; }

        public byte[] Header { get; set; }
    }
}
