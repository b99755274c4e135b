/*
 * Image-type telegram with subtype 0x01 and no body beyond the base's type and subtype bytes; its
 * reply is decoded as a CommandAnswerTelegram.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class ClearPatientDataTelegram : DentalScannerSendTelegram<CommandAnswerTelegram>
    {
        public ClearPatientDataTelegram()
            : base(TelegramType.Image, 0x01)
        {

        }

        protected override void SerializeCore(Queue<byte> inputData)
        {
            base.SerializeCore(inputData);
        }

        protected override void DeserializeCore(Queue<byte> inputData)
        {
            base.DeserializeCore(inputData);
        }
    }
}
