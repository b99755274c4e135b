namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    /// <summary>
    /// Has no payload; only the command code is sent.
    /// </summary>
    internal class WriteParamPageToEepromTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        public WriteParamPageToEepromTelegram()
            : base(DentalScannerCommand.WriteParamPageToEeprom)
        {
        }
    }
}
