namespace Obroria.Imaging.Operators {
    /// <summary>
  /// Defines the GradientMaskDirections to Use.
  /// </summary>
  public enum GradientMaskDirection {
    /// <summary>
    /// North.
    /// </summary>
    North,
    /// <summary>
    /// West.
    /// </summary>
    West,
    /// <summary>
    /// East.
    /// </summary>
    East,
    /// <summary>
    /// South.
    /// </summary>
    South,
    /// <summary>
    /// Northeast.
    /// </summary>
    Northeast,
    /// <summary>
    /// Southeast.
    /// </summary>
    Southeast,
    /// <summary>
    /// Southwest.
    /// </summary>
    Soutwest,
    /// <summary>
    /// Northwest.
    /// </summary>
    Northwest
  }
}
