/*
 * Subtypes for image-channel telegrams, numbered one to three.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  internal enum ImageTelegramSubType : byte
  {
    WritePatientData = 1,
    ReadPatientData = 2,
    GetImage = 3,
  }
}
