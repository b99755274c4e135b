using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    /// <summary>
    /// This telegram represents any telegram. You can use the Data property to verify the content
    /// of the received data.
    /// </summary>
    internal class UntypedAnswerTelegram : DentalScannerAnswerTelegram
    {
        public byte[] Data { get; private set; }

        /// <summary>
        /// Data must be set before serializing; it is only assigned during deserialization.
        /// </summary>
        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);

            foreach (byte value in Data)
            {
                data.Enqueue(value);
            }
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            // Everything left after the base header is taken as payload, so an answer with no
            // payload gives an empty array.
            Data = data.ToArray();
        }
    }
}
