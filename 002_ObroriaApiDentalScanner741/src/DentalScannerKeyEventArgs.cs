namespace Obroria.Api.DentalScanner741
{
    /// <summary>
    /// Carries the key state reported by the scanner
    /// </summary>
    public class DentalScannerKeyEventArgs : IDentalScannerKeyEventArgs
    {
        /// <summary>
        /// The key state is stored as reported; the meaning of its bits is not interpreted here.
        /// </summary>
        public DentalScannerKeyEventArgs(ushort key)
        {
            this.KeyState = key;
        }

        public ushort KeyState { get; private set; }
    }
}
