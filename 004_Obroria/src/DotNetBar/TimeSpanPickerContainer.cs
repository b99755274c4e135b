using System;
using System.Linq;
using DevComponents.DotNetBar;
using System.Xml.Serialization;
using Obroria.Drawing;
using System.Drawing;

namespace Obroria.DotNetBar
{
	/// <summary>
	/// Times of day. BeginTime, EndTime and TimeStep are in minutes, and each change rebuilds the
	/// grid.
	/// </summary>
	public class TimeSpanPickerContainer : ItemContainer
	{
		private TimeSpan _selectedTimeSpan;
		private int _beginTime;
		private int _endTime;
		private int _timeStep;

		public event EventHandler SelectionChanged;

		public TimeSpanPickerContainer()
		{
			LayoutOrientation = eOrientation.Vertical;
		}

		public TimeSpan SelectedTimeSpan
		{
			get { return _selectedTimeSpan; }
			private set
			{
				_selectedTimeSpan = value;
				OnSelectionChanged();
			}
		}
		public int BeginTime
		{
			get { return _beginTime; }
			set
			{
				if (_beginTime == value)
					return;

				_beginTime = value;
				ChangeItems();
			}
		}
		public int EndTime
		{
			get { return _endTime; }
			set
			{
				if (_endTime == value)
					return;

				_endTime = value;
				ChangeItems();
			}
		}
		public int TimeStep
		{
			get { return _timeStep; }
			set
			{
				if (_timeStep == value)
					return;

				_timeStep = value;
				ChangeItems();
			}
		}

		#region Internal properties
		private int ItemsCount
		{
			// Both ends are inclusive, e.g. 480 to 600 in 30-minute steps gives 5 times.
			get { return (EndTime - BeginTime) / TimeStep + 1; }
		}
		private int ColumnsCount
		{
			// One hour per row, capped at the item count, e.g. 30-minute steps give 2 columns.
			// Steps longer than an hour give one column.
			get { return Math.Min(Math.Max(1, 60 / TimeStep), ItemsCount); }
		}
		private int RowsCount
		{
			// Rounds down, and the last row takes the leftover. For example, 5 times in 2 columns
			// make 2 rows, the second holding 540, 570 and 600.
			get { return ItemsCount / ColumnsCount; }
		} 
		#endregion

		protected virtual void OnSelectionChanged()
		{
			SelectionChanged.Raise(this, EventArgs.Empty);
		}

		private void ChangeItems()
		{
			foreach (ItemContainer row in SubItems)
				foreach (ButtonItem item in row.SubItems)
					item.Click -= Button_Click;
			SubItems.Clear();
			// A zero TimeStep would divide by zero in ItemsCount.
			if (EndTime == 0 || TimeStep == 0)
				return;

			for (int i = 0; i < RowsCount - 1; i++)
				AddColumns(BeginTime + i * ColumnsCount * TimeStep, ColumnsCount);
			AddColumns(BeginTime + (RowsCount - 1) * ColumnsCount * TimeStep, ItemsCount - (RowsCount - 1) * ColumnsCount);

			Size = new Size(ColumnsCount * 29, RowsCount * 23);
		}

		private void AddColumns(int begin, int columnsCount)
		{
			var itemContainer = new ItemContainer()
			{
				LayoutOrientation = eOrientation.Horizontal
			};
			for (int i = 0; i < columnsCount; i++)
			{
				TimeSpan timeSpan = TimeSpan.FromMinutes(begin + i * TimeStep);
				// The name is the total minutes and the text is H:mm, e.g. 570 shows 9:30. Hours
				// wraps past a day, so 1500 shows 1:00.
				var item = new ButtonItem(((int)timeSpan.TotalMinutes).ToString(), timeSpan.Hours.ToString("0") + ":" + timeSpan.Minutes.ToString("00"))
				{
					Tag = timeSpan
				};
				item.Click += Button_Click;
				itemContainer.SubItems.Add(item);
			}
			SubItems.Add(itemContainer);
		}

		private void Button_Click(object sender, EventArgs e)
		{
			var buttonItem = (ButtonItem)sender;
			SelectedTimeSpan = (TimeSpan)buttonItem.Tag;
		}
	}
}
