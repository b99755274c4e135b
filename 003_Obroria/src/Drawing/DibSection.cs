using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Obroria.Drawing
{
	/// <summary>
	/// A device independent 32 bit pixel buffer, top-down, with rows of exactly Width pixels.
	/// The memory is unmanaged, so it can be written through <see cref="RawData"/>, and
	/// <see cref="Bitmap"/> shows the same memory as a GDI+ bitmap.
	/// </summary>
	public class DibSection : IDisposable
	{
		private IntPtr _rawData;
		private Bitmap _bitmap;
		private readonly int _width;
		private readonly int _height;

		public DibSection(int width, int height)
		{
			if (width <= 0)
				throw new ArgumentOutOfRangeException("width");
			if (height <= 0)
				throw new ArgumentOutOfRangeException("height");

			_width = width;
			_height = height;
			int byteCount = width * height * 4;
			_rawData = Marshal.AllocHGlobal(byteCount);
			// A new section is black and fully transparent.
			Marshal.Copy(new byte[byteCount], 0, _rawData, byteCount);
			_bitmap = new Bitmap(width, height, width * 4, PixelFormat.Format32bppArgb, _rawData);
		}

		~DibSection()
		{
			Dispose(false);
		}

		public int Width
		{
			get { return _width; }
		}

		public int Height
		{
			get { return _height; }
		}

		public Size Size
		{
			get { return new Size(_width, _height); }
		}

		/// <summary>
		/// Address of the first pixel (top left), one int per pixel in ARGB order.
		/// </summary>
		public IntPtr RawData
		{
			get { return _rawData; }
		}

		/// <summary>
		/// A bitmap sharing the pixel memory of this section.
		/// </summary>
		public Bitmap Bitmap
		{
			get { return _bitmap; }
		}

		/// <summary>
		/// Writes the pixels of <paramref name="line"/> into row y, starting at column x.
		/// </summary>
		public void SetLine(int x, int y, int[] line)
		{
			CheckLine(x, y, line);
			Marshal.Copy(line, 0, PixelAddress(x, y), Math.Min(line.Length, _width - x));
		}

		/// <summary>
		/// Reads the pixels of row y, starting at column x, into <paramref name="line"/>.
		/// </summary>
		public void GetLine(int x, int y, ref int[] line)
		{
			CheckLine(x, y, line);
			Marshal.Copy(PixelAddress(x, y), line, 0, Math.Min(line.Length, _width - x));
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && _bitmap != null)
				_bitmap.Dispose();
			_bitmap = null;
			if (_rawData != IntPtr.Zero)
				Marshal.FreeHGlobal(_rawData);
			_rawData = IntPtr.Zero;
		}

		private IntPtr PixelAddress(int x, int y)
		{
			return new IntPtr(_rawData.ToInt64() + ((long)y * _width + x) * 4);
		}

		private void CheckLine(int x, int y, int[] line)
		{
			if (line == null)
				throw new ArgumentNullException("line");
			if (x < 0 || x >= _width)
				throw new ArgumentOutOfRangeException("x");
			if (y < 0 || y >= _height)
				throw new ArgumentOutOfRangeException("y");
		}
	}
}
