/*
 * Writes 16-bit values to RAM parameters starting at Location: after the base fields it sends the
 * location as a ushort, one count byte and the values, and reads them back the same way.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class WriteParamTelegram: CommandTelegram<CommandAnswerTelegram>
    {
        public WriteParamTelegram()
            : this(0, 0)
        {
        }

        public WriteParamTelegram(int location, ushort value)
            : base(DentalScannerCommand.WriteParam)
        {
            Location = location;
            Value = value;
        }

        public WriteParamTelegram(int location, ushort[] values)
            : base(DentalScannerCommand.WriteParam)
        {
            Location = location;
            Values = values;
        }

        public int Location { get; set; }

        public int Count { get; set; }

        public ushort[] Values { get; set; }

        public ushort Value
        {
            get
            {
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

            // The location goes out unchanged, unlike WriteEepromTelegram, which doubles it.
            Enqueue(data, (ushort)Location);
            Count = Values.Length;
            // The count byte holds the number of values, not bytes; with 256 or more values it
            // wraps (300 gives 44) while the loop still writes every value.
            Enqueue(data, (byte)Count);

            for (int i = 0; i < Count; i++)
            {
                Enqueue(data, Values[i]);
            }
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            Location = DequeueUInt16(data);
            Count = DequeueByte(data);

            // Count comes from a single wire byte, so at most 255 values are read.
            Values = new ushort[Count];

            for (int i = 0; i < Count; i++)
            {
                Values[i] = DequeueUInt16(data);
            }
        }
    }
}
