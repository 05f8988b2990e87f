using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Defining an interface for a library containing contracts
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWContractsLibrary", Version = 1.0)]
    public interface IIFWContractsLibrary : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// List all available contracts.
        /// </summary>
        /// <returns>A list of infos on available contracts</returns>
        List<IFWContractInfos> ListAvailableContracts();

        /// <summary>
        /// Returns informations about a given contract.
        /// </summary>
        /// <param name="typContract">Type of the wanted informations</param>
        /// <returns>Informations on the wanted contract</returns>
        IFWContractInfos GetInfos(Type typContract);

        /// <summary>
        /// Returns informations about a given contract.
        /// </summary>
        /// <param name="strName">Name of the wanted informations</param>
        /// <returns>Informations on the wanted contract</returns>
        IFWContractInfos GetInfos(string strName);

        #endregion
    }
}
