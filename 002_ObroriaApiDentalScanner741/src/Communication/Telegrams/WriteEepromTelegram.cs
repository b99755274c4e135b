/*
 * Writes a run of 16-bit values to EEPROM: SerializeCore appends the word location times two, a
 * byte count and each value most significant byte first, and DeserializeCore reverses this by
 * halving location and count.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class WriteEepromTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        public WriteEepromTelegram()
            : this(0, 0)
        {
        }

        public WriteEepromTelegram(int location, ushort value)
            : base(DentalScannerCommand.WriteEeprom)
        {
            Location = location;
            Value = value;
        }

        public WriteEepromTelegram(int location, ushort[] values)
            : base(DentalScannerCommand.WriteEeprom)
        {
            Location = location;
            Values = values;
        }

        /// <summary>
        /// Specified the index in the eeprom target area
        /// </summary>
        public int Location { get; set; }

        public byte Count { get; set; }

        public ushort[] Values { get; set; }

        public ushort Value
        {
            get
            {
                // Returns the first element, or 0 when Values is empty; setting Value replaces
                // Values with a one-element array.
                if (Values.Length > 0)
                {
                    return Values[0];
                }
                return 0;
            }
            set
            {
                Values = new ushort[1];
                Values[0] = value;
            }
        }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);

            Enqueue(data, (ushort)(2 * Location));
            // Count is Values.Length cut to a byte and the wire count is twice that, so 3 values
            // send 6; from 128 values the doubled byte wraps, 128 giving 0.
            Count = (byte)Values.Length;
            Enqueue(data, (byte)(Count * 2));

            for (int i = 0; i < Count; i++)
            {
                Enqueue(data, Values[i], ByteOrder.MostFirst);
            }
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            Location = DequeueUInt16(data) / 2;
            Count = DequeueByte(data);
            // Count now holds the byte count from the wire, not the value count; an odd count
            // leaves its last byte unread.
            Values = new ushort[Count / 2];
            for (int i = 0; i < Values.Length; i++)
            {
                Values[i] = DequeueUInt16(data, ByteOrder.MostFirst);
            }
        }
    }
}
