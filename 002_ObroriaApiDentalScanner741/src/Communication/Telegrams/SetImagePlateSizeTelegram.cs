/*
 * Sends an image plate size with the StartAcquisiton command and no subcommand, followed by the
 * size as one byte; the parameterless constructor uses 0.
 */
using System.Collections.Generic;
using System.IO;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class SetImagePlateSizeTelegram : CommandTelegram<CommandAnswerTelegram>
    {
        #region Fields

        private byte _imagePlateSize;

        #endregion

        #region Constructors

        public SetImagePlateSizeTelegram(byte imageplatetype)
            : base(DentalScannerCommand.StartAcquisiton)
        {
            // Assigned through the property, so an out-of-range size fails here rather than when
            // the telegram is sent.
            this.ImagePlateSize = imageplatetype;
        }

        public SetImagePlateSizeTelegram()
            : this(0)
        {
        }

        #endregion

        #region Properties

        public byte ImagePlateSize
        {
            get { return _imagePlateSize; }
            set
            {

                // Values 0 to 3 are accepted. 4 or more throws InvalidDataException, also when
                // DeserializeCore reads such a value back.
                if (value > 3)
                {
                    throw new InvalidDataException("Only values between 0 and 3 are allowed.");
                }
                _imagePlateSize = value;
            }
        }

        #endregion

        #region Override

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, this.ImagePlateSize);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.ImagePlateSize = this.DequeueByte(data);
        }
        #endregion
    }
}
