/*
 * Command telegram for ReadParamPageFromEeprom with no fields beyond its command.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class ReadParamPageFromEepromTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        public ReadParamPageFromEepromTelegram()
            : base(DentalScannerCommand.ReadParamPageFromEeprom)
        { }
    }
}
