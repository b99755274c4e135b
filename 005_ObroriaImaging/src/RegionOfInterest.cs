using System.Drawing;

namespace Obroria.Imaging
{
    /// <summary>
    /// A rectangular area of an image, optionally narrowed by a mask. The mask has the size of
    /// the region and is addressed in region coordinates; a nonzero mask pixel means inside.
    /// </summary>
    public class RegionOfInterest
    {
        private Rectangle _bounds;

        public RegionOfInterest(Rectangle bounds)
        {
            _bounds = bounds;
        }

        public RegionOfInterest(int x, int y, int width, int height)
            : this(new Rectangle(x, y, width, height))
        {
        }

        public RegionOfInterest(Point location, Size size)
            : this(new Rectangle(location, size))
        {
        }

        public int X { get { return _bounds.X; } }
        public int Y { get { return _bounds.Y; } }
        public int Width { get { return _bounds.Width; } }
        public int Height { get { return _bounds.Height; } }
        public int Left { get { return _bounds.Left; } }
        public int Top { get { return _bounds.Top; } }

        /// <summary>
        /// The first column right of the region (exclusive).
        /// </summary>
        public int Right { get { return _bounds.Right; } }

        /// <summary>
        /// The first row below the region (exclusive).
        /// </summary>
        public int Bottom { get { return _bounds.Bottom; } }

        public Size Size { get { return _bounds.Size; } }

        public int PixelCount { get { return _bounds.Width * _bounds.Height; } }

        /// <summary>
        /// Gets or sets the mask image of the region's size, or null for the whole rectangle.
        /// </summary>
        public IImagingImage Mask { get; set; }
    }
}
