using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Obroria.Imaging;
using Obroria.Imaging.Forms;
using Xunit;

namespace Imaging.Tests
{
	/// <summary>
	/// Paints the controls into bitmaps; needs a display (run under xvfb-run).
	/// </summary>
	public class ControlsTests
	{
		static Bitmap Paint(Control control, int width, int height)
		{
			control.Size = new Size(width, height);
			var bitmap = new Bitmap(width, height);
			control.DrawToBitmap(bitmap, new Rectangle(0, 0, width, height));
			return bitmap;
		}

		static void AssertColor(Color expected, Color actual, int tolerance = 8)
		{
			Assert.True(System.Math.Abs(expected.R - actual.R) <= tolerance && System.Math.Abs(expected.G - actual.G) <= tolerance
				&& System.Math.Abs(expected.B - actual.B) <= tolerance, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void ControlsPaintTheirContentAndBorder()
		{
			using (var scalebar = new ColorScalebarControl { Color1 = Color.Blue, Color2 = Color.Red })
			using (Bitmap bitmap = Paint(scalebar, 100, 20))
			{
				AssertColor(Color.Blue, bitmap.GetPixel(2, 10), 20);
				AssertColor(Color.Red, bitmap.GetPixel(97, 10), 20);
				AssertColor(SystemColors.ControlDark, bitmap.GetPixel(0, 10), 0);
			}

			using (var mapping = new LutMappingControl { LookUpTable = new BrightnessContrastLut(8, MonochromWedgeColor.Green, 0.5f, 0.5f) })
			using (Bitmap bitmap = Paint(mapping, 258, 30))
			{
				// Black to white ramp on top, the green table below.
				AssertColor(Color.White, bitmap.GetPixel(250, 4), 20);
				AssertColor(Color.FromArgb(0, 250, 0), bitmap.GetPixel(250, 20), 12);
				AssertColor(Color.Black, bitmap.GetPixel(5, 20), 12);
			}

			var image = new GrayscaleImage8Bps(4, 4);
			image.SetPixel(0, 0, 128);
			using (var histogramControl = new HistogramControl { Histograms = new[] { image.GetHistogram(16) }, GraphColors = new[] { Color.Red } })
			using (Bitmap bitmap = Paint(histogramControl, 160, 60))
			{
				// 15 pixels in bin 0 fill the height, one pixel in bin 8 a fifteenth of it.
				Color background = bitmap.GetPixel(85, 10);
				Assert.NotEqual(background, bitmap.GetPixel(5, 10));
				Assert.NotEqual(background, bitmap.GetPixel(85, 57));
				Assert.Equal(background, bitmap.GetPixel(85, 50));

				// Line mode with two histograms: nothing joins the end of the first curve to the
				// start of the second, which lies at 8 of 15 counts.
				var second = new Histogram(16);
				second.Bins[0] = 8;
				histogramControl.Histograms = new[] { histogramControl.Histograms[0], second };
				histogramControl.GraphColors = new[] { Color.Red, Color.Blue };
				histogramControl.Mode = HistogramMode.Line;
				using (Bitmap lines = Paint(histogramControl, 160, 60))
					Assert.Equal(background, lines.GetPixel(100, 60 - 32));
			}
		}

		[Fact]
		public void HistogramControlRaisesMouseMoveAndKeepsAnUnfittedHeightInTheDesigner()
		{
			var image = new GrayscaleImage8Bps(4, 4);
			using (var histogramControl = new HistogramControl { Histograms = new[] { image.GetHistogram(16) }, AllowSelection = true })
			{
				int moves = 0;
				histogramControl.MouseMove += (s, e) => moves++;
				typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(histogramControl, new object[] { new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0) });
				Assert.Equal(1, moves);

				histogramControl.VerticalFitting = false;
				Assert.True(TypeDescriptor.GetProperties(histogramControl)["VerticalFitting"].ShouldSerializeValue(histogramControl));
			}
		}
	}
}
