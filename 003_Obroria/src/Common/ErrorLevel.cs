namespace Obroria.Common
{
    /// <summary>
    /// Represents the erorr levels.
    /// </summary>
    public enum ErrorLevel
    {
        Unknown,
        /// <summary>
        /// Warning.
        /// </summary>
        Warning,

        /// <summary>
        /// Error.
        /// </summary>
        Error,

        /// <summary>
        /// Fatal error.
        /// </summary>
        Fatal
    }
}
