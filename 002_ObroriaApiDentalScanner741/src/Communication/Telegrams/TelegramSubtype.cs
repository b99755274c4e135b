namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  /// <summary>
  /// 16-bit selector of the get-settings command; each equals the subcommand that sets the value.
  /// </summary>
  internal enum TelegramSubtype : ushort
  {
    GetButtonSensitivity = 0x04,
    GetDisplayBrightness = 0x08,
    GetDisplayStandbyTime = 0x09,
  }
}
