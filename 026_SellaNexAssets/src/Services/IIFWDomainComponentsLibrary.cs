using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Defining an interface for domain components library
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWDomainComponentsLibrary", Version = 1.0)]
    public interface IIFWDomainComponentsLibrary : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// List all available domain components
        /// </summary>
        /// <returns>A list of domain component informations</returns>
        List<IFWDomainComponentInfos> ListAvailableDomainComponents();

        /// <summary>
        /// List all available domain components for a given contract
        /// </summary>
        /// <param name="refContractInfos">Contract the wanted domain components must support</param>
        /// <returns>A list of domain component informations for a given contract</returns>
        List<IFWDomainComponentInfos> ListAvailableDomainComponentsForContract(IFWContractInfos refContractInfos);

        /// <summary>
        /// Creates an instance of a domain component.
        /// </summary>
        /// <param name="refDomainComponentInfos">Informations about the domain component to create</param>
        /// <returns>A new instance of the wanted domain component</returns>
        IFWDomainComponentVM Create(IFWDomainComponentInfos refDomainComponentInfos);

        /// <summary>
        /// Returns information on a given domaon component
        /// </summary>
        /// <param name="typfDomainComponent">Type of the wanted informations</param>
        /// <returns>A list of informations about a given domain component</returns>
        IFWDomainComponentInfos GetInfos(Type typfDomainComponent);


        /// <summary>
        /// Returns informations on a given domain component
        /// </summary>
        /// <param name="strName">Name of the wanted informations</param>
        /// <returns>A list of informations about a given domain component</returns>
        IFWDomainComponentInfos GetInfos(string strName);

        #endregion
    }
}
