using System.Drawing;

using Obroria.Imaging;
using Obroria.Imaging.Operators;
using Obroria.Drawing;
using Obroria.Imaging.BitmapExtension;
using Obroria.Imaging.Morphology;

namespace Obroria.Imaging {
  /// <summary>
  /// Interface extending IImagingImage for grayscale images. Grayscale images can only store 1 Sample per Pixel.
  /// They can be converted into color images by calling the ToBitmap() or ToDibSection() Methods with a Look-Up-Table.
  /// </summary>
  public interface IGrayscaleImage : IGrayscaleImageBase {
    #region Grayscale Specific Operations
    /// <summary>
    /// These hide the float limits of IImagingImage with integer raw-sample limits.
    /// </summary>
    int MinValue { get; }
    int MaxValue { get; }

    /// <summary>
    /// Raw integer sample access. This differs from GetBrightness in IGrayscaleImageBase.
    /// </summary>
    int GetPixel(int x, int y);
    int GetPixel(Point p);
    void SetPixel(int x, int y, int value);
    void SetPixel(Point p, int value);

    /// <summary>
    /// The values array receives samples starting at (x, y). The caller sizes the array.
    /// </summary>
    void GetPixels(int x, int y, int[] values);
    /// <summary>
    /// The values array receives the samples inside roi.
    /// </summary>
    void GetPixels(RegionOfInterest roi, int[] values);
    /// <summary>
    /// Writes the samples from values starting at (x, y).
    /// </summary>
    void SetPixels(int x, int y, int[] values);

    #region ToBitmap Conversion
    /// <summary>
    /// Converts this image into a GDI IRgb24 bitmap
    /// using the provided Look-Up-Table
    /// </summary>
    /// <param name="lut">The Look-Up-Table to use.</param>
    /// <returns>The new image.</returns>
    Bitmap ToBitmap(LookUpTable lut);

    /// <summary>
    /// Converts a region defined by imgX, imgY and width, height into a bitmap and draws it
    /// into the bmp bitmap at the bmpX and bmpY positions.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="imgX">The x position of the image.</param>
    /// <param name="imgY">The y position of the image.</param>
    /// <param name="width">The width of the image.</param>
    /// <param name="height">The height of the image.</param>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="bmpX">The x position of the bitmap.</param>
    /// <param name="bmpY">The y position of the bitmap.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    void ToBitmap(int imgX, int imgY, int width, int height, Bitmap bmp, int bmpX, int bmpY, LookUpTable lut);

    /// <summary>
    /// Converts the entire image into a bitmap using the provided Look-Up-Table and draws it
    /// into the bmp bitmap.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="lut"></param>
    void ToBitmap(Bitmap bmp, LookUpTable lut);

    /// <summary>
    /// Converts a region defined by imgX, imgY and width, height into a bitmap and returns it
    /// The position of the image in the bitmap is defined by bmpX and bmpY.
    /// </summary>
    /// <param name="imgX">The x position of the image.</param>
    /// <param name="imgY">The y position of the image.</param>
    /// <param name="width">The width of the image.</param>
    /// <param name="height">The height of the image.</param>
    /// <param name="bmpX">The x position of the bitmap.</param>
    /// <param name="bmpY">The y position of the bitmap.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    /// <returns></returns>
    Bitmap ToBitmap(int imgX, int imgY, int width, int height, int bmpX, int bmpY, LookUpTable lut);
    #endregion

    #region ToDibSection Conversion
    /// <summary>
    /// Converts a region defined by imgX, imgY and width, height into the specified dib section and draws it
    /// into the bmp bitmap at the bmpX and bmpY positions.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="imgX">The x position of the image.</param>
    /// <param name="imgY">The y position of the image.</param>
    /// <param name="width">The width of the image.</param>
    /// <param name="height">The height of the image.</param>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="bmpX">The x position of the bitmap.</param>
    /// <param name="bmpY">The y position of the bitmap.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    /// <param name="op">Operation to perform.</param>
    void ToDibSection(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY, LookUpTable lut, MergeOperation op);

    /// <summary>
    /// Converts a region defined by imgRectangle into the specified dib section and draws it
    /// into the bmp bitmap at bmpLocation.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="imgRectangle">The image Rectangle to describe the source image.</param>
    /// <param name="bmpLocation">The location of where to draw the image onto the provided bitmap.</param>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    /// <param name="op">Operation to perform.</param>
    void ToDibSection(Rectangle imgRectangle, DibSection bmp, Point bmpLocation, LookUpTable lut, MergeOperation op);
    
    /// <summary>
    /// Converts the entire image into the specified dib section.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    /// <param name="op">Operation to perform.</param>
    void ToDibSection(DibSection bmp, LookUpTable lut, MergeOperation op);
    
    /// <summary>
    /// Converts the entire image into the specified dib section.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    void ToDibSection(DibSection bmp, LookUpTable lut);

    /// <summary>
    /// Converts a region defined by imgRectangle into the specified dib section and draws it
    /// into the bmp bitmap at bmpLocation.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="imgRectangle">imgRectangle The image Rectangle to describe the source image.</param>
    /// <param name="bmpLocation">The location of where to draw the image onto the provided bitmap.</param>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    void ToDibSection(Rectangle imgRectangle, DibSection bmp, Point bmpLocation, LookUpTable lut);

    /// <summary>
    /// Converts a region defined by imgX, imgY and width, height into the specified dib section and draws it
    /// into the bmp bitmap at the bmpX and bmpY positions.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="imgX">The x position of the image.</param>
    /// <param name="imgY">The y position of the image.</param>
    /// <param name="width">The width of the image.</param>
    /// <param name="height">The height of the image.</param>
    /// <param name="bmp">The bitmap to write the image data to.</param>
    /// <param name="bmpX">The x position of the bitmap.</param>
    /// <param name="bmpY">The y position of the bitmap.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    void ToDibSection(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY, LookUpTable lut);

    /// <summary>
    /// Converts this image into a dib section using the provided Look-Up-Table.  
    /// </summary>
    /// <param name="lut">The Look-Up-Table to use.</param>
    /// <returns>The new image.</returns>
    DibSection ToDibSection(LookUpTable lut);

    /// <summary>
    /// Converts a region defined by imgX, imgY and width, height into a new dib section
    /// at the bmpX and bmpY positions.
    /// The convert method makes use of the provided Look-Up-Table.
    /// </summary>
    /// <param name="imgX">The x position of the image.</param>
    /// <param name="imgY">The y position of the image.</param>
    /// <param name="width">The width of the image.</param>
    /// <param name="height">The height of the image.</param>
    /// <param name="bmpX">The x position of the bitmap.</param>
    /// <param name="bmpY">The y position of the bitmap.</param>
    /// <param name="lut">The Look-Up-Table to use.</param>
    /// <returns>The new image.</returns>
    DibSection ToDibSection(int imgX, int imgY, int width, int height, int bmpX, int bmpY, LookUpTable lut);
    #endregion

    #region Image Operations
    /// <summary>
    /// Splits into two new images, each with only the even/uneven columns from the original image.
    /// </summary>
    /// <returns></returns>
    IGrayscaleImage[] SplitImageInterleavedVertical();
    /// <summary>
    /// Splits into two new images, each with only the even/uneven rows from the original image.
    /// </summary>
    /// <returns></returns>
    IGrayscaleImage[] SplitImageInterleavedHorizontal();



    #endregion
    #endregion
  }
}
