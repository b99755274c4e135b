using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class SetGainTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		public SetGainTelegram(int hv)
			: this(hv, true)
		{
		}
		public SetGainTelegram(int hv, bool store)
			: base(DentalScannerCommand.SetGain)
		{
			// Truncated to 16 bits. For example, 70000 is sent as 4464.
			Hv = (ushort)hv;
			Store = store;
		}

		public SetGainTelegram()
			: this(0)
		{
		}


		public ushort Hv { get; set; }

		public bool Store { get; set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			Enqueue(data, Hv);  // 2 byte
			if (Store)
			{
				Enqueue(data, (byte)1);    // store
			}
			else
			{
				Enqueue(data, (byte)0); // don't store
			}
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			Hv = DequeueUInt16(data);
			// Only a byte value of exactly 1 sets Store. Any other value clears it.
			if (DequeueByte(data) == 1)
			{
				Store = true;  // stored
			}
			else
			{
				Store = false; // not stored
			}
		}
	}
}
