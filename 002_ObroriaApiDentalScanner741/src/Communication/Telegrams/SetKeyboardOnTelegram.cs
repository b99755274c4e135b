/*
 * Enables or disables the keyboard with the TransmissionConf command and subcommand 0x05, followed
 * by the state as a boolean. The parameterless constructor asks for enabled, and DeserializeCore
 * reads the flag back from the same position.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class SetKeyboardOnTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        #region Constructor

        public SetKeyboardOnTelegram(bool onOff) : base(DentalScannerCommand.TransmissionConf, 0x05)
        {
            this.KeyboardState = onOff;
        }

        public SetKeyboardOnTelegram() : this(true)
        {
        }
        #endregion

        #region Properties

        public bool KeyboardState { get; set; }

        #endregion

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.KeyboardState);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.KeyboardState = this.DequeueBool(data);
        }
    }
}
