using Obroria.Imaging.BitmapExtension;


namespace Obroria.Imaging.Operators {
  /// <summary>
  /// Generic methods for all Image Operators
  /// </summary>
  public interface IImagingImageOperator {

    /// <summary>
    /// Operators return an IImagingImage instead of changing their argument in this signature.
    /// </summary>
    IImagingImage Apply(IImagingImage image);

    /// <summary>
    /// This limits the operator to roi.
    /// </summary>
    IImagingImage Apply(IImagingImage image, RegionOfInterest roi);
  }
}
