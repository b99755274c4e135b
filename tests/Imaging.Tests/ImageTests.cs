using System.Drawing;
using Obroria.Imaging;
using Xunit;

namespace Imaging.Tests
{
	public class ImageTests
	{
		/// <summary>
		/// A grayscale image whose pixel (x, y) holds 1 + (x * 7 + y * 13 + x * y) % mod.
		/// </summary>
		internal static IGrayscaleImage Pattern(SampleResolution resolution, int width, int height, int mod = 250)
		{
			var image = (IGrayscaleImage)ImagingImage.CreateImage(1, resolution, width, height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					image.SetPixel(x, y, 1 + (x * 7 + y * 13 + x * y) % mod);
			return image;
		}

		[Theory]
		[InlineData(SampleResolution.Byte, typeof(GrayscaleImage8Bps), 255)]
		[InlineData(SampleResolution.Word, typeof(GrayscaleImage16Bps), 65535)]
		[InlineData(SampleResolution.ThirtyOne, typeof(GrayscaleImage31Bps), int.MaxValue)]
		public void CreatesEachTypeAndReadsWritesPixels(SampleResolution resolution, System.Type type, int max)
		{
			var image = (IGrayscaleImage)ImagingImage.CreateImage(1, resolution, 4, 3);
			Assert.IsType(type, image);
			Assert.Equal(max, image.MaxValue);
			image.SetPixel(3, 2, max);
			image.SetPixels(0, 1, new[] { 1, 2, 3, 4 });
			var row = new int[4];
			image.GetPixels(0, 1, row);
			Assert.Equal(new[] { 1, 2, 3, 4 }, row);
			Assert.Equal(max, image.GetPixel(new Point(3, 2)));
			Assert.Equal(1f, image.GetBrightness(3, 2));

			var floatImage = (GrayscaleImageFloat)ImagingImage.CreateImage(1, SampleResolution.Float, 2, 2);
			floatImage.SetPixel(1, 1, 0.25f);
			Assert.Equal(0.25f, floatImage.GetPixel(1, 1));
		}

		[Fact]
		public void ZeroHeightCopiesDoNothingAndNegativeDestinationsAreRefused()
		{
			var image = new GrayscaleImage8Bps(4, 3);
			using (var bitmap = new Bitmap(4, 3, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
				image.CopyFromBitmap(bitmap, 0, 0, 0, 0, 4, 0);
			var source = (ImagingImage)Pattern(SampleResolution.Byte, 2, 2);
			Assert.Throws<System.ArgumentOutOfRangeException>(() => source.CopyTo(0, 0, 2, 2, image, -1, 1));
			Assert.Equal(0, image.GetPixel(3, 0));
		}

		[Fact]
		public void ResizesCopiesRotatesConvertsAndSplits()
		{
			var image = Pattern(SampleResolution.Byte, 5, 3);
			int at(IImagingImage i, int x, int y) => ((IGrayscaleImage)i).GetPixel(x, y);

			var copy = image.Copy(1, 1, 3, 2);
			Assert.Equal(new Size(3, 2), copy.Size);
			Assert.Equal(at(image, 3, 2), at(copy, 2, 1));

			var rotated = ((ImagingImage)image).RotateFlip(RotateFlipType.Rotate90FlipNone);
			Assert.Equal(new Size(3, 5), rotated.Size);
			Assert.Equal(at(image, 0, 2), at(rotated, 0, 0));
			Assert.Equal(at(image, 4, 0), at(rotated, 2, 4));
			var flipped = ((ImagingImage)image).RotateFlip(RotateFlipType.RotateNoneFlipX);
			Assert.Equal(at(image, 0, 1), at(flipped, 4, 1));

			var wide = new GrayscaleImage16Bps(5, 3);
			((ImagingImage)image).ConvertFormat(wide);
			Assert.Equal(at(image, 2, 1) << 8, wide.GetPixel(2, 1));

			var resized = (ImagingImage)image.Copy();
			resized.Resize(6, 2);
			Assert.Equal(at(image, 4, 1), at(resized, 4, 1));
			Assert.Equal(0, at(resized, 5, 0));

			// Odd width and height: the last column / row is dropped, the source stays as it was.
			IGrayscaleImage[] columns = image.SplitImageInterleavedVertical();
			Assert.Equal(5, image.Width);
			Assert.Equal(new Size(2, 3), columns[0].Size);
			Assert.Equal(at(image, 2, 2), at(columns[0], 1, 2));
			Assert.Equal(at(image, 3, 2), at(columns[1], 1, 2));
			IGrayscaleImage[] rows = image.SplitImageInterleavedHorizontal();
			Assert.Equal(3, image.Height);
			Assert.Equal(new Size(5, 1), rows[1].Size);
			Assert.Equal(at(image, 4, 0), at(rows[0], 4, 0));
			Assert.Equal(at(image, 4, 1), at(rows[1], 4, 0));
		}
	}
}
