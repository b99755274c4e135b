/*
 * Parses the reply to a display brightness query. It reads the echoed command byte and a second
 * byte, logs an error to the DentalScannerDrivers session unless they are GetSettings and zero,
 * then reads the brightness.
 */
using System.Collections.Generic;
using Gurock.SmartInspect;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class GetDisplayBacklightBrightnessAnswerTelegram : CommandAnswerTelegram
    {
        private ushort brightness;

        public ushort Brightness
        {
            get { return this.brightness; }
        }

        public GetDisplayBacklightBrightnessAnswerTelegram()
            : base(DentalScannerCommand.GetSettings)
        {
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            byte comandByte = this.DequeueByte(data);
            var commandsub = this.DequeueByte(data);
           
            if ((comandByte != (byte) DentalScannerCommand.GetSettings) || (commandsub != (byte) 0))
            {
                SiAuto.Si.GetSession("DentalScannerDrivers").LogError("Error :GetDisplayBacklightBrightnessAnswerTelegram:"+ comandByte +" Expected:"+ DentalScannerCommand.GetSettings + " Error byte:"+ commandsub);
            }
            // Parsing continues after a logged mismatch, so Brightness is set in either case,
            // always as a little-endian 16-bit value.
            this.brightness = this.DequeueUInt16(data, ByteOrder.LittleEndian);
            
        }   
    }
}
