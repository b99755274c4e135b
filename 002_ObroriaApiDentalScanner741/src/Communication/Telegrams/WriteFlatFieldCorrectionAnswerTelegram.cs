/*
 * Sends a flat-field correction record to the scanner on the image channel with the
 * WriteFlatfieldCorrection subtype and expects a plain command answer back. The constructor stores
 * the values as given. SerializeCore writes them little-endian in this order: serial number,
 * minimum and maximum range, buffer size and version, followed by the raw correction bytes.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class WriteFlatFieldCorrectionAnswerTelegram : DentalScannerSendTelegram<CommandAnswerTelegram>
    {
        #region Properties

        private ushort SerialNumber { get; set; }
        public double MinRange { get; set; }
        public double MaxRange { get; set; }
        /// <summary>
        /// Sent as the caller gives it; nothing ties it to the length of CorrectionBufferBytes.
        /// </summary>
        public ushort BufferSize { get; set; }
        public ushort FlatfieldCorrVersion { get; set; }
        public byte[] CorrectionBufferBytes{ get; set; }

        #endregion

        public WriteFlatFieldCorrectionAnswerTelegram(ushort serial, double min, double max, ushort bufferSize, ushort flatFieldCorrVersion, byte[] correctionBytes)
            : base(TelegramType.ImageChannel, (byte) FlatfieldCorrectionSubCommand.WriteFlatfieldCorrection)
        {
            this.SerialNumber = serial;
            this.MinRange = min;
            this.MaxRange = max;
            this.BufferSize = bufferSize;
            this.FlatfieldCorrVersion = flatFieldCorrVersion;
            this.CorrectionBufferBytes = correctionBytes;
        }

        protected override void SerializeCore(Queue<byte> dataBytes)
        {
            base.SerializeCore(dataBytes);
            this.Enqueue(dataBytes, this.SerialNumber, ByteOrder.LittleEndian);
            this.Enqueue(dataBytes, this.MinRange, ByteOrder.LittleEndian);
            this.Enqueue(dataBytes, this.MaxRange, ByteOrder.LittleEndian);
            this.Enqueue(dataBytes, this.BufferSize, ByteOrder.LittleEndian);
            this.Enqueue(dataBytes, this.FlatfieldCorrVersion, ByteOrder.LittleEndian);
            // Each correction byte is appended one at a time after the header fields, so the
            // record ends with the buffer.
            foreach (var corByte in this.CorrectionBufferBytes)
            {
                this.Enqueue(dataBytes, corByte);
            }
        }
    }
}
