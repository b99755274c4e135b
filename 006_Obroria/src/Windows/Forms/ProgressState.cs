namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Specifies the state of a system-independent part of a progress
    /// object, indicating whether it is done, undone or in work.
    /// </summary>
    public enum ProgressState
    {
        /// <summary>
        /// Progress object isn't started yet.
        /// </summary>
        Undone = 0,

        /// <summary>
        /// Progress object is currently in work, but isn't finished yet.
        /// </summary>
        InWork = 1,

        /// <summary>
        /// Progress object is already finished and done.
        /// </summary>
        Done = 2,
    }
}
