using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Contracts;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// Implements both IIFWDisposable and IDisposable. ValuesPoolDefinition can be set but never
    /// read through this interface.
    /// </summary>
    public interface IIFWGreyBox : IIFWServicesClient, IIFWDisposable, IDisposable
    {        
        /// <summary>
        /// Set the domaincomponent type
        /// </summary>
        IIFWContract DomainComponent { get; set; }
        
        /// <summary>
        /// Set the current values pool
        /// </summary>
        IFWValuesPoolDefinition ValuesPoolDefinition { set; }
    }
}
