// Stand-in for DevComponents DotNetBar (not served here): the themed panels, forms, buttons,
// editors and scroll bars part 004 uses, each built on the WinForms control it stands for.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	/// <summary>A panel painted from its ItemStyle: gradient background, border and Text as title.</summary>
	public class PanelEx : Panel
	{
		public PanelEx()
		{
			Style = new ItemStyle();
			ColorScheme = new ColorScheme();
			Style.Changed += (s, e) => Invalidate();
			ResizeRedraw = true;
			DoubleBuffered = true;
		}

		public Color CanvasColor { get; set; } = SystemColors.Control;
		public eDotNetBarStyle ColorSchemeStyle { get; set; }
		public ItemStyle Style { get; private set; }
		public ColorScheme ColorScheme { get; private set; }

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle r = ClientRectangle;
			if (r.Width <= 0 || r.Height <= 0)
				return;

			Color back1 = Style.BackColor1.GetColor(ColorScheme);
			Color back2 = Style.BackColor2.GetColor(ColorScheme);
			if (!back1.IsEmpty)
				using (var brush = new LinearGradientBrush(r, back1, back2.IsEmpty ? back1 : back2, Style.GradientAngle))
					g.FillRectangle(brush, r);

			if (Style.Border == eBorderType.RaisedInner)
				ControlPaint.DrawBorder3D(g, r, Border3DStyle.RaisedInner, ToBorder3DSide(Style.BorderSide));
			else if (Style.Border == eBorderType.SingleLine)
				using (var pen = new Pen(Style.BorderColor.GetColor(ColorScheme).IsEmpty ? SystemColors.ControlDark : Style.BorderColor.GetColor(ColorScheme))) {
					if ((Style.BorderSide & eBorderSide.Left) != 0) g.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom - 1);
					if ((Style.BorderSide & eBorderSide.Right) != 0) g.DrawLine(pen, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
					if ((Style.BorderSide & eBorderSide.Top) != 0) g.DrawLine(pen, r.Left, r.Top, r.Right - 1, r.Top);
					if ((Style.BorderSide & eBorderSide.Bottom) != 0) g.DrawLine(pen, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
				}

			if (!string.IsNullOrEmpty(Text)) {
				Color fore = Style.ForeColor.GetColor(ColorScheme);
				var textRect = new Rectangle(r.Left + Style.MarginLeft, r.Top, r.Width - Style.MarginLeft - Style.MarginRight, r.Height);
				TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
				if (Style.Alignment == StringAlignment.Center) flags |= TextFormatFlags.HorizontalCenter;
				else if (Style.Alignment == StringAlignment.Far) flags |= TextFormatFlags.Right;
				TextRenderer.DrawText(g, Text, Font, textRect, fore.IsEmpty ? ForeColor : fore, flags);
			}
		}

		private static Border3DSide ToBorder3DSide(eBorderSide side)
		{
			Border3DSide result = 0;
			if ((side & eBorderSide.Left) != 0) result |= Border3DSide.Left;
			if ((side & eBorderSide.Right) != 0) result |= Border3DSide.Right;
			if ((side & eBorderSide.Top) != 0) result |= Border3DSide.Top;
			if ((side & eBorderSide.Bottom) != 0) result |= Border3DSide.Bottom;
			return result;
		}
	}

	public class RibbonPanel : PanelEx { }

	/// <summary>The panel a NavigationPane shows above its buttons.</summary>
	public class NavigationPanePanel : PanelEx
	{
		public BaseItem ParentItem { get; set; }
	}

	/// <summary>
	/// Empty here, so it looks like a plain WinForms Form; DotNetBar's Office2007Form paints its
	/// own Office 2007 styled caption and frame.
	/// </summary>
	public class Office2007Form : Form { }

	public class ButtonX : Button
	{
		public ButtonX()
		{
			ColorScheme = new ColorScheme();
		}

		public eButtonColor ColorTable { get; set; }
		public eDotNetBarStyle Style { get; set; }
		public ColorScheme ColorScheme { get; private set; }
	}

	public class VScrollBarAdv : VScrollBar { }

	public static class MessageBoxEx
	{
		/// <summary>
		/// Shows the standard WinForms MessageBox, while DotNetBar's MessageBoxEx shows its own
		/// themed box.
		/// </summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(text, caption, buttons, icon);
		}
	}
}

namespace DevComponents.DotNetBar.ScrollBar
{
	public class HScrollBarAdv : HScrollBar { }
}

namespace DevComponents.DotNetBar.Controls
{
	public class CheckBoxX : CheckBox
	{
		public ElementStyle BackgroundStyle { get; } = new ElementStyle();
	}
}

namespace DevComponents.Editors
{
	/// <summary>An up-down editor for whole numbers over the whole int range.</summary>
	public class IntegerInput : NumericUpDown
	{
		public IntegerInput()
		{
			Minimum = int.MinValue;
			Maximum = int.MaxValue;
		}

		/// <summary>Whether typing replaces the whole value; kept for the callers, typing edits as usual.</summary>
		public bool AutoOverwrite { get; set; } = true;
	}

	/// <summary>An up-down editor for numbers with two decimals.</summary>
	public class DoubleInput : NumericUpDown
	{
		public DoubleInput()
		{
			DecimalPlaces = 2;
			Minimum = int.MinValue;
			Maximum = int.MaxValue;
		}
	}
}
