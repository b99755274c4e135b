namespace Obroria.Imaging {
  /// <summary>
  /// Marks the image interfaces that work on brightness values.
  /// </summary>
  public interface IImagingImageBase {
  }
}
