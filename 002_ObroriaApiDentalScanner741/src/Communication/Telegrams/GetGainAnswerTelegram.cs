/*
 * Holds the gain reported for the GetGain command as one 16-bit value after the base header.
 * SerializeCore writes it and DeserializeCore reads it from the same position.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetGainAnswerTelegram : CommandAnswerTelegram
    {
        public GetGainAnswerTelegram() : base(DentalScannerCommand.GetGain)
        {
        }

        public ushort Gain { get; set; }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.Gain);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.Gain = this.DequeueUInt16(data);
        }
    }
}
