/*
 * Uploads an image to a display page on the Data channel. Before writing, SerializeCore fills
 * Checksum by running CRC-16-CCITT over the page, position, size, compression flag, data length,
 * the four keys and the image bytes. It then writes ShowDirectly and the same fields in the same
 * order, followed by the checksum and the raw image bytes. CalculateCheckSum and SerializeCore
 * must list the fields identically, otherwise the checksum no longer matches what is sent.
 */
using System.Collections.Generic;
using System.Drawing;
using Obroria.Api.DentalScanner741.Communication.Interfaces;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	internal class UploadImageTelegram : DentalScannerSendTelegram<UploadImageAnswerTelegram>// 0x70
	{

		public byte[] ImageData { get; set; }

		public ushort Page { get; set; }

		public Size Size { get; set; }

		public Point Position { get; set; }

		public bool IsCompressed { get; set; }
		public bool ShowDirectly { get; set; }

		public short Key1 { get; set; }

		public short Key2 { get; set; }

		public short Key3 { get; set; }

		public short Key4 { get; set; }

		public uint Checksum { get; set; }

		public UploadImageTelegram(int page, Point position, Size size, bool iscompressed, bool showdirectly, byte[] imageData, short key1, short key2, short key3, short key4)
			: base(TelegramType.Data, (byte)DataChannelSubType.UploadImage)
		{

			ShowDirectly = showdirectly;
			Page = (ushort)page;
			Position = position;
			Size = size;
			IsCompressed = iscompressed;
			ImageData = imageData;
			Key1 = key1;
			Key2 = key2;
			Key3 = key3;
			Key4 = key4;
		}

        public UploadImageTelegram() : this(0, new Point(0, 0), new Size(0, 0), false, false, new byte[] { },
            0, 0, 0, 0)
        {

        }

		/// <summary>
		/// Overrides the byte order, so the multi-byte fields here are written little-endian.
		/// </summary>
		protected override ByteOrder DefaultByteOrder
		{
			get
			{
				return ByteOrder.LittleEndian; //das Zielsystem ist ein LittleEndian (eingebettetes System)
			}
		}
		/// <summary>
		/// ShowDirectly and Checksum itself are left out of the checksummed bytes. The 16-bit CRC
		/// result is stored in a uint and sent as 4 bytes.
		/// </summary>
		private void CalculateCheckSum()
		{
			var tmpQueue = new Queue<byte>();

			Enqueue(tmpQueue, Page); // USHORT
			Enqueue(tmpQueue, (ushort)Position.X); // USHORT
			Enqueue(tmpQueue, (ushort)Position.Y); // USHORT
			Enqueue(tmpQueue, (ushort)Size.Width); // USHORT
			Enqueue(tmpQueue, (ushort)Size.Height); // USHORT
			Enqueue(tmpQueue, (ushort)(IsCompressed ? 1 : 0)); // USHORT
			Enqueue(tmpQueue, (ImageData.Length)); // 4 byte
			Enqueue(tmpQueue, Key1); // USHORT
			Enqueue(tmpQueue, Key2); // USHORT
			Enqueue(tmpQueue, Key3); // USHORT
			Enqueue(tmpQueue, Key4); // USHORT

			foreach (byte b in ImageData)
			{
				Enqueue(tmpQueue, b);  // x byte
			}
            {
                var checksumAlgorithm = new Crc16Ccitt(InitialCrcValue.NonZero1);
                Checksum = checksumAlgorithm.ComputeChecksum(tmpQueue.ToArray());
            }
		}

		protected override void SerializeCore(Queue<byte> data)
		{
			// Must run before the header is written, so the Checksum written below reflects the
			// current properties.
			CalculateCheckSum();

			base.SerializeCore(data);
			Enqueue(data, (ushort)(ShowDirectly ? 1 : 0)); // USHORT
			Enqueue(data, Page); // USHORT
			// The casts to ushort wrap negative or oversized values. For example, X = -1 is sent
			// as 65535.
			Enqueue(data, (ushort)Position.X); // USHORT
			Enqueue(data, (ushort)Position.Y); // USHORT
			Enqueue(data, (ushort)Size.Width); // USHORT
			Enqueue(data, (ushort)Size.Height); // USHORT
			Enqueue(data, (ushort)(IsCompressed ? 1 : 0)); // USHORT
			// The length is written as a 4-byte int. For example, a 128×128 image at 2 bytes per
			// pixel gives 32768.
			Enqueue(data, (ImageData.Length)); // 4 byte
			Enqueue(data, Key1); // USHORT
			Enqueue(data, Key2); // USHORT
			Enqueue(data, Key3); // USHORT
			Enqueue(data, Key4); // USHORT
			Enqueue(data, Checksum); // 4 byte

			foreach (byte b in ImageData)
			{
				Enqueue(data, b);  // x byte
			}
		}
	}
}
