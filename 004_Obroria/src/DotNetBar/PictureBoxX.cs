using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Obroria.Drawing;

namespace Obroria.DotNetBar
{
	public partial class PictureBoxX : PictureBoxBase
	{
		/// <summary>
		/// Holds only a DibSection, a Bitmap or null, because the Image setter rejects every other
		/// type.
		/// </summary>
		object _image; // DibSection, Bitmap, null
		Size _imageSize; // read from ImageSize
		InterpolationMode _interpolationMode;
		Blitter _blitter;

		/// <summary>
		/// Initializes a new instance of the PictureBoxX class.
		/// </summary>	
		public PictureBoxX()
		{
			_interpolationMode = InterpolationMode.Default;
			this.DoubleBuffered = true;
		}

		#region Properties

		/// <summary>
		/// Gets or sets the interpolation mode used when the image is zoomed.
		/// </summary>
		[DefaultValue(InterpolationMode.Default)]
		[Description("Legt fest, welcher Interpolationmodus beim Zoomen verwendet wird.")]
		[Category("Appearance")]
		public InterpolationMode InterpolationMode
		{
			get {
				return _interpolationMode;
			}
			set {
				if (_interpolationMode != value) {
					_interpolationMode = value;
					Invalidate(ClientRectangleInternal);
				}
			}
		}

		/// <summary>
		/// Gets or sets the image that is displayed.
		/// </summary>
		[Category("Appearance")]
		[Description("Legt das darzustellende Bild fest.")]
		public object Image
		{
			get {
				return _image;
			}
			set {
				if (_image != value) {
					var dibSection = value as DibSection;
					var bitmap = value as Bitmap;
					// Any other non-null type throws before any field changes, so the previous
					// image stays in place.
					if (dibSection == null && bitmap == null && value != null)
						throw new ArgumentException();

					_image = value;
					if (dibSection != null) {
						_imageSize = dibSection.Size;
					}
					else if (bitmap != null) {
						_imageSize = bitmap.Size;
					}
					else {
						_imageSize = Size.Empty;
					}

					// The size is stored first so that scrollbars and zoom are computed for the
					// new image.
					AdjustScrollbarsAndZoomFactor();
					OnImageChanged();
				}
			}
		}

		public override Size ImageSize
		{
			get { return _imageSize; }
		}

		protected DibSection DibSection
		{
			get { return _image as DibSection; }
		}

		protected Bitmap Bitmap
		{
			get { return _image as Bitmap; }
		}

		protected bool IsDibSection
		{
			get { return _image is DibSection; }
		}

		protected bool IsBitmap
		{
			get { return _image is Bitmap; }
		}

		protected Blitter Blitter
		{
			get {
				// Created lazily and only once an image exists. It is disposed and cleared when
				// the handle is destroyed, then recreated on the next use.
				if (_blitter == null && Image != null)
					_blitter = new Blitter();
				return _blitter;
			}
		}

		#endregion

		#region Methods

		protected override void AdjustScrollbarsAndZoomFactorCore()
		{
			// With no image, or a size mode that fits the image to the control, the base scroll
			// and zoom logic is skipped. The bars are only resized to fill the client edges.
			if (Image == null || SizeMode == PictureBoxSizeMode.StretchImage || SizeMode == PictureBoxSizeMode.Zoom || SizeMode == PictureBoxSizeMode.AutoSize) {
                int vScrollBarWidth = this.GetVScrollBarWidth(false);
                int hScrollBarWidth = this.ClientSize.Width - vScrollBarWidth;
                int hScrollBarHeight = this.GetHScrollBarHeight(false);
                int vScrollBarHeight = this.ClientSize.Height - hScrollBarHeight;
                this.HScrollBar.Width = hScrollBarWidth;
                this.VScrollBar.Height = vScrollBarHeight;
                this.AdjustHScrollBar(false);
                this.AdjustVScrollBar(false);
			}
			else {
			    base.AdjustScrollbarsAndZoomFactorCore();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;

			if (Image == null)
				DrawBackground(g);

			base.OnPaint(e);
			// Set after painting, so only the first draw after InvalidateImageCache clears the
			// blitter's bitmap cache.
			IsImageCached = true;
		}

		/// <summary>
		/// Draws the <see cref="Image"/> to the specified  <see cref="Graphics"/>.
		/// </summary>
		/// <param name="g">The target for drawing.</param>
		/// <param name="destination">The rectangle that bounds the drawn image.</param>
		/// <param name="source">The rectangle in the <see cref="Image"/> to draw.</param>
		protected override void DrawImage(Graphics g, Rectangle destination, Rectangle source)
		{
			if (Image == null)
				return;

			if (IsDibSection)
			{
				// The blitter path supports only the default interpolation mode; any other mode
				// throws.
				if (InterpolationMode != InterpolationMode.Default)
					throw new InvalidOperationException();
				if (!IsImageCached)
					Blitter.InvalidateBitmapCache();

				if (IsDibSection)
					Blitter.StretchToScreen(g, destination, DibSection, source);
				else if (IsBitmap)
					Blitter.StretchToScreen(g, destination, Bitmap, source);
				else
					throw new InvalidOperationException();
			}
			else
			{
				// The caller's interpolation mode is restored so that later drawing on the same
				// Graphics is unaffected.
				var old = g.InterpolationMode;
				g.InterpolationMode = InterpolationMode;
				g.DrawImage(Bitmap, destination, source, GraphicsUnit.Pixel);
				g.InterpolationMode = old;
			}
		}

		#endregion

		#region Events handling

		protected override void OnClientSizeChanged(EventArgs e)
		{
			base.OnClientSizeChanged(e);

			if (SizeMode != PictureBoxSizeMode.AutoSize)
				AdjustScrollbarsAndZoomFactor();
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (_blitter != null) {
				_blitter.Dispose();
				_blitter = null;
			}
			base.OnHandleDestroyed(e);
		}

		protected virtual void OnImageChanged()
		{
		}

		#endregion
	}
}
