/*
 * Parses the reply to a display standby time query. It reads the echoed command byte and a status
 * byte, logs when they are not GetSettings and zero, then reads the standby time as a 16-bit value
 * in the default byte order.
 */
using System.Collections.Generic;
using Gurock.SmartInspect;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetDisplayStandbyTimeAnswerTelegram : CommandAnswerTelegram
    {
        private ushort _standbyTime;

        public ushort StandbyTime
        {
            get { return _standbyTime; }
        }

        public GetDisplayStandbyTimeAnswerTelegram()
            : base(DentalScannerCommand.GetSettings)
        {
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            byte comandByte = this.DequeueByte(data);
            var commandsub = this.DequeueByte(data);

            // A mismatch is only logged; the time is still read from the following two bytes.
            if ((comandByte != (byte)DentalScannerCommand.GetSettings) || (commandsub != (byte)0))
            {
                SiAuto.Si.GetSession("DentalScannerDrivers").LogError("Error :GetButtonSensitivityAnswerTelegram:" + comandByte + " Expected:" + DentalScannerCommand.GetSettings + " Error byte:" + commandsub);
            }

            _standbyTime = this.DequeueUInt16(data);
        }

       
    }
}
