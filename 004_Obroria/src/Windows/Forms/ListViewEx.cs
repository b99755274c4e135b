using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// A list view that paints double buffered, so rebuilding its items does not flicker.
	/// </summary>
	public class ListViewEx : ListView
	{
		public ListViewEx()
		{
			DoubleBuffered = true;
		}
	}
}
