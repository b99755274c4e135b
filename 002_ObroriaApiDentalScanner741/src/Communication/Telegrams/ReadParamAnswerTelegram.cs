using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/// <summary>
	/// Answer to ReadParam. The payload is a run of 16-bit words in the default byte order.
	/// </summary>
	internal class ReadParamAnswerTelegram : CommandAnswerTelegram
	{
		public ReadParamAnswerTelegram()
			: base(DentalScannerCommand.ReadParam)
		{
		}

		/// <summary>
		/// Common use for a single parameter request. Use the property Values for multiple parameter requests.
		/// </summary>
		public ushort Value
		{
			get
			{
				// Throws NullReferenceException if Values is null, because Values is not
				// initialized and Length is read directly.
				return Values.Length > 0 ? Values[0] : (ushort)0;
			}
			set { Values = new[] { value }; }
		}

		/// <summary>
		/// use 'Value' for a single parameter request
		/// </summary>
		public ushort[] Values { get; set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			if (Values == null)
			{
				// With no values a single zero word is still written, so the payload is never
				// empty.
				Enqueue(data, (ushort)0);
				return;
			}

			//Values
			foreach (var value in Values)
			{
				Enqueue(data, value);   // 2 Byte
			}
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			var valueList = new List<ushort>();
			// Loops while at least two bytes remain, so a trailing odd byte is left unread.
			while (data.Count / 2 > 0)
			{
				valueList.Add(DequeueUInt16(data));
			}
			Values = valueList.ToArray();
		}
	}
}
