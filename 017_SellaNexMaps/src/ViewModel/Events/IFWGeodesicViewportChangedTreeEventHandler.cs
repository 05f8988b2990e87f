/*
 * Callback signature that receives the source tree view model and the geodesic viewport-change
 * arguments.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Maps.ViewModel.Events
{
    public delegate void IFWGeodesicViewportChangedTreeEventHandler(IFWTreeViewModel refSource, IFWGeodesicViewportChangedTreeEventArgs e);
}
