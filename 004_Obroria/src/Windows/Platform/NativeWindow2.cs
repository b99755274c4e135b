using System.Text;
using System.Windows.Forms;

namespace Obroria.Windows.Platform
{
	/// <summary>
	/// A native child window (a control of a common dialog) with its position in the parent's
	/// client area, its text and focus.
	/// </summary>
	public class NativeWindow2 : NativeWindow
	{
		public int Left
		{
			get { return RectInParent.Left; }
		}

		public int Width
		{
			get { return RectInParent.Width; }
		}

		public string Text
		{
			get
			{
				var sb = new StringBuilder(Native.GetWindowTextLength(Handle) + 1);
				Native.GetWindowText(Handle, sb, sb.Capacity);
				return sb.ToString();
			}
		}

		public void Focus()
		{
			Native.SetFocus(Handle);
		}

		private RECT RectInParent
		{
			get
			{
				var rect = new RECT();
				Native.GetWindowRect(Handle, ref rect);
				Native.MapWindowPoints(System.IntPtr.Zero, Native.GetParent(Handle), ref rect, 2);
				return rect;
			}
		}
	}
}
