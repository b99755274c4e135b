/*
 * Asks for the button sensitivity by sending GetSettings with no subcommand byte, followed by the
 * GetButtonSensitivity subtype as a 16-bit value.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class GetButtonSensitivityTelegram : CommandTelegram<GetButtonSensitivityAnswerTelegram>
    {
        public GetButtonSensitivityTelegram() : base(DentalScannerCommand.GetSettings)
        {

        }

        protected override void SerializeCore(System.Collections.Generic.Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, (ushort) TelegramSubtype.GetButtonSensitivity);
        }        
    }


}
