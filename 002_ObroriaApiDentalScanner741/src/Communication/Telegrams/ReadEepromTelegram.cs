using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 Command: 0x61 (Read EEprom Cells)

Request 
 Byte No.   Parameter       Value 
 0          Telegram Type   0x02 (00000010b) 
 1          Command-code    0x61 (01100001b) 
 2          Address         0x xxx   -------> the lower byte of this word is the address multiplied by two
 3 
 4          Count           0x xxx   -------> How many words are to be read.  

 * Success: 
 Byte No.   Parameter        Value 
 0          Telegram Type    0x02 (00000010b) 
 1          Command-code     0x61  
 2          Error-code       0x00 
 3 
 4..        Data             (num bytes received for this get order)
 */
	internal class ReadEepromTelegram : CommandTelegram<ReadEepromAnswerTelegram>
	{
		public ReadEepromTelegram() : this(1)
		{

		}

		public ReadEepromTelegram(ushort location) : this(location, 1)
		{
			
		}

		/// <summary>
		/// Location is a word index and count is a word count. Both are doubled into byte units on
		/// the wire.
		/// </summary>
		public ReadEepromTelegram(ushort location, byte count)
			: base(DentalScannerCommand.ReadEeprom)
		{
			Location = location;
			Count = count;
		}

		public ushort Location { get; set; }
		public byte Count { get; set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			// The doubling is done in int and then truncated, so locations of 32768 and above wrap
			// around.
			Enqueue(data, (ushort)(2 * Location));  // USHORT (see remarks)
			// Count 128 or more overflows the byte. For example, 128 * 2 = 256 is sent as 0.
			Enqueue(data, (byte)(Count * 2));    // UCHAR  (see remarks)
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);  //GetErrorCode()
			// Halving reverses the doubling in SerializeCore. An odd byte value loses its low bit.
			Location = (ushort)(DequeueUInt16(data) / 2);  // USHORT (see remarks)
			Count = (byte)(DequeueByte(data) / 2);    // UCHAR (see remarks)
		}
	}
}
