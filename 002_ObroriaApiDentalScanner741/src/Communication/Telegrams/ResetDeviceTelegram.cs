namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 Request:
      Byte No.    Parameter           Value 
      0           Telegram Type       0x02 (00000010b) 
      1           Command-code        0xFD (11111101b) 
	 */
	internal class ResetDeviceTelegram : CommandTelegram<HardwareResetNoAnswerTelegram>
	{
		/// <summary>
		/// Paired with HardwareResetNoAnswerTelegram as its answer type.
		/// </summary>
		public ResetDeviceTelegram()
			: base(DentalScannerCommand.ResetDevice)
		{
		}
	}
}
