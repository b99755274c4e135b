namespace Obroria.Imaging.IO {
  /// <summary>
  /// Defines the TiffCompression used for saving.
  /// </summary>
  public enum TiffCompression {
    /// <summary>
    /// Unknown compression
    /// </summary>
    Undefined = 0,
    /// <summary>
    /// No compression
    /// </summary>
    Uncompressed = 1,
    /// <summary>
    /// CCITT modified Huffmann RLE
    /// </summary>
    Ccitt1D = 2,
    /// <summary>
    /// CCITT Group 3 fax encoding
    /// </summary>
    Group3Fax = 3,
    /// <summary>
    /// CCITT Group 4 fax encoding
    /// </summary>
    Group4Fax = 4,
    /// <summary>
    /// LZW
    /// </summary>
    Lzw = 5,
    /// <summary>
    /// JPEG DCT Compression
    /// </summary>
    Jpeg = 6,
    /// <summary>
    /// 8 Bit RLE Compression
    /// </summary>
    PackBits = 32773
  }
  /// <summary>
  /// Defines the Resolution Units used to save a tiff.
  /// </summary>
  public enum TiffResolutionUnit {
    /// <summary>
    /// No absolute unit.
    /// </summary>
    NoAbsoluteUnit = 1,
    /// <summary>
    /// Inch
    /// </summary>
    Inch = 2,
    /// <summary>
    /// Centimeter
    /// </summary>
    Centimeter = 3
  }
}
