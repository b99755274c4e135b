namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Specifies the visibility of a scrollbar within a ScrollableContainer.
    /// </summary>
    public enum ScrollBarVisibility
    {
        /// <summary>
        /// the scrollbar is automatically visible dependent on the content
        /// </summary>
        Auto = 0,

        /// <summary>
        /// the scrollbar is never visible
        /// </summary>
        Never = 1,

        /// <summary>
        /// the scrollbar is always visible
        /// </summary>
        Always = 2,
    }
}
