using System;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 Parameters:
		 Byte No.    Parameter          Value 
		 0           Telegram Type      0x02 (00000010b) 
		 1           Command-code       0xA8 (10101000b) 
	 Success:
		 Byte No.    Parameter          Value 
		 0           Telegram Type      0x02 (01000010b) 
		 1           Command-code       0xA8 (10101000b) 
		 2           Error code         0x00 
		 3 
		 4           State              0x xxx 
		 5 
		 6           IP-Type            0x xxx  
		 7 
		 8           XPixel Size        0x xxx 
		 
		 9           YPixel Size        0x xxx 
		 
		 10          Source             0x xxx 
		 
		 11          Reason             0x xxx 
		 
		 12          HV                 0x xxx 
		 
		 13 
	 */


	internal class GetStateTelegram : CommandTelegram<GetStateAnswerTelegram>
	{
		/// <summary>
		/// The request carries only the command code. State, pixel sizes, error source and reason,
		/// and HV all come back in the answer.
		/// </summary>
		public GetStateTelegram()
			: base(DentalScannerCommand.GetState)
		{
		}
	}
}
