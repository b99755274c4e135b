/*
 * Holds the resolution settings returned for GetResolution: the mode, the resolution value and a
 * pixel clock divisor. Each is carried as one 16-bit value after the base header, written and read
 * in that order.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class GetResolutionAnswerTelegram : CommandAnswerTelegram
    {
        public GetResolutionAnswerTelegram() : base(DentalScannerCommand.GetResolution)
        {
        }


        public ImagePlateResolutionMode ResolutionMode { get; set; }
        public int Resolution { get; set; }
        public int PixelClockDivisor { get; set; }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            // The int properties are cut to 16 bits when written, so a Resolution of 70000 goes
            // out as 4464.
            this.Enqueue(data, (ushort) this.ResolutionMode);
            this.Enqueue(data, (ushort) this.Resolution);
           this.Enqueue(data, (ushort) this.PixelClockDivisor);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            this.ResolutionMode = (ImagePlateResolutionMode) this.DequeueUInt16(data);
            this.Resolution = this.DequeueUInt16(data);
            this.PixelClockDivisor = this.DequeueUInt16(data);
        }
    }
}
