using System.Collections.Generic;
using System.Reflection;
using Obroria.DeviceCommunication;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class DummyAnswerTelegram : DentalScannerAnswerTelegram
    {
        public DummyAnswerTelegram()
        {
            
        }

        public override void CheckTelegram()
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }

        protected override void Deserialize(PropertyInfo property, Queue<byte> data, object instance = null)
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }

        protected override void Deserialize(Queue<byte> data)
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }

        public override int GetExtraDataLength(IList<byte> data)
        {
            // always return 0: we don't expect any 
            // extra data here this is a dummy class
            return 0;
        }

        protected override void SendAsyncCore(DeviceDriver driver)
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }

        protected override TelegramBase SendCore(DeviceDriver driver)
        {
            return new DummyAnswerTelegram();
        }

        protected override void Serialize(PropertyInfo property, Queue<byte> data, object instance = null)
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }

        protected override void SerializeCore(Queue<byte> data)
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }

        protected override void Serialize(Queue<byte> data)
        {
            // this class is a dummy answer
            // we dont want it to do anyting
        }
    }
}
