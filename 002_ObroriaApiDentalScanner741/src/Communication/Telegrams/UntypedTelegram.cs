using System.Collections.Generic;
using Obroria.Api.DentalScanner741.Communication;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    /// <summary>
    /// This telegram allows you to communicate with the scanner using rather low level values (with
    /// the exception of the telegram type and subtype). The possible values are not limited to those
    /// as defined in the documentation, so you can use it to test some additional functionality.
    /// </summary>
    /// <remarks>
    /// While we need those telegram types and subtypes as defined, you can use payloads outside of
    /// those given values.
    /// </remarks>
    internal class UntypedTelegram : DentalScannerSendTelegram<UntypedAnswerTelegram>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UntypedTelegram"/> class.
        /// </summary>
        /// <param name="type">The telegram type.</param>
        /// <param name="subtype">The telegram subtype.</param>
        /// <param name="data">The data to transmit. Use byte.Parse("FF",
        /// NumberStyles.HexNumber).</param>
        public UntypedTelegram(TelegramType type, byte subtype, IEnumerable<byte> data)
            : this(type, subtype, data, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UntypedTelegram"/> class.
        /// </summary>
        /// <param name="type">The telegram type.</param>
        /// <param name="subtype">The telegram subtype.</param>
        /// <param name="data">The data to transmit. Use byte.Parse("FF",
        /// NumberStyles.HexNumber).</param>
        /// <param name="id">The telegram ID.</param>
        public UntypedTelegram(TelegramType type, byte subtype, IEnumerable<byte> data, ushort? id)
            : base(type, subtype)
        {
            // An id is stored only when one is given; a null id leaves any existing tag untouched.
            if (id != null)
            {
                // The tag is created lazily so that a tag already set by the base class is kept.
                if (Tag == null)
                {
                    Tag = new NetworkTelegramData();
                }

                ((NetworkTelegramData)Tag).Id = id.Value;
            }

            // The sequence is kept as given and enumerated only when serialized, so changes to the
            // source list before sending are included.
            Data = data;
        }

        private IEnumerable<byte> Data { get; set; }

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
            // The rest of the queue becomes the payload.
            Data = data.ToArray();
        }
    }
}
