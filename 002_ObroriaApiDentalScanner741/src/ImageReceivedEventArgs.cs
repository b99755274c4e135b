using System;

namespace Obroria.Api.DentalScanner741
{
    /// <summary>
    /// Add argument ImageIsValid to normal eventArgs
    /// </summary>
    internal class ImageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries whether the received image passed validity checks to the event handler.
        /// </summary>
        public ImageReceivedEventArgs(bool imageIsValid)
        {
            this.ImageIsValid = imageIsValid;
        }

        public bool ImageIsValid { get; private set; }
    }
}
