/*
 * Handler signature for gauge ratio value change tree events.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Events
{
    public delegate void RatioValueChangedTreeEventHandler(IFWTreeViewModel refSource, IFWGaugeRatioValueChangedTreeEventArgs e);
}
