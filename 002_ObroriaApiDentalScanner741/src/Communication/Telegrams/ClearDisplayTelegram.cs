/*
 * Builds the display telegram that clears the screen to one RGB colour, sent under the
 * DisplayImage command with subcode 6. The payload is three colour bytes after the base fields,
 * and the device replies with a plain command answer.
 */
using System.Collections.Generic;
using System.Drawing;



namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class ClearDisplayTelegram : CommandTelegram<CommandAnswerTelegram>       // 0x70
	{


		public ClearDisplayTelegram()
			: this(0, 0, 0)
		{
		}
		/// <summary>
		/// The alpha channel of the Color is dropped, and the parameterless constructor sends 0, 0,
		/// 0.
		/// </summary>
		internal ClearDisplayTelegram(Color c) : this(c.R, c.G, c.B)
		{
		}

		internal ClearDisplayTelegram(byte r, byte g, byte b)
			: base(DentalScannerCommand.DisplayImage, 6) // CLEAR
		{
			R = r;
			G = g;
			B = b;
		}

		public byte R { get; private set; }
		public byte G { get; private set; }
		public byte B { get; private set; }

		/// <summary>
		/// SerializeCore writes R, G, B in this order and DeserializeCore reads them back in the
		/// same order, so the two must change together.
		/// </summary>
		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			
			Enqueue(data, R);
			Enqueue(data, G);
			Enqueue(data, B);
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			R = DequeueByte(data);
			G = DequeueByte(data);
			B = DequeueByte(data);
		}
	}
}
