namespace Obroria.Imaging {
  /// <summary>
  /// Each entry selects the function a function look-up table is built from.
  /// </summary>
  public enum FunctionLutType {
    /// <summary>
    /// defines the 1:1 twin function
    /// </summary>
    Idempotent,
    /// <summary>
    /// defines to fill a grey value
    /// </summary>
    Fill,
    /// <summary>
    /// defines an inversion
    /// </summary>
    Invert,
    /// <summary>
    /// defines an addition
    /// </summary>
    Add,
    /// <summary>
    /// defines a multiplication
    /// </summary>
    Mult,
    /// <summary>
    /// defines an AND
    /// </summary>
    And,
    /// <summary>
    /// defines an OR
    /// </summary>
    Or,
    /// <summary>
    /// defines a XOR
    /// </summary>
    Xor,
    /// <summary>
    /// defines a gamma-correction
    /// </summary>
    Gamma,
    /// <summary>
    /// defines a logarihtmic function
    /// </summary>
    Log,
    /// <summary>
    /// defines an exponential function
    /// </summary>
    Exp,
    /// <summary>
    /// defines the square calculation
    /// </summary>
    Sqr,
    /// <summary>
    /// defines the square-root calculation
    /// </summary>
    Sqrt,
    /// <summary>
    /// defines the minimum
    /// </summary>
    Minimum,
    /// <summary>
    /// defines the maximum
    /// </summary>
    Maximum
  }

}
