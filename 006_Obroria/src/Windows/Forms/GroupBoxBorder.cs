namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Specifies the shape of an outline that is drawn around the edges
    /// of a MyGroupBox control.
    /// </summary>
    public enum GroupBoxBorder
    {
        /// <summary>
        /// The default shape a group box border gets drawn as.
        /// </summary>
        Rectangle = 0,

        /// <summary>
        /// The whole group box line will get drawn - not only on top.
        /// </summary>
        Line = 1,

        /// <summary>
        /// The border is drawn with two lines below and one above the control.
        /// </summary>
        BrokenLine = 2,
    }
}
