using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obroria.Imaging;

namespace Obroria.Imaging.IO
{
	/// <summary>
	/// Encoder for TIFF images.
	/// </summary>
	public class TiffEncoder : ImageEncoder
	{
		protected const int StripLengthMax = 512 * 1024;

		private ByteOrder _byteOrder = ByteOrder.LittleEndian;
		private TiffCompression _compression = TiffCompression.Uncompressed;

		private Obroria.IO.BinaryWriter2 _writer;
		private BitConverter2 _converter = new BitConverter2();

		private bool _initialized = false;
		private long _nextIfdOffsetPosition;

		/// <summary>
		/// Initializes a TiffEncoder.
		/// </summary>
		 
		public TiffEncoder(string filename)
			: base(filename)
		{
		}

		/// <summary>
		/// Gets the byte order used in the image file.
		/// </summary>
		public ByteOrder ByteOrder
		{
			get { return _byteOrder; }
		}

		/// <summary>
		/// Gets the compression used on image data.
		/// </summary>
		public TiffCompression Compression
		{
			get { return _compression; }
		}

		protected Obroria.IO.BinaryWriter2 Writer
		{
			get { return _writer; }
		}

		protected BitConverter2 BitConverter
		{
			get { return _converter; }
		}

		protected bool Initialized
		{
			get { return _initialized; }
		}

		protected override ImageInfo CreateImageInfo()
		{
			return new TiffInfo();
		}

		protected void Initialize()
		{
			if (Initialized)
				return;

			//setup output
			_converter = new BitConverter2(ByteOrder);
			_writer = new  Obroria.IO.BinaryWriter2(Stream, ByteOrder);

			//write header
			WriteHeader();

			_initialized = true;
		}

		protected void WriteHeader()
		{
			//byte order
			WriteShort(ByteOrder == ByteOrder.LittleEndian ? 0x4949 : 0x4D4D);
			//magic number
			WriteShort(42);

			//set the offset position to the next IFD and leave a place holder
			_nextIfdOffsetPosition = Stream.Position;
			WriteLong(0);
		}

		public override void EncodeImage(ImagingImage image, ImageInfo info)
		{
			EncodeImage(image, info, false);
		}
		
		public override void EncodeThumbnail(ImagingImage image, ImageInfo info)
		{
			EncodeImage(image, info, true);
		}
		
		protected void EncodeImage(ImagingImage image, ImageInfo info, bool isThumbnail)
		{
			TiffInfo tiffInfo = info as TiffInfo;
			if (info != null && tiffInfo == null)
				throw new ArgumentException();
			if (image == null)
				throw new ArgumentNullException();
			// Only whole-byte sample sizes are supported, because pixels are copied as pixelLength
			// whole bytes.
			if ((int)image.SampleResolution % 8 != 0)
				throw new NotImplementedException();

			Progress = 0;

			//initialize now because initialization needs the image resolution
			if (!Initialized)
				Initialize();

			//update the IFD offset
			UpdateNextIfdOffset(Stream.Position);

			//and write the IFD
			//check if we need to use more than one strip. writing more than this
			//few bytes at once makes LoadImage work faster in .NET 1.1 than .NET 1.0
			//note: this doesn't work if lines are compressed, but we don't compress anything
			int lineSize = (image.Width * (int)image.SampleResolution)/8;
			int pixelLength = (int)image.SampleResolution/8; //how many bytes one pixel takes in data[] (x for [x])

			// Each strip holds as many whole rows as fit in StripLengthMax, but at least one row
			// even when a single row is wider. Example: 8-bit, 2000 px wide gives lineSize 2000
			// and 262 rows per strip (524,000 bytes).
			int rowsPerStrip = Math.Max(StripLengthMax / lineSize, 1);
			int stripCount = image.Height / rowsPerStrip;
			int leftOverRows = image.Height % rowsPerStrip;
			if (leftOverRows != 0)
				++stripCount; //we need to write the few leftover rows in an extra strip


			Ifd ifd = new Ifd(BitConverter);
			int[] stripByteCounts = new int[stripCount];
			stripByteCounts.Initialize();
			int[] stripOffsets = new int[stripCount];
			stripOffsets.Initialize();
			int nst = 0;
			if (isThumbnail) nst |= 1;
			ifd.AddTag(TiffTag.NewSubfileType, nst);
			ifd.AddTag(TiffTag.ImageWidth, image.Width);
			ifd.AddTag(TiffTag.ImageLength, image.Height);
			ifd.AddTag(TiffTag.BitsPerSample, (int)image.SampleResolution);
			ifd.AddTag(TiffTag.SamplesPerPixel, image.SamplesPerPixel);
			ifd.AddTag(TiffTag.Compression, (int)Compression);
			ifd.AddTag(TiffTag.PhotometricInterpretation, (int)TiffPhotometricInterpretation.BlackIsZero);
			if (tiffInfo == null || tiffInfo.ResolutionUnit == TiffResolutionUnit.NoAbsoluteUnit)
			{
				// Resolution is stored as a rational with denominator 100, so 300.5 dpi becomes
				// 30050/100.
				ifd.AddTag(TiffTag.XResolution, (int)(image.HorizontalResolution * 100), 100);
				ifd.AddTag(TiffTag.YResolution, (int)(image.VerticalResolution * 100), 100);
				ifd.AddTag(TiffTag.ResolutionUnit, (int)TiffResolutionUnit.Inch);
			}
			else
			{
				ifd.AddTag(TiffTag.XResolution, (int)(tiffInfo.HorizontalResolution * 100), 100);
				ifd.AddTag(TiffTag.YResolution, (int)(tiffInfo.VerticalResolution * 100), 100);
				ifd.AddTag(TiffTag.ResolutionUnit, (int)tiffInfo.ResolutionUnit);
			}

			ifd.AddTag(TiffTag.StripByteCounts, stripByteCounts);
			ifd.AddTag(TiffTag.StripOffsets, stripOffsets);
			ifd.AddTag(TiffTag.RowsPerStrip, rowsPerStrip);
			//add additional info
			if (tiffInfo != null)
			{
				if (tiffInfo.Artist != null)
					ifd.AddTag(TiffTag.Artist, tiffInfo.Artist);
				if (tiffInfo.ComputerName != null)
					ifd.AddTag(TiffTag.HostComputer, tiffInfo.ComputerName);
				if (tiffInfo.Copyright != null)
					ifd.AddTag(TiffTag.Copyright, tiffInfo.Copyright);
				if (tiffInfo.DateTime != DateTime.MinValue)
					ifd.AddTag(TiffTag.DateTime, tiffInfo.DateTime.ToString("yyyy:MM:dd HH:mm:ss"));
				if (tiffInfo.DocumentName != null)
					ifd.AddTag(TiffTag.DocumentName, tiffInfo.DocumentName);
				if (tiffInfo.ImageDescription != null)
					ifd.AddTag(TiffTag.ImageDescription, tiffInfo.ImageDescription);
				Dictionary<int, string>.KeyCollection keys = tiffInfo.GetPrivateTagIds();
				if (keys != null)
				{
					foreach (int tag in keys)
						ifd.AddTag((TiffTag)tag, tiffInfo.GetPrivateTag(tag));
				}
				if (tiffInfo.PageName != null)
					ifd.AddTag(TiffTag.PageName, tiffInfo.PageName);
				if (tiffInfo.PageNo != -1)
					ifd.AddTag(TiffTag.PageNumber, new[] { tiffInfo.PageNo, tiffInfo.PageCount });
				if (tiffInfo.ScannerManufacturer != null)
					ifd.AddTag(TiffTag.Make, tiffInfo.ScannerManufacturer);
				if (tiffInfo.ScannerModel != null)
					ifd.AddTag(TiffTag.Model, tiffInfo.ScannerModel);
				if (tiffInfo.Software != null)
					ifd.AddTag(TiffTag.Software, tiffInfo.Software);
			}
			// The IFD is written before the pixel data with zeroed strip arrays. Update then
			// rewrites the counts and offsets once the strips are placed.
			_nextIfdOffsetPosition = ifd.Write(Writer);

			//start writing image data
			byte[] stripData = new byte[lineSize*rowsPerStrip];
			int stripY = 0; //the top most y of the strip

			for (int strip = 0; strip < stripCount; ++strip)
			{
				//Many cores: divide this particular strip into equal parts, with
				//processorCount number of divisions. We can do this because the
				//copy to stripData doesn't have memory write conflicting regions.

				stripOffsets[strip] = (int)Stream.Position;

				// Only the last strip can be shorter. Example: height 1000 with 262 rows per strip
				// gives 262, 262, 262, 214.
				int thisStripHeight = Math.Min(stripY + rowsPerStrip, image.Height) - stripY; //the height of this strip (last strip could be the odd one out)

				int done;
				ManualResetEvent mre;
				object sync = new object();
				int numberOfCores = Math.Min(thisStripHeight, Environment.ProcessorCount);
				// Integer division; the remainder rows go to the last partition, which this thread
				// copies below. Example: 214 rows on 4 cores gives partitions of 53, 53, 53, 55.
				int partitionHeight = thisStripHeight / numberOfCores;

				// Counts only the pooled work items, so the event is set when the last of them
				// finishes. This thread's own part is waited for by running it inline.
				done = numberOfCores-1;
				mre = null;
				if (numberOfCores > 1)
				{
					mre = new ManualResetEvent(false); //initial state set to false=nonsignaled
					for (int k = 0; k < numberOfCores-1; ++k)
					{
						bool lockTaken = false;
						try
						{
							Monitor.Enter(sync, ref lockTaken);

							// y is declared inside the loop so each queued lambda captures its own
							// value and not the last k.
							int y = k * partitionHeight;
							ThreadPool.QueueUserWorkItem((param) =>
							{
								CopyImageDataToStrip(image, stripY + y, partitionHeight, stripData, y, pixelLength, false);
								if (Interlocked.Decrement(ref done) == 0)
									mre.Set();
							});
						}
						finally
						{
							if (lockTaken)
								Monitor.Exit(sync);
						}
					}
				}


				// This thread copies the last partition, the one that includes the leftover rows,
				// and is the only one that reports progress, so Progress is never set from several
				// threads.
				int y2 = (numberOfCores - 1)*partitionHeight;
				CopyImageDataToStrip(image, stripY + y2, thisStripHeight-y2, stripData, y2, pixelLength, true);
				if (mre != null)
				{
					// The strip buffer is reused for the next strip, so every worker has to finish
					// before its bytes are written and the next strip overwrites it.
					mre.WaitOne();
					mre.Close();
				}

				int thisStripByteCount = lineSize * thisStripHeight;

				Writer.Write(stripData, 0, thisStripByteCount);
				stripByteCounts[strip] = thisStripByteCount;

				stripY += rowsPerStrip;
			}

			//update strip offsets
			ifd.Update(Writer, stripByteCounts, stripOffsets);
		}

		private void CopyImageDataToStrip(ImagingImage image, int stripY, int stripHeight, byte[] stripData, int dy, int pixelLength, bool reportProgress)
		{
			IGrayscaleImage imageGrayscale = (IGrayscaleImage)image;
			bool shouldConvertEndianness = _byteOrder != BitConverter2.SystemByteOrder;
			int imageWidth = image.Width;
			int lineSize = imageWidth * pixelLength;
			int[] lineData = new int[imageWidth];

			int endLine = stripY + stripHeight;
			// i starts at this partition's row offset inside stripData, so the threads write to
			// disjoint byte ranges.
			for (int i = dy * lineSize, y = stripY; y < endLine; ++y)
			{
				imageGrayscale.GetPixels(0, y, lineData);
				if (!shouldConvertEndianness)
				{
					for (int x = 0; x < imageWidth; ++x)
					{
						for (int j = 0; j < pixelLength; ++j)
							stripData[i++] = (byte)(lineData[x] >> (8 * j));
					}
				}
				else
				{ //need to change endianness
					for (int x = 0; x < imageWidth; ++x)
					{
						// Moves to the end of the pixel and writes bytes backwards, so the most
						// significant byte comes first. The second step then skips forward past
						// the pixel.
						i += pixelLength;
						for (int j = 0; j < pixelLength; ++j)
							stripData[--i] = (byte)(lineData[x] >> (8*j));

						i += pixelLength;
					}
				}

				if (reportProgress)
					Progress = (100 * y) / image.Height;
			}
		}

		//update the location in the file of the next IFD.
		protected void UpdateNextIfdOffset(long nextIfdOffset)
		{
			long curPos = Stream.Position;
			// Seeks back to the pointer, writes it, and restores the position so that appending
			// continues at the end.
			Stream.Position = _nextIfdOffsetPosition;
			WriteLong((int)nextIfdOffset);
			Stream.Position = curPos;
		}

		//compresses one scanline
		protected byte[] CompressLine(byte[] data)
		{
			return data;
		}

		//helper methods to write values to the stream.

		protected void WriteShort(int value)
		{
			Debug.Assert(value <= 0xFFFF);
			Writer.Write((ushort)value);
		}

		protected void WriteLong(int value)
		{
			Writer.Write((int)value);
		}
	}
}
