/*
 * Byte enum giving the sizes of the short and long telegram.
 */
namespace Obroria.Api.DentalScanner741.Communication
{
  public enum TelegramLength : byte
  {
    ShortTelegram = 0x18,
    LongTelegram = 0xFA,
  }
}
