/*
 * Sets the display backlight brightness with the SetSettings command and subcommand 0x08, followed
 * by the brightness as one 16-bit value; the parameterless constructor uses 100.
 */
using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class  SetDisplayBacklightBrightnessTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        #region Fields

        private ushort _brightness;

        #endregion
        #region Constructors

        public SetDisplayBacklightBrightnessTelegram(ushort brightness) : base(DentalScannerCommand.SetSettings, 0x08)
        {
            // Assigning through the property applies the range check, so new
            // SetDisplayBacklightBrightnessTelegram(101) throws.
            this.Brightness = brightness;
        }

        public SetDisplayBacklightBrightnessTelegram() : this(100)
        {
        }

        #endregion

        #region Properties

        public ushort Brightness
        {
            get { return _brightness; }
            set
            {
                // The accepted range is 0 to 100. DeserializeCore also goes through this setter,
                // so a reply above 100 throws as well.
                if (value < 0 || value > 100)
                {
                    throw new ArgumentOutOfRangeException("value", "Only Ranges between 0 and 100 are allowed");
                }
                this._brightness = value;
            }
        }

        #endregion

        #region Override
        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.Brightness);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.Brightness = this.DequeueUInt16(data);
        }

        #endregion
    }
}
