namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Base of the operators that compute each pixel from the source pixel at the same place
    /// only (for example a sub-sampler or adding a constant).
    /// </summary>
    public abstract class SimpleOperator
    {
        /// <summary>
        /// Gets or sets whether the result is written into the source image instead of a new
        /// image of the region's size.
        /// </summary>
        public bool OverrideImage { get; set; }

        public IImagingImage Apply(IImagingImage image, RegionOfInterest roi)
        {
            IGrayscaleImage source = (IGrayscaleImage)image;
            IGrayscaleImage destination = OverrideImage ? source : (IGrayscaleImage)image.CreateFromTemplate(roi.Size);
            int dx = OverrideImage ? 0 : roi.X;
            int dy = OverrideImage ? 0 : roi.Y;

            for (int y = roi.Top; y < roi.Bottom; y++)
            {
                for (int x = roi.Left; x < roi.Right; x++)
                    destination.SetPixel(x - dx, y - dy, ComputePixel(source.GetPixel(x, y)));
            }
            return destination;
        }

        /// <summary>
        /// Computes the new value of a pixel from its old value.
        /// </summary>
        protected abstract int ComputePixel(int value);
    }
}
