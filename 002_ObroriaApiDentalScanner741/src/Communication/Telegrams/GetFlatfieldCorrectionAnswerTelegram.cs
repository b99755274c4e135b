/*
 * Carries three flat-field correction coefficients, Shift, A and B, as doubles in reply to the
 * FlatfieldCorrection command. SerializeCore and DeserializeCore handle them in that same order
 * after the base header, so the two methods must change together.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetFlatfieldCorrectionAnswerTelegram : CommandAnswerTelegram
    {
        public GetFlatfieldCorrectionAnswerTelegram() : base(DentalScannerCommand.FlatfieldCorrection)
        {
        }

        public double Shift { get; set; }
        public double A { get; set; }
        public double B { get; set; }

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            this.Enqueue(data, Shift);
            this.Enqueue(data, A);
            this.Enqueue(data, B);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            this.Shift = this.DequeueDouble(data);
            this.A = this.DequeueDouble(data);
            this.B = this.DequeueDouble(data);
        }
    }
}
