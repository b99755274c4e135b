/*
 * Checks grayscale image analysis: statistics and quantiles over whole images, regions and masks,
 * histograms including float edge cases, threshold clamping, centroids, brightness-contrast lookup
 * tables drawn to bitmaps and DIB sections, partial drawing at an offset, and correlation template
 * matching. Expected values are small hand-built images whose results can be worked out by hand.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Obroria.Drawing;
using Obroria.Imaging;
using Obroria.Imaging.TemplateMatching;
using Xunit;

namespace Imaging.Tests
{
	public class AnalysisTests
	{
		[Theory]
		[InlineData(SampleResolution.Byte)]
		[InlineData(SampleResolution.ThirtyOne)]
		public void ComputesHistogramAndStatistics(SampleResolution resolution)
		{
			// Values 1..20 in a 5x4 image, and a uniform image.
			var image = (IGrayscaleImage)ImagingImage.CreateImage(1, resolution, 5, 4);
			// Row-major fill: pixel i sits at (i % 5, i / 5) with value i + 1.
			for (int i = 0; i < 20; i++)
				image.SetPixel(i % 5, i / 5, i + 1);
			var statistics = image.GetStatistics();
			Assert.Equal(1, statistics.Min);
			Assert.Equal(20, statistics.Max);
			// 1 + 2 + ... + 20 = 210, and 210 / 20 = 10.5.
			Assert.Equal(10.5, statistics.Mean, 6);
			Assert.Equal(20, statistics.Count);
			// A quarter of 20 values is 5 values, and the fifth smallest is 5.
			Assert.Equal(5, statistics.GetQuantile(0.25));
			// Covers x 1..2 and y 1..2, which holds values 7, 8, 12 and 13.
			var region = image.GetStatistics(new RegionOfInterest(1, 1, 2, 2));
			Assert.Equal(7, region.Min);
			Assert.Equal(13, region.Max);

			var uniform = (IGrayscaleImage)ImagingImage.CreateImage(1, resolution, 3, 3);
			for (int i = 0; i < 9; i++)
				uniform.SetPixel(i % 3, i / 3, 9);
			Assert.Equal(9, uniform.GetStatistics().GetQuantile(0.5));
			Assert.Equal(9, uniform.GetStatistics().Median);

			if (resolution == SampleResolution.Byte)
			{
				var histogram = image.GetHistogram();
				Assert.Equal(256, histogram.BinCount);
				Assert.Equal(1, histogram.Bins[20]);
				Assert.Equal(0, histogram.Bins[21]);
				// 64 bins over 256 values are 4 wide, so bin 1 covers 4..7 and holds four pixels.
				Assert.Equal(4, image.GetHistogram(64).Bins[1]);
				// The region holds only values 1 and 2, and GetCount over bins 1 through 2
				// inclusive counts both.
				Assert.Equal(2, image.GetHistogram(new RegionOfInterest(0, 0, 2, 1)).GetCount(1, 2));
			}
		}

		[Fact]
		public void FloatHistogramPutsOutOfRangeValuesInTheEndBins()
		{
			var image = new GrayscaleImageFloat(2, 2);
			image.SetPixel(0, 0, 2f);
			image.SetPixel(1, 0, -1f);
			image.SetPixel(0, 1, float.NaN);
			image.SetPixel(1, 1, 0.5f);
			var histogram = image.GetHistogram();
			// Of 2, -1, NaN and 0.5, two land in the first bin and one in the last, and the
			// full-range count still includes all four.
			Assert.Equal(2, histogram.Bins[0]);
			Assert.Equal(1, histogram.Bins[histogram.BinCount - 1]);
			Assert.Equal(4, histogram.GetCount(0, histogram.BinCount - 1));
		}

		[Fact]
		public void ThresholdsOutsideTheBinsAreClamped()
		{
			var image = new GrayscaleImage8Bps(2, 2);
			image.SetPixels(0, 0, new[] { 10, 20 });
			image.SetPixels(0, 1, new[] { 30, 40 });
			var statistics = image.GetStatistics();
			// A threshold past the 255 top bin or below 0 is clamped, so all four pixels stay
			// counted.
			statistics.HighThreshold = 300;
			Assert.Equal(4, statistics.Count);
			statistics.LowThreshold = -5;
			Assert.Equal(4, statistics.Count);
			Assert.Equal(10, statistics.Min);
		}

		[Fact]
		public void MaskedMedianOf31BitImageUsesOnlyMaskedPixels()
		{
			// Values 1..12 in a 4x3 image; the mask selects the last row, 9..12.
			var image = new GrayscaleImage31Bps(4, 3);
			for (int i = 0; i < 12; i++)
				image.SetPixel(i % 4, i / 4, i + 1);
			var mask = new GrayscaleImage31Bps(4, 3);
			mask.SetPixels(0, 2, new[] { 1, 1, 1, 1 });
			// Masked values 9..12 have two middles, 10 and 11, and the median is the lower one.
			Assert.Equal(10, image.GetStatistics(new RegionOfInterest(0, 0, 4, 3) { Mask = mask }).Median);
		}

		[Fact]
		public void FindsCentroidOfThresholdedPixels()
		{
			var image = new GrayscaleImage8Bps(20, 16);
			for (int y = 4; y < 6; y++)
				for (int x = 10; x < 14; x++)
					image.SetPixel(x, y, 200);
			var statistics = (GrayscaleImageStatistics)image.GetStatistics();
			// The block spans x 10..13 and y 4..5, mean 11.5 and 4.5; the expected 12 and 5 add
			// half a pixel, so the centroid is measured at pixel centres.
			Assert.Equal(new PointF(12f, 5f), statistics.GetCentroid(100, 255));
			statistics.SetThresholds(100, 255);
			Assert.Equal(new PointF(12f, 5f), statistics.Centroid);
			var region = (GrayscaleImageStatistics)image.GetStatistics(new RegionOfInterest(8, 3, 10, 10));
			region.SetThresholds(100, 255);
			// The region starts at (8, 3) yet gives the same centroid, so centroids are in image
			// coordinates, not region-relative.
			Assert.Equal(new PointF(12f, 5f), region.Centroid);
		}

		[Fact]
		public void BrightnessContrastLutDrawsImageToBitmapAndDibSection()
		{
			var lut = new BrightnessContrastLut(8, MonochromWedgeColor.Green, 0.5f, 0.5f);
			// At brightness 0.5 and contrast 0.5 the green channel equals the input, 100 (0x64);
			// raising brightness to 0.6 gives 125 (0x7D).
			Assert.Equal(unchecked((int)0xFF006400), lut[100]);
			int changes = 0;
			lut.LookupTableChanged += (s, e) => changes++;
			lut.SetBrightnessContrast(0.6f, 0.5f);
			Assert.True(changes > 0);
			Assert.Equal(unchecked((int)0xFF007D00), lut[100]);
			float low, high, brightness, contrast;
			BrightnessContrastLut.GetLowHigh(0.5f, 0.5f, out low, out high);
			Assert.Equal(0f, low, 5);
			Assert.Equal(1f, high, 5);
			BrightnessContrastLut.GetBrightnessContrast(low, high, out brightness, out contrast);
			Assert.Equal(0.5f, brightness, 5);
			Assert.Equal(0.5f, contrast, 5);
			Assert.Throws<ArgumentException>(() => lut.Brightness = 2f);
			Assert.Throws<ArgumentException>(() => lut.Contrast = -1f);

			lut.SetBrightnessContrast(0.5f, 0.5f);
			var image = new GrayscaleImage8Bps(4, 3);
			image.SetPixel(2, 1, 100);
			using (Bitmap bitmap = image.ToBitmap(lut))
				Assert.Equal(Color.FromArgb(255, 0, 100, 0), bitmap.GetPixel(2, 1));
			using (var dib = new DibSection(4, 3))
			{
				image.ToDibSection(dib, lut, MergeOperation.Copy);
				// Row 1 times width 4 plus column 2 is pixel 6, and 4 bytes per pixel puts it at
				// byte offset 24.
				Assert.Equal(unchecked((int)0xFF006400), Marshal.ReadInt32(dib.RawData, (1 * 4 + 2) * 4));
				var red = new BrightnessContrastLut(8, MonochromWedgeColor.Red, 0.5f, 0.5f);
				image.ToDibSection(dib, red, MergeOperation.AlphaBlend);
				// Alpha-blending the red table over the green copy keeps green 100 and adds red
				// 100.
				Assert.Equal(Color.FromArgb(255, 100, 100, 0), dib.Bitmap.GetPixel(2, 1));
			}
		}

		[Theory]
		[InlineData(SampleResolution.Byte)]
		[InlineData(SampleResolution.Word)]
		[InlineData(SampleResolution.ThirtyOne)]
		public void DrawsPartOfImageIntoBitmapAtOffset(SampleResolution resolution)
		{
			var image = ImageTests.Pattern(resolution, 9, 7);
			// Copies the 6x5 block starting at (2, 1) to (3, 2); the check ignores alpha by
			// masking to the RGB bits.
			using (Bitmap bitmap = image.ToBitmap(2, 1, 6, 5, 3, 2, new LookUpTable(8)))
				for (int y = 0; y < 5; y++)
					for (int x = 0; x < 6; x++)
						Assert.Equal(image.GetPixel(2 + x, 1 + y), bitmap.GetPixel(3 + x, 2 + y).ToArgb() & 0xFFFFFF);
		}

		[Fact]
		public void CorrelationMatcherFindsTemplate()
		{
			var image = ImageTests.Pattern(SampleResolution.Byte, 20, 16, 97);
			var template = image.Copy(5, 4, 5, 5);
			var matcher = new CorrelationCoefficientMatcher();

			var scores = (GrayscaleImageFloat)matcher.Apply(image, template);
			// The template taken at (5, 4) is 5x5, so the best score lies at its centre, (5 + 2, 4
			// + 2).
			Assert.Equal(new Point(7, 6), MaxAt(scores));
			Assert.Equal(1f, scores.GetPixel(7, 6), 4);

			// The same template taken from a region of the image itself; the result is ROI-sized.
			var roi = new RegionOfInterest(2, 2, 15, 12);
			scores = (GrayscaleImageFloat)matcher.Apply(image, roi, image, new RegionOfInterest(5, 4, 5, 5));
			Assert.Equal(roi.Size, scores.Size);
			// The same centre, (7, 6), minus the region origin (2, 2) gives (5, 4) in the
			// region-sized result.
			Assert.Equal(new Point(5, 4), MaxAt(scores));
			Assert.Equal(1f, scores.GetPixel(5, 4), 4);
		}

		/// <summary>
		/// Scans row by row with a strict comparison, so ties keep the first maximum found,
		/// starting from (0, 0).
		/// </summary>
		static Point MaxAt(GrayscaleImageFloat scores)
		{
			Point best = Point.Empty;
			for (int y = 0; y < scores.Height; y++)
				for (int x = 0; x < scores.Width; x++)
					if (scores.GetPixel(x, y) > scores.GetPixel(best.X, best.Y))
						best = new Point(x, y);
			return best;
		}
	}
}
