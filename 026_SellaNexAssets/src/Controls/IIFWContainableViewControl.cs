using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// View control that can be contained
    /// </summary>
    public interface IIFWContainableViewControl : IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// When true, the contained view draws no background of its own, so the container's
        /// background shows through.
        /// </summary>
        bool ForceTransparentBackground { get; set; }
    }
}
