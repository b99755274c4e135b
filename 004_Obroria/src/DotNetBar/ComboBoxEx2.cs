using System;
using System.Windows.Forms;

namespace Obroria.DotNetBar
{
    public class ComboBoxEx2 : ComboBox
    {
        protected override void OnSelectedValueChanged(EventArgs e)
        {
            base.OnSelectedValueChanged(e);
            // Clearing and restoring Text after a selection change makes the shown text refresh.
            string text = Text;
            Text = "";
            Text = text;
        }
    }
}
