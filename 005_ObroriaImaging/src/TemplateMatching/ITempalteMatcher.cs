namespace Obroria.Imaging.TemplateMatching {
  /// <summary>
  /// Matches a template image in a specified image
  /// </summary>
  public interface ITempalteMatcher {
    /// <summary>
    /// This matches the whole template against the whole image.
    /// </summary>
    IImagingImage Apply(IImagingImage image, IImagingImage template);

    /// <summary>
    /// This limits the search to roi in the image and uses the whole template.
    /// </summary>
    IImagingImage Apply(IImagingImage image, RegionOfInterest roi, IImagingImage template);

    /// <summary>
    /// This limits both the searched image area and the template area used.
    /// </summary>
    IImagingImage Apply(IImagingImage image, RegionOfInterest roi, IImagingImage template, RegionOfInterest templateRoi);
  }
}
