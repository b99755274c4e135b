namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  /// <summary>
  /// Subtypes of the data channel (image upload, type 7) and the image channel (type 5).
  /// </summary>
  internal enum DataChannelSubType : byte
  {
    UploadImage = 1,
    GetImage = 3,
  }
}
