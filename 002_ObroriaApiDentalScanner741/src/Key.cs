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
    /// <summary> Key0 to Key3 by their function: start, cancel, acknowledge, clean. </summary>
    btnStart =     1,
    btnCancel =    2,
    btnAck   =     4,
    btnClean =     8,
    /// <summary> The settings (F1) and info (F4) keys, and the InBotKey and InvalidMove bits. </summary>
    btnSettings =  128,
    btnInfo  =   256,
    InBotKey =   512,
    InvalidMove = 1024,
  }
}
