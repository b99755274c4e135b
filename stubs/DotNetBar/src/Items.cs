// Stand-in for DevComponents DotNetBar (not served here): the items (buttons, labels, progress
// bars, tabs, containers) that part 004 puts into bars. Each item measures and paints itself; the
// control holding it lays it out and passes the mouse on to it.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public class BaseItem : Component
	{
		private string _text = "";
		internal Control Container;
		internal SubItemsCollection Owner;

		public BaseItem()
		{
			SubItems = new SubItemsCollection(this);
		}

		public event EventHandler Click;
		public event MouseEventHandler MouseMove;
		public event MouseEventHandler MouseDown;
		public event EventHandler MouseLeave;

		public string Name { get; set; }
		public string Text { get { return _text; } set { _text = value ?? ""; Refresh(); } }
		public object Tag { get; set; }
		public bool BeginGroup { get; set; }
		public eItemAlignment ItemAlignment { get; set; }
		public SubItemsCollection SubItems { get; private set; }
		public BaseItem Parent { get; internal set; }

		/// <summary>Where the holding control placed the item, in the control's coordinates.</summary>
		public Rectangle DisplayRectangle { get; internal set; }

		/// <summary>The control the item is shown in, or null.</summary>
		public Control ContainerControl
		{
			get { return Container ?? (Parent != null ? Parent.ContainerControl : null); }
		}

		internal virtual bool Expands { get { return false; } }

		public virtual void RaiseClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
		}

		public virtual void InternalMouseMove(MouseEventArgs e)
		{
			MouseMove?.Invoke(this, e);
		}

		public virtual void InternalMouseDown(MouseEventArgs e)
		{
			MouseDown?.Invoke(this, e);
		}

		public virtual void InternalMouseLeave()
		{
			MouseLeave?.Invoke(this, EventArgs.Empty);
		}

		internal void Refresh()
		{
			ContainerControl?.Invalidate();
		}

		internal virtual Size Measure(Font font)
		{
			return new Size(TextRenderer.MeasureText(Text, font).Width + 12, 22);
		}

		internal virtual void Arrange(Rectangle bounds)
		{
			DisplayRectangle = bounds;
		}

		internal virtual BaseItem HitTest(Point p)
		{
			return DisplayRectangle.Contains(p) ? this : null;
		}

		internal virtual void Paint(Graphics g, Font font, ColorScheme scheme, BaseItem hot)
		{
			TextRenderer.DrawText(g, Text, font, DisplayRectangle, scheme.GetColor(eColorSchemePart.PanelText),
				TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
		}

		internal static void FillGradient(Graphics g, Rectangle r, Color c1, Color c2, Color border)
		{
			if (r.Width <= 0 || r.Height <= 0)
				return;
			using (var brush = new LinearGradientBrush(r, c1, c2, 90f))
				g.FillRectangle(brush, r);
			using (var pen = new Pen(border))
				g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
		}
	}

	/// <summary>The items of a bar or the sub items of an item.</summary>
	public class SubItemsCollection : Collection<BaseItem>
	{
		private readonly BaseItem _parent;
		private readonly Control _container;
		internal Action<BaseItem> Added, Removed;

		public SubItemsCollection(BaseItem parent)
		{
			_parent = parent;
		}

		internal SubItemsCollection(Control container)
		{
			_container = container;
		}

		public void AddRange(BaseItem[] items)
		{
			foreach (BaseItem item in items)
				Add(item);
		}

		protected override void InsertItem(int index, BaseItem item)
		{
			base.InsertItem(index, item);
			item.Parent = _parent;
			item.Container = _container;
			item.Owner = this;
			Added?.Invoke(item);
			Changed();
		}

		protected override void RemoveItem(int index)
		{
			BaseItem item = this[index];
			base.RemoveItem(index);
			Detach(item);
			Changed();
		}

		protected override void ClearItems()
		{
			var items = new BaseItem[Count];
			CopyTo(items, 0);
			base.ClearItems();
			foreach (BaseItem item in items)
				Detach(item);
			Changed();
		}

		private void Detach(BaseItem item)
		{
			item.Parent = null;
			item.Container = null;
			item.Owner = null;
			Removed?.Invoke(item);
		}

		private void Changed()
		{
			Control control = _container ?? (_parent != null ? _parent.ContainerControl : null);
			control?.Invalidate();
		}
	}

	/// <summary>Lays its sub items out in a row or a column.</summary>
	public class ItemContainer : BaseItem
	{
		private Size _size = Size.Empty;

		public eOrientation LayoutOrientation { get; set; }
		public virtual eHorizontalItemsAlignment HorizontalItemAlignment { get; set; }
		public Size MinimumSize { get; set; } = Size.Empty;

		/// <summary>The size the container takes; setting it from outside calls OnExternalSizeChange.</summary>
		public Size Size
		{
			get { return _size.IsEmpty ? Measure(Control.DefaultFont) : _size; }
			set
			{
				_size = value;
				OnExternalSizeChange();
				Refresh();
			}
		}

		protected virtual void OnExternalSizeChange()
		{
		}

		internal override Size Measure(Font font)
		{
			int width = 0, height = 0;
			foreach (BaseItem item in SubItems) {
				Size s = item.Measure(font);
				if (LayoutOrientation == eOrientation.Horizontal) {
					width += s.Width;
					height = Math.Max(height, s.Height);
				}
				else {
					width = Math.Max(width, s.Width);
					height += s.Height;
				}
			}
			if (!_size.IsEmpty) {
				width = Math.Max(width, _size.Width);
				height = Math.Max(height, _size.Height);
			}
			return new Size(Math.Max(width, MinimumSize.Width), Math.Max(height, MinimumSize.Height));
		}

		internal override void Arrange(Rectangle bounds)
		{
			base.Arrange(bounds);
			Font font = ContainerControl != null ? ContainerControl.Font : Control.DefaultFont;
			int x = bounds.X, y = bounds.Y;
			if (LayoutOrientation == eOrientation.Horizontal && HorizontalItemAlignment != eHorizontalItemsAlignment.Left) {
				int total = 0;
				foreach (BaseItem item in SubItems)
					total += item.Measure(font).Width;
				x += HorizontalItemAlignment == eHorizontalItemsAlignment.Center ? (bounds.Width - total) / 2 : bounds.Width - total;
			}
			foreach (BaseItem item in SubItems) {
				Size s = item.Measure(font);
				if (LayoutOrientation == eOrientation.Horizontal) {
					item.Arrange(new Rectangle(x, y, s.Width, s.Height));
					x += s.Width;
				}
				else {
					item.Arrange(new Rectangle(x, y, bounds.Width, s.Height));
					y += s.Height;
				}
			}
		}

		internal override BaseItem HitTest(Point p)
		{
			foreach (BaseItem item in SubItems) {
				BaseItem hit = item.HitTest(p);
				if (hit != null)
					return hit;
			}
			return null;
		}

		internal override void Paint(Graphics g, Font font, ColorScheme scheme, BaseItem hot)
		{
			foreach (BaseItem item in SubItems)
				item.Paint(g, font, scheme, hot);
		}
	}

	public class ButtonItem : BaseItem
	{
		private bool _checked;
		private Image _image;

		public ButtonItem()
		{
		}

		public ButtonItem(string name, string text)
		{
			Name = name;
			Text = text;
		}

		public Size FixedSize { get; set; } = Size.Empty;
		public Image Image { get { return _image; } set { _image = value; Refresh(); } }
		/// <summary>
		/// ButtonStyle is only stored. When an image is set it is always drawn beside the text,
		/// whereas in DotNetBar ButtonStyle chooses between showing the text only and showing the
		/// image with the text.
		/// </summary>
		public eButtonStyle ButtonStyle { get; set; }
		public string OptionGroup { get; set; } = "";

		/// <summary>Checking a button unchecks the other buttons of its option group.</summary>
		public bool Checked
		{
			get { return _checked; }
			set
			{
				_checked = value;
				if (value && !string.IsNullOrEmpty(OptionGroup) && Owner != null)
					foreach (BaseItem item in Owner) {
						var button = item as ButtonItem;
						if (button != null && button != this && button.OptionGroup == OptionGroup)
							button._checked = false;
					}
				Refresh();
			}
		}

		/// <summary>A button of an option group is checked when clicked.</summary>
		public override void RaiseClick()
		{
			if (!string.IsNullOrEmpty(OptionGroup))
				Checked = true;
			base.RaiseClick();
		}

		internal override Size Measure(Font font)
		{
			if (!FixedSize.IsEmpty)
				return FixedSize;
			Size s = base.Measure(font);
			return Image != null ? new Size(s.Width + Image.Width + 4, Math.Max(s.Height, Image.Height + 6)) : s;
		}

		internal override void Paint(Graphics g, Font font, ColorScheme scheme, BaseItem hot)
		{
			Rectangle r = DisplayRectangle;
			if (hot == this)
				FillGradient(g, r, scheme.GetColor(eColorSchemePart.ItemHotBackground), scheme.GetColor(eColorSchemePart.ItemHotBackground2), scheme.GetColor(eColorSchemePart.ItemHotBorder));
			else if (Checked)
				FillGradient(g, r, scheme.GetColor(eColorSchemePart.ItemCheckedBackground), scheme.GetColor(eColorSchemePart.ItemCheckedBackground2), scheme.GetColor(eColorSchemePart.ItemCheckedBorder));
			var textRect = r;
			if (Image != null) {
				g.DrawImage(Image, r.X + 3, r.Y + (r.Height - Image.Height) / 2, Image.Width, Image.Height);
				textRect = new Rectangle(r.X + Image.Width + 6, r.Y, r.Width - Image.Width - 6, r.Height);
			}
			TextRenderer.DrawText(g, Text, font, textRect, Color.Black,
				TextFormatFlags.VerticalCenter | (Image != null ? TextFormatFlags.Left : TextFormatFlags.HorizontalCenter) | TextFormatFlags.EndEllipsis);
		}
	}

	public class LabelItem : BaseItem
	{
		/// <summary>
		/// Every BorderType other than None draws the same solid one-pixel line in this stub,
		/// whereas DotNetBar draws each border type in its own way.
		/// </summary>
		public eBorderType BorderType { get; set; }
		public int PaddingLeft { get; set; }
		public int PaddingRight { get; set; }
		public int Width { get; set; }
		public bool AutoExpand { get; set; }

		internal override bool Expands { get { return AutoExpand; } }

		internal override Size Measure(Font font)
		{
			int width = Width > 0 ? Width : TextRenderer.MeasureText(Text, font).Width + PaddingLeft + PaddingRight;
			return new Size(width, 22);
		}

		internal override void Paint(Graphics g, Font font, ColorScheme scheme, BaseItem hot)
		{
			Rectangle r = DisplayRectangle;
			if (BorderType != eBorderType.None)
				ControlPaint.DrawBorder(g, r, scheme.GetColor(eColorSchemePart.PanelBorder), ButtonBorderStyle.Solid);
			var textRect = new Rectangle(r.X + PaddingLeft, r.Y, r.Width - PaddingLeft - PaddingRight, r.Height);
			TextRenderer.DrawText(g, Text, font, textRect, scheme.GetColor(eColorSchemePart.PanelText),
				TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}

	public class ProgressBarItem : BaseItem
	{
		private int _value;

		public bool TextVisible { get; set; }

		/// <summary>A percentage, 0 to 100.</summary>
		public int Value
		{
			get { return _value; }
			set
			{
				if (value < 0 || value > 100)
					throw new ArgumentOutOfRangeException("value");
				_value = value;
				Refresh();
			}
		}

		internal override Size Measure(Font font)
		{
			return new Size(100, 22);
		}

		internal override void Paint(Graphics g, Font font, ColorScheme scheme, BaseItem hot)
		{
			Rectangle r = Rectangle.Inflate(DisplayRectangle, -1, -3);
			g.FillRectangle(Brushes.White, r);
			int filled = r.Width * Value / 100;
			if (filled > 0)
				FillGradient(g, new Rectangle(r.X, r.Y, filled, r.Height), Color.FromArgb(160, 230, 140), Color.FromArgb(60, 180, 60), Color.FromArgb(60, 180, 60));
			ControlPaint.DrawBorder(g, r, scheme.GetColor(eColorSchemePart.PanelBorder), ButtonBorderStyle.Solid);
			if (TextVisible)
				TextRenderer.DrawText(g, Text, font, r, Color.Black, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
		}
	}

	public class SuperTabItem : BaseItem
	{
		internal override Size Measure(Font font)
		{
			return new Size(TextRenderer.MeasureText(Text, font).Width + 20, 24);
		}

		internal override void Paint(Graphics g, Font font, ColorScheme scheme, BaseItem hot)
		{
			Rectangle r = DisplayRectangle;
			FillGradient(g, r, hot == this ? scheme.GetColor(eColorSchemePart.ItemHotBackground) : Color.White,
				hot == this ? scheme.GetColor(eColorSchemePart.ItemHotBackground2) : scheme.GetColor(eColorSchemePart.PanelBackground),
				scheme.GetColor(eColorSchemePart.PanelBorder));
			TextRenderer.DrawText(g, Text, font, r, Color.Black, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
		}
	}

	/// <summary>A ribbon tab: its text and the panel shown while it is checked.</summary>
	public class RibbonTabItem : BaseItem
	{
		/// <summary>
		/// Setting Checked only stores the flag here. It neither shows Panel nor unchecks the other
		/// tabs, as selecting a ribbon tab does in DotNetBar.
		/// </summary>
		public bool Checked { get; set; }
		public RibbonPanel Panel { get; set; }
	}
}
