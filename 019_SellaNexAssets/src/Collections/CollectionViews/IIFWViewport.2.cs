using System;

using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// A view model with a viewport; ViewportChanged carries no data, so handlers read the new
    /// state from the sender.
    /// </summary>
    public interface IIFWViewport : IIFWViewModel
    {
        event EventHandler ViewportChanged;
    }
}
