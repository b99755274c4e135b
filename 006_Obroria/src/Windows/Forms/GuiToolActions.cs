using System;

namespace Obroria.Windows.Forms
{
    /// <summary>
    /// Actions qui peuvent etre utiliser dans l'interface GuiToolBar.
    /// </summary>
    [Flags]
    public enum GuiToolActions
    {
        /// <summary>
        /// Flags: values combine, e.g. Click | Drag is 0x05.
        /// </summary>
        None = 0x00,
        Click = 0x01,
        Select = 0x02,
        Drag = 0x04,
        DoubleClick = 0x08,
    }
}
