/*
 * Moves a ListBox selection to the first, last, previous or next item, then scrolls the newly
 * selected item into view. Previous and Next can optionally wrap around at the ends of the list.
 */
using System.Windows.Controls;


namespace SellaNex.Extensions
{
    /// <summary>
    /// Provides extensions to ListBox
    /// </summary>
    public static class IFWListBoxExtensions
    {
        #region methods

        public static void SelectFirst(this ListBox refListBox)
        {
            refListBox.SelectedIndex = 0;
            refListBox.ScrollIntoView(refListBox.SelectedItem);
        }

        public static void SelectLast(this ListBox refListBox)
        {
            refListBox.SelectedIndex = refListBox.Items.Count - 1;
            refListBox.ScrollIntoView(refListBox.SelectedItem);
        }

        public static void SelectPrevious(this ListBox refListBox, bool bWrapValue = false)
        {
            // With nothing selected (index -1), neither branch runs, so the selection stays empty.
            if (refListBox.SelectedIndex > 0)
            {
                refListBox.SelectedIndex--;
            }
            else if (refListBox.SelectedIndex == 0)
            {
                if (bWrapValue == true)
                {
                    refListBox.SelectedIndex = refListBox.Items.Count - 1;
                }
            }
            refListBox.ScrollIntoView(refListBox.SelectedItem);
        }

        public static void SelectNext(this ListBox refListBox, bool bWrapValue = false)
        {
            int nLastIdx = refListBox.Items.Count - 1;
            // With nothing selected (index -1) and at least one item, -1 is less than nLastIdx, so
            // the first item gets selected.
            if (refListBox.SelectedIndex < nLastIdx)
            {
                refListBox.SelectedIndex++;
            }
            else if (refListBox.SelectedIndex == nLastIdx)
            {
                if (bWrapValue == true)
                {
                    refListBox.SelectedIndex = 0;
                }
            }
            refListBox.ScrollIntoView(refListBox.SelectedItem);
        }
        #endregion methods
    }
}
