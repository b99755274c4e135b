/*
 * Handles the host name exchange on the Alive channel with subtype RetrieveHostName.
 * GetHostNameTelegram sends the request, and the answer carries the name as UTF-16 little-endian
 * bytes after the base header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class GetHostNameAnswerTelegram : DentalScannerAnswerTelegram
    {
        #region Constructors

        public GetHostNameAnswerTelegram()
            : base(TelegramType.Alive, (byte) AliveSubType.RetrieveHostName)
        { }

        #endregion

        #region Properties

        public string HostName { get; set; }

        #endregion

        #region Private Methods

        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);
            // Encoding.Unicode writes two bytes per character, so "PC1" becomes six bytes; a null
            // name sends no bytes at all.
            var hostNameBytes = Encoding.Unicode.GetBytes(this.HostName ?? string.Empty);

            foreach (var hostNameByte in hostNameBytes)
            {
                this.Enqueue(data, hostNameByte);
            }
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            base.DeserializeCore(data);
            // Every byte left in the queue is decoded as the name, and ToArray copies them without
            // dequeuing.
            this.HostName= Encoding.Unicode.GetString(data.ToArray());
        } 
        #endregion
    }

    class GetHostNameTelegram : DentalScannerSendTelegram<GetHostNameAnswerTelegram>
    {
        public GetHostNameTelegram():base(TelegramType.Alive, (byte)AliveSubType.RetrieveHostName)
        {
        }
    }
}
