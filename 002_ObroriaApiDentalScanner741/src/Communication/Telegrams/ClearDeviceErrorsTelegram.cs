/*
 * Command telegram that asks the scanner to clear its device errors. After the type and subtype
 * bytes it writes the ClearDeviceErrors command byte, and its reply is read as a
 * CommandAnswerTelegram.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class ClearDeviceErrorsTelegram : DentalScannerSendTelegram<CommandAnswerTelegram>
    {
        public ClearDeviceErrorsTelegram()
            : base(TelegramType.Command)
        {
            
        }

        protected override void SerializeCore(Queue<byte> inputData)
        {
            base.SerializeCore(inputData);

            Enqueue(inputData, (byte)DentalScannerCommand.ClearDeviceErrors);
        }

        protected override void DeserializeCore(Queue<byte> inputData)
        {
            base.DeserializeCore(inputData);
        }
    }
}
