/*
 * Keeps a scrollable, double-buffered stack of ribbon bars as its child controls, one bar per
 * line, and tracks one selected line by its index in Controls. Lines is a view over the same
 * Controls collection. Adding, removing or resizing through it creates or disposes bars and then
 * calls UpdateLine for each index whose content may have changed, a hook that subclasses fill in.
 * Every selection change goes through SelectedIndex, which unselects the old bar, selects the new
 * one, scrolls it into view and raises SelectedIndexChanged. BarClick and BarEnter route a bar's
 * own events into that same path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Obroria.DotNetBar.Resources;

namespace Obroria.DotNetBar
{
	public partial class RibbonBarBox<T> : ContainerControl where T : RibbonBar, new()
	{
		/// <summary>
		/// Holds no list of its own; its Count and items are read live from this control's
		/// Controls.
		/// </summary>
		private RibbonBarBoxLines<T> _lines;
		/// <summary>
		/// Index into Controls, or -1 for no selection; RemoveAt shifts it so it keeps pointing at
		/// the same bar.
		/// </summary>
		private int _selectedIndex;

		public RibbonBarBox()
		{
			DoubleBuffered = true;

			_selectedIndex = -1;
			Padding = new Padding(3);
			BackColor = Color.FromArgb(241, 247, 253);
			AutoScroll = true;

			_lines = new RibbonBarBoxLines<T>(this);
		}

		public event EventHandler SelectedIndexChanged;

		#region Public properties

		public RibbonBarBoxLines<T> Lines
		{
			get { return _lines; }
		}

		public T SelectedLine
		{
			// The cast relies on every child control being a T, which holds while lines are added
			// only through Lines.
			get { return _selectedIndex == -1 ? null : (T)Controls[_selectedIndex]; }
			// A bar that is not a child gives IndexOf -1, so assigning it clears the selection.
			set { SelectedIndex = Controls.IndexOf(value); }
		}

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				if (_selectedIndex != value)
				{
					// Runs while _selectedIndex still names the old bar, so that bar is the one
					// unselected.
					UnselectRibbonBar();
					_selectedIndex = value;
					SelectRibbonBar();
					// With AutoScroll on, this scrolls the box until the newly selected bar is
					// visible.
					if (_selectedIndex != -1)
						ScrollControlIntoView(SelectedLine);
					OnSelectedIndexChanged();
				}
			}
		}

		#endregion

		protected override CreateParams CreateParams
		{
			get
			{
				var cp = base.CreateParams;
				cp.Style |= 0x00800000; // WS_BORDER
				return cp;
			}
		}

		private Color _backgroundBorderColor;
		private Color _titelBackColor;
		private Color _titelBackColor2;
		private Color _backgroundMouseOverBorderColor;
		private Color _titelMouseOverBackColor;
		private Color _titelMouseOverBackColor2;

		protected void OnSelectedIndexChanged()
		{
			SelectedIndexChanged.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// Creates a new line.
		/// </summary>
		protected virtual T CreateLine()
		{
			return new T();
		}

		/// <summary>
		/// Empty here; it is called after lines are added, for shifted lines after a removal, and
		/// for all lines on Update.
		/// </summary>
		protected virtual void UpdateLine(int line)
		{
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			foreach (var b in Lines)
				ResizeBar(b);
		}

		protected void UpdateLines(int start = 0)
		{
			// Layout is suspended so updating many lines triggers one layout pass instead of one
			// per line.
			SuspendLayout();
			for (var i = start; i < Lines.Count; i++)
				UpdateLine(i);
			ResumeLayout();
		}

		private void BarClick(object sender, EventArgs e)
		{
			var ribbonBar = (T)sender;
			SelectedLine = ribbonBar;
		}

		private void BarEnter(object sender, EventArgs e)
		{
			var ribbonBar = (T)sender;
			SelectedLine = ribbonBar;
		}

		public partial class RibbonBarBoxLines<T2> : IEnumerable<T2> where T2 : RibbonBar, new()
		{
			private RibbonBarBox<T2> _parent;

			public RibbonBarBoxLines(RibbonBarBox<T2> parent)
			{
				_parent = parent;
			}

			public int Count
			{
				get { return _parent.Controls.Count; }
				set
				{
					if (Count == value)
						return;
					// Shrinking removes from the end one at a time through RemoveAt, so the
					// selection is adjusted or cleared as lines go.
					if (Count > value)
					{
						// Minder
						int c = Count - value;
						for (int i = 0; i < c; i++)
							RemoveLast();
					}
					else
					{
						// Meer
						int c = value - Count;
						int firstNewLine = Count;
						for (int i = 0; i < c; i++)
							AddCore();
						if (c > 0)
							_parent.UpdateLines(firstNewLine);
					}
				}
			}

			public void Add()
			{
				AddCore();
				// Only the new last line is updated; existing lines keep their content.
				_parent.UpdateLine(Count - 1);
			}

			public void RemoveAt(int index)
			{
				// Removing shifts later lines down by one, so those from index on are updated
				// again. The selection stays on its line, or is cleared if that line is removed.
				if (_parent._selectedIndex == index)
					_parent.SelectedIndex = -1;
				else if (_parent._selectedIndex > index)
					_parent._selectedIndex--;
				// The bar is taken before it leaves Controls so it can still be disposed
				// afterwards.
				T2 line = this[index];
				_parent.Controls.RemoveAt(index);
				line.Dispose();
				// Later lines move up, stacked as AddLine places them.
				for (int i = index; i < Count; i++)
					this[i].Top = i > 0 ? this[i - 1].Bottom + LineSpacing : _parent.Padding.Top + _parent.AutoScrollPosition.Y;
				_parent.UpdateLines(index);
			}

			public void Update()
			{
				_parent.UpdateLines(0);
			}

			#region IEnumerable<T> Members

			public IEnumerator<T2> GetEnumerator()
			{
				// Count is read again on every step, so lines added or removed during enumeration
				// change what is yielded.
				for (int i = 0; i < Count; i++)
					yield return this[i];
			}

			#endregion

			#region IEnumerable Members

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion

			protected void AddCore()
			{
				_parent.AddLine();
			}

			protected void RemoveLast()
			{
				RemoveAt(Count - 1);
			}
		}
	}
}
