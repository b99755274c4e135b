namespace Obroria.Common
{
    /// <summary>
    /// Specifies a DevExpress GUI Style.
    /// </summary>
    public enum GuiStyle
    {
        /// <summary>
        /// Represents the DevExpress black style.
        /// </summary>        
        Black,

        /// <summary>
        /// Represents the DevExpress blue style (default).
        /// </summary>
        Blue,

        /// <summary>
        /// Represents the DevExpress silver style.
        /// </summary>
        Silver
    }
}
