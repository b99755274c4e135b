/*
 * Extension methods that give every item of a CheckedListBox one check state, or append an array
 * of items that all share one state.
 */
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    public static class CheckedListBoxExtender
    {
        public static void SetItemsChecked(this CheckedListBox checkedListBox, bool value)
        {
            // Layout is suspended around the loop, so it is not redone after each item changes.
            checkedListBox.SuspendLayout();
            for (int i = 0; i < checkedListBox.Items.Count; i++)
                checkedListBox.SetItemChecked(i, value);
            checkedListBox.ResumeLayout();
        }
        public static void SetItemsCheckState(this CheckedListBox checkedListBox, CheckState value)
        {
            checkedListBox.SuspendLayout();
            for (int i = 0; i < checkedListBox.Items.Count; i++)
                checkedListBox.SetItemCheckState(i, value);
            checkedListBox.ResumeLayout();
        }
        /// <summary>
        /// Items are added one at a time in array order, each with the same isChecked value.
        /// </summary>
        public static void AddRange(this CheckedListBox.ObjectCollection checkedListBoxCollection, object[] items, bool isChecked)
        {
            foreach (var item in items)
                checkedListBoxCollection.Add(item, isChecked);
        }
        /// <summary>
        /// A null items array throws when the foreach enumerates it.
        /// </summary>
        public static void AddRange(this CheckedListBox.ObjectCollection checkedListBoxCollection, object[] items, CheckState checkState)
        {
            foreach (var item in items)
                checkedListBoxCollection.Add(item, checkState);
        }
    }
}
