/*
 * Answers an image upload on the data channel with the UploadImage subtype. After the base header
 * it writes a fixed 0xFF byte, then the inherited Acknowledge value as one byte.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class UploadImageAnswerTelegram : CommandAnswerTelegram
    {
        #region Constructors

        public UploadImageAnswerTelegram()
            : base(TelegramType.DataChannel, (byte)DataChannelSubType.UploadImage)
        { }

        #endregion

        #region Private Methods

        protected override void SerializeCore(System.Collections.Generic.Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, (byte)0xFF);
            this.Enqueue(data, (byte)this.Acknowledge);
        }

        #endregion
    }
}
