namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/// <summary>
	/// Answer type for ResetDevice, adding nothing to the base answer.
	/// </summary>
	internal class HardwareResetNoAnswerTelegram : CommandAnswerTelegram
	{
		public HardwareResetNoAnswerTelegram() : base(DentalScannerCommand.HardwareResetNoAnswer)
		{
		}
	}
}
