namespace Obroria.Imaging.Forms {
  /// <summary>
  /// Defines the HistogramMode to use for displaying the histogram.
  /// </summary>
  public enum HistogramMode {
    /// <summary>
    /// Display the histogram with lines.
    /// </summary>
    Line,
    /// <summary>
    /// Display the histogram bar wise.
    /// </summary>
    Bar,
    /// <summary>
    /// Display the histogram bar wise with sorted bars.
    /// </summary>
    SortedBar,
    /// <summary>
    /// Display the histogram bar wise with values that have been 
    /// added by integer OR of their positions.
    /// </summary>
    OrBar
  }
}
