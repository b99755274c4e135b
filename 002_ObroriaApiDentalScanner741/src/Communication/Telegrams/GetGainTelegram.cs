/*
 * Requests the gain with the GetGain command and adds no payload.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetGainTelegram : CommandTelegram<GetGainAnswerTelegram>
    {
        public GetGainTelegram() : base(DentalScannerCommand.GetGain)
        {
        }
    }
}
