/*
 * Requests the display backlight brightness: it sends GetSettings with no subcommand byte, then
 * the GetDisplayBrightness subtype as 16 bits, and the reply is parsed by
 * GetDisplayBacklightBrightnessAnswerTelegram.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class GetDisplayBacklightBrightnessTelegram : CommandTelegram<GetDisplayBacklightBrightnessAnswerTelegram>
    {
        public GetDisplayBacklightBrightnessTelegram() : base(DentalScannerCommand.GetSettings)
        {

        }

        protected override void SerializeCore(System.Collections.Generic.Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, (ushort)TelegramSubtype.GetDisplayBrightness);
        }
    }
}
