namespace Obroria.Imaging.Operators {
  /// <summary>
  /// Defines the filter kernel type to use for the Smooth image processing operation.
  /// </summary>
  public enum SmoothKernelType {
    /// <summary>
    /// Simple smoothing kernel.
    /// </summary>
    Simple,
    /// <summary>
    /// Standard smoothing kernel,
    /// samples closer to the center pixel have a higher weight.
    /// </summary>
    Standard,
  }
}
