/*
 * Defines the Alive status exchange. AliveTelegram is the request and adds no payload of its own;
 * AliveAnswerTelegram holds the scanner's status reply and can both write and read it. After the
 * base header, the reply carries a connected flag, a 32-bit host address slot, a run of 16-bit
 * status fields and one 32-bit scan count. The queue carries no field tags, so SerializeCore and
 * DeserializeCore must list the fields in the same order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Net;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    #region Classes

    class AliveAnswerTelegram : DentalScannerAnswerTelegram
    {
        #region Constructors

        public AliveAnswerTelegram()
            : base(TelegramType.Alive)
        { }

        #endregion

        #region Private Methods

        /// <summary>
        /// Stored as the enum cast from a 16-bit value. An enum cast does not check its input, so
        /// numbers outside the named members are kept as they are.
        /// </summary>
        internal ScannerInternalState ScannerState { get; set; }
        public int ImagingPlateType { get; set; }
        public Size ImagingPlateSize { get; set; }
        public int ErrorSource { get; set; }
        public int ErrorReason { get; set; }
        public int Hv { get; set; }
        public bool HostConnected { get; set; }
        public IPAddress HostIp { get; set; }
        public ushort Resolution { get; set; }
        public int ScanCount { get; set; }
        public ushort KeyState { get; set; }
        public int ImagingPlateActualSize { get; set; }
        public int LaserPower { get; set; }
        public int ProcessPercent { get; set; }
        public int ImageAvail { get; set; }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);


            // The flag goes out as a 16-bit 1 or 0, matching the 16-bit read in DeserializeCore.
            this.Enqueue(data, this.HostConnected? (ushort)  1: (ushort)0);
            if (HostConnected)
            {
                this.Enqueue(data, this.HostIp);
            }
            else
            {
                // With no host, the literal 0 fills the address slot so that later fields keep
                // their offsets. DeserializeCore reads this slot as a 32-bit value and drops it.
                this.Enqueue(data, 0);
            }

            // Int properties are cut to 16 bits here, so 70000 is sent as 4464. Only ScanCount
            // travels as a full 32-bit value.
            this.Enqueue(data, (ushort)this.ErrorSource);
            this.Enqueue(data, (ushort)this.ErrorReason);
            this.Enqueue(data, (ushort)this.ScannerState);
            this.Enqueue(data, this.KeyState);
            this.Enqueue(data, (ushort)this.ImagingPlateActualSize);
            this.Enqueue(data, (ushort)this.ImagingPlateType);
            this.Enqueue(data, (ushort)this.ImagingPlateSize.Width);
            this.Enqueue(data, (ushort)this.ImagingPlateSize.Height);
            this.Enqueue(data, (ushort)this.Hv);
            this.Enqueue(data, (ushort)this.LaserPower);
            this.Enqueue(data, this.Resolution);
            this.Enqueue(data, this.ScanCount);
            this.Enqueue(data, (ushort)this.ProcessPercent);

            this.Enqueue(data, (ushort) this.ImageAvail);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            // Any nonzero value counts as connected.
            this.HostConnected = this.DequeueInt16(data)!=0;
            if (HostConnected)
            {
                this.HostIp = this.DequeueIPAddress(data);
                
            }
            else
            {
                this.HostIp = null;
                this.DequeueInt32(data);
            }

            this.ErrorSource = this.DequeueUInt16(data);
            this.ErrorReason = this.DequeueUInt16(data);
            this.ScannerState = (ScannerInternalState) this.DequeueUInt16(data);
            this.KeyState = this.DequeueUInt16(data);
            this.ImagingPlateActualSize = this.DequeueUInt16(data);
            this.ImagingPlateType = this.DequeueUInt16(data);
            // C# evaluates arguments left to right, so the first 16-bit value is the width and the
            // second the height, as in the write order.
            this.ImagingPlateSize = new Size(this.DequeueUInt16(data), this.DequeueUInt16(data));
            this.Hv = this.DequeueUInt16(data);
            this.LaserPower = this.DequeueUInt16(data);
            this.Resolution = this.DequeueUInt16(data);
            this.ScanCount = this.DequeueInt32(data);
            this.ProcessPercent = this.DequeueUInt16(data);
            this.ImageAvail = this.DequeueUInt16(data);
        }

        #endregion
    }

    class AliveTelegram : DentalScannerSendTelegram<AliveAnswerTelegram>
    {
        #region Constructors

        public AliveTelegram()
            : base(TelegramType.Alive, (byte)AliveSubType.None)
        { }

        #endregion
    }
    #endregion

}
