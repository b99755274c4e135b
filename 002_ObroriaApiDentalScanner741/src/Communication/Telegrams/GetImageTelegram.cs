/*
 * Fetches a scanned image over the image channel: GetImageTelegram sends the GetImage request and
 * GetImageAnswerTelegram holds the reply. After the base header the reply carries a 16-bit width
 * and height, then resolution, plate size and plate type bytes and a valid flag. These are
 * followed by a fixed block of patient data and then width times height 16-bit pixels. Serialize
 * and deserialize walk these fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class GetImageAnswerTelegram : CommandAnswerTelegram
    {
        #region Fields
        /// <summary>
        /// Patient data always takes exactly 10 * 1024 = 10240 bytes on the wire, whatever its
        /// content.
        /// </summary>
        private const int PatientDataLength = 10 * 1024;

        private ushort[] _data = new ushort[0];
        private byte[] _patientData = new byte[PatientDataLength];

        #endregion

        #region Constructors

        public GetImageAnswerTelegram()
            : base(TelegramType.ImageChannel, (byte)DataChannelSubType.GetImage)
        { }

        #endregion

        #region Properties

        public ushort[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public Size Size { get; set; }

        public byte Resolution { get; set; }

        private ImagePlateSize _imagePlateSize;

        public ImagePlateSize ImagePlateSize
        {
            get { return _imagePlateSize; }
            set { _imagePlateSize = value; }
        }

        public byte IpType { get; set; }
        public bool Valid { get; set; }
        public byte[] PatientData
        {
            get { return _patientData; }
            set
            {
                // Longer arrays throw. Shorter ones are copied into a fresh zero-filled buffer of
                // 10240 bytes, so a 100-byte input leaves bytes 100 to 10239 as zero.
                if (value.Length > PatientDataLength)
                {
                    throw new ArgumentOutOfRangeException("value", "Length must be " + PatientDataLength);
                }
                _patientData = new byte[PatientDataLength];
                Array.Copy(value, _patientData, value.Length);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Overrides the base default, so every read and write here without an explicit order is
        /// big-endian.
        /// </summary>
        protected override ByteOrder DefaultByteOrder
        {
            get { return ByteOrder.BigEndian; }
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            this.Size = new Size(this.DequeueUInt16(data), this.DequeueUInt16(data));
            this.Resolution = this.DequeueByte(data);
            this.ImagePlateSize = (ImagePlateSize)this.DequeueByte(data);
            this.IpType = this.DequeueByte(data);
            this.Valid = this.DequeueBool(data);

            // Bytes go straight into the existing buffer through the getter, bypassing the
            // setter's copy.
            for (int i = 0; i < PatientDataLength; i++)
            {
                this.PatientData[i] = this.DequeueByte(data);
            }

            // The pixel count comes from the header just read: a 100 by 200 image yields 20000
            // values, or 40000 bytes.
            this.Data = new ushort[this.Size.Width * this.Size.Height];

            for (int i = 0; i < this.Data.Length; i++)
            {
                this.Data[i] = this.DequeueUInt16(data);
            }
        }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);

            this.Enqueue(data, (ushort)this.Size.Width);
            this.Enqueue(data, (ushort)this.Size.Height);
            this.Enqueue(data, this.Resolution);
            this.Enqueue(data, (byte)this.ImagePlateSize);
            this.Enqueue(data, this.IpType);
            this.Enqueue(data, this.Valid);

            foreach (var patientByte in this.PatientData)
            {
                this.Enqueue(data, patientByte);
            }

            foreach (var imageData in this.Data)
            {
                this.Enqueue(data, imageData);
            }
        }

        #endregion
    }
    class GetImageTelegram : DentalScannerSendTelegram<GetImageAnswerTelegram>
    {
        #region Constructors

        public GetImageTelegram()
            : base(TelegramType.ImageChannel, (byte)DataChannelSubType.GetImage)
        { }

        #endregion
    }
}
