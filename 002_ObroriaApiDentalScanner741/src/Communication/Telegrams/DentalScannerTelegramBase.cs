/*
 * Base that puts the telegram type and subtype at the front of every frame. Serialization writes
 * them before the base class's data, and deserialization reads them back first, so subclasses
 * start after these two bytes.
 */
using System.Collections.Generic;
using Obroria.DeviceCommunication;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal abstract class DentalScannerTelegramBase : TelegramBase
    {
        /// <summary>
        /// Timeouts in milliseconds, 15 s to send and 30 s to receive; subclasses may override
        /// them.
        /// </summary>
        public virtual int SendTimeout => 15*1000;

        public virtual int ReceiveTimeout => 30*1000;

        protected DentalScannerTelegramBase(TelegramType type, byte subtype)
        {
            Type = type;
            SubType = subtype;
            AutoSerialization = false;
        }

        [TelegramDataIgnore]
        public TelegramType Type { get; internal set; }

        [TelegramDataIgnore]
        public byte SubType { get; internal set; }

        protected override void SerializeCore(Queue<byte> data)
        {
            Enqueue(data, (byte)Type);
            Enqueue(data, SubType);

            base.SerializeCore(data);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            Type = (TelegramType)data.Dequeue();
            SubType = data.Dequeue();

            base.DeserializeCore(data);
        }
    }
}
