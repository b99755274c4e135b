/*
 *	Parameters: 
	 Byte No.   Parameter        Value 
	 0          Telegram Type    0x02 (00000010b) 
	 1          Command-code     0xDF (11011111b) 
 *  Success: 
	 Byte No.   Parameter        Value 
	 0          Telegram Type    0x02 (01000010b) 
	 1          Command-code     0xDF (11011111b) 
	 2          Error-code       0x00 
	 3 
	 4          Characteristic   0xFF 
	 5 
	 6          Serialnumber     0x xxx 
	 7 
	 8          InstrumentType   0x xxx 
	 9 
	 10         Vendor-ID        0x xxx 
	 11 
	 12         RestrictionCode  0x xxx 
	 13 
	 14         Scan-counter     0x xxx 
	 15 
	 16 
	 17 
	 18         Mainfirmware     0x xxx 
	 19         Version 
	 20         13842.1 Firmware 0x xxx 
	 21         Version 
	 22         Hardware Info    0x xxx 
	 23 
 */


namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/// <summary>
	/// Request with no parameters. Its answer layout is listed in the comment above the namespace.
	/// </summary>
	internal class GetVersionTelegram : CommandTelegram<GetVersionAnswerTelegram>
	{

		public GetVersionTelegram()
			: base(DentalScannerCommand.GetVersion)
		{
		}
	}
}
