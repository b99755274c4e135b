/*
 * Writes a block of user data at a given position: the constructor fixes the block length and
 * copies the data into a zero-padded array of that length, and SerializeCore sends the block
 * position low byte first, the length byte and exactly Length data bytes after the base fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obroria.Api.DentalScanner741.Communication.Telegrams;

namespace Obroria.Api.DentalScanner741.Communication
{
    /// <summary>
    /// Writes a block of data to the user area of the scanner
    /// </summary>
    internal class WriteUserAreaTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        #region Member variables

        private byte length;

        private ushort blockPosition;

        private byte[] userData;

        #endregion Member variables

        #region Public properties

        public byte Length
        {
            get
            {
                return this.length;
            }
            set
            {
                this.length = value;
            }
        }

        public ushort BlockPosition
        {
            get
            {
                return this.blockPosition;
            }
            set
            {
                this.blockPosition = value;
            }
        }

        public byte[] UserData
        {
            get
            {
                return this.userData;
            }
            set
            {
                // A null array fails here when its Length is read.
                if (value.Length > Length)
                {
                    throw new ArgumentOutOfRangeException("Maximum length is limited to " + Length + " bytes");
                }
                // A fresh array of exactly Length bytes is allocated and the input copied to its
                // start, so 5 bytes with Length 8 leave 3 zero bytes; the caller's array is not
                // kept.
                this.userData = new byte[this.Length];
                Array.Copy(value, this.userData, value.Length);
            }
        }

        #endregion Public properties

        #region Constructors

        public WriteUserAreaTelegram(byte[] userData, UInt16 blockPosition, TelegramLength length)
        : base(DentalScannerCommand.WriteUserArea)
        {
            // Length must be set before UserData, because the UserData setter checks against it
            // and sizes its array from it.
            this.Length = (byte)length;
            this.UserData = userData;
            this.BlockPosition = blockPosition;
        }

        #endregion Constructors

        #region Overriden Methods

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);

            this.Enqueue(data, this.BlockPosition, ByteOrder.LeastFirst);
            this.Enqueue(data, this.Length);
            // UserData always has Length elements after the setter, so this sends exactly Length
            // bytes.
            for (int i = 0; i < UserData.Count(); i++)
            {
                this.Enqueue(data, this.UserData[i]);
            }
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            // The block position (low byte first) and the length byte are read back in the order
            // they were written. The remainder must not be longer than Length, or the UserData setter throws.
            this.BlockPosition = this.DequeueUInt16(data, ByteOrder.LeastFirst);
            this.Length = this.DequeueByte(data);
            // Fewer remaining bytes than Length are padded with zeros.
            this.UserData = data.ToArray();
        }

        #endregion Overriden Methods
    }
}
