/*
 * Declares two handler signatures, one for a range selection that changes and one for a range
 * selection that completes.
 */
namespace SellaNex.Controls.Common
{
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);

    public delegate void RangeSelectionCompletedEventHandler(object sender, RangeSelectionCompletedEventArgs e);
}
