namespace Obroria.Api.DentalScanner741.Communication
{
    /// <summary>
    /// Network data kept in a telegram's Tag: the telegram id of the frame header.
    /// </summary>
    internal class NetworkTelegramData
    {
        public ushort Id { get; set; }
    }
}
