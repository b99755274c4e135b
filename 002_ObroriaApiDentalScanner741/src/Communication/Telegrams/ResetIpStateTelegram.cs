/*
 * Sends the ErrorInit command with no subcommand or payload; its answer type adds nothing to the
 * base command answer.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class ResetIpStateTelegramNoAnswerTelegram : CommandAnswerTelegram
    {
        public ResetIpStateTelegramNoAnswerTelegram():base(DentalScannerCommand.ErrorInit)
        { }
    }

    class ResetIPStateTelegram : CommandTelegram<ResetIpStateTelegramNoAnswerTelegram>
    {
        public ResetIPStateTelegram():base(DentalScannerCommand.ErrorInit)
        {
          
        }
    }
}
