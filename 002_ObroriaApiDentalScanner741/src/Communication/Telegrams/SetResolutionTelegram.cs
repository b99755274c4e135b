using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 * Parameters:
	 0 Telegram Type 0x02
	 1 Command-code 0xAA
	 2 Resolution Mode 0 = Standard Read Mode (High Sensitivity)
	  1 = High Resolution (Low Sensitivity)
	  2 = Adaptive ??
	3

	Success:
	 0 Telegram Type 0x02 (01000010b)
	 1 Command-Code 0xAA (10101010b)
	 2 Error Code 0x00
	 3
	 */

	internal class SetResolutionTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		public SetResolutionTelegram()
			: this(ImagePlateResolutionMode.StandardReadMode)
		{
		}

		internal SetResolutionTelegram(ImagePlateResolutionMode resolutionMode)
			: base(DentalScannerCommand.SetResolutionMode)
		{
			ResolutionMode = resolutionMode;
		}

		/// <summary>
		/// Set only through the constructor or when deserializing.
		/// </summary>
		internal ImagePlateResolutionMode ResolutionMode { get; private set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);

			// The enum goes on the wire as a 2-byte word.
			Enqueue(data, (ushort)ResolutionMode); // USHORT Mode
		}
		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			// The value is not validated, so an unknown mode stays as a raw number.
			ResolutionMode = (ImagePlateResolutionMode)DequeueUInt16(data); // USHORT Mode
		}
	}
}
