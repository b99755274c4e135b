using System;
using System.Collections.Generic;
using System.Text;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/// <summary>
	/// Answer to the scanner-info request, subtype 1. The payload is fixed-width fields in a fixed
	/// order, then the client name as UTF-16 bytes running to the end of the telegram.
	/// </summary>
	internal class GetScannerInfoAnswerTelegram : DentalScannerAnswerTelegram
	{
		private const int MaxClientNameLength = 32;

		private string _clientName = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="GetScannerInfoAnswerTelegram"/> class.
		/// </summary>
		public GetScannerInfoAnswerTelegram()
			: base(TelegramType.Dentalscanner, 1)
		{
			// must be at least initialized when client want to retrieve this values, when error had happened
			// (SetErrorCode() had been called) 
			MainFirmwareVersion = new Version(); 
			// Both versions start non-null so a caller reading them after an error answer gets an
			// empty version rather than null.
			FpgaVersion = new Version(); 
		}
		/// <summary>
		/// Gets or sets the serial number.
		/// </summary>
		/// <value>The serial number.</value>
		public int SerialNumber { get; set; }
		/// <summary>
		/// Gets or sets the type of the instrumen.
		/// </summary>
		/// <value>The type of the instrumen.</value>
		public int InstrumenType { get; set; }

		/// <summary>
		/// Gets or sets the vendor id.
		/// </summary>
		/// <value>The vendor id.</value>
		public int VendorId { get; set; }
		/// <summary>
		/// Gets or sets the feature restriction code.
		/// </summary>
		/// <value>The feature restriction code.</value>
		public int FeatureRestrictionCode { get; set; }
		/// <summary>
		/// Gets or sets the scan counter.
		/// </summary>
		/// <value>The scan counter.</value>
		public int ScanCounter { get; set; }
		/// <summary>
		/// Gets or sets the main firmware version.
		/// </summary>
		/// <value>The main firmware version.</value>
		public Version MainFirmwareVersion { get; set; }

		/// <summary>
		/// Gets or sets the FPGA version.
		/// </summary>
		/// <value>The FPGA version.</value>
		public Version FpgaVersion { get; set; }
		/// <summary>
		/// Gets or sets the hardware info.
		/// </summary>
		/// <value>The hardware info.</value>
		public int HardwareInfo { get; set; }

		/// <summary>
		/// Gets or sets the name of the client.
		/// </summary>
		/// <value>The name of the client.</value>
		public string ClientName
		{
			get { return _clientName; }
			set
			{
				// The limit counts characters, not bytes. With UTF-16 a 32-character name becomes
				// 64 bytes on the wire.
				if (value != null && value.Length > MaxClientNameLength)
				{
					throw new ArgumentException("Length limitation exceeded.");
				}
				_clientName = value;
			}
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);

			Enqueue(data, (ushort)(SerialNumber)); //  2 Bytes
			Enqueue(data, (ushort)(InstrumenType)); //  2 Bytes
			Enqueue(data, (ushort)(VendorId)); //  2 Bytes
			Enqueue(data, (ushort)(FeatureRestrictionCode)); //  2 Bytes
			Enqueue(data, (uint)(ScanCounter)); //  4 Bytes
			Enqueue(data, MainFirmwareVersion); //  4 Bytes
			Enqueue(data, FpgaVersion); //  4 Bytes
			Enqueue(data, (ushort)(HardwareInfo)); //  2 Bytes
			// The name has no length prefix and no terminator, so it must stay the last field.
			// Anything placed after it would be read as part of the name.
			var nameBytes = Encoding.Unicode.GetBytes(ClientName); //  x Bytes
			foreach (byte b in nameBytes)
			{
				Enqueue(data, b);
			}
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			// GetErrorCode():No extra bytes

			SerialNumber = DequeueUInt16(data);
			InstrumenType = DequeueUInt16(data);
			// VendorId and FeatureRestrictionCode are read signed, so a raw value of 0x8000 or
			// above becomes negative. The other 16-bit fields are read unsigned.
			VendorId = DequeueInt16(data);
			FeatureRestrictionCode = DequeueInt16(data);
			ScanCounter = DequeueInt32(data);
			MainFirmwareVersion = DequeueVersion(data);
			FpgaVersion = DequeueVersion(data);
			HardwareInfo = DequeueUInt16(data);
			// All remaining bytes are taken as the name. A name longer than 32 characters makes
			// the ClientName setter throw during parsing.
			ClientName = Encoding.Unicode.GetString(data.ToArray());
		}
	}
}
