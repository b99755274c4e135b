/*
 * Sets the button sensitivity with the TransmissionConf command and subcommand 0x04, followed by
 * the speed as one 16-bit value. DeserializeCore reads that value back after the base check of the
 * echoed command bytes.
 */
using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class  SetButtonSensitivityTelegram :CommandTelegram<CommandAnswerTelegram>
    {
        #region Fields

        private ushort _speed;

        #endregion

        #region Constructors

        public SetButtonSensitivityTelegram(ushort value) : base(DentalScannerCommand.TransmissionConf, 0x04)
        {
            // Goes through the Speed setter, so constructing with 3 or more throws.
            this.Speed = value;
        }

    
        #endregion

        #region Properties

        public ushort Speed
        {
            get { return _speed; }
            set
            {
                // Accepts 0, 1 and 2. Anything above 2 throws ArgumentOutOfRangeException,
                // including values read back by DeserializeCore.
                if (value < 0 || value > 2)
                {
                    throw new ArgumentOutOfRangeException("value", "only values between 0 and 2 are allowed");
                }

                this._speed = value;
            }
        }

        #endregion

        #region Override

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.Speed);

        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.Speed= this.DequeueUInt16(data);
           
        }
        #endregion
    }
}
