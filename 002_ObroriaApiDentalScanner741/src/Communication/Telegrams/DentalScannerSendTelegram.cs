/*
 * Typed base for requests. Each instance creates a new T as its answer at construction, and Answer
 * and Send return that answer cast to T, so callers get the concrete answer type directly.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal abstract class DentalScannerSendTelegram<T> : DentalScannerTelegram
        where T : DentalScannerAnswerTelegram, new()
    {
        protected DentalScannerSendTelegram()
            : this(TelegramType.Unknown, 0)
        {
        }

        protected DentalScannerSendTelegram(TelegramType type)
            : this(type, 0)
        {
        }

        protected DentalScannerSendTelegram(TelegramType type, byte subtype)
            : base(type, subtype, new T())
        {
        }

        public new T Answer => (T)base.Answer;

        public new T Send(Obroria.DeviceCommunication.DeviceBase device)
        {
            return (T)base.Send(device);
        } 
    }
}
