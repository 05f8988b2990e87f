/*
 * Declares the contract for one document page, with Source and OriginalSource strings, a read-only
 * PageNumber, read-only IsLoaded and IsFailed flags, and a settable IsVisible. OriginalSource is
 * the only property without IFWViewModelInterfaceProperty.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.IO;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System.Windows;

namespace SellaNex.Assets.Medias.Contracts
{
    [IFWViewModelInterface(Description = "Contract for all documents pages")]
    [IFWContractDefinition(Name = "AbstractDocumentPage")]
    [IFWComposer(DisplayedName = "AbstractDocumentPage", IsBrowsable = false)]
    public interface IIFWDocumentPageContract : IIFWContract
    {
        #region Properties

        [IFWViewModelInterfaceProperty()]
        string Source
        {
            get;
            set;
        }

        string OriginalSource
        {
            get;
            set;
        }

        [IFWViewModelInterfaceProperty()]
        int PageNumber
        {
            get;
        }

        [IFWViewModelInterfaceProperty()]
        bool IsLoaded
        {
            get;
        }

        /// <summary>
        /// IsLoaded and IsFailed are separate flags, so the contract allows both to read false at
        /// once.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        bool IsFailed
        {
            get;
        }

        [IFWViewModelInterfaceProperty()]
        bool IsVisible
        {
            get;
            set;
        }

        #endregion //Properties

        #region Events

        /// <summary>
        /// Only IsLoaded has a change event here; IsFailed has none.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description="IsContentLoaded changed")]
        event IFWPropertyChangedEventHandler<bool> IsLoadedChanged;

        #endregion //Events
    }
}
