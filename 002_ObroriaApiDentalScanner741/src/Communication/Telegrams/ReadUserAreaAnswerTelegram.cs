/*
 * Holds a block read from the scanner's user area in reply to ReadUserArea. After the base header,
 * the first two remaining bytes are skipped and the rest become UserData.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class ReadUserAreaAnswerTelegram : CommandAnswerTelegram
    {
        private byte[] userData;

        #region Constructor

        public ReadUserAreaAnswerTelegram() 
            : base(DentalScannerCommand.ReadUserArea)
        { }

        #endregion
       
        #region Properties

        public byte[] UserData
        {
            get { return userData; }
            set { userData = value; }
        }

        #endregion

        #region Override

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            // Skip and ToArray only enumerate, so the queue itself is left unchanged.
            this.UserData = data.Skip(2).ToArray();
        }

        #endregion
    }
}
