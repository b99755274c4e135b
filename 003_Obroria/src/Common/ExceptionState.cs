namespace Obroria.Common
{
    /// <summary>
    /// Represent the exception state.
    /// </summary>
    public enum ExceptionState
    {
        /// <summary>
        /// Represents the handled state.
        /// </summary>
        Handled,

        /// <summary>
        /// Represents the exit state.
        /// </summary>
        Exit,

        /// <summary>
        /// Represents the unhandled state.
        /// </summary>
        Unhandled
    }
}
