using System;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.ServicesLocator.Interfaces
{
    /// <summary>
    /// Represents a client which needs services by specifying one or many <see cref="SellaNex.ServicesLocator.Interfaces.IIFWService"/> interfaces it supports.
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWServicesClient", Version = 1)]
    public interface IIFWServicesClient
    {
        /// <summary>
        /// Sets the the service locator that contains services the client can use.
        /// </summary>
        /// <value>The services locator cotaining services this client needs.</value>
        [Browsable(false)]
        IIFWServicesLocator ServicesLocator { set; }
    }
}
