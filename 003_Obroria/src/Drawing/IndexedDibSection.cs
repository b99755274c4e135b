using System;
using System.Runtime.InteropServices;

namespace Obroria.Drawing
{
	/// <summary>
	/// A device independent 8 bit pixel buffer, top-down, whose rows are padded to a multiple
	/// of four bytes.
	/// </summary>
	public class IndexedDibSection : IDisposable
	{
		private IntPtr _rawData;
		private readonly int _width;
		private readonly int _height;

		public IndexedDibSection(int width, int height)
		{
			if (width <= 0)
				throw new ArgumentOutOfRangeException("width");
			if (height <= 0)
				throw new ArgumentOutOfRangeException("height");

			_width = width;
			_height = height;
			int byteCount = ((width + 3) & ~3) * height;
			_rawData = Marshal.AllocHGlobal(byteCount);
			Marshal.Copy(new byte[byteCount], 0, _rawData, byteCount);
		}

		~IndexedDibSection()
		{
			Dispose();
		}

		public int Width
		{
			get { return _width; }
		}

		public int Height
		{
			get { return _height; }
		}

		/// <summary>
		/// Address of the first pixel (top left), one byte per pixel.
		/// </summary>
		public IntPtr RawData
		{
			get { return _rawData; }
		}

		public void Dispose()
		{
			if (_rawData != IntPtr.Zero)
				Marshal.FreeHGlobal(_rawData);
			_rawData = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}
	}
}
