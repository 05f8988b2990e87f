using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Infos;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Interface definition for a library containing input visual views
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWInputVisualViewsLibrary", Version = 1.0)]
    public interface IIFWInputVisualViewsLibrary : IIFWService, IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// List all available input visual families.
        /// </summary>
        /// <returns>A collection of available I/O families</returns>
        List<IFWInputVisualFamilyInfos> ListAvailableInputVisualFamilies();

        /// <summary>
        /// List all available input visual variations.
        /// </summary>
        /// <returns>A collection of available I/O variations</returns>
        List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariations();

        /// <summary>
        /// List all available input visual variations given an I/O family.
        /// </summary>
        /// <param name="refFamilyInfos">Concerned family</param>
        /// <returns>List of all variations belonging to the specified family</returns>
        List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariationsForFamily(IFWInputVisualFamilyInfos refFamilyInfos);

        /// <summary>
        /// List all available input visual variations given an I/O family.
        /// </summary>
        /// <param name="strFamily">Concerned family Name</param>
        /// <returns>List of all variations belonging to the specified family</returns>
        List<IFWInputVisualVariationInfos> ListAvailableInputVisualVariationsForFamily(String strFamily);

        /// <summary>
        /// List all available input visual views.
        /// </summary>
        /// <returns>A collection of available I/O views</returns>
        List<IFWInputVisualViewInfos> ListAvailableInputVisualViews();
        
        /// <summary>
        /// List all available input visual views supporting a given family .
        /// </summary>
        /// <param name="refFamilyInfos">Concerned family</param>
        /// <returns>List of all views supporting the specified family</returns>
        List<IFWInputVisualViewInfos> ListAvailableInputVisualViewsForFamily(IFWInputVisualFamilyInfos refFamilyInfos);
        
        /// <summary>
        /// List all available input visual views supporting a given family .
        /// </summary>
        /// <param name="strFamily">Concerned family name</param>
        /// <returns>List of all views supporting the specified family</returns>
        List<IFWInputVisualViewInfos> ListAvailableInputVisualViewsForFamily(String strFamily);

        /// <summary>
        /// Creates an instance of an input visual view.
        /// </summary>
        /// <param name="refInputVisualViewInfos">Infos about the input visual view to create</param>
        /// <returns>An instance of the wanted input visual view</returns>
        IFWInputVisualViewVM Create(IFWInputVisualViewInfos refInputVisualViewInfos);

        /// <summary>
        /// Gets infos on a given input visual family.
        /// </summary>
        /// <param name="typInputVisualFamily">Type of the required family informations</param>
        /// <returns>Informations about the input visual family wanted</returns>
        IFWInputVisualFamilyInfos GetInputVisualFamilyInfos(Type typInputVisualFamily);

        /// <summary>
        /// Gets infos on a given input visual family.
        /// </summary>
        /// <param name="strName">Name of the required family informations</param>
        /// <returns>Informations about the input visual family wanted</returns>
        IFWInputVisualFamilyInfos GetInputVisualFamilyInfos(String strName);

        /// <summary>
        /// Gets infos on a given input visual variation.
        /// </summary>
        /// <param name="typInputVisualVariation">Type of the required variation informations</param>
        /// <returns>Informations about the input visual variation wanted</returns>
        IFWInputVisualVariationInfos GetInputVisualVariationInfos(Type typInputVisualVariation);

        /// <summary>
        /// Gets infos on a given input visual variation.
        /// </summary>
        /// <param name="strName">Name of the required variation informations</param>
        /// <returns>Informations about the input visual variation wanted</returns>
        IFWInputVisualVariationInfos GetInputVisualVariationInfos(String strName);
        
        /// <summary>
        /// Gets infos on a given input visual view.
        /// </summary>
        /// <param name="typInputVisualView">Type of the required variation informations</param>
        /// <returns>Informations about the input visual view wanted</returns>
        IFWInputVisualViewInfos GetInputVisualViewInfos(Type typInputVisualView);

        /// <summary>
        /// Gets infos on a given input visual view.
        /// </summary>
        /// <param name="strName">Name of the required view informations</param>
        /// <returns>Informations about the input visual view wanted</returns>
        IFWInputVisualViewInfos GetInputVisualViewInfos(String strName);

        /// <summary>
        /// Gets infos on a given input visual views given a family, a language, a country and a variation
        /// </summary>
        /// <param name="refFamilyInfos">Concerned family</param>
        /// <param name="refVariationInfos">Concerned variation</param>
        /// <param name="refCultureInfos">Concerned culture</param>
        /// <param name="bStrictSearch">Indicates if the search is strict (the I/O view must actually belong to the family, variation or culture specified) or not</param>
        /// <returns>An informations set on the wanted I/O view</returns>
        IFWInputVisualViewInfos GetInputVisualViewInfos(IFWInputVisualFamilyInfos refFamilyInfos, IFWInputVisualVariationInfos refVariationInfos, IFWInputVisualCultureInfos refCultureInfos, Boolean bStrictSearch);

        #endregion
    }
}
