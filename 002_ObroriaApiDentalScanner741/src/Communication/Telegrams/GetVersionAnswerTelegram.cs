using System;
using System.Collections.Generic;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/// <summary>
	/// Answer to GetVersion. Deserialization skips one leading word before InitializationErrorNo,
	/// and SerializeCore writes that word, so the two layouts match.
	/// </summary>
	internal class GetVersionAnswerTelegram : CommandAnswerTelegram
	{
		public GetVersionAnswerTelegram()
			: base(DentalScannerCommand.GetVersion)
		{
		}
		public int InitializationErrorNo { get; set; }
		public int SerialNumber { get; set; }

		public int InstrumentType { get; set; }

		public int VendorId { get; set; }

		public int RestrictionCode { get; set; }

		public int ScanCount { get; set; }

		public Version FirmwareVersion { get; set; }

		public Version FpgaVersion { get; set; }

		public int HardwareVersion { get; set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);

			Enqueue(data, (ushort)(0xFF)); // USHORT fixed characteristic field
			Enqueue(data, (ushort)(InitializationErrorNo)); // USHORT 
			Enqueue(data, (ushort)(SerialNumber)); // USHORT 
			Enqueue(data, (ushort)(InstrumentType)); // USHORT 
			Enqueue(data, (ushort)(VendorId)); // USHORT
			Enqueue(data, (ushort)(RestrictionCode)); // USHORT 
			// ScanCount has no cast, so the int overload writes 4 bytes.
			Enqueue(data, (ScanCount)); // 4 Byte

			if (FirmwareVersion != null)
			{

				Enqueue(data, FirmwareVersion);
			}
			else
			{
				// The int literal 0 selects the 4-byte overload, keeping the same width as a
				// serialized Version.
				Enqueue(data, 0);
			}

			if (FpgaVersion != null)
			{
				Enqueue(data, FpgaVersion);
			}
			else
			{
				// The int literal 0 selects the 4-byte overload, keeping the same width as a
				// serialized Version.
				Enqueue(data, 0);
			}

			Enqueue(data, (ushort)(HardwareVersion)); // USHORT
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);    // GetErrorCode():                  USHORT 
			// This word is read and discarded. It is the fixed characteristic field at bytes 4-5
			// of the layout above.
			DequeueUInt16(data);      // 1.Firmwareversion(Hardcoded 0xFF): USHORT
			InitializationErrorNo = DequeueUInt16(data);    // InitializationErrorNo:           USHORT
			SerialNumber = DequeueUInt16(data);    // 2.Serialnumbervalue:             USHORT
			InstrumentType = DequeueUInt16(data);  // 3.InstrumentType:              USHORT
			VendorId = DequeueUInt16(data);        // 4.VendorId                       USHORT
			RestrictionCode = DequeueUInt16(data); // 5.Featurerestrictioncode:        USHORT
			ScanCount = DequeueInt32(data);       // 6.Scancounter:                   INTEGER
			FirmwareVersion = DequeueVersion(data);// 7.Mainfirmwareversion:            4 Byte
			FpgaVersion = DequeueVersion(data);        // 8.13842.1firmwareversion:        4 Byte
			HardwareVersion = DequeueUInt16(data); // 9.Hardwareinfo | Hardwareversion: USHORT
		}
	}
}
