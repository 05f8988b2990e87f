/*
 * Ordinary event handler whose sender is an Object rather than a tree view model.
 */
using System;

namespace SellaNex.Assets.Collections.CollectionViews
{
    public delegate void IFWScrollToVisualRequestedEventHandler(Object sender, IFWScrollToVisualRequestedEventArgs args);
}
