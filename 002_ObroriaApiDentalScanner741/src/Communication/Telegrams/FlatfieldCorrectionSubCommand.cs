namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  /// <summary>
  /// Image channel subtypes of the flat-field correction table (TelegramTypes.SubtypeSet/GetGaincorrection).
  /// </summary>
  internal enum FlatfieldCorrectionSubCommand : byte
  {
    WriteFlatfieldCorrection = 5,
    ReadFlatfieldCorrection = 6,
  }
}
