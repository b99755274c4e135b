namespace Obroria.Imaging.IO {
  /// <summary>
  /// The grayscale values of the TIFF PhotometricInterpretation tag.
  /// </summary>
  public enum TiffPhotometricInterpretation {
    WhiteIsZero = 0,
    BlackIsZero = 1
  }
}
