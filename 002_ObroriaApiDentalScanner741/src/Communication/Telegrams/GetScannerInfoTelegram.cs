namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 * Request:
    Byte No.     Parameter                     Value 
    0           Telegram Type                 0x01 
    1           Subtype                       0x01 
	 * 
	Success:
		Byte No.        Parameter               Value 
		0           Telegram Type               0x01 (01000000b) 
		1           Subtype                     0x01 (01000000b) 
		2           Error-code                  0x xxx 
		3 
		4           Serialnumber                0x xxx 
		5 
		6           InstrumentType              0x xxx 
		7 
		8           Vendor ID                   0x xxx 
		9 
		10          Feature Restriction Code    0x xxx 
		11 
		12          Scancounter                 0x xxx 
		13 
		14 
		15 
		16          Main Firmware Version       0x xxx 
		17 
		18          13842.1 Firmware Version    0x xxx 
		19 
		20          Hardware Info 
		21 
		22          Client-Name (max. 32 Byte) 
		. 
		.*/

	using System;


	/// <summary>
	/// Sends only the type and subtype bytes. The reply is parsed by GetScannerInfoAnswerTelegram.
	/// </summary>
	internal class GetScannerInfoTelegram : DentalScannerSendTelegram<GetScannerInfoAnswerTelegram>
	{
		public GetScannerInfoTelegram()
			: base(TelegramType.Dentalscanner, 1)
		{
		}
	}
}
