using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 Parameters: 
	 Byte No.     Parameter       Value 
	 0            Telegram Type   0x02 (00000010b) 
	 1            Command-code    0xE5 (11100101b) 
	 2 
	 3            Location        0x xxx 
	 4            + 
	 5            Count           0x xx 
 
	 *  Success: 

		Byte No.    Parameter        Value 
		0           Telegram Type    0x02 (01000010b) 
		1           Command-code     0xE5 (11100101b) 
		2           Error-code       0x00 
		3 
		4..         Data             Requested Data 
 
	 
	 */
	internal class ReadParamTelegram : CommandTelegram<ReadParamAnswerTelegram>
	{
		public ReadParamTelegram() : this(0)
		{

		}

		/// <summary>
		/// A single-parameter read, with count 1.
		/// </summary>
		public ReadParamTelegram(ushort location) : this(location, 1)
		{

		}

		/// <summary>
		/// Unlike ReadEepromTelegram, location and count are sent exactly as given, with no
		/// doubling.
		/// </summary>
		public ReadParamTelegram(ushort location, byte count)
			: base(DentalScannerCommand.ReadParam)
		{
			Location = location;
			Count = count;
		}

		public ushort Location { get; set; }
		public byte Count { get; set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			// Location is a 2-byte word and count is 1 byte, giving 3 parameter bytes after the
			// header.
			Enqueue(data, Location);  // USHORT
			Enqueue(data, Count);    // UCHAR
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);  //GetErrorCode()
			Location = DequeueUInt16(data);  // USHORT
			Count = DequeueByte(data);    // UCHAR
		}
	}
}
