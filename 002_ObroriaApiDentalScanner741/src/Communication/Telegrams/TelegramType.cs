namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  internal enum TelegramType : byte
  {
    Alive = 1,
    Command = 3,
    Image = 5,
    ImageUpload = 7,
    /// <summary>
    /// Same value as Image, so the two cannot be distinguished.
    /// </summary>
    GetFlatfieldCorrectionBuffer= 5,
  }
}
