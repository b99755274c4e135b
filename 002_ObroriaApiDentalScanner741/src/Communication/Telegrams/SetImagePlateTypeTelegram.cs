/*
 * Sends the image plate type as one byte after the SetImagePlateType command fields, and the
 * device replies with a plain answer. The property setter checks every assignment, including those
 * made by the constructors and by DeserializeCore.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
		 * Parameters:
	 0 Telegram Type 0x02
	 1 Command-code 0xAE
	 2 Image Plate Type 0 = CR, 1 = DR
	 3

	Success:
	 0 Telegram Type 0x02 (01000010b)
	 1 Command-Code 0xAE (10101110b)
	 2 Error Code 0x00
	 3
		 * */
	internal class SetImagePlateTypeTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		private byte _imagePlateType;

		#region properties

		public byte ImagePlateType 
		{
			get { return _imagePlateType; }
			set 
			{ 
				// Only 1 and 2 pass. Zero or 3 and above raise InvalidDataException, so the value
				// is rejected before any data is written.
				if(value>2 || value<1)
				{
					throw new  InvalidDataException("Only values between 1 and 2 are allowed.");
				}
				
				_imagePlateType = value; 
			}
		}

		#endregion


		public SetImagePlateTypeTelegram(byte imageplatetype):base(DentalScannerCommand.SetImagePlateType)
		{
			ImagePlateType = imageplatetype;
		}

		/// <summary>
		/// Defaults to 1, the lowest value the setter accepts.
		/// </summary>
		public SetImagePlateTypeTelegram():this(1)
		{
			
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			Enqueue(data, ImagePlateType);

		}


		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			// A received byte outside 1..2 throws here, through the setter.
			ImagePlateType = DequeueByte(data);
		}
	}
}
