namespace Obroria.Imaging {
  /// <summary>
  /// Defines the monochrome output in case of a monochrome image.
  /// </summary>
  public enum MonochromWedgeColor {
    /// <summary>
    /// Output in grey colors.
    /// </summary>
    Grey,
    /// <summary>
    /// Output in red colors.
    /// </summary>
    Red,
    /// <summary>
    /// Output in green colors.
    /// </summary>
    Green
  }

}
