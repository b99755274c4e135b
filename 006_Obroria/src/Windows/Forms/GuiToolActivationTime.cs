namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Time d'activation d'une tool de type GuiTool.
    /// </summary>
    public enum GuiToolActivationTime
    {
        /// <summary>
        /// Implicit values: Click is 0, Selecting 1, Selected 2.
        /// </summary>
        Click,
        Selecting,
        Selected
    }
}
