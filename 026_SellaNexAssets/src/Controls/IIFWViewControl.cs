using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Common;

namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// Base type for all view and ouput device views
    /// </summary>
    public interface IIFWViewControl : IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// The view model this control renders. Assigning it rebinds the view.
        /// </summary>
        IFWAbstractViewVM Interface { get; set; }

        /// <summary>
        /// Indicates that the element is being disposed
        /// </summary>
        event EventHandler Disposing;
    }
}
