/*
 * Requests patient data with a Patient-type telegram of subtype 2.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class ReadPatientDataTelegram:DentalScannerSendTelegram<ReadPatientDataAnswerTelegram>
	{
		public ReadPatientDataTelegram() : base(TelegramType.Patient, 2)
		{
		}
	}
}
