/*
 * Base for command requests. Each one goes out as a CommandRequest telegram with subtype 0x00,
 * followed by the command byte and, when given, one subcommand byte, in little-endian order by
 * default. DeserializeCore reads the same bytes back and throws InvalidOperationException if they
 * differ from this instance.
 */
using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal abstract class CommandTelegram<T> : DentalScannerSendTelegram<T> where T : CommandAnswerTelegram, new()
    {
        protected override ByteOrder DefaultByteOrder
        {
            get
            {
                return ByteOrder.LittleEndian;
            }
        }

        protected CommandTelegram(DentalScannerCommand command)
            : this(command, null)
        {
        }

        protected CommandTelegram(DentalScannerCommand command, byte? subcommand)
            : base(TelegramType.CommandRequest, 0x00)
        {
            this.Command = command;
            this.SubCommand = subcommand;
        }

        public DentalScannerCommand Command { get; private set; }

        public byte? SubCommand { get; private set; }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, (byte)this.Command);
            // A null subcommand writes nothing, so such commands are one byte shorter. Subclasses
            // append their payload after this.
            if (this.SubCommand != null)
            {
                this.Enqueue(data, this.SubCommand.Value);
            }
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            if (this.DequeueByte(data) != (byte)this.Command)
            {
                throw new InvalidOperationException();
            }

            if (this.SubCommand != null)
            {
                if (this.DequeueByte(data) != this.SubCommand.Value)
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
