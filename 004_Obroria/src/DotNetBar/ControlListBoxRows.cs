using System;
using System.Collections.Generic;
using Obroria.Collections;
using System.Windows.Forms;

namespace Obroria.DotNetBar
{
    /// <summary>
    /// Each control is wrapped in a ControlListBoxRow on the parent. Rows stack top to bottom,
    /// separated by RowSpacing, and each is titled with its 1-based position.
    /// </summary>
    public class ControlListBoxRows<T> : Collection2<T> where T : Control, new() {
        ControlListBox<T> _parent;
        Dictionary<T, ControlListBoxRow<T>> _rows = new Dictionary<T, ControlListBoxRow<T>>();
        int _selectedIndexAtRemove = -1;

        public ControlListBoxRows(ControlListBox<T> parent) {
            _parent = parent;
        }

        #region Public Methods

        /// <summary>
        /// Trims from the end or appends new T() instances, with layout suspended around the whole
        /// batch. For example, going from 5 to 3 removes index 4 and then index 3.
        /// </summary>
        public new int Count {
            get { return base.Count; }
            set {
                if (base.Count == value)
                    return;

                _parent.SuspendLayout();

                if (base.Count > value) {
                    int rowsToRemove = base.Count - value;
                    for (int rowIndex = 0; rowIndex < rowsToRemove; rowIndex++)
                        RemoveAt(Count - 1);
                }
                else {
                    int rowsToAdd = value - base.Count;
                    for (int rowIndex = 0; rowIndex < rowsToAdd; rowIndex++)
                        Add(new T());
                }

                _parent.ResumeLayout();
            }
        }

        #endregion

        #region Public Properties

        public Padding Padding {
            get { return _parent.Padding; }
        }

        public int RowSpacing {
            get { return _parent.RowSpacing; }
        }

        #endregion

        #region Internal Methods

        internal ControlListBoxRow<T> GetRow(T item) {
            // The dictionary indexer throws KeyNotFoundException for a control not held by this
            // collection.
            return _rows[item];
        }

        internal ControlListBoxRow<T> GetRow(int index) {
            return _rows[this[index]];
        }

        internal void UpdateRowPositions() {
            UpdateRowPositions(0);
        }

        #endregion

        #region Protected Methods

        protected void UpdateRowPositions(int index) {
            int top = GetTop(index);
            for (int i = index; i < Count; i++) {
                ControlListBoxRow<T> row = GetRow(i);
                row.Top = top;
                row.Title = (i + 1).ToString();
                top = row.Bottom + RowSpacing;
            }
        }

        protected override void OnInsertComplete(int index, T item) {
            ControlListBoxRow<T> row = new ControlListBoxRow<T>(_parent) {
                Title = (index + 1).ToString(),
                Left = Padding.Left,
                Top = GetTop(index),
                Height = item.Height
            };

            item.Dock = DockStyle.None;
            row.EmbeddedControl = item;
            _parent.UpdateRowSize(row);
            row.Selected += new EventHandler(ItemSelected);

            _rows[item] = row;

            // Shifts the rows below the insertion point, then repositions every row once the new
            // row is in the parent's Controls.
            UpdateRowPositions(index + 1);
            _parent.Controls.Add(row);
            UpdateRowPositions();
            base.OnInsertComplete(index, item);

            // Selection: the inserted item becomes selected
            if (index < Count)
                _parent.SelectedIndex = index;
        }

        protected override void OnRemove(int index, T item) {
            // Remember the selection before clearing it, so that OnRemoveComplete can pick a
            // neighbour.
            _selectedIndexAtRemove = _parent.SelectedIndex;
            base.OnRemove(index, item);
            _parent.SelectedIndex = -1;
        }

        protected override void OnRemoveComplete(int index, T item) {
            _parent.Controls.Remove(_rows[item]);
            DisposeRow(item);
            _rows.Remove(item);
            UpdateRowPositions(index);
            base.OnRemoveComplete(index, item);

            // Selection
            if (_selectedIndexAtRemove == index) {  // removed item was selected
                // Example: with 3 items and index 2 selected, removing it leaves Count 2 and
                // selects 1. Removing the selected index 1 of 3 selects the item that moved into
                // index 1.
                if (index == Count && Count > 0)
                    _parent.SelectedIndex = _selectedIndexAtRemove - 1;    // last item removed -> select new last
                else if (index < Count)
                    _parent.SelectedIndex = index;                         // item in the middle removed -> select the one now at its index
                else
                    _parent.SelectedIndex = -1;                            // list is empty
            }
            else if (_selectedIndexAtRemove != -1)  // another item removed -> keep the selected one, one up if it was below
                _parent.SelectedIndex = _selectedIndexAtRemove > index ? _selectedIndexAtRemove - 1 : _selectedIndexAtRemove;
        }

        protected override void OnClear() {
            base.OnClear();
            _parent.SelectedIndex = -1;
        }

        protected override void OnClearComplete() {
            // Removing all rows at once
            _parent.Controls.Clear();
            _parent.AddColumnHeaderControl();

            foreach (T item in _rows.Keys)
                DisposeRow(item);
            _rows.Clear();
            base.OnClearComplete();
        }

        #endregion

        #region Event Handlers

        void ItemSelected(object sender, EventArgs e) {
            // The row's position in the collection is the index of its embedded control.
            _parent.SelectedIndex = IndexOf(((ControlListBoxRow<T>)sender).EmbeddedControl);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A row's top is the previous row's bottom plus RowSpacing. The first row starts at
        /// Padding.Top, shifted by the scroll offset (AutoScrollPosition.Y is zero or negative),
        /// and sits 1 pixel below any header. For example, Padding.Top 3, scroll -20 and header 24
        /// give 3 - 20 + 25 = 8.
        /// </summary>
        int GetTop(int index) {
            if (index >= 1)
                return GetRow(index - 1).Bottom + RowSpacing;
            else {
                int top = Padding.Top + _parent.AutoScrollPosition.Y;
                if (_parent.ColumnHeaderControl != null)
                    top += _parent.ColumnHeaderControl.Height + 1;
                return top;
            }
        }

        void DisposeRow(T item) {
            ControlListBoxRow<T> row = _rows[item];
            if (item.Parent != null)
                item.Parent.Controls.Remove(item);
            row.Dispose();
        }

        #endregion
    }
}
