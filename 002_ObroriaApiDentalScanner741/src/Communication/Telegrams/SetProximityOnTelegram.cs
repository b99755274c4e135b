/*
 * Switches proximity on or off with the TransmissionConf command and subcommand 0x06, followed by
 * the state as a boolean; the parameterless constructor asks for on.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class SetProximityOnTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        #region Constructors

        public SetProximityOnTelegram(bool onOff) : base(DentalScannerCommand.TransmissionConf, 0x06)
        {
            this.ProximetyState = onOff;
        }

        public SetProximityOnTelegram() : this(true)
        {
        }
        #endregion

        #region Properties

        public bool ProximetyState
        {
            get;
            set;
        }

        #endregion

        #region Override

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.ProximetyState);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            // Read after the base method has checked the echoed command and subcommand bytes,
            // which throws on a mismatch.
            this.ProximetyState = this.DequeueBool(data);
        }

        #endregion

       
    }
}
