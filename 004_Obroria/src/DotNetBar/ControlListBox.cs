using DevComponents.DotNetBar;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obroria.DotNetBar
{
	/// <summary>
	/// A panel hosting one T per row, each wrapped in a ControlListBoxRow&lt;T&gt; held in Rows.
	/// Selection is tracked by index, with -1 meaning none.
	/// </summary>
	public class ControlListBox<T> : PanelEx where T : Control, new()
	{
		private int _minimumWidth;

		private Control _columnHeaderControl;
		private int _selectedIndex;

		public ControlListBox()
		{
			this.DoubleBuffered = true;

			_selectedIndex = -1;
			Padding = new Padding(3);
			this.BackColor = Color.FromArgb(241, 247, 253);

			Rows = new ControlListBoxRows<T>(this);
		}

		public event EventHandler SelectedIndexChanged;

		private bool _showItemTitles = true;

		/// <summary>
		/// Gets or sets a value indicating whether item titles are shown.
		/// </summary>
		public bool ShowItemTitles {
			get { return _showItemTitles; }
			set {
				if (_showItemTitles != value) {
					_showItemTitles = value;
					Invalidate();
				}
			}
		}

		public int MinimumWidth
		{
			get { return _minimumWidth; }
			set {
				if (_minimumWidth != value) {
					_minimumWidth = value;
					Invalidate();
				}
			}
		}

		private int _titleWidth = 28;
		private StringAlignment _titleAlignment = StringAlignment.Near;
		private int _rowSpacing = 2;

		public StringAlignment TitleAlignment
		{
			get { return _titleAlignment; }
			set {
				if (_titleAlignment != value) {
					_titleAlignment = value;
					Invalidate();
				}
			}
		}

		public int TitleWidth
		{
			get { return _titleWidth; }
			set {
				if (_titleWidth != value) {
					_titleWidth = value;
					Invalidate();
				}
			}
		}

		public int RowSpacing
		{
			get { return _rowSpacing; }
			set {
				if (_rowSpacing != value) {
					_rowSpacing = value;
					Invalidate();
				}
			}
		}

		public Control ColumnHeaderControl
		{
			get {
				return _columnHeaderControl;
			}
			set {
				if (_columnHeaderControl != value) {
					if (_columnHeaderControl != null)
						RemoveColumnHeaderControl();

					_columnHeaderControl = value;

					if (_columnHeaderControl != null)
						AddColumnHeaderControl();
				}
			}
		}

		internal void AddColumnHeaderControl()
		{
			_columnHeaderControl.Left = Padding.Left;
			// The header spans the width inside the padding and stretches through its anchors.
			// Rows are repositioned to account for its height.
			_columnHeaderControl.Width = Width - Padding.Left - Padding.Right;
			_columnHeaderControl.Top = Padding.Top;
			_columnHeaderControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(_columnHeaderControl);
			Rows.UpdateRowPositions();
		}

		internal void RemoveColumnHeaderControl()
		{
			Controls.Remove(_columnHeaderControl);
			Rows.UpdateRowPositions();
		}

		public ControlListBoxRows<T> Rows { get; private set; }

		public T SelectedRow
		{
			get {
				return (_selectedIndex == -1) ? null : Rows.GetRow(_selectedIndex).EmbeddedControl;
			}
			set {
				if (value == null) {
					SelectedIndex = -1;
				}
				else {
					int index = Rows.IndexOf(value);
					// A control that is not found leaves the selection unchanged.
					if (index != -1)
						SelectedIndex = index;
				}
			}
		}

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set {
				if (_selectedIndex != value) {
					ControlListBoxRow<T> row;

					// The old row is deselected before the index changes. The new row is then
					// selected and scrolled into view.
					if (_selectedIndex != -1) {
						row = Rows.GetRow(_selectedIndex);
						row.IsSelected = false;
					}

					_selectedIndex = value;

					if (_selectedIndex != -1) {
						row = Rows.GetRow(_selectedIndex);
						row.IsSelected = true;
						ScrollControlIntoView(row);
					}

					OnSelectedIndexChanged();
				}
			}
		}

		public int MoveUp()
		{
			// No move happens at the top or when nothing is selected; the unchanged index is
			// returned.
			if (SelectedIndex <= 0)
				return SelectedIndex;

			int index = SelectedIndex;
			// Selection is cleared first so that no stale index is marked selected while rows
			// shift during Remove and Insert.
			SelectedIndex = -1;
			
			var item = Rows[index];
			Rows.Remove(item);
			int newIndex = index - 1;
			Rows.Insert(newIndex, item);
			
			SelectedIndex = newIndex;
			return newIndex;
		}

		public int MoveDown()
		{
			// No move happens at the last row or when nothing is selected; the unchanged index is
			// returned.
			if (SelectedIndex < 0 || SelectedIndex >= Rows.Count - 1)
				return SelectedIndex;

			int index = SelectedIndex;
			SelectedIndex = -1;

			var item = Rows[index];
			Rows.Remove(item);
			int newIndex = index + 1;
			Rows.Insert(newIndex, item);
			
			SelectedIndex = newIndex;
			return newIndex;
		}

		public string GetRowTitle(T row)
		{
			if (row == null)
				throw new ArgumentNullException();
			// Throws for null or for a row not in Rows.
			int index = Rows.IndexOf(row);
			if (index == -1)
				throw new ArgumentException();
			return Rows.GetRow(index).Title;
		}

		public void SetRowTitle(T row, string title)
		{
			if (row == null)
				throw new ArgumentNullException();
			int index = Rows.IndexOf(row);
			if (index == -1)
				throw new ArgumentException();
			Rows.GetRow(index).Title = title;
		}

		public void ScrollControlIntoView(T row)
		{
			this.ScrollControlIntoView(Rows.GetRow(row));
		}

		protected override CreateParams CreateParams
		{
			get
			{
				var cp = base.CreateParams;
				cp.Style = cp.Style | 0x800000;
				return cp;
			}
		}

		protected void OnSelectedIndexChanged()
		{
			EventsHelper.Raise(SelectedIndexChanged, this, EventArgs.Empty);
		}

		internal void UpdateRowSize(ControlListBoxRow<T> row)
		{
			// Rows fill the width inside the padding but are never narrower than MinimumWidth.
			// Example: a client width of 200 with padding 3 gives 194, which becomes 250 if
			// MinimumWidth is 250.
			int width = Math.Max(ClientRectangle.Width - Padding.Left - Padding.Right, MinimumWidth);

			// Be careful to set width before height in case height adjustment is related to width
			row.Width = width;
			row.Height = row.EmbeddedControl.Height;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// Layout is suspended so that resizing each row does not trigger a separate layout
			// pass.
			SuspendLayout();

			foreach (T item in Rows)
				UpdateRowSize(Rows.GetRow(item));

			AdjustFormScrollbars(true);

			ResumeLayout(true);
			base.OnSizeChanged(e);
		}
	}
}
