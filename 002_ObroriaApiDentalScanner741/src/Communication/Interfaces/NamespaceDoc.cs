namespace Obroria.Api.DentalScanner741.Communication.Interfaces
{
    /// <summary>
    /// Holds the communication interfaces; UploadImageTelegram imports this namespace.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
