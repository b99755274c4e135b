/*
 * Requests the resolution settings with the GetResolution command and no payload.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetResolutionTelegram : CommandTelegram<GetResolutionAnswerTelegram>
    {
        public GetResolutionTelegram()
            : base(DentalScannerCommand.GetResolution)
        {
        }
    }
}
