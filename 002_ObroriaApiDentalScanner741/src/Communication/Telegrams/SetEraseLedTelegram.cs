/*
 * Switches the erase LED on or off. The state is carried as a single boolean byte after the
 * EraseLed command's base fields.
 */
using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class SetEraseLedTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		public bool On { get; set; }

		public SetEraseLedTelegram(bool state)
			: base(DentalScannerCommand.EraseLed)
		{
			On = state;
		}


		public SetEraseLedTelegram()
			: this(false)
		{
		}

	

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			// Exactly one byte is written, and DeserializeCore reads one byte back, so the two
			// layouts stay aligned.
			Enqueue(data, On);  // 1 Byte
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			On = DequeueBool(data);  // 1 Byte
		}
	}
}
