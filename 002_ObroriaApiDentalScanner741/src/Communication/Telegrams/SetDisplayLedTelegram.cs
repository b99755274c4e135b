/*
 * Sets the display LED speed through the DisplayImage command with subcode 3. The speed is stored
 * as a byte but sent as a ushort.
 */
using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class SetDisplayLedTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		private byte _speed;


		public int Speed
		{
			get { return _speed; }
			set
			{
				// The range 0..255 fits the byte field. Any value outside it throws before the
				// field is touched.
				if (value < 0 || value > 255)
				{
					throw new ArgumentOutOfRangeException("value", "only values between 0 and 255 are allowed");
				}
				_speed = (byte)value;
			}
		}


		public SetDisplayLedTelegram(int value)
			: base(DentalScannerCommand.DisplayImage, 3) // DISPLAYLEDSTATE
		{
			Speed = value;
		}

		public SetDisplayLedTelegram()
			: this(0)
		{		
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			Enqueue(data, (ushort)Speed);  
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			// A received word above 255, for example 300, makes the Speed setter throw.
			Speed = DequeueUInt16(data);
		}
	}
}
