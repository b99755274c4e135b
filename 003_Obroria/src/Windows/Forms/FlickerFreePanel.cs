using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// A double-buffered panel that paints without flicker and may have a transparent back colour.
	/// </summary>
	public class FlickerFreePanel : Panel
	{
		public FlickerFreePanel()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint
				| ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
		}
	}
}
