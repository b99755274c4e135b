using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// A group box that draws its caption in <see cref="TextColor"/> and its outline in the shape
	/// chosen by <see cref="Border"/>.
	/// </summary>
	public class GroupBoxX : GroupBox
	{
		private GroupBoxBorder _border;

		public GroupBoxX()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		[DefaultValue(GroupBoxBorder.Rectangle)]
		[Category("Appearance")]
		public GroupBoxBorder Border
		{
			get { return _border; }
			set
			{
				if (_border != value) {
					_border = value;
					Invalidate();
				}
			}
		}

		protected virtual Color TextColor
		{
			get { return ForeColor; }
		}

		/// <summary>
		/// Rectangle outlines the box with a gap for the caption, Line draws one line from the
		/// caption to the right edge, BrokenLine draws the top line on both sides of the caption.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Size textSize = TextRenderer.MeasureText(g, Text, Font);
			int lineY = textSize.Height / 2;
			int textLeft = Border == GroupBoxBorder.Line ? 0 : 6;
			var textRect = new Rectangle(textLeft, 0, string.IsNullOrEmpty(Text) ? 0 : textSize.Width, textSize.Height);

			using (var pen = new Pen(SystemColors.ControlDark)) {
				if (Border != GroupBoxBorder.Line)
					g.DrawLine(pen, 0, lineY, textRect.Left, lineY);
				g.DrawLine(pen, textRect.Right, lineY, Width - 1, lineY);
				if (Border == GroupBoxBorder.Rectangle) {
					g.DrawLine(pen, 0, lineY, 0, Height - 1);
					g.DrawLine(pen, Width - 1, lineY, Width - 1, Height - 1);
					g.DrawLine(pen, 0, Height - 1, Width - 1, Height - 1);
				}
			}
			TextRenderer.DrawText(g, Text, Font, textRect, Enabled ? TextColor : SystemColors.GrayText);
		}
	}
}
