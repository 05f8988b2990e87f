using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.ExternalAssets.Export;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Attributes;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore;
using System.Windows;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Callback for a generated bitmap, carrying a long request id alongside the sender and the
    /// IFWBitmapGenerationInfos result.
    /// </summary>
    public delegate void IFWBitmapCreatedHandler(object sender, long nRequestId, IFWBitmapGenerationInfos e);

    /// <summary>
    /// Four page-loading states; NotLoaded is first, so an unassigned value reads as NotLoaded.
    /// </summary>
    public enum IFWDocumentPagesStatus
    {
        NotLoaded,
        Loading,
        Loaded,
        Failed
    }

    /// <summary>
    /// Declares the contract shared by all documents, exposing pages as an observable collection of
    /// page contracts together with a PagesLock object and a way to wait for page generation. It
    /// also carries the original document size, thumbnail creation settings, a vectorial flag, and
    /// a read-only DocumentDataClientsCount next to a register and unregister pair. GetPagesStatus
    /// reports page progress as an IFWDocumentPagesStatus value.
    /// </summary>
    [IFWViewModelInterface(Version = 1.0, Description = "Contract for all documents")]
    [IFWContractDefinition(Name = "AbstractDocument")]
    [IFWComposer(DisplayedName = "AbstractDocument", IsBrowsable = false)]
    public interface IIFWDocumentContract : IIFWExportable, IIFWDataContract, IIFWThumbnailable
    {
        #region Properties

        /// <summary>
        /// Pages has a setter, so the whole collection can be replaced; PagesChanged is typed on
        /// this same collection type.
        /// </summary>
        [IFWComposer(DisplayedName = "Pages", IsBrowsable = false)]
        IFWObservableCollection<IIFWDocumentPageContract> Pages
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only and typed as object, which a C# lock statement accepts as its target.
        /// </summary>
        object PagesLock
        {
            get;
        }

        [IFWComposer(DisplayedName = "Original size of document", IsBrowsable = false)]
        Size OriginalSizeOfDocument
        {
            get;
        }

        /// <summary>
        /// Takes no timeout and returns nothing; GetPagesStatus is the way to read page state
        /// without waiting.
        /// </summary>
        void WaitForPagesGeneration();

        /// <summary>
        /// IsContentLoaded is the only member here carrying IstarSync with skip set to true.
        /// </summary>
        [IstarSync(skip = true)]
        [IFWComposer(DisplayedName = "Is content loaded", IsBrowsable = false)]
        bool IsContentLoaded
        {
            get;
        }

        [IFWComposer(DisplayedName = "Thumbnail creation policy", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty()]
        IFWThumbCreationPolicy ThumbnailCreationPolicy
        {
            get;
            set;
        }

        [IFWComposer(DisplayedName = "Thumbnail creation path", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty()]
        string ThumbnailCreationPath
        {
            get;
            set;
        }

        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Is vectorial", IsBrowsable = false)]
        bool IsVectorial
        {
            get;
            set;
        }

        /// <summary>
        /// Typed long and read-only; RegisterDocumentDataClient and UnregisterDocumentDataClient
        /// come as a pair beside it, with no attributes.
        /// </summary>
        [IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Document data clients count", IsBrowsable = false)]
        long DocumentDataClientsCount
        {
            get;
        }       

        #endregion //Properties


        #region Events

        event IFWPropertyChangedEventHandler<IFWObservableCollection<IIFWDocumentPageContract>> PagesChanged;

        #endregion //Events

        #region Methods

        IFWDocumentPagesStatus GetPagesStatus();

        void RegisterDocumentDataClient();

        void UnregisterDocumentDataClient();
        
        #endregion //Methods
    }
}
