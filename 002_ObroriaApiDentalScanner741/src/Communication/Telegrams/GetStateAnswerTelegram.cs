/*
 * Decodes the scanner's GetState reply. After the base part, it reads a status word, an IP type
 * byte and five ushort fields, which is 2 + 1 + 2·5 = 13 bytes. SerializeCore writes the same
 * sequence, so each field must keep the same position and width in both methods.
 */
using System.Collections.Generic;


namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class GetStateAnswerTelegram : CommandAnswerTelegram
	{
		public GetStateAnswerTelegram()
			: base(DentalScannerCommand.GetState)
		{
		}
		/// <summary>
		/// The enum is filled by a plain cast of the status word. A value the enum does not define
		/// is kept as a number and causes no error.
		/// </summary>
		internal ScannerInternalState ScannerState { get; set; }
		public byte IpType { get; set; }
		public ushort XPixelSize { get; set; }
		public ushort YPixelSize { get; set; }
		public ushort ErrorSource { get; set; }
		public ushort ErrorReason { get; set; }
		public ushort Hv { get; set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);

			Enqueue(data, (ushort)ScannerState);   // USHORT (STATUS WORD)
			Enqueue(data, IpType);              // UCHAR
			Enqueue(data, XPixelSize);          // USHORT
			Enqueue(data, YPixelSize);          // USHORT
			Enqueue(data, ErrorSource);         // USHORT
			Enqueue(data, ErrorReason);         // USHORT
			Enqueue(data, Hv);                  // USHORT
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			// The base part is consumed first, so the reads below start right after the error
			// code.
			base.DeserializeCore(data);       // GetErrorCode() : USHORT
			ScannerState = (ScannerInternalState)DequeueUInt16(data); // USHORT (STATUS WORD)
			IpType = DequeueByte(data);          // UCHAR
			XPixelSize = DequeueUInt16(data);      // USHORT
			YPixelSize = DequeueUInt16(data);      // USHORT
			ErrorSource = DequeueUInt16(data);     // USHORT
			ErrorReason = DequeueUInt16(data);     // USHORT
			Hv = DequeueUInt16(data);      // USHORT
		}
	}
}
