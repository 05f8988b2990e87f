/*
 * Defines the resources-collection contract, which is both a contracts collection and a requestor.
 * It exposes an observable list of resource models, so views bound to it can follow additions and
 * removals.
 */
using System;

using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Assets.Contracts;
using SellaNex.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Assets.Requestors;

namespace SellaNex.Assets.Collections.Contracts
{
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWResourceCollectionContract")]
    [IFWContractDefinition(Name = "Resources Collection")]
    public interface IIFWResourcesCollectionContract : IIFWContractsCollection, IIFWRequestor
    {
        #region Properties

        /// <summary>
        /// The list is part of the view model interface but is marked not browsable, so the
        /// composer does not show it.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "ResourcesList", IsBrowsable = false, Category = "Resources Collection")]
        IFWObservableCollection<IIFWResourceModel> ResourcesList { get; set; }

        #endregion Properties
    }
}
