using System.Drawing;

namespace Obroria.Imaging {
  /// <summary>
  /// Interface implementign Brightness Style Image Accessors
  /// Distinguish between this and the IGrayscaleImage Style accessors
  /// whcih pertain to raw data access
  /// </summary>
  public interface IGrayscaleImageBase : IImagingImageBase, IImagingImage {

    #region Brightness
    /// <summary>
    /// Gets the brightness of the pixel at the specified image position.
    /// </summary>
    /// <param name="x">X component of position to get pixel from.</param>
    /// <param name="y">Y component of position to get pixel from.</param>
    /// <returns></returns>
    float GetBrightness(int x, int y);
    /// <summary>
    /// Gets the brightness of the pixel at the specified image position.
    /// </summary>
    /// <param name="p">Position where to get the pixel from.</param>
    /// <returns></returns>
    float GetBrightness(Point p);

    /// <summary>
    /// This is the counterpart of GetBrightness and takes a brightness value, not a raw sample.
    /// </summary>
    void SetBrightness(int x, int y, float brightness);
    void SetBrightness(Point p, float brightness);

    /// <summary>
    /// Scales the brightness (0..1) of the image with the specified scale factor. For example a factor
    /// of 0.9 will black out the resulting images by 10 percent, a factor of 1.1 will render
    /// the image more white by 10 percent.
    /// </summary>
    /// <param name="scaleFactor">Scaling of the brightness</param>
    /// <returns>The new image.</returns>
    ImagingImage ScaleBrightness(float scaleFactor);

    #endregion

    #region Copy Style Methods Branching  off to IGrayscaleImage Level
    /// <summary>
    /// Copies a bitmap to a given region (destinationX, destinationY, width, height) 
    /// </summary>
    /// 
    /// <param name="sourceX">X position of the bitmap.</param>
    /// <param name="sourceY">Y position fo the bitmap.</param>
    /// <param name="destinationX">X position of the image.</param>
    /// <param name="destinationY">Y position of the image.</param>
    /// <param name="width">Width of the bitmap.</param>
    /// <param name="height">Height of the bitmap.</param>
    /// <param name="bmp">The bitmap.</param>
    void CopyFromBitmap(Bitmap bmp, int sourceX, int sourceY, int destinationX, int destinationY, int width, int height);

    /// <summary>
    /// Copies a bitmap to a given region (destinationX, destinationY, width, height) 
    /// </summary>
    /// <param name="sourceX">X position of the bitmap.</param>
    /// <param name="sourceY">Y position fo the bitmap.</param>
    /// <param name="destinationX">X position of the image.</param>
    /// <param name="destinationY">Y position of the image.</param>
    /// <param name="width">Width of the bitmap.</param>
    /// <param name="height">Height of the bitmap.</param>
    /// <param name="bmp">The bitmap.</param>
    /// <param name="transparentColor">Pixels with the specified color will not be copied to the destination image</param>
    void CopyFromBitmap(Bitmap bmp, int sourceX, int sourceY, int destinationX, int destinationY, int width, int height, Color transparentColor);
    #endregion
  }
}
