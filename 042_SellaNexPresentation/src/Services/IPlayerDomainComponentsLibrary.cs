using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System;
using SellaNex.Interfaces;
using SellaNex.Assets.Assets;
using SellaNex.Assets.Contracts;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Assets.Composites;

namespace SellaNex.Presentation.Services
{
    /// <summary>
    /// Presentation UI player services for the domain components library
    /// </summary>
    [IFWViewModelInterface(Description = "IPlayerDomainComponentsLibrary", Version = 1.0)]
    public interface IPlayerDomainComponentsLibrary : IIFWService, IIFWServicesClient, IIFWReferencable, IIFWDisposable, IDisposable
    {
        /// <summary>
        /// Gets the list of the domain components that are available.
        /// </summary>
        /// <returns></returns>
        List<IFWResolvableVM> ListAvailableDomainComponents();

        /// <summary>
        /// Adds a domain component.
        /// </summary>
        /// <param name="strDomainComponentKey">The domain component key.</param>
        /// <param name="refResolvableComponent">The ref resolvable component.</param>
        void AddDomainComponent(string strDomainComponentKey, IFWResolvableVM refResolvableComponent);
        /// <summary>
        /// Removes a domain component.
        /// </summary>
        /// <param name="strKey">The string key.</param>
        /// <returns></returns>
        bool RemoveDomainComponent(string strKey);
        /// <summary>
        /// Gets a specific domain component.
        /// </summary>
        /// <param name="strDomainComponentKey">The domain component key.</param>
        /// <returns>The requested contract</returns>
        IIFWContract GetDomainComponent(string strDomainComponentKey);
        /// <summary>
        /// Gets the value from full domain component property path.
        /// </summary>
        /// <param name="refCompositePropertyValueModel">The ref composite property value model.</param>
        /// <param name="refCompositeContext">The ref composite context.</param>
        /// <returns></returns>
        object GetValueFromFullDomainComponentPropertyPath(IExternalCompositePropertyValueModel refCompositePropertyValueModel, IIFWComposite refCompositeContext);
        /// <summary>
        /// Bindings the value to full domain component property path.
        /// </summary>
        /// <param name="refCompositePropertyValueModel">The ref composite property value model.</param>
        /// <param name="refTargetObject">The ref target object.</param>
        /// <param name="strTargetPropertyPath">The string target property path.</param>
        /// <param name="refTargetedComposite">The ref targeted composite.</param>
        /// <returns></returns>
        object BindValueToFullDomainComponentPropertyPath(IExternalCompositePropertyValueModel refCompositePropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite);
    }
}
