using DevComponents.Editors;
using System.Windows.Forms;

namespace Obroria.DotNetBar
{
    public class IntegerInputObroria: IntegerInput
    {
        public IntegerInputObroria()
        {
            AutoOverwrite = false;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if(!Focus()) Focus();            
            base.OnMouseClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // On Enter, focus moves to the parent and straight back before the base handles
                // the key.
                if (Parent != null) Parent.Focus();
                Focus();
            }
            base.OnKeyDown(e);
        }
    }
}
