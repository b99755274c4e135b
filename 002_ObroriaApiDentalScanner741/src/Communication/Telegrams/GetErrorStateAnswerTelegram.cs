/*
 * Holds the scanner's error state in reply to GetState. The parameterized constructor fills the
 * three values directly, while DeserializeCore reads them as 16-bit values after one leading
 * 16-bit value.
 */
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetErrorStateAnswerTelegram : CommandAnswerTelegram
    {
       
        public GetErrorStateAnswerTelegram(ushort errorSource, ushort errorReason, ushort initError) :base(DentalScannerCommand.GetState)
        {
            this.ErrorSource = errorSource;
            this.ErrorReason = errorReason;
            this.InitialistionErrorNumber = initError;
        }

        public GetErrorStateAnswerTelegram() : base(DentalScannerCommand.GetState)
        {
        }

        public ushort ErrorSource { get; private set; }
        public ushort ErrorReason { get; private set; }
        public ushort InitialistionErrorNumber { get; private set; }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            // This first 16-bit value is read and discarded so that the three error fields start
            // at the right offset.
            this.DequeueUInt16(data);
            this.ErrorSource = this.DequeueUInt16(data);
            this.ErrorReason = this.DequeueUInt16(data);
            this.InitialistionErrorNumber =this.DequeueUInt16(data);
        }        
    }
}
