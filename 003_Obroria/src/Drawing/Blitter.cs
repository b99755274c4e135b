using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Obroria.Drawing
{
	/// <summary>
	/// Draws DIB sections and bitmaps stretched onto a screen Graphics, each screen pixel taking
	/// the colour of the nearest source pixel. Like a blit to the screen it ignores the alpha of a
	/// DibSection. The stretched picture of a section is cached and drawn again as long as the
	/// section, the source part and the destination size stay the same; InvalidateBitmapCache
	/// drops it after the section's pixels changed.
	/// </summary>
	public class Blitter : IDisposable
	{
		private Bitmap _cache;
		private DibSection _cachedSection;
		private Rectangle _cachedSource;

		public void InvalidateBitmapCache()
		{
			if (_cache != null)
				_cache.Dispose();
			_cache = null;
			_cachedSection = null;
		}

		public void StretchToScreen(Graphics g, Rectangle destination, DibSection source, Rectangle sourceRectangle)
		{
			if (destination.Width <= 0 || destination.Height <= 0)
				return;
			if (_cache == null || _cachedSection != source || _cachedSource != sourceRectangle || _cache.Size != destination.Size) {
				InvalidateBitmapCache();
				_cache = Stretch(source, sourceRectangle, destination.Size);
				_cachedSection = source;
				_cachedSource = sourceRectangle;
			}
			g.DrawImageUnscaled(_cache, destination.Location);
		}

		public void StretchToScreen(Graphics g, Rectangle destination, Bitmap source, Rectangle sourceRectangle)
		{
			InterpolationMode interpolation = g.InterpolationMode;
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.DrawImage(source, destination, sourceRectangle, GraphicsUnit.Pixel);
			g.InterpolationMode = interpolation;
		}

		public void Dispose()
		{
			InvalidateBitmapCache();
		}

		/// <summary>
		/// Samples the source part at the centre of each destination pixel, e.g. a 2 pixel wide
		/// source stretched to 80 gives 40 screen pixels per source pixel.
		/// </summary>
		private static unsafe Bitmap Stretch(DibSection section, Rectangle source, Size size)
		{
			var columns = new int[size.Width];
			for (int x = 0; x < size.Width; x++)
				columns[x] = Math.Max(0, Math.Min(section.Width - 1, source.X + (int)((x + 0.5) * source.Width / size.Width)));

			var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgb);
			BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
			try {
				for (int y = 0; y < size.Height; y++) {
					int row = Math.Max(0, Math.Min(section.Height - 1, source.Y + (int)((y + 0.5) * source.Height / size.Height)));
					int* from = (int*)section.RawData + (long)row * section.Width;
					int* to = (int*)((byte*)data.Scan0 + (long)y * data.Stride);
					for (int x = 0; x < size.Width; x++)
						to[x] = from[columns[x]];
				}
			}
			finally {
				bitmap.UnlockBits(data);
			}
			return bitmap;
		}
	}
}
