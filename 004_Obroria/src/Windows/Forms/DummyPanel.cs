using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// A place holder that shows one control, docked to fill it.
	/// </summary>
	public class DummyPanel : Panel
	{
		private Control _control;

		public Control Control
		{
			get { return _control; }
			set
			{
				if (_control == value)
					return;
				SuspendLayout();
				if (_control != null)
					Controls.Remove(_control);
				_control = value;
				if (_control != null) {
					_control.Dock = DockStyle.Fill;
					Controls.Add(_control);
				}
				ResumeLayout();
			}
		}
	}
}
