/*
 * Carries patient data to the scanner as a Usertelegramm with the write subtype, putting the raw
 * bytes after the base fields; DeserializeCore takes every remaining byte back into Data.
 */
using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    /// <summary>
    /// transfer patient data to scanner (send to scanner)
    /// </summary>
    internal class WritePatientDataTelegram : DentalScannerSendTelegram<CommandAnswerTelegram>
    {
        # region Private

        /// <summary>
        /// Maximum length is 10 KiB of data
        /// </summary>
        private const int MaxLength = 10240;

        /// <summary>
        /// Starts empty so Data is never null, even when the setter refuses an empty array.
        /// </summary>
        private byte[] data = new byte[0];

        #endregion Private

        # region Public

        /// <summary>
        /// gets or sets the patient data (send to scanner)
        /// </summary>
        public byte[] Data
        {
            get
            {
                return this.data;
            }
            set
            {
                // An empty array leaves the current data unchanged rather than clearing it, so
                // constructing with an empty array sends no payload.
                if (value.Length == 0)
                {
                    return;
                }

                // 10240 bytes are accepted, 10241 throw ArgumentException.
                if (value.Length > MaxLength)
                {
                    throw new ArgumentException("Maximum length is limited to " + MaxLength + " bytes");
                }

                this.data = value;
            }
        }

        # endregion Public

        #region Constructor

        public WritePatientDataTelegram(byte[] data)
            : base(TelegramType.Usertelegramm, TelegramTypes.SubtypeWrite)
        {
            this.Data = data;
        }

        #endregion Constructor

        #region Overwrite

        protected override void SerializeCore(Queue<byte> inputData)
        {
            base.SerializeCore(inputData);

            for (int i = 0; i < this.Data.Length; i++)
            {
                byte value = this.Data[i];
                this.Enqueue(inputData, value);
            }
        }

        protected override void DeserializeCore(Queue<byte> inputData)
        {
            base.DeserializeCore(inputData);
            // An empty remainder keeps the earlier Data, and more than 10240 bytes throw from the
            // setter.
            this.Data = inputData.ToArray();
        }

        #endregion Overwrite
    }
}
