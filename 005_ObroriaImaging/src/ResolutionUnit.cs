namespace Obroria.Imaging {
  /// <summary>
  /// Specifies the units for the resolution of an image.
  /// </summary>
  public enum ResolutionUnit {
    /// <summary>
    /// Specifies a document (300 document units = 1 inch).
    /// </summary>
    Document,
    /// <summary>
    /// Specifies the inch as the unit of measure.
    /// </summary>
    Inch,
    /// <summary>
    /// Specifies the millimeter as the unit of measure.
    /// </summary>
    Millimeter,
    /// <summary>
    /// Specifies the pixel as the unit of measure.
    /// </summary>
    Pixel,
    /// <summary>
    /// Specifies the printers point (1/72 inch) as the unit of measure.
    /// </summary>
    Point
  }
}
