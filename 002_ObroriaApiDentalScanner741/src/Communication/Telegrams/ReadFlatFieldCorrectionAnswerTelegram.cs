/*
 * Parses a flat-field correction record from the image channel into a new FlatFieldCorrection
 * object. It reads, big-endian, the serial number and version as 32-bit values, skips six values,
 * then reads the minimum and maximum range as doubles. Every remaining byte becomes the correction
 * buffer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class ReadFlatFieldCorrectionAnswerTelegram : CommandAnswerTelegram
    {
        /// <summary>
        /// Every read in this class passes this order explicitly instead of using the telegram
        /// default.
        /// </summary>
        private const ByteOrder FileByteOrder = ByteOrder.BigEndian;
        public FlatFieldCorrection FlatFieldCorrection;

        public ReadFlatFieldCorrectionAnswerTelegram()
            : base(TelegramType.ImageChannel, (byte) FlatfieldCorrectionSubCommand.ReadFlatfieldCorrection)
        {}

        protected override void DeserializeCore(Queue<byte> dataBytes)
        {
            base.DeserializeCore(dataBytes);
            FlatFieldCorrection= new FlatFieldCorrection();
            FlatFieldCorrection.SerialNumber = DequeueInt32(dataBytes, FileByteOrder);
            FlatFieldCorrection.FlatfieldCorrVersion = DequeueInt32(dataBytes, FileByteOrder);

            // Skips two doubles, two signed and two unsigned 32-bit values; skipping fewer would
            // put MinRange and MaxRange on the wrong bytes.
            ShiftIgnoredFields(dataBytes);

            FlatFieldCorrection.MinRange = DequeueDouble(dataBytes, FileByteOrder);
            FlatFieldCorrection.MaxRange = DequeueDouble(dataBytes, FileByteOrder);
            FlatFieldCorrection.CorrectionBufferBytes = new List<byte>(this.DequeueByteArray(dataBytes));
           
        }

        /// <summary>
        /// Drains the whole queue, so the correction buffer must stay the last field.
        /// </summary>
        private byte[] DequeueByteArray(Queue<byte> dataBytes)
        {
            var temp = new List<byte>();
            while (dataBytes.Count > 0)
            {
                temp.Add(dataBytes.Dequeue());
            }
            return temp.ToArray();
        }

        private void ShiftIgnoredFields(Queue<byte> dataBytes)
        {
            DequeueDouble(dataBytes, FileByteOrder);
            DequeueDouble(dataBytes, FileByteOrder);
            DequeueInt32(dataBytes, FileByteOrder);
            DequeueInt32(dataBytes, FileByteOrder);
            DequeueUInt32(dataBytes, FileByteOrder);
            DequeueUInt32(dataBytes, FileByteOrder);
        }
    }
}
