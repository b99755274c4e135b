/*
 * Requests a block of the user area. After the ReadUserArea command byte it sends the block
 * position as a little-endian 16-bit value and the length as one byte.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class ReadUserAreaTelegram : CommandTelegram<ReadUserAreaAnswerTelegram>
    {
        #region Fields

        private byte[] userData;
        #endregion

        #region Constructors

        public ReadUserAreaTelegram(ushort blockPosition, TelegramLength length)
            : base(DentalScannerCommand.ReadUserArea)
        {
            this.BlockPosition = blockPosition;
            // The length comes from a TelegramLength value cast to byte, which keeps only its low
            // eight bits.
            this.Length = (byte)length;
        }

        #endregion

        #region Properties

        public byte Length { get; set; }
        public ushort BlockPosition { get; set; }
        #endregion

        #region Override

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, BlockPosition, ByteOrder.LittleEndian);
            this.Enqueue(data, Length);
           
        }        
        #endregion
    }
}
