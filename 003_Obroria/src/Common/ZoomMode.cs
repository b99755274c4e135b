namespace Obroria.Common
{
    /// <summary>
    /// Specifies the zoom mode to use for displaying a document.
    /// </summary>
    public enum ZoomMode
    {
        /// <summary>
        /// Display the document according to the custom value of zoom factor.
        /// </summary>        
        Factor,

        /// <summary>
        /// Size the document to display an entire page in the control.
        /// </summary>
        Page,

        /// <summary>
        /// Fit the entire document in the control.
        /// </summary>
        Content,

        /// <summary>
        /// Fit two pages in the available view area.
        /// </summary>
        Book,

        /// <summary>
        /// Size the document to fit the entire page width in the available window width.
        /// </summary>
        PageWidth,

        /// <summary>
        /// Size the document to fit the entire document width within the window width.
        /// </summary>
        ContentWidth,

        /// <summary>
        /// Size the document to fit the entire page height in the window.
        /// </summary>
        PageHeight,

        /// <summary>
        /// Size the document to fit the entire document height in the window.
        /// </summary>
        ContentHeight


    }
}
