namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/// <summary>
	/// Subtype 252 on the scanner telegram type. The reply is parsed as an alive answer.
	/// </summary>
	internal class LockScannerTelegram : DentalScannerSendTelegram<AliveAnswerTelegram>
	{
		public LockScannerTelegram()
			: base(TelegramType.Dentalscanner, 252)
		{
		}
	}
}
