/*
 * Requests the error state with the GetState command and no subcommand or payload.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetErrorStateTelegram : CommandTelegram<GetErrorStateAnswerTelegram>
    {
        #region Constructor

        public GetErrorStateTelegram() : base (DentalScannerCommand.GetState)
        {}

        #endregion
    }
}
