namespace Obroria.Imaging.Operators {
  /// <summary>
  /// Methods that apply for Filters in general.
  /// </summary>
  public interface IImagingImageFilter :IImagingImageOperator {
    /// <summary>
    /// Return the Rank.
    /// </summary>
    int Rank { get; }

  }
}
