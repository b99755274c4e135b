/*
 * Byte-valued acknowledge codes. Ok and OK are one value, Failed1 and Failed2 take 1 and 2, and
 * most other codes sit just below 255.
 */
namespace Obroria.Api.DentalScanner741.Communication
{
  internal enum TelegramAcknowledge : byte
  {
    Ok = 0,
    OK = Ok,
    Failed1,
    Failed2,
    DeviceIsBusy=13,
    Timeout=21,
    Unknown=255,
    NumberOfParameterError=254,
    ParameterValueError=253,
    WrongTCPBlockLength=252,
    ScannerNotCaptured=251,
    TCPReceivedUserTelegram=250,
    FirmwareDownloadVerification=249,
    PatientDataNotErased=248,
    TypeNotDefined=247,
    SubTypeNotDefind=246,
    DisplayPageFlashWrong=244,
  }
}
