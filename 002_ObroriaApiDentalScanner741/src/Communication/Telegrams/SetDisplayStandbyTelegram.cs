/*
 * Sets the display standby time with the SetSettings command and subcommand 0x09, followed by the
 * time as one 16-bit value.
 */
using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class SetDisplayStandbyTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        #region Fields

        private ushort _time;

        #endregion

        #region Constructors

        public SetDisplayStandbyTelegram(ushort time)
            : base(DentalScannerCommand.SetSettings, 0x09)
        {
            // Goes through the Time setter, so the range check already applies at construction.
            this.Time = time;
        }
        #endregion

        #region Properties

        public ushort Time
        {
            get { return _time; }
            set
            {
                // The accepted range is 0 to 1400. Larger values throw, whether the caller sets
                // them or DeserializeCore reads them back.
                if (value < 0 || value > 1400)
                {
                    throw new ArgumentOutOfRangeException("value","Only Ranges between 0 and 1400 are allowed");
                }

                this._time = value;
            }
        }

        #endregion

        #region Override

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.Time);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.Time = this.DequeueUInt16(data);
        }

        #endregion
    }
}
