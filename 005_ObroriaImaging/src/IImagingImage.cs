using System;
using System.Drawing;

using Obroria.Drawing;
using Obroria.Imaging.Operators;
using Obroria.Imaging.BitmapExtension;
using Obroria.Imaging.ColorConvert;

namespace Obroria.Imaging {
  /// <summary>
  /// Interface that declares all methods that all kind of image clases must have
  /// </summary>
  public interface IImagingImage {
    /// <summary>
    /// Returns the Bounds Rectangle of the Image (always x=0, y=0, width=image.Width, height=image.Height)
    /// </summary>
    Rectangle Bounds { get; }

    /// <summary>
    /// Gets the size of the image.
    /// </summary>
    Size Size { get; }

    /// <summary>
    /// Gets the width of the image.
    /// </summary>
    int Width { get; }

    /// <summary>
    /// Gets the height of the image.
    /// </summary>
    int Height { get; }

    /// <summary>
    /// Gets the minimum value that can occur in the image.
    /// </summary>
    float MinValue { get; }

    /// <summary>
    /// Gets the maximum value that can occur in the image.
    /// </summary>
    float MaxValue { get; }

    /// <summary>
    /// Gets the sample resolution (size) of the image.
    /// </summary>
    SampleResolution SampleResolution { get; }

    /// <summary>
    /// Gets the number of samples per pixel.
    /// </summary>
    int SamplesPerPixel { get; }

    /// <summary>
    /// Gets the horizontal resolution in a specific resolution unit.
    /// </summary>
    float HorizontalResolution { get; }

    /// <summary>
    /// Gets the vertical resolution in a specific resolution unit.
    /// </summary>
    float VerticalResolution { get; }
    #region Statistics

    /// <summary>
    /// Returns an instance of the generated Histogram.
    /// </summary>
    Histogram GetHistogram();

    /// <summary>
    /// Returns an instance of the generated Histogram Linear.
    /// </summary>
    /// <param name="binCount">bins to create for the Histogram.</param>
    Histogram GetHistogram(int binCount);

    /// <summary>
    /// Returns an instance of the generated Histogram.
    /// </summary>
    /// <param name="roi">Defines the Region of Interest (ROI) to use.</param>
    Histogram GetHistogram(RegionOfInterest roi);

    /// <summary>
    /// Returns an instance of the generated Histogram Linear.
    /// </summary>
    /// <param name="roi">Defines the Region of Interest (ROI) to use.</param>
    /// <param name="binCount">number of bins to create for the Histogram.</param>
    Histogram GetHistogram(int binCount, RegionOfInterest roi);

    /// <summary>
    /// Returns an instance of the generated Statistics
    /// </summary>
    /// <returns></returns>
    ImagingImageStatistics GetStatistics();

    /// <summary>
    /// Returns an instance of the generated Statistics
    /// </summary>
    /// <param name="roi"></param>
    /// <returns></returns>
    ImagingImageStatistics GetStatistics(RegionOfInterest roi);
    #endregion

    #region Image processing commands
    /// <summary>
    /// Creates a new image instance with the same Width, Height and SampleResolution of this image instance.
    /// </summary>
    /// <returns>A new image.</returns>
    IImagingImage CreateFromTemplate();

    /// <summary>
    /// Creates a new image instance with the same SampleResolution of this image instance.
    /// </summary>
    /// <param name="size">The Size to use to generate the new image.</param>
    /// <returns>A new image.</returns>
    IImagingImage CreateFromTemplate(Size size);

    /// <summary>
    /// Creates a new image instance with the same SampleResolution of this image instance.
    /// </summary>
    /// <param name="width">The width of the new image.</param>
    /// <param name="height">The height of the new image.</param>
    /// <returns>A new image.</returns>
    IImagingImage CreateFromTemplate(int width, int height);

    /// <summary>
    /// Converts the Format of this image into a new ImagingImage.
    /// You can pass the previously allocated destination ImagingImage in order to avoid memory allocations.
    /// </summary>
    /// <param name="destination">previously allocated destination ImagingImage, set to null to allocate a new one.</param>
    /// <returns></returns>
    ImagingImage ConvertFormat(ImagingImage destination);

    /// <summary>
    /// Set horizontal and vertical resolution for this image 
    /// (in DPI - units of 1 over inch, does not alter the image size)
    /// </summary>
    /// <param name="horizontal">horizontal resolution (DPI)</param>
    /// <param name="vertical">vertical resolution (DPI)</param>
    void SetResolution(float horizontal, float vertical);

    /// <summary>
    /// invalidates a aprticular region of interest and forces a refresh
    /// </summary>
    /// <param name="x">x position to refresh (pixel)</param>
    /// <param name="y">y position to refresh (pixel)</param>
    /// <param name="width">width to refresh (in pixels)</param>
    /// <param name="height">height to refresh (in pixels)</param>
    void Invalidate(int x, int y, int width, int height);

    /// <summary>
    /// returns a copy of the current ImagingImage object
    /// </summary>

    /// <returns>a copy of this ImagingImage Instance</returns>
    IImagingImage Copy();

    /// <summary>
    /// Returns a new image holding only the given source rectangle.
    /// </summary>
    IImagingImage Copy(int sourceX, int sourceY, int width, int height);


    /// <summary>
    /// Copies this image to the destination image
    /// </summary>
    /// <param name="image">destination image where to paste into</param>
    void CopyTo(ImagingImage image);

    /// <summary>
    /// Copies this image to the destination image
    /// </summary>
    /// <param name="image">destination image where to paste into</param>
    /// <param name="destX">Destination X pos</param>
    /// <param name="destY">Destination Y pos</param>
    void CopyTo(ImagingImage image, int destX, int destY);

    /// <summary>
    /// Copies a source rectangle of this image to (destX, destY) in the destination image.
    /// </summary>
    void CopyTo(int sourceX, int sourceY, int width, int height, ImagingImage image, int destX, int destY);

    /// <summary>
    /// Re-sample image
    /// </summary>
    /// <param name="width">The new width</param>
    /// <param name="height">The new Height</param>
    void Resize(int width, int height);

    /// <summary>
    /// returns a new Imagingimage which has been mirrored and or rotated due to the 
    /// RotateFlip-Type parameter
    /// </summary>
    /// <param name="rotateFlipType"></param>
    /// <returns></returns>
    ImagingImage RotateFlip(RotateFlipType rotateFlipType);
    #endregion

    #region Conversion
    /// <summary>
    /// Copies a region of the image to a given location (bmpX, bmpY) of the bitmap
    /// </summary>
    /// <param name="imgX">X position of the image region.</param>
    /// <param name="imgY">Y position of the image region.</param>
    /// <param name="width">Width of the region.</param>
    /// <param name="height">Height of the region.</param>
    /// <param name="bmp">destination bitmap.</param>
    /// <param name="bmpX">X position in the bitmap.</param>
    /// <param name="bmpY">Y position in the bitmap.</param>
    void ToBitmap(int imgX, int imgY, int width, int height, Bitmap bmp, int bmpX, int bmpY);

    /// <summary>
    /// Copies the image into the given bitmap
    /// </summary>
    /// <remarks>
    /// If the bitmap is smaller than image in its size, the image will be clipped
    /// </remarks>
    /// <param name="bmp">destination bitmap</param>
    void ToBitmap(Bitmap bmp);

    /// <summary>
    /// Returns a new bitmap of the entire image.
    /// </summary>
    Bitmap ToBitmap();

    /// <summary>
    /// Copies a region of the image directly to a System.Drawing.Bitmap (GDI processing)
    /// in Rgb format.
    /// </summary>
    /// <param name="x">X position of the region</param>
    /// <param name="y">Y position of the region</param>
    /// <param name="width">Width of the region</param>
    /// <param name="height">Height of the region</param>
    /// <returns>Destination image</returns>
    Bitmap ToBitmap(int x, int y, int width, int height);

    /// <summary>
    /// Copies the image directly to a Obroria.Drawing.DibSection.
    /// </summary>
    /// <returns>The DibSection.</returns>
    DibSection ToDibSection();

    /// <summary>
    /// Copies the whole image into an existing dib section.
    /// </summary>
    void ToDibSection(DibSection bmp);

    /// <summary>
    /// Returns a new dib section holding the given region, placed at (bmpX, bmpY).
    /// </summary>
    DibSection ToDibSection(int imgX, int imgY, int width, int height, int bmpX, int bmpY);

    /// <summary>
    /// Same as the region copy, but combines pixels with the destination using op.
    /// </summary>
    void ToDibSection(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY, MergeOperation op);

    /// <summary>
    /// Copies the image directly to a Obroria.Drawing.DibSection.
    /// </summary>
    /// <param name="bmp">destination dib section.</param>
    /// <param name="op">MergeOperation to use</param>
    void ToDibSection(DibSection bmp, MergeOperation op);

    /// <summary>
    /// Copies a region of the image directly to a Obroria.Drawing.DibSection.
    /// </summary>
    /// <param name="imgX">X position of the image region.</param>
    /// <param name="imgY">Y position of the image region.</param>
    /// <param name="width">Width of the region.</param>
    /// <param name="height">Height of the region.</param>
    /// <param name="bmp">destination dib section.</param>
    /// <param name="bmpX">X position in the dib section.</param>
    /// <param name="bmpY">Y position in the dib section.</param>
    void ToDibSection(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY);

    #endregion

    #region Filters / Operators / Morphology
    /// <summary>
    /// Applies an IImagingImageFilter e.g. Median Filter etc.
    /// </summary>
    /// <param name="filter">the IImagingImageFilter</param>
    void ApplyFilter(IImagingImageFilter filter);

    /// <summary>
    /// Applies an IImagingImageFilter e.g. Median Filter etc. but limits it to the defined Region of Interest
    /// </summary>
    /// <param name="filter">the IImagingImageFilter</param>
    /// <param name="roi">the region of interest (ROI) where the filter will be applied</param>
    void ApplyFilter(IImagingImageFilter filter, RegionOfInterest roi);

    /// <summary>
    /// Applies a SimpleOperator e.g. SubSampler, Add etc.
    /// </summary>
    /// <param name="op">the SimpleOperator</param>
    void ApplyOperator(SimpleOperator op);

    /// <summary>
    /// Applies a SimpleOperator e.g. SubSampler, Add etc. but limited to the region of interest ROI
    /// </summary>
    /// <param name="op">the SimpleOperator</param>
    /// <param name="roi">Defines the region of intererst (ROI) where the operator is to be applied</param>
    void ApplyOperator(SimpleOperator op, RegionOfInterest roi);
    #endregion

  }
}
