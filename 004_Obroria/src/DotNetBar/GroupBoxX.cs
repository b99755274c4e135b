using DevComponents.DotNetBar.Rendering;
using System.Drawing;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;

namespace Obroria.DotNetBar
{
    public class GroupBoxX : Obroria.Windows.Forms.GroupBoxX
	{
		protected override Color TextColor
		{
			get {
			    // Only the default ControlText color is replaced, by the Office 2007 theme's check
			    // box text color. Any explicit ForeColor is kept.
			    return this.ForeColor == SystemColors.ControlText && GlobalManager.Renderer is Office2007Renderer
				    ? ((Office2007Renderer) GlobalManager.Renderer).ColorTable.CheckBoxItem.Default.Text
				    : this.ForeColor;
			}
		}
    }
}
