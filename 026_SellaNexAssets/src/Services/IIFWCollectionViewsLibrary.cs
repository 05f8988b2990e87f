using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.Collections.Generic;
using ServicesLocator = SellaNex.ServicesLocator;
using Collections = SellaNex.Assets.Collections;
using Composites = SellaNex.Assets.Composites;
using Infos = SellaNex.Assets.Infos;
using Visuals = SellaNex.Assets.Visuals;

namespace SellaNex.Assets.Services
{
    /// <summary>
    /// Defining an interface for a library containing collection views
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWCollectionViewsLibrary", Version = 1.0)]
    public interface IIFWCollectionViewsLibrary : ServicesLocator.Interfaces.IIFWService, ServicesLocator.Interfaces.IIFWServicesClient
    {
        #region Methods

        /// <summary>
        /// Returns all available collection views.
        /// </summary>
        List<Infos.IFWCollectionViewInfos> ListAvailableCollectionViews();

        /// <summary>
        /// Returns the default collection view.
        /// </summary>
        Infos.IFWCollectionViewInfos GetDefaultCollectionView();

        /// <summary>
        /// Creates an instance of a collection view view model.
        /// </summary>
        /// <param name="refCollectionViewInfos">Infos on the collection view to create</param>
        Collections.IFWCollectionViewVM Create(Infos.IFWCollectionViewInfos refCollectionViewInfos);
        
        /// <summary>
        /// Returns informations for a collection view given its type.
        /// </summary>
        /// <param name="typCollectionView">Type of the collection view</param>
        Infos.IFWCollectionViewInfos GetInfos(Type typCollectionView);

        /// <summary>
        /// Returns informations for a collection view given its name.
        /// </summary>
        /// <param name="strName">Name of the collection view (name of the its view model type)</param>
        Infos.IFWCollectionViewInfos GetInfos(string strName);

        #endregion
    }
}
