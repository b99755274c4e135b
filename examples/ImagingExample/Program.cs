/*
 * Builds a 64x48 16-bit grayscale image with a bright spot, prints its statistics, median-smooths
 * a copy and takes Kirsch edges around the spot. It then finds the best template match by scanning
 * the score image, writes both images as a two-page TIFF and reads page 1 back. Last, it converts
 * the image to 8 bit and colours it through a lookup table.
 */
using System;
using System.Drawing;
using System.IO;
using Obroria.Imaging;
using Obroria.Imaging.IO;
using Obroria.Imaging.Operators;
using Obroria.Imaging.TemplateMatching;

namespace ImagingExample
{
	/// <summary>
	/// Runs a few jobs of the imaging library on a generated 16 bit image and prints the results.
	/// Usage: ImagingExample [output.tif]
	/// </summary>
	static class Program
	{
		static void Main(string[] args)
		{
			string path = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "imaging-example.tif");

			// A 64x48 gradient with a bright 6x6 spot and some noise.
			var random = new Random(1);
			var image = (GrayscaleImage16Bps)ImagingImage.CreateImage(1, SampleResolution.Word, 64, 48);
			// Values stay within 16 bits: at most 63*500 + 1999 + 20000 = 53499 below 65535.
			for (int y = 0; y < image.Height; y++)
				for (int x = 0; x < image.Width; x++)
					image.SetPixel(x, y, x * 500 + random.Next(2000) + (x >= 40 && x < 46 && y >= 10 && y < 16 ? 20000 : 0));
			Console.WriteLine("Image: {0}x{1}, {2} bit", image.Width, image.Height, (int)image.SampleResolution);

			var statistics = image.GetStatistics();
			Console.WriteLine("Statistics: min {0}, max {1}, mean {2:F1}, median {3}", statistics.Min, statistics.Max, statistics.Mean, statistics.Median);

			var smoothed = (IGrayscaleImage)image.Copy();
			smoothed.ApplyFilter(new MedianFilter(5));
			Console.WriteLine("Median 5x5 at (20,20): {0} -> {1}", image.GetPixel(20, 20), smoothed.GetPixel(20, 20));

			var edges = (IGrayscaleImage)new KirschOperator().Apply(image, new RegionOfInterest(36, 6, 14, 14));
			// The region starts at (36,6), so local (4,6) is image pixel (40,12), the spot's left
			// column.
			Console.WriteLine("Kirsch edge strength at the spot's left edge: {0}", edges.GetPixel(4, 6));

			// The 10x10 block from (38,8) covers the spot at 40..45 by 10..15 with a two-pixel
			// margin.
			var template = image.Copy(38, 8, 10, 10);
			var scores = (GrayscaleImageFloat)new CorrelationCoefficientMatcher().Apply(image, template);
			Point best = Point.Empty;
			// Starting at (0,0) and keeping only strictly higher scores, the first maximum in row
			// order wins.
			for (int y = 0; y < scores.Height; y++)
				for (int x = 0; x < scores.Width; x++)
					if (scores.GetPixel(x, y) > scores.GetPixel(best.X, best.Y))
						best = new Point(x, y);
			Console.WriteLine("Template found centred at {0}, score {1:F3}", best, scores.GetPixel(best.X, best.Y));

			using (var encoder = new TiffEncoder(path))
			{
				encoder.EncodeImage(image, new TiffInfo { Software = "ImagingExample", PageNo = 0, PageCount = 2 });
				encoder.EncodeImage((ImagingImage)smoothed, new TiffInfo { Software = "ImagingExample", PageNo = 1, PageCount = 2 });
			}
			using (var decoder = new TiffDecoder(path))
			{
				// Page index 1 is the smoothed image, written second.
				var loaded = (IGrayscaleImage)decoder.DecodeImage(1);
				var info = (TiffInfo)decoder.DecodeImageInfo(1);
				Console.WriteLine("TIFF {0}: {1} pages, page {2}/{3} reads back {4}", path, decoder.Count, info.PageNo + 1, info.PageCount,
					loaded.GetPixel(20, 20) == smoothed.GetPixel(20, 20) ? "equal" : "different");
			}

			var eightBit = new GrayscaleImage8Bps(64, 48);
			image.ConvertFormat(eightBit);
			var lut = new BrightnessContrastLut(8, MonochromWedgeColor.Green, 0.5f, 0.7f);
			using (Bitmap bitmap = eightBit.ToBitmap(lut))
				Console.WriteLine("Display colour of the spot: {0}", bitmap.GetPixel(42, 12));
		}
	}
}
