/*
 * Declares the contract a web browser asset exposes to the view model framework: command events,
 * URL properties with typed change notifications, a navigation whitelist and matching action
 * methods. Class-level attributes register it as a view model interface, as a contract definition
 * and as a browsable composer entry, while member attributes describe each event, method and
 * argument.
 */
using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Attributes;
using SellaNex.Interfaces;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.Web.Contracts
{
    /// <summary>
    /// Asset Contract interface
    /// </summary>    
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWWebPage")]
    [IFWContractDefinition(Name = "WebBrowser")]
    [IFWComposer(DisplayedName = "Web Browser", IsBrowsable = true)]
    public interface IIFWWebPageContract : IIFWDataContract, IIFWViewModel
    {
        #region Events

        [IFWViewModelInterfaceEvent(Description = "Refresh")]
        event IFWTreeEventHandler Refresh;

        [IFWViewModelInterfaceEvent(Description = "Stop Loading")]
        event IFWTreeEventHandler StopLoading;

        [IFWViewModelInterfaceEvent(Description = "Backward")]
        event IFWTreeEventHandler Backward;

        [IFWViewModelInterfaceEvent(Description = "Forward")]
        event IFWTreeEventHandler Forward;

        [IFWViewModelInterfaceEvent(Description = "Go Home")]
        event IFWTreeEventHandler GoHome;

        [IFWViewModelInterfaceEvent(Description = "Forward")]
        event IFWTreeEventHandler ClearCache;

        /// <summary>
        /// Unlike the plain command events, MuteAll carries a bool payload in its tree event args.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Mute all Web browsers")]
        event IFWTreeEventHandler<IFWTreeEventArgs<bool>> MuteAll;

        #endregion

        #region Properties

        [IFWComposer(DisplayedName = "CurrentUrl")]
        Uri CurrentUrl { get; set; }

        /// <summary>
        /// Each Uri property is paired with its own typed changed event, so subscribers receive the
        /// value as a Uri.
        /// </summary>
        event IFWPropertyChangedEventHandler<Uri> CurrentUrlChanged;

        [IFWComposer(DisplayedName = "HomePage", Category = "Intial View")]
        Uri HomePage { get; set; }

        event IFWPropertyChangedEventHandler<Uri> HomePageChanged;

        /// <summary>
        /// The whitelist is one string property; nothing here defines its format or how it is
        /// checked.
        /// </summary>
        [IFWComposer(DisplayedName = "Navigation Whitelist", Category = "WebBrowser Navigation Control")]
        string NavigationWhitelist { get; set; }

        #endregion

        #region Methods

        [IFWViewModelInterfaceMethod(Description = "Go Backward")]
        void BackwardAction();

        [IFWViewModelInterfaceMethod(Description = "Go Forward")]
        void ForwardAction();

        [IFWViewModelInterfaceMethod(Description = "Refresh")]
        void RefreshAction();

        [IFWViewModelInterfaceMethod(Description = "Stop Loading")]
        void StopLoadingAction();

        [IFWViewModelInterfaceMethod(Description = "Go Home")]
        void GoHomeAction();

        /// <summary>
        /// Navigate sits among the methods but is an event whose args carry the target Uri.
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Navigate")]
        event IFWTreeEventHandler<IFWTreeEventArgs<Uri>> Navigate;

        /// <summary>
        /// The parameter is typed as Uri, so callers pass a Uri rather than a raw string.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Navigate to a specified page")]
        void NavigateAction(
            [IFWViewModelInterfaceMethodArgument(Description = "New page")] Uri strPageUrl);

        #endregion
    }
}
