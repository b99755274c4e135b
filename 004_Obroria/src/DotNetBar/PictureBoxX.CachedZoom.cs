using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obroria.Drawing;

namespace Obroria.DotNetBar
{
	partial class PictureBoxX
	{
		protected bool IsImageCached { get; private set; }

		/// <summary>
		/// Invalidates the image cache.
		/// </summary>
		public void InvalidateImageCache()
		{
			// Makes the next DibSection draw clear the blitter's bitmap cache.
			IsImageCached = false;
		}
	}
}
