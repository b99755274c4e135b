/*
 * Checks the image codecs: a two-page TIFF written by TiffEncoder is read back by TiffDecoder and
 * also by LibTiff directly, so pixels and tags must agree with an independent reader. Further
 * tests read a LibTiff-written file carrying an extra tag, reject non-TIFF bytes, and decode a
 * hand-built IP file from its text header and 16-bit pixels. Each file goes to a unique temp path
 * and is deleted in finally.
 */
using System;
using System.IO;
using System.Text;
using Obroria.Imaging;
using Obroria.Imaging.IO;
using Xunit;
using LibTiff = BitMiracle.LibTiff.Classic;

namespace Imaging.Tests
{
	public class CodecTests
	{
		[Fact]
		public void SavesTiffPagesAndLoadsThemBackLikeLibTiff()
		{
			string path = Path.Combine(Path.GetTempPath(), "imaging-tests-" + Guid.NewGuid() + ".tif");
			// One 8-bit and one 16-bit page, so both sample sizes go through the encoder.
			var pages = new[] { ImageTests.Pattern(SampleResolution.Byte, 7, 5), ImageTests.Pattern(SampleResolution.Word, 6, 4, 60000) };
			try
			{
				using (var encoder = new TiffEncoder(path))
				{
					// Each page gets different metadata, so reading info per page shows each
					// directory keeps its own tags.
					encoder.EncodeImage((ImagingImage)pages[0], new TiffInfo { ScannerManufacturer = "AB", Software = "Imaging tests", PageNo = 0, PageCount = 2 });
					encoder.EncodeImage((ImagingImage)pages[1], new TiffInfo { ScannerModel = "XYZ", PageNo = 1, PageCount = 2 });
				}

				using (var decoder = new TiffDecoder(path))
				{
					Assert.True(decoder.Identify());
					Assert.Equal(2, decoder.Count);
					for (int page = 0; page < 2; page++)
					{
						var image = (IGrayscaleImage)decoder.DecodeImage(page);
						var info = (TiffInfo)decoder.DecodeImageInfo(page);
						Assert.Equal(pages[page].SampleResolution, image.SampleResolution);
						Assert.Equal(pages[page].Size, image.Size);
						for (int y = 0; y < image.Height; y++)
							for (int x = 0; x < image.Width; x++)
								Assert.Equal(pages[page].GetPixel(x, y), image.GetPixel(x, y));
						Assert.Equal(page, info.PageNo);
						Assert.Equal(2, info.PageCount);
					}
					Assert.Equal("AB", ((TiffInfo)decoder.DecodeImageInfo(0)).ScannerManufacturer);
					Assert.Equal("XYZ", ((TiffInfo)decoder.DecodeImageInfo(1)).ScannerModel);
				}

				using (var tiff = LibTiff.Tiff.Open(path, "r"))
				{
					Assert.Equal(2, tiff.NumberOfDirectories());
					for (short page = 0; page < 2; page++)
					{
						tiff.SetDirectory(page);
						var image = pages[page];
						Assert.Equal(image.Width, tiff.GetField(LibTiff.TiffTag.IMAGEWIDTH)[0].ToInt());
						// The bits-per-sample tag must equal the SampleResolution value, 8 or 16
						// here.
						Assert.Equal((int)image.SampleResolution, tiff.GetField(LibTiff.TiffTag.BITSPERSAMPLE)[0].ToInt());
						var pageNumber = tiff.GetField(LibTiff.TiffTag.PAGENUMBER);
						Assert.Equal(new[] { page, 2 }, new[] { pageNumber[0].ToInt(), pageNumber[1].ToInt() });
						var line = new byte[tiff.ScanlineSize()];
						// Bytes per sample: 1 for the 8-bit page, 2 for the 16-bit page read at
						// offset 2x.
						int bytes = (int)image.SampleResolution / 8;
						for (int y = 0; y < image.Height; y++)
						{
							tiff.ReadScanline(line, y);
							for (int x = 0; x < image.Width; x++)
								Assert.Equal(image.GetPixel(x, y), bytes == 1 ? line[x] : BitConverter.ToUInt16(line, 2 * x));
						}
					}
					// Back to the first directory, where the manufacturer was written into the
					// MAKE tag.
					tiff.SetDirectory(0);
					Assert.Equal("AB", tiff.GetField(LibTiff.TiffTag.MAKE)[0].ToString());
					Assert.Equal("Imaging tests", tiff.GetField(LibTiff.TiffTag.SOFTWARE)[0].ToString());
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ReadsATiffWithANumericPrivateTag()
		{
			string path = Path.Combine(Path.GetTempPath(), "imaging-tests-" + Guid.NewGuid() + ".tif");
			try
			{
				using (var tiff = LibTiff.Tiff.Open(path, "w"))
				{
					tiff.SetField(LibTiff.TiffTag.IMAGEWIDTH, 2);
					tiff.SetField(LibTiff.TiffTag.IMAGELENGTH, 1);
					tiff.SetField(LibTiff.TiffTag.BITSPERSAMPLE, 8);
					tiff.SetField(LibTiff.TiffTag.SAMPLESPERPIXEL, 1);
					tiff.SetField(LibTiff.TiffTag.PHOTOMETRIC, LibTiff.Photometric.MINISBLACK);
					// Adds a four-byte ICC profile field next to the basic tags; the decoder must
					// still read the width and pixels.
					tiff.SetField(LibTiff.TiffTag.ICCPROFILE, 4, new byte[] { 1, 2, 3, 4 });
					tiff.WriteScanline(new byte[] { 5, 6 }, 0);
				}

				using (var decoder = new TiffDecoder(path))
				{
					Assert.True(decoder.Identify());
					Assert.Equal(2, ((TiffInfo)decoder.DecodeImageInfo(0)).Width);
					// The second byte written, 6, is pixel (1, 0).
					Assert.Equal(6, ((IGrayscaleImage)decoder.DecodeImage(0)).GetPixel(1, 0));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void IdentifyAnswersFalseForOtherData()
		{
			// The stream constructor lets Identify run on plain bytes without a file.
			using (var decoder = new TiffDecoder(new MemoryStream(Encoding.ASCII.GetBytes("not a tiff file"))))
				Assert.False(decoder.Identify());
		}

		[Fact]
		public void DecodesIpFile()
		{
			string path = Path.Combine(Path.GetTempPath(), "imaging-tests-" + Guid.NewGuid() + ".ipl");
			const int headerLength = 256, width = 3, height = 2;
			// Code page 1252 keeps the micro sign as one byte. YPIXEL = 3 and XPIXEL = 2 give the
			// asserted width 3 and height 2.
			var header = Encoding.GetEncoding(1252).GetBytes(
				"OBRORIA micron Data File\r\nHEADER =256\r\nYPIXEL =3\r\nXPIXEL =2\r\nBYTE PER PIXEL =2\r\n" +
				"YRESOLUTION =0.5 (0.4882)\r\nMAGNIFICATION =500 (\u00b5m)\r\nCOMMENT\r\nfirst scan");
			// The 256-byte header area is zero-padded after the text, then 2 bytes per pixel
			// follow.
			var file = new byte[headerLength + width * height * 2];
			header.CopyTo(file, 0);
			// Pixel i holds 1000i + 7, row-major, so (2, 1) is i = 5 and reads 5007.
			for (int i = 0; i < width * height; i++)
				BitConverter.GetBytes((ushort)(1000 * i + 7)).CopyTo(file, headerLength + 2 * i);
			File.WriteAllBytes(path, file);
			try
			{
				using (var decoder = new IpDecoder(path))
				{
					Assert.True(decoder.Identify());
					var info = (IpInfo)decoder.DecodeImageInfo();
					var image = (IGrayscaleImage)decoder.DecodeImage();
					Assert.Equal(SampleResolution.Word, image.SampleResolution);
					Assert.Equal(new System.Drawing.Size(width, height), image.Size);
					Assert.Equal(5007, image.GetPixel(2, 1));
					Assert.Equal(Metric.Micro, info.DefaultUnit);
					Assert.Equal(500, info.Magnification);
					// The resolution comes from the value in parentheses, 0.4882, not 0.5, turned
					// into pixels per inch via 25400 micrometres per inch.
					Assert.Equal(25400 / 0.4882f, info.HorizontalResolution, 1);
					Assert.Equal("first scan", info.Comment);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
