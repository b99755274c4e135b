/*
 * Holds the words read back from EEPROM cells. DeserializeCore splits every remaining byte pair
 * into a big-endian ushort. SerializeCore writes the list back in the same byte order. Value is a
 * shortcut for single-cell reads.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class ReadEepromAnswerTelegram : CommandAnswerTelegram
	{
		private List<ushort> _values = new List<ushort>();

		public ReadEepromAnswerTelegram() : base(DentalScannerCommand.ReadEeprom)
		{
		}
		/// <summary>
		/// Returns the first entry in Values, or 0 if there is not exactly one entry
		/// </summary>
		public ushort Value
		{
			get
			{
				return _values.Count != 1 ? (ushort)0 : _values[0];
			}
		}

		public List<ushort> Values
		{
			get { return _values; }
			// ToList copies the given list, so later edits to the caller's list do not change this
			// telegram. Assigning null throws.
			set { _values = value.ToList(); }
		}


		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);

			_values.Clear();
			if (data.Count <= 0) return;
			// The integer division drops an odd byte. For example, 5 remaining bytes give 2 words,
			// and the fifth byte stays in the queue.
			int count = data.Count / 2;
			for (int index = 0; index < count; index++)
			{
				_values.Add(DequeueUInt16(data, ByteOrder.BigEndian));
			}
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			foreach (var val in Values)
			{
				Enqueue(data, val, ByteOrder.BigEndian);
			}
		}
	}
}
