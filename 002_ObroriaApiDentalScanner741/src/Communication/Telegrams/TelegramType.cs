namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  internal enum TelegramType : byte
  {
    Unknown = 0,
    Dentalscanner = 1,
    CmdTelegram = 1,
    CommandRequest = 3,
    ImageChannel = 5,
    Patient = 5,
    /// <summary>
    /// Patient data is written on the image channel (subtype 1), beside ClearPatientData.
    /// </summary>
    Usertelegramm = 5,
    Data = 7,
    DataChannel = 7,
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
