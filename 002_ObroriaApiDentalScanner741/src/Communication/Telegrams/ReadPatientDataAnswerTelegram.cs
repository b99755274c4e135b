/*
 * Answer to the patient-data request. It keeps every byte that follows the base fields as one raw
 * array and writes that array back unchanged when serialised.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class ReadPatientDataAnswerTelegram:CommandAnswerTelegram
	{
		public ReadPatientDataAnswerTelegram()
			: base(TelegramType.Patient, 2)
		{

		}

		private byte[] data;

		public byte[] Data
		{
			get { return data; }
			set { data = value; }
		}

		protected override void DeserializeCore(Queue<byte> dataBytes)
		{
			base.DeserializeCore(dataBytes);
			// No length field is read. The data runs to the end of the queue.
			Data = dataBytes.ToArray();
		}

		protected override void SerializeCore(Queue<byte> dataBytes)
		{
			base.SerializeCore(dataBytes);
			foreach (byte b in Data)
			{
				Enqueue(dataBytes, b);
			}
		}
	}
}
