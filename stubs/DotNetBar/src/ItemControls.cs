// Stand-in for DevComponents DotNetBar (not served here): the controls that hold items (Bar,
// SuperTabStrip, NavigationPane) and RibbonBar, built on plain WinForms controls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	/// <summary>
	/// Lays its items out in a row (Near items from the left, Far items from the right, an
	/// expanding item taking the rest) or a column, paints them and passes the mouse on to them.
	/// A click on an item with sub items opens them as a menu.
	/// </summary>
	public abstract class ItemControlBase : Control
	{
		private BaseItem _hotItem;
		private readonly ColorScheme _colorScheme = new ColorScheme();

		protected ItemControlBase()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			ItemsCollection = new SubItemsCollection(this);
		}

		internal SubItemsCollection ItemsCollection { get; private set; }

		protected virtual bool VerticalLayout { get { return false; } }

		internal virtual int ItemPadding { get { return 0; } }

		internal void LayoutItems()
		{
			Rectangle r = Rectangle.Inflate(ClientRectangle, -2, -1);
			if (VerticalLayout) {
				int y = r.Y;
				foreach (BaseItem item in ItemsCollection) {
					int h = item.Measure(Font).Height + ItemPadding;
					item.Arrange(new Rectangle(r.X, y, r.Width, h));
					y += h;
				}
				return;
			}
			int total = 0;
			foreach (BaseItem item in ItemsCollection)
				total += item.Measure(Font).Width + (item.BeginGroup ? 4 : 0);
			int spare = Math.Max(0, r.Width - total);
			int nearX = r.X, farTotal = 0;
			foreach (BaseItem item in ItemsCollection)
				if (item.ItemAlignment == eItemAlignment.Far)
					farTotal += ItemWidth(item, spare);
			int farX = r.Right - farTotal;
			foreach (BaseItem item in ItemsCollection) {
				int w = ItemWidth(item, spare);
				int x = item.ItemAlignment == eItemAlignment.Far ? farX : nearX;
				int left = x + (item.BeginGroup ? 4 : 0);
				int h = Math.Min(item.Measure(Font).Height, r.Height);
				item.Arrange(new Rectangle(left, r.Y + (r.Height - h) / 2, w - (left - x), h));
				if (item.ItemAlignment == eItemAlignment.Far) farX += w; else nearX += w;
			}
		}

		private int ItemWidth(BaseItem item, int spare)
		{
			return item.Measure(Font).Width + (item.BeginGroup ? 4 : 0) + (item.Expands ? spare : 0);
		}

		internal BaseItem HitTest(Point p)
		{
			LayoutItems();
			foreach (BaseItem item in ItemsCollection) {
				BaseItem hit = item.HitTest(p);
				if (hit != null)
					return hit;
			}
			return null;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			PaintBackground(e.Graphics);
			LayoutItems();
			foreach (BaseItem item in ItemsCollection) {
				if (item.BeginGroup && !VerticalLayout)
					using (var pen = new Pen(_colorScheme.GetColor(eColorSchemePart.PanelBorder)))
						e.Graphics.DrawLine(pen, item.DisplayRectangle.X - 3, item.DisplayRectangle.Y + 2, item.DisplayRectangle.X - 3, item.DisplayRectangle.Bottom - 3);
				item.Paint(e.Graphics, Font, _colorScheme, _hotItem);
			}
		}

		protected virtual void PaintBackground(Graphics g)
		{
			BaseItem.FillGradient(g, ClientRectangle, _colorScheme.GetColor(eColorSchemePart.PanelBackground),
				_colorScheme.GetColor(eColorSchemePart.PanelBackground2), _colorScheme.GetColor(eColorSchemePart.PanelBorder));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			BaseItem hit = HitTest(e.Location);
			if (hit != _hotItem) {
				_hotItem?.InternalMouseLeave();
				_hotItem = hit;
				Invalidate();
			}
			hit?.InternalMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			_hotItem?.InternalMouseLeave();
			_hotItem = null;
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			HitTest(e.Location)?.InternalMouseDown(e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			BaseItem hit = HitTest(e.Location);
			if (hit == null)
				return;
			if (hit.SubItems.Count == 0) {
				OnItemClick(hit);
				return;
			}
			var menu = new ContextMenuStrip();
			foreach (BaseItem sub in hit.SubItems) {
				BaseItem item = sub;
				menu.Items.Add(item.Text, null, (s, a) => OnItemClick(item));
			}
			menu.Show(this, new Point(hit.DisplayRectangle.Left, hit.DisplayRectangle.Bottom));
		}

		protected virtual void OnItemClick(BaseItem item)
		{
			item.RaiseClick();
			Invalidate();
		}
	}

	/// <summary>A tool or status bar showing its items in a row.</summary>
	public class Bar : ItemControlBase
	{
		public Bar()
		{
			Size = new Size(300, 25);
		}

		public SubItemsCollection Items { get { return ItemsCollection; } }
		/// <summary>
		/// Only Office2007StatusSizingGrip changes anything here, and it only paints a size grip.
		/// The other styles draw no grab handle, unlike DotNetBar.
		/// </summary>
		public eGrabHandleStyle GrabHandleStyle { get; set; }
		public bool Stretch { get; set; }
		/// <summary>
		/// Style is only stored and nothing in this stub reads it, while in DotNetBar it picks the
		/// look the bar is drawn with.
		/// </summary>
		public eDotNetBarStyle Style { get; set; }

		protected override void PaintBackground(Graphics g)
		{
			base.PaintBackground(g);
			if (GrabHandleStyle == eGrabHandleStyle.Office2007StatusSizingGrip && Height > 4)
				ControlPaint.DrawSizeGrip(g, BackColor, Width - Height + 4, 2, Height - 4, Height - 4);
		}
	}

	public class SuperTabStripTabItemOpenEventArgs : EventArgs
	{
		public SuperTabStripTabItemOpenEventArgs(BaseItem tab) { Tab = tab; }
		public BaseItem Tab { get; private set; }
	}

	public class SuperTabStripTabItemCloseEventArgs : EventArgs
	{
		public SuperTabStripTabItemCloseEventArgs(BaseItem tab) { Tab = tab; }
		public BaseItem Tab { get; private set; }
	}

	/// <summary>A row of tabs; adding a tab raises TabItemOpen, removing one TabItemClose.</summary>
	public class SuperTabStrip : ItemControlBase
	{
		public SuperTabStrip()
		{
			Size = new Size(300, 26);
			ItemsCollection.Added = tab => TabItemOpen?.Invoke(this, new SuperTabStripTabItemOpenEventArgs(tab));
			ItemsCollection.Removed = tab => TabItemClose?.Invoke(this, new SuperTabStripTabItemCloseEventArgs(tab));
		}

		public event EventHandler<SuperTabStripTabItemOpenEventArgs> TabItemOpen;
		public event EventHandler<SuperTabStripTabItemCloseEventArgs> TabItemClose;

		public SubItemsCollection Tabs { get { return ItemsCollection; } }
	}

	/// <summary>
	/// A title panel on top, a panel in the middle and a column of buttons at the bottom; the
	/// title shows the text of the button clicked last.
	/// </summary>
	public class NavigationPane : Control
	{
		private readonly NavigationBar _bar;

		public NavigationPane()
		{
			TitlePanel = new PanelEx { Dock = DockStyle.Top, Height = 24 };
			_bar = new NavigationBar(this) { Dock = DockStyle.Bottom };
			Controls.Add(TitlePanel);
			Controls.Add(_bar);
			NavigationBarHeight = 100;
		}

		/// <summary>
		/// The Configure flags, Style and TitleButtonAlignment are only stored and nothing here
		/// reads them. In DotNetBar they change what the pane offers and how it is drawn.
		/// </summary>
		public bool ConfigureAddRemoveVisible { get; set; }
		public bool ConfigureItemVisible { get; set; }
		public bool ConfigureNavOptionsVisible { get; set; }
		public bool ConfigureShowHideVisible { get; set; }
		public int ItemPaddingTop { get; set; }
		public int ItemPaddingBottom { get; set; }
		public eDotNetBarStyle Style { get; set; }
		public eTitleButtonAlignment TitleButtonAlignment { get; set; }
		public PanelEx TitlePanel { get; private set; }
		public SubItemsCollection Items { get { return _bar.Items; } }

		public int NavigationBarHeight
		{
			get { return _bar.Height; }
			set { _bar.Height = value; }
		}

		/// <summary>The panel goes to the front, so it fills what title and buttons leave.</summary>
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			if (e.Control is NavigationPanePanel)
				Controls.SetChildIndex(e.Control, 0);
		}

		private class NavigationBar : Bar
		{
			private readonly NavigationPane _pane;

			public NavigationBar(NavigationPane pane)
			{
				_pane = pane;
			}

			protected override bool VerticalLayout { get { return true; } }

			internal override int ItemPadding { get { return _pane.ItemPaddingTop + _pane.ItemPaddingBottom; } }

			protected override void OnItemClick(BaseItem item)
			{
				_pane.TitlePanel.Text = item.Text;
				base.OnItemClick(item);
			}
		}
	}

	/// <summary>
	/// A group box of the ribbon: a background with a border and a title strip at the bottom,
	/// with their own colours while the mouse is over it.
	/// </summary>
	public class RibbonBar : Control
	{
		private bool _mouseOver;

		/// <summary>
		/// This stub's ribbon bar holds no items and only paints its background, border and title,
		/// while DotNetBar's RibbonBar lays out and draws the items added to it.
		/// </summary>
		public RibbonBar()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			Size = new Size(200, 90);
		}

		public ElementStyle BackgroundStyle { get; } = new ElementStyle { BackColor = Color.FromArgb(223, 237, 254), BorderColor = Color.FromArgb(141, 178, 227) };
		public ElementStyle BackgroundMouseOverStyle { get; } = new ElementStyle { BackColor = Color.FromArgb(232, 242, 254), BorderColor = Color.FromArgb(255, 189, 105) };
		public ElementStyle TitleStyle { get; } = new ElementStyle { BackColor = Color.FromArgb(193, 216, 241), BackColor2 = Color.FromArgb(172, 201, 238) };
		public ElementStyle TitleStyleMouseOver { get; } = new ElementStyle { BackColor = Color.FromArgb(255, 244, 204), BackColor2 = Color.FromArgb(255, 214, 154) };

		protected override void OnMouseEnter(EventArgs e)
		{
			_mouseOver = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			_mouseOver = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			Invalidate();
			base.OnTextChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ElementStyle back = _mouseOver ? BackgroundMouseOverStyle : BackgroundStyle;
			ElementStyle title = _mouseOver ? TitleStyleMouseOver : TitleStyle;
			Rectangle r = ClientRectangle;
			var titleRect = new Rectangle(r.X, r.Bottom - 17, r.Width, 17);
			using (var brush = new SolidBrush(back.BackColor))
				e.Graphics.FillRectangle(brush, r);
			BaseItem.FillGradient(e.Graphics, titleRect, title.BackColor, title.BackColor2.IsEmpty ? title.BackColor : title.BackColor2, back.BorderColor);
			TextRenderer.DrawText(e.Graphics, Text, Font, titleRect, Color.FromArgb(21, 66, 139), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			ControlPaint.DrawBorder(e.Graphics, r, back.BorderColor, ButtonBorderStyle.Solid);
		}
	}
}
