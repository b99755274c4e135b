using System.Windows.Forms;

namespace Obroria.DotNetBar
{
	public class Workspace
	{
		private Control _view;

		public Workspace(Control view = null)
		{
			View = view;
		}

		public Control View
		{
			get => _view;
			set => _view = value;
		}
		/// <summary>
		/// Fills the view's parent. Does nothing while View is null.
		/// </summary>
		public virtual void Activate()
		{
			if (View == null)
				return;

			View.Dock = DockStyle.Fill;
		}
	}
}
