namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Specifies the type of shadow that is rendered when dispaying a shadowed text.
    /// </summary>
    public enum MouseTextShadowType
    {
        /// <summary>
        /// no shadow is displayed - (thats no fun)
        /// </summary>
        None = 0,

        /// <summary>
        /// a small diagonal shadow is displayed
        /// </summary>
        Simple = 1,

        /// <summary>
        /// the text is rendered with a diagonal shadow on each character
        /// </summary>
        Block = 2,

        /// <summary>
        /// each character is surly rendered with a brushed outline. therfore it
        /// is very good to read.
        /// </summary>
        Outline = 3,
    }
}
