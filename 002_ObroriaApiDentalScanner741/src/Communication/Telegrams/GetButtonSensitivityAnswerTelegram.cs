/*
 * Reads the scanner's key sensitivity from a settings answer.
 */
using System.Collections.Generic;
using static Gurock.SmartInspect.SiAuto;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class GetButtonSensitivityAnswerTelegram : CommandAnswerTelegram
    {
        private ushort keySensitivity;

        public ushort KeySensitivity
        {
            get { return keySensitivity; }
        }

        public GetButtonSensitivityAnswerTelegram()
            : base(DentalScannerCommand.GetSettings)
        { }

        /// <summary>
        /// After the base has consumed type, subtype and, for command answers, two more bytes, this
        /// reads a header byte, an error code, then the 16-bit big-endian sensitivity. A mismatch
        /// is only logged to the "DentalScannerDrivers" session, and the value is read regardless.
        /// </summary>
        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);

            var header = DequeueByte(data);
            var errorCode = DequeueByte(data);

            if (header != (byte)DentalScannerCommand.GetSettings || errorCode != 0)
                Si.GetSession("DentalScannerDrivers").LogError($"Error :GetButtonSensitivityAnswerTelegram:{header} Expected:{DentalScannerCommand.GetSettings} Error byte:{errorCode}");

            keySensitivity = DequeueUInt16(data, ByteOrder.BigEndian);
        }

    }
}
