namespace Obroria.DotNetBar
{
    /// <summary>
    /// Specifies where ellipses are displayed to indicate that the view is showing partial items.
    /// </summary>
    public enum EllipsisType
    {
        /// <summary>
        /// Ellipses are displayed at the end of the item's text
        /// </summary>
        EndEllipses,
        /// <summary>
        /// Ellipses are displayed at the word break closest to the end of the item's text. Not available on all operating systems.
        /// </summary>
        WordEllipses,
        /// <summary>
        /// Ellipses are displayed in the middle of the item's text, leaving the beginning and end of the text visible. Not available on all operating systems.
        /// </summary>
        PathEllipses,
    }
}
