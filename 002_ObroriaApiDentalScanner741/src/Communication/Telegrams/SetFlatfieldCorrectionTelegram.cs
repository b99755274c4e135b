using System;
using System.Collections.Generic;
using Obroria.Api.DentalScanner741.Communication.Telegrams;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
		 * Parameters:
		 Byte No. Parameter Value
		 0 Telegram Type 0x02 (00000010b)
		 1 Command-code 0xDD (11011101b)
		 2 Shift
		 .
		 .
		 9 Uses double (8 bytes) for each value (in this order)
		 10 A
		 .
		 .
		 17
		 20 B
		 .
		 .
		 27

		Success:
		Byte No. Parameter Value
		0 Telegram Type 0x02 (00000010b)
		1 Command-code 0xDD (11011101b)
		2 Error-Code  0x00 (00000000b)
		3
	 */
	internal class SetFlatfieldCorrectionTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		/// <summary>
		/// Zero coefficients for an empty telegram.
		/// </summary>
		public SetFlatfieldCorrectionTelegram()
			: this(0d, 0d, 0d)
		{
		}

		internal SetFlatfieldCorrectionTelegram(double shift, double a, double b)
			: base(DentalScannerCommand.SetFlatfieldCorrection)
		{
			Shift = shift;
			A = a;
			B = b;
		}

		public double Shift { get; set; }
		public double A { get; set; }
		public double B { get; set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);

			// The fields are sent in the order Shift, A, B, each 8 bytes, for a 24-byte payload.
			// DeserializeCore reads them in the same order.
			Enqueue(data, Shift);
			Enqueue(data, A);
			Enqueue(data, B);

		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			Shift = DequeueDouble(data);
			A = DequeueDouble(data);
			B = DequeueDouble(data);
		}
	}
}
