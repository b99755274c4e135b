namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
		 * Parameters:
		 Byte No. Parameter Value
		 0 Telegram Type 0x02 (00000010b)
		 1 Command-code 0xDE (11011110b)

		 Success:
		 Byte No. Parameter Value
		 0 Telegram Type 0x02  (01000010b)
		 1 Command-code 0xDE  (01011110b)
		 2 Error-Code  0x00 (00000000b)
		 3
		 4 Shift
		 .
		 .
		 .
		 11  Uses double (8 bytes) for each value (in this order)
		 12  A
		 .
		 .
		 .
		 19
		 20  B
		 .
		 .
		 .
		 27
		 */

	internal class GetFlatfieldCorrectionTelegram : CommandTelegram<GetFlatfieldCorrectionAnswerTelegram>
	{
		/// <summary>
		/// Request with no parameters. The answer carries Shift, A and B as three 8-byte doubles.
		/// </summary>
		public GetFlatfieldCorrectionTelegram() : base(DentalScannerCommand.GetFlatfieldCorrection)
		{

		}
	}
}
