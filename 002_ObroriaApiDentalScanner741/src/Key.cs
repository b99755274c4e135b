namespace Obroria.Api.DentalScanner741
{
  /// <summary>
  /// Bit flags combined in a key state word; values are declared out of bit order, with Near1 on 16
  /// and FoilDetected on 32.
  /// </summary>
  public enum Key : int
  {
    NoKey    =     0,
    Key0     =     1,
    Key1     =     2,
    Key2     =     4,
    Key3     =     8,
    FoilDetected =  32,
    Near1    =    16,
    Near2    =    64,
    /// <summary> Keys the plug-in (DentalScannerWrapper) names that have no counterpart here. </summary>
    btnSettings =  128,
    btnInfo  =   256,
    InBotKey =   512,
    InvalidMove = 1024,
  }
}
