using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Containers;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// Base type for container views
    /// </summary>
    public interface IIFWContainerControl : IIFWViewControl, IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// Container view model
        /// </summary>
        IFWContainerVM ContainerInterface { get; set; }
    }
}
