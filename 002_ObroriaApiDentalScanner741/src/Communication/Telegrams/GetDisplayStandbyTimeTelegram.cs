/*
 * Requests the display standby time by sending GetSettings with no subcommand byte, followed by
 * the GetDisplayStandbyTime subtype as a 16-bit value.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetDisplayStandbyTimeTelegram : CommandTelegram<GetDisplayStandbyTimeAnswerTelegram>
    {
        public GetDisplayStandbyTimeTelegram() : base(DentalScannerCommand.GetSettings)
        {

        }

        protected override void SerializeCore(System.Collections.Generic.Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, (ushort) TelegramSubtype.GetDisplayStandbyTime);
        }
    }
}
