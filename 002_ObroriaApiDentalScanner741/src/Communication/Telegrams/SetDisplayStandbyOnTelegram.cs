/*
 * Turns display standby on or off with the SetSettings command and subcommand 0x0d, followed by
 * the flag as a boolean. The parameterless constructor asks for on, and DeserializeCore reads the
 * flag back from the same position.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class SetDisplayStandbyOnTelegram : CommandTelegram<CommandAnswerTelegram>
    {

        #region Constructors

        public SetDisplayStandbyOnTelegram(bool displayStandbystate) : base(DentalScannerCommand.SetSettings, 0x0d)
        {
            this.DisplayStandbyOn = displayStandbystate;
        }


        public SetDisplayStandbyOnTelegram() : this(true)
        {
        }

        #endregion

        #region Properties

        public bool DisplayStandbyOn
        {
            get;
            set;
        }

        #endregion

        #region Override
        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            // The flag is the only payload after the command and subcommand bytes.
            this.Enqueue(data, this.DisplayStandbyOn);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.DisplayStandbyOn = this.DequeueBool(data);
        }

        #endregion
    }
}
