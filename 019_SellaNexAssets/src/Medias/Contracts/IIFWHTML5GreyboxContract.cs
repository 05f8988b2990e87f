/*
 * Declares the contract for an HTML5 greybox asset holding a single settable Content string, with
 * ContentChanged as a Direct-routed tree event.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Attributes;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using System.ComponentModel;

namespace SellaNex.Assets.Medias.Contracts
{
    [IFWComposer(DisplayedName = "HTML5 Greybox", IsBrowsable = true)]
    [IFWContractDefinition(Name = "HTML5Greybox")]
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWRichTextContract")]
    public interface IIFWHTML5GreyboxContract : IIFWContract
    {
        #region Properties

        /// <summary>
        /// Plain string; the contract sets no limit on its length and says nothing about null.
        /// </summary>
        [IFWComposer(DisplayedName = "Content", IsBrowsable = true, Category = "Content")]
        [IFWViewModelInterfaceProperty()]
        string Content { get; set; }

        #endregion //Properties

        #region Events

        /// <summary>
        /// Uses the non-generic IFWTreeEventHandler, so the new Content value is not part of the
        /// event's signature.
        /// </summary>
        [IFWViewModelInterfaceEvent()]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler ContentChanged;

        #endregion //Events
    }
}
