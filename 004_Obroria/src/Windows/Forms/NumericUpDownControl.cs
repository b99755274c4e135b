using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// An up-down box painted in DimmedBackColor unless it is hovered or focused, like TextBoxX.
	/// BackColor holds the active colour; setting either colour takes effect at the next mouse or
	/// focus change, or at once through UpdateBaseBackColor.
	/// </summary>
	public class NumericUpDownControl : NumericUpDown
	{
		private Color _backColor;
		private Color _dimmedBackColor;
		private bool _mouseOver;

		public NumericUpDownControl()
		{
			_backColor = SystemColors.Window;
			_dimmedBackColor = Color.FromArgb(232, 232, 232);
			base.BackColor = _dimmedBackColor;

			// The edit box and the buttons cover the whole control, so their mouse events count.
			foreach (Control child in Controls) {
				child.MouseEnter += (sender, e) => OnMouseEnter(e);
				child.MouseLeave += (sender, e) => OnMouseLeave(e);
			}
		}

		public event EventHandler DimmedBackColorChanged;

		public new Color BackColor
		{
			get { return _backColor; }
			set
			{
				if (_backColor != value) {
					_backColor = value;
					OnBackColorChanged(EventArgs.Empty);
				}
			}
		}

		public Color DimmedBackColor
		{
			get { return _dimmedBackColor; }
			set
			{
				if (_dimmedBackColor != value) {
					_dimmedBackColor = value;
					EventsHelper.Raise(DimmedBackColorChanged, this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Paints the active colour while the box is hovered or focused, else the dimmed one.
		/// </summary>
		protected void UpdateBaseBackColor()
		{
			base.BackColor = _mouseOver || ContainsFocus ? _backColor : _dimmedBackColor;
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			_mouseOver = true;
			UpdateBaseBackColor();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			_mouseOver = false;
			UpdateBaseBackColor();
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			UpdateBaseBackColor();
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);
			UpdateBaseBackColor();
		}
	}
}
