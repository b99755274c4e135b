/*
 * A DoubleInput that requests keyboard focus on a mouse click before the base click handling runs.
 */
using System.Windows.Forms;

namespace Obroria.DotNetBar
{
    public class DoubleInputObroria : DevComponents.Editors.DoubleInput
    {
        
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (!Focus())
                Focus();

            base.OnMouseClick(e);
        }
    }
}
