/*
 * Alive telegram subtypes. Alive equals None (0), and RetrieveHostName equals GetHostName (2).
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  internal enum AliveSubType : byte
  {
    Alive = 0x00,
    None = 0x00,
    RetrieveHostName = 0x02,
    ScannerInfo = 0x01,
    GetHostName = 0x02,
    CaptureDevice = 0xFB,
    LockDevice = 0xFC,
    UnlockDevice = 0xFD,
    AbortUserCommand = 0xFE,
  }
}
