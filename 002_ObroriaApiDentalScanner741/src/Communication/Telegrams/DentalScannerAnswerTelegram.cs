/*
 * Base for telegrams the host receives from the scanner, read and written big-endian.
 */
using Obroria.DeviceCommunication;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class DentalScannerAnswerTelegram : DentalScannerTelegramBase
    {
        /// <summary>
        ///  Default constructor
        /// </summary>
        public DentalScannerAnswerTelegram()
            : base(TelegramType.Unknown, 0)
        {

        }

        protected DentalScannerAnswerTelegram(TelegramType type)
            : this(type, 0)
        {
        }

        protected DentalScannerAnswerTelegram(TelegramType type, byte subtype)
            : base(type, subtype)
        {
            
        }

        /// <summary>
        /// Answers cannot be sent asynchronously; the synchronous path hands the telegram to the
        /// driver and returns null, so no reply object follows an answer.
        /// </summary>
        protected override void SendAsyncCore(DeviceDriver driver)
        {
            throw new System.NotSupportedException();
        }

        protected override TelegramBase SendCore(DeviceDriver driver)
        {
            driver.SendTelegram(this);

            return null;
        }

        protected override ByteOrder DefaultByteOrder => ByteOrder.BigEndian;
    }
}
