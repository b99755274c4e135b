using System.Drawing;

namespace Obroria.DotNetBar
{
	partial class RibbonBarBox<T>
	{
		private const int LineSpacing = 2;

		/// <summary>
		/// Creates a line, stacks it below the last one at the box's width and hooks it, so that a
		/// click on it or the focus entering it selects it.
		/// </summary>
		internal void AddLine()
		{
			T bar = CreateLine();
			int top = Controls.Count > 0
				? Controls[Controls.Count - 1].Bottom + LineSpacing
				: Padding.Top + AutoScrollPosition.Y;
			bar.Location = new Point(Padding.Left + AutoScrollPosition.X, top);
			ResizeBar(bar);
			bar.Click += BarClick;
			bar.Enter += BarEnter;
			Controls.Add(bar);
		}

		/// <summary>
		/// Lines span the client width inside the padding.
		/// </summary>
		private void ResizeBar(T bar)
		{
			bar.Width = ClientSize.Width - Padding.Left - Padding.Right;
		}

		/// <summary>
		/// The selected line takes its mouse-over colours as its normal look. Its own six colours
		/// are kept until it is unselected.
		/// </summary>
		private void SelectRibbonBar()
		{
			if (_selectedIndex < 0 || _selectedIndex >= Controls.Count)
				return;
			T bar = SelectedLine;
			_backgroundBorderColor = bar.BackgroundStyle.BorderColor;
			_titelBackColor = bar.TitleStyle.BackColor;
			_titelBackColor2 = bar.TitleStyle.BackColor2;
			_backgroundMouseOverBorderColor = bar.BackgroundMouseOverStyle.BorderColor;
			_titelMouseOverBackColor = bar.TitleStyleMouseOver.BackColor;
			_titelMouseOverBackColor2 = bar.TitleStyleMouseOver.BackColor2;

			bar.BackgroundStyle.BorderColor = _backgroundMouseOverBorderColor;
			bar.TitleStyle.BackColor = _titelMouseOverBackColor;
			bar.TitleStyle.BackColor2 = _titelMouseOverBackColor2;
			bar.Invalidate();
		}

		private void UnselectRibbonBar()
		{
			if (_selectedIndex < 0 || _selectedIndex >= Controls.Count)
				return;
			T bar = SelectedLine;
			bar.BackgroundStyle.BorderColor = _backgroundBorderColor;
			bar.TitleStyle.BackColor = _titelBackColor;
			bar.TitleStyle.BackColor2 = _titelBackColor2;
			bar.BackgroundMouseOverStyle.BorderColor = _backgroundMouseOverBorderColor;
			bar.TitleStyleMouseOver.BackColor = _titelMouseOverBackColor;
			bar.TitleStyleMouseOver.BackColor2 = _titelMouseOverBackColor2;
			bar.Invalidate();
		}

		partial class RibbonBarBoxLines<T2>
		{
			public T2 this[int index]
			{
				get { return (T2)_parent.Controls[index]; }
			}
		}
	}
}
