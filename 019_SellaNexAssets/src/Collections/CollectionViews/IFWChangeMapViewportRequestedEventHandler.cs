/*
 * Declares the callback signature for requests to change a map viewport.
 */
namespace SellaNex.Assets.Collections.CollectionViews
{
    public delegate void IFWChangeMapViewportRequestedEventHandler(object sender, IFWChangeMapViewportRequestedEventArgs args);
}
