using System;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Contracts
{
    /// <summary>
    /// A contract backed by content at a URI. IsLoading reports whether that content is still being
    /// fetched.
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWDataContract", Version = 1)]
    public interface IIFWDataContract : IIFWContract
    {
        /// <summary>
        /// Current source URI of the media
        /// </summary>
        [IFWViewModelInterfaceProperty]
        Uri Source { get; set; }

        /// <summary>
        /// Here the attribute is placed before the doc comment. The attribute still applies to
        /// IsLoading.
        /// </summary>
        [IFWViewModelInterfaceProperty] 
        /// <summary>
        /// Current media loading state
        /// </summary>
        bool IsLoading { get; set; }

        [IFWViewModelInterfaceEvent]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        /// <summary>
        /// Event fired when source changes
        /// </summary>
        event IFWTreeEventHandler SourceChanged;

        /// <summary>
        /// Raised directly to subscribers whenever IsLoading flips.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent]
        event IFWTreeEventHandler IsLoadingChanged; 
        /// <summary>
        /// To change the URI of the media
        /// </summary>
        /// <param name="refContent">Uri of new content</param>
        void ChangeContent([IFWViewModelInterfaceMethodArgument(Description = "URI")][IFWComposer(DisplayedName= "URI")] Uri refContent);
    }
}
