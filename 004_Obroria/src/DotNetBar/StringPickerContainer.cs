using System;
using DevComponents.DotNetBar;
using System.Xml.Serialization;
using Obroria.Drawing;
using System.Drawing;
using Obroria.Collections;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// Strings laid out in columns (horizontal) or rows (vertical). Any change to Strings or
    /// ColumnsCount rebuilds every button.
    /// </summary>
    public class StringPickerContainer : ItemContainer
    {
        private string _selectedString;
        private int _columnsCount;
        private Collection2<StringsContainer> _stringList;

        public event EventHandler SelectionChanged;

        public StringPickerContainer()
        {
            _stringList = new Collection2<StringsContainer>();
            _stringList.CollectionChanged += (sender, args) =>
            {
                ChangeItems();
            };

            // Raising ColumnsCount from 0 to 1 runs the first rebuild. Setting ColumnWidth and the
            // orientation afterwards does not rebuild by itself.
            ColumnsCount = 1;
            ColumnWidth = 200;
            LayoutOrientation = DevComponents.DotNetBar.eOrientation.Horizontal;
        }

        public string SelectedString
        {
            get { return _selectedString; }
            private set
            {
                _selectedString = value;
                OnSelectionChanged();
            }
        }
        public Collection2<StringsContainer> Strings
        {
            get { return _stringList; }
            set
            {
                _stringList = new Collection2<StringsContainer>(value);
                _stringList.CollectionChanged += (sender, args) =>
                {
                    ChangeItems();
                };
                ChangeItems();
            }
        }

        public int ColumnsCount
        {
            get => _columnsCount;
            set
            {
                // An unchanged value skips the rebuild.
                if (_columnsCount == value)
                    return;

                _columnsCount = value;
                ChangeItems();
            }
        }
        public int ColumnWidth { get; set; }

        #region Internal properties
        private int RowsCount
        {
            // Rounded up so a partial column still gets its row, e.g. 7 strings in 3 columns give
            // 3 rows.
            get { return (int)Math.Ceiling((float)ItemsCount / ColumnsCount); }
        }

        private int ItemsCount
        {
            get { return _stringList.Count; }
        }
        #endregion

        protected virtual void OnSelectionChanged()
        {
            SelectionChanged.Raise(this, EventArgs.Empty);
        }

        private void ChangeItems()
        {
            // Each child is cast to ItemContainer and each of its children to ButtonItem. Click is
            // detached before clearing.
            foreach (ItemContainer subItem in SubItems)
            {
                foreach (ButtonItem subSubItem in subItem.SubItems)
                {
                    subSubItem.Click -= Button_Click;
                }
            }
            SubItems.Clear();

            if (LayoutOrientation == DevComponents.DotNetBar.eOrientation.Horizontal)
            {
                // Every column but the last takes RowsCount strings, and the last takes the rest.
                // For example, 7 strings in 3 columns start at 0, 3 and 6, and the last holds 1.
                for (int i = 0; i < ColumnsCount - 1; i++)
                    AddColumn(i * RowsCount, RowsCount);
                if (ColumnsCount != 0)
                    AddColumn((ColumnsCount - 1) * RowsCount, ItemsCount - (ColumnsCount - 1) * RowsCount);
            }
            else
            {
                for (int i = 0; i < RowsCount - 1; i++)
                    AddRow(i * ColumnsCount, ColumnsCount);
                if (RowsCount != 0)
                    AddRow((RowsCount - 1) * ColumnsCount, ItemsCount - (RowsCount - 1) * ColumnsCount);
            }
            // Height is 23 px per row, e.g. 3 rows give 69. Width is always a single ColumnWidth.
            Size = new Size(ColumnWidth, RowsCount * 23);
        }

        private void AddColumn(int startIndex, int count)
        {
            ItemContainer column = new ItemContainer()
            {
                LayoutOrientation = DevComponents.DotNetBar.eOrientation.Vertical
            };
            // Earlier columns can reach past the end of the list. With 5 strings in 4 columns
            // there are 2 rows, so the third column holds only 1 string and the last gets a count
            // of -1.
            for (int i = 0; i < count && startIndex + i < ItemsCount; i++)
            {
                var item = this._stringList[startIndex + i];
                var buttonItem = new ButtonItem(item.Value, item.Value)
                {
                    FixedSize = new Size(ColumnWidth, 23)
                };
                column.SubItems.Add(buttonItem);

                // Only strings one level down get a Click handler. The top button just opens them,
                // and deeper StringList entries are not shown.
                foreach (var t in item.StringList)
                {
                    var subButtonItem = new ButtonItem(t.Value, t.Value)
                    {
                        FixedSize = new Size(ColumnWidth, 23)
                    };
                    subButtonItem.Click += Button_Click;
                    buttonItem.SubItems.Add(subButtonItem);
                }
            }
            SubItems.Add(column);
        }
        private void AddRow(int startIndex, int count)
        {
            var row = new ItemContainer()
            {
                LayoutOrientation = DevComponents.DotNetBar.eOrientation.Horizontal
            };
            // The last row's count is always between 1 and ColumnsCount, so indices stay inside
            // the list. Rows build no submenus.
            for (int i = 0; i < count; i++)
            {
                var item = new ButtonItem(_stringList[startIndex + i].ToString(), _stringList[startIndex + i].ToString())
                {
                    FixedSize = new Size(ColumnWidth, 23)
                };
                item.Click += Button_Click;
                row.SubItems.Add(item);
            }
            SubItems.Add(row);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            var buttonItem = (ButtonItem)sender;
            // The selection is the button text, i.e. the Value. The event fires on every click,
            // even for the same string.
            SelectedString = buttonItem.Text;
        }
    }

    /// <summary>
    /// A picker entry. StringList holds the strings in its submenu.
    /// </summary>
    public class StringsContainer
    {
        public string Value { get; set; }
        public Collection2<StringsContainer> StringList { get; set; }
        public StringsContainer()
        {
            Value = string.Empty;
            StringList = new Collection2<StringsContainer>();
        }
        public override string ToString()
        {
            return Value;
        }
    }
}
