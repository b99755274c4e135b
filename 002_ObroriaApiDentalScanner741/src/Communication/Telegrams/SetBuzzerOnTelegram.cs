/*
 * Switches the buzzer on or off with the TransmissionConf command and subcommand 0x07, followed by
 * the state as a boolean, and the parameterless constructor asks for on. DeserializeCore reads the
 * flag back after the base check of the echoed command bytes.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class SetBuzzerOnTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        #region Constructors

        public SetBuzzerOnTelegram(bool onOff) : base(DentalScannerCommand.TransmissionConf, 0x07)
        {
            this.BuzzerState = onOff;
        }

        public SetBuzzerOnTelegram() : this(true)
        {
        }
        #endregion

        #region Properties

        public bool BuzzerState
        {
            get;
            set;
        }

        #endregion


        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.BuzzerState);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.BuzzerState = this.DequeueBool(data);
        }
    }
}
