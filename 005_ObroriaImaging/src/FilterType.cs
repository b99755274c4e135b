namespace Obroria.Imaging {
  /// <summary>
  /// Defines the available filter types.
  /// </summary>
  public enum FilterType {
    /// <summary>
    /// median filter
    /// </summary>
    Median,
    /// <summary>
    /// minimum filter
    /// </summary>
    Minimum,
    /// <summary>
    /// maximum filter
    /// </summary>
    Maximum
  }
}
