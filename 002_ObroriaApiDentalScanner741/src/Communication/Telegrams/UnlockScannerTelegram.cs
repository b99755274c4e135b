namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    /// <summary>
    /// NetworkTelegram for communication with the scanner (used for service only, see also: AbortBindingCommand)
    /// </summary>
    internal class UnlockScannerTelegram : DentalScannerSendTelegram<AliveAnswerTelegram>
    {
        /// <summary>
        /// The unlock command sends the AbortBindingHost subtype, and the scanner answers with an
        /// alive answer.
        /// </summary>
        public UnlockScannerTelegram()
            : base(TelegramType.CmdTelegram, (byte)DentalScannerCommand.AbortBindingHost)
        {
        }
    }
}
