using SellaNex.Assets.Containers;
using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Defining an inetrface for a library containing container interfaces
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWContainerInterfacesLibrary", Version = 1.0)]
    public interface IIFWContainersLibrary : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// List all container families.
        /// </summary>
        /// <returns>A collection of available families</returns>
        List<IFWContainerFamilyInfos> ListAvailableContainerFamilies();

        /// <summary>
        /// List all container variations.
        /// </summary>
        /// <returns>A collection of available variations</returns>
        List<IFWContainerVariationInfos> ListAvailableContainerVariations();
        
        /// <summary>
        /// List all available variations given a container family.
        /// </summary>
        /// <param name="strFamily">Concerned family</param>
        /// <returns>List of all variations belonging to the specified family</returns>
        List<IFWContainerVariationInfos> ListAvailableContainerVariationsForFamily(String strFamily);

        /// <summary>
        /// List all available variations given a container family.
        /// </summary>
        /// <param name="refFamilyInfos">Concerned family</param>
        /// <returns>List of all variations belonging to the specified family</returns>
        List<IFWContainerVariationInfos> ListAvailableContainerVariationsForFamily(IFWContainerFamilyInfos refFamilyInfos);

        /// <summary>
        /// List all container interfaces.
        /// </summary>
        /// <returns>List of all available container interfaces</returns>
        List<IFWContainerInterfaceInfos> ListAvailableContainerInterfaces();
        
        /// <summary>
        /// List all container interfaces supporting a given family.
        /// </summary>
        /// <param name="strFamily">Family that must support the interfaces returned</param>
        /// <returns>List of container interfaces supporting the given family</returns>
        List<IFWContainerInterfaceInfos> ListAvailableContainerInterfacesForFamily(String strFamily);
        
        /// <summary>
        /// List all container interfaces supporting a given family.
        /// </summary>
        /// <param name="refFamilyInfos">Family that must support the interfaces returned</param>
        /// <returns>List of container interfaces supporting the given family</returns>
        List<IFWContainerInterfaceInfos> ListAvailableContainerInterfacesForFamily(IFWContainerFamilyInfos refFamilyInfos);

        /// <summary>
        /// Creates an instance of a container.
        /// </summary>
        /// <param name="refContainerInterfaceInfos">Infos about the container to create</param>
        /// <returns>An instance of the container wanted</returns>
        IFWContainerVM CreateContainerInterface(IFWContainerInterfaceInfos refContainerInterfaceInfos);

        /// <summary>
        /// Gets infos on a given container family.
        /// </summary>
        /// <param name="typContainerFamily">Type of the required family informations</param>
        /// <returns>Informations about the container family wanted</returns>
        IFWContainerFamilyInfos GetContainerFamilyInfos(Type typContainerFamily);

        /// <summary>
        /// Gets infos on a given container family.
        /// </summary>
        /// <param name="strName">Name of the required family informations</param>
        /// <returns>Informations about the container family wanted</returns>
        IFWContainerFamilyInfos GetContainerFamilyInfos(String strName);

        /// <summary>
        /// Gets infos on a given container variation.
        /// </summary>
        /// <param name="typContainerVariation">Type of the required variation informations</param>
        /// <returns>Informations about the container variation wanted</returns>
        IFWContainerVariationInfos GetContainerVariationInfos(Type typContainerVariation);
        
        /// <summary>
        /// Gets infos on a given container variations.
        /// </summary>
        /// <param name="strName">Name of the required variation informations</param>
        /// <returns>Informations about the container variation wanted</returns>
        IFWContainerVariationInfos GetContainerVariationInfos(String strName);

        /// <summary>
        /// Gets infos on a given container interface.
        /// </summary>
        /// <param name="typfContainerInterface">Type of the required variation informations</param>
        /// <returns>Informations about the container interface wanted</returns>
        IFWContainerInterfaceInfos GetContainerInterfaceInfos(Type typfContainerInterface);

        /// <summary>
        /// Gets infos on a given container interfaces.
        /// </summary>
        /// <param name="strName">Name of the required variation informations</param>
        /// <returns>Informations about the container interface wanted</returns>
        IFWContainerInterfaceInfos GetContainerInterfaceInfos(String strName);

        /// <summary>
        /// Gets infos on a given container interfaces given a family and a variation
        /// </summary>
        /// <param name="refFamilyInfos">Concerned family</param>
        /// <param name="refVariationInfos">Concerned variation</param>
        /// <param name="bStrictSearch">Indicates if the search is strict (the container must actually belong to the family and variation specified) or not</param>
        /// <returns>An informations set on the wanted container</returns>
        IFWContainerInterfaceInfos GetContainerInterfaceInfos(IFWContainerFamilyInfos refFamilyInfos, IFWContainerVariationInfos refVariationInfos, Boolean bStrictSearch);

        #endregion
    }
}
