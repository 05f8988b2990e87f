using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Assets.Web.Contracts;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Maths;
using SellaNex.Common;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Web.AssetViews.Events;
using SellaNex.Helpers;
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Inputs.Commands;
using SellaNex.Assets.Inputs.EventArgs;
using SellaNex.SystemCore;
using SellaNex.Assets.Features.AssetViews;

namespace SellaNex.Assets.Web.AssetViews
{
    /// <summary>
    /// Class for Web Browser vm
    /// </summary>
    [IFWAssetViewDefinition(Name = @"DefaultWebBrowser", ContractType = typeof(IIFWWebPageContract))]
    [IFWComposer(DisplayedName = "Legacy", IsBrowsable = true)]
    public class IFWDefaultWebPageViewVM : IFWAssetViewVM<IIFWWebPageContract>, IIFWInputHost, IIFWInputRequestor, IIFWColorConfigurableAssetView, IIFWControlsBarAssetView
    {
        #region Events

        /// <summary>
        /// Event to raise when a user clicks the backward button
        /// </summary>
        public static IFWTreeEvent BrowsedBackTreeEvent = new IFWTreeEvent(@"BrowsedBack", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when a user clicks the forward button
        /// </summary>
        public static IFWTreeEvent BrowsedForwardTreeEvent = new IFWTreeEvent(@"BrowsedForward", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when a user clicks the reload button
        /// </summary>
        public static IFWTreeEvent ReloadedTreeEvent = new IFWTreeEvent(@"Reloaded", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when a user clicks the stop loading button
        /// </summary>
        public static IFWTreeEvent LoadingStoppedTreeEvent = new IFWTreeEvent(@"LoadingStopped", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when the keyboard is shown
        /// </summary>
        public static IFWTreeEvent KeyboardShownTreeEvent = new IFWTreeEvent(@"KeyboardShown", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when the keyboard is hidden
        /// </summary>
        public static IFWTreeEvent KeyboardHiddenTreeEvent = new IFWTreeEvent(@"KeyboardHidden", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when the user tries to navigate to a forbidden url
        /// </summary>
        public static IFWTreeEvent ForbiddenUrlRequestedTreeEvent = new IFWTreeEvent(@"ForbiddenUrlRequested", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when the user tries to click a forbidden navigation link
        /// </summary>
        public static IFWTreeEvent ForbiddenLinkClickTreeEvent = new IFWTreeEvent(@"ForbiddenLinkClick", IFWRoutingMode.Cascading);

        /// <summary>
        /// Event to raise when the user clicks the backward button
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the Web browser is navigated backward.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Is browsed back", Description = @"Raised when the Web browser is navigated backward.", IsBrowsable = true)]
        public event IFWTreeEventHandler BrowsedBack
        {
            add
            {
                // The add and remove accessors must pass the same static BrowsedBackTreeEvent key,
                // or a removed handler stays attached to the tree.
                AddTreeEventHandler(BrowsedBackTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(BrowsedBackTreeEvent, value);
            }
        }

        /// <summary>
        /// Raise the event browsed back
        /// </summary>
        public void RaiseBrowsedBack()
        {
            // This only announces that the browser went back. Backward() is what asks the view to
            // move, through BackwardCommand.
            RaiseEvent(new IFWTreeEventArgs(BrowsedBackTreeEvent, this));
        }

        /// <summary>
        /// Event to raise when the user clicks the forward button
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the Web browser is navigated forward.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Is browsed forward", Description = @"Raised when the Web browser is navigated forward.", IsBrowsable = true)]
        public event IFWTreeEventHandler BrowsedForward
        {
            add
            {
                AddTreeEventHandler(BrowsedForwardTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(BrowsedForwardTreeEvent, value);
            }
        }

        /// <summary>
        /// Method to raise the BrowsedForward event
        /// </summary>
        public void RaiseBrowsedForward()
        {
            RaiseEvent(new IFWTreeEventArgs(BrowsedForwardTreeEvent, this));
        }

        /// <summary>
        /// Event to raise when the user clicks the reload button
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when a user refreshes the Web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Is reloaded", Description = @"Raised when a user refreshes the Web browser.", IsBrowsable = true)]
        public event IFWTreeEventHandler Reloaded
        {
            add
            {
                AddTreeEventHandler(ReloadedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ReloadedTreeEvent, value);
            }
        }

        /// <summary>
        /// Method to raise the ReloadedEvent 
        /// </summary>
        public void RaiseReloaded()
        {
            RaiseEvent(new IFWTreeEventArgs(ReloadedTreeEvent, this));
        }

        /// <summary>
        /// Event to raise when the user clicks the stop loading button
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when a user stops a webpage from loading.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Loading is stopped", Description = @"Raised when a user stops a webpage from loading.", IsBrowsable = true)]
        public event IFWTreeEventHandler LoadingStopped
        {
            add
            {
                AddTreeEventHandler(LoadingStoppedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(LoadingStoppedTreeEvent, value);
            }
        }

        /// <summary>
        /// Method to raise the LoadingStopped Event
        /// </summary>
        public void RaiseLoadingStopped()
        {
            RaiseEvent(new IFWTreeEventArgs(LoadingStoppedTreeEvent, this));
        }

        /// <summary>
        /// Event to raise when the url has changed
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the URL has been changed.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"URL changed", Description = @"Raised when the URL has been changed.", IsBrowsable = true)]
        public event IFWUrlChangedTreeEventHandler UrlChanged
        {
            add
            {
                // The key is the static URL_CHANGED of the args class. Handlers must take
                // IFWUrlChangedTreeEventArgs to read the Url.
                AddTreeEventHandler(IFWUrlChangedTreeEventArgs.URL_CHANGED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWUrlChangedTreeEventArgs.URL_CHANGED, value);
            }
        }

        /// <summary>
        /// Method to raise the UrlChanged event
        /// </summary>
        public void RaiseUrlChanged(Uri newValue)
        {
            // newValue may be null. The args then keep their default null Url, and no Url change
            // fires on the args object.
            RaiseEvent(new IFWUrlChangedTreeEventArgs(this, newValue));
        }

        /// <summary>
        /// Event to raise when a link has been clicked
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when a link has been clicked.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Link is clicked", Description = @"Raised when a link has been clicked.", IsBrowsable = true)]
        public event IFWLinkClickedTreeEventHandler LinkClicked
        {
            add
            {
                AddTreeEventHandler(IFWLinkClickedTreeEventArgs.LINK_CLICKED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWLinkClickedTreeEventArgs.LINK_CLICKED, value);
            }
        }

        /// <summary>
        /// Raise the linked clicked event
        /// </summary>
        public void RaiseLinkClicked(Uri url)
        {
            // The clicked url is passed through as is, and null is allowed. Raising this does not
            // navigate and does not check AllowNavigation.
            RaiseEvent(new IFWLinkClickedTreeEventArgs(this, url));
        }

        /// <summary>
        /// Event to raise when the keyboard is shown
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the keyboard becomes visible.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = @"Keyboard", Family = " ", DisplayedName = @"Keyboard is shown", Description = @"Raised when the keyboard becomes visible.", IsBrowsable = true)]
        public event IFWTreeEventHandler KeyboardShown
        {
            add
            {
                AddTreeEventHandler(KeyboardShownTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(KeyboardShownTreeEvent, value);
            }
        }

        /// <summary>
        /// Method to raise the KeyBoardShown Event
        /// </summary>
        public void RaiseKeyboardShown()
        {
            RaiseEvent(new IFWTreeEventArgs(KeyboardShownTreeEvent, this));
        }

        /// <summary>
        /// Event to raise when the keyboard is hidden
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the keyboard is hidden.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = @"Keyboard", Family = " ", DisplayedName = @"Keyboard is hidden", Description = @"Raised when the keyboard is hidden.", IsBrowsable = true)]
        public event IFWTreeEventHandler KeyboardHidden
        {
            add
            {
                AddTreeEventHandler(KeyboardHiddenTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(KeyboardHiddenTreeEvent, value);
            }
        }

        /// <summary>
        /// Method to raise the KeyboardHidden event
        /// </summary>
        public void RaiseKeyboardHidden()
        {
            RaiseEvent(new IFWTreeEventArgs(KeyboardHiddenTreeEvent, this));
        }

        /// <summary>
        /// Event to raise if the user tries to navigate to a website that is not in the whitelist
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the user attempts to navigate to a website not in the whitelist.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = @"Navigation", Family = " ", DisplayedName = @"Detects submission of blacklisted URL", Description = @"Raised when the user attempts to navigate to a website not in the whitelist.", IsBrowsable = true)]
        public event IFWTreeEventHandler ForbiddenUrlRequested
        {
            add
            {
                AddTreeEventHandler(ForbiddenUrlRequestedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ForbiddenUrlRequestedTreeEvent, value);
            }
        }

        /// <summary>
        /// Method to raise the ForbiddenUrlRequested event
        /// </summary>
        public void RaiseForbiddenUrlRequested()
        {
            // No URL travels with this event. Listeners learn only that a request was refused.
            RaiseEvent(new IFWTreeEventArgs(ForbiddenUrlRequestedTreeEvent, this));
        }

        /// <summary>
        /// Event to raise if the user tries to click a link while the navigation is disallowed
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the user attempts to navigate to a website not in the whitelist.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = @"Navigation", Family = " ", DisplayedName = @"Detects disallowed navigation", Description = @"Raised when the 'Allow Navigation' property is set to false and the user clicks a link.", IsBrowsable = true)]
        public event IFWTreeEventHandler ForbiddenLinkClick
        {
            add
            {
                AddTreeEventHandler(ForbiddenLinkClickTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ForbiddenLinkClickTreeEvent, value);
            }
        }

        /// <summary>
        /// Method to raise the ForbiddenLinkClick event
        /// </summary>
        public void RaiseForbiddenLinkClick()
        {
            // This is raised as a plain tree event, like ForbiddenUrlRequested, and carries no
            // link.
            RaiseEvent(new IFWTreeEventArgs(ForbiddenLinkClickTreeEvent, this));
        }

        #endregion
        #region Commands

        /// <summary>
        /// Raised when the browser has to go backward
        /// </summary>
        public EventHandler BackwardCommand;

        /// <summary>
        /// Raised when the browser has to go forward
        /// </summary>
        public EventHandler ForwardCommand;

        /// <summary>
        /// Raised when the browser cache has to be cleared
        /// </summary>
        public EventHandler ClearCacheCommand;

        /// <summary>
        /// Raised when all browsers have to be muted
        /// </summary>
        public EventHandler MuteAllCommand;

        /// <summary>
        /// Raised when all browsers have to be unmuted
        /// </summary>
        public EventHandler UnMuteAllCommand;

        /// <summary>
        /// Raised when the page load has to be stopped
        /// </summary>
        public EventHandler StopLoadingCommand;

        /// <summary>
        /// Raised when the current page has to be reloaded
        /// </summary>
        public EventHandler ReloadCommand;

        /// <summary>
        /// Raised when a new url has to be opened
        /// </summary>
        public EventHandler<StringEventArgs> OpenUrlCommand;

        /// <summary>
        /// Raised when a string has to be injected in the browser
        /// </summary>
        public event EventHandler<StringEventArgs> InjectStringCommand;

        /// <summary>
        /// Raised when a key has to be injected in the browser
        /// </summary>
        public event EventHandler<StringEventArgs> InjectKeyCommand;

        #endregion
        #region Methods

        /// <summary>
        /// Method to trigger the back button in the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Go back in the Web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Backward", Description = @"Go back in the Web browser.", IsBrowsable = true)]
        public void Backward()
        {
            if (BackwardCommand != null)
            {
                // The commands are public delegate fields that the view attaches to. With nothing
                // attached the call does nothing and nothing is reported.
                BackwardCommand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method to trigger the forward button in the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Go forward in the Web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Forward", Description = @"Go forward in the Web browser.", IsBrowsable = true)]
        public void Forward()
        {
            if (ForwardCommand != null)
            {
                // When ForwardCommand is unset, Forward() returns quietly and does not raise
                // BrowsedForward.
                ForwardCommand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method to trigger the clear cache
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Clear the cache of the Web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Clear cache", Description = @"Clear the cache of the Web browser.", IsBrowsable = true)]
        public void ClearCache()
        {
            if (ClearCacheCommand != null)
            {
                // This only forwards the request. Whatever the cache clearing does happens in the
                // subscriber.
                ClearCacheCommand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method to trigger the mute all method in the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Mute all Web browsers.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Mute All", Description = @"Mute all Web browsers.", IsBrowsable = false)]
        public void MuteAll()
        {
            if (MuteAllCommand != null)
            {
                // The name says all browsers, but this instance only raises its own command. Any
                // reach across instances depends on the subscriber.
                MuteAllCommand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method to trigger the unmute all method in the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "UnMute all Web browsers.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"UnMute All", Description = @"UnMute all Web browsers.", IsBrowsable = false)]
        public void UnMuteAll()
        {
            if (UnMuteAllCommand != null)
            {
                UnMuteAllCommand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method to trigger the stop loading button in the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Stop the page load in the Web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Stop loading", Description = @"Stop the page load in the Web browser.", IsBrowsable = true)]
        public void StopLoading()
        {
            if (StopLoadingCommand != null)
            {
                // LoadingStopped is not raised here. The view or the caller has to call
                // RaiseLoadingStopped.
                StopLoadingCommand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method to trigger the reload button in the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Reload the current page in the Web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Reload", Description = @"Reload the current page in the Web browser.", IsBrowsable = true)]
        public void Reload()
        {
            if (ReloadCommand != null)
            {
                // Reloaded is not raised here either. The notification is separate from the
                // request.
                ReloadCommand(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method to trigger the open url command in the web broswer
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Open a new URL in the Web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Open URL", Description = @"Open a new URL in the Web browser.", IsBrowsable = true)]
        public void OpenUrl([IFWViewModelInterfaceMethodArgument(Description = @"The URL to open", DefaultValue = "http://")][IFWComposer(DisplayedName = @"URL")] string url)
        {
            if (OpenUrlCommand != null)
            {
                OpenUrlCommand(this, new StringEventArgs(url));
            }
        }

        /// <summary>
        /// Method to show the keyboard
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Open the Web browser-associated keyboard.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = "Keyboard", Family = " ", DisplayedName = @"Show keyboard", Description = @"Open the Web browser-associated keyboard.", IsBrowsable = true)]
        public void ShowKeyboard()
        {
            // The keyboard opens only when URL entry or form entry is allowed. With both off,
            // ShowKeyboard has no effect and raises nothing.
            if (AllowUrlEdition || AllowWebEdition)
                StartEdition();
        }

        /// <summary>
        /// Method to hide the keyboard
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Close the Web browser-associated keyboard.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = "Keyboard", Family = " ", DisplayedName = @"Hide keyboard", Description = @"Close the Web browser-associated keyboard.", IsBrowsable = true)]
        public void HideKeyboard()
        {
            // Hiding works whatever the edition flags say. StopEdition does nothing when no
            // edition is running.
            StopEdition();
        }

        /// <summary>
        /// Method to set the interaction mode of the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Set the interaction mode of the web browser.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Set interaction mode", Description = @"Set the interaction mode of the web browser.", IsBrowsable = true)]
        public void SetInteractionMode([IFWViewModelInterfaceMethodArgument(Description = @"Interaction mode")][IFWComposer(DisplayedName = @"Interaction mode")]InteractionMode refInteractionMode)
        {
            // Setting goes through the property, so InteractionModeChanged fires only when the
            // mode really differs.
            InteractionMode = refInteractionMode;
        }

        /// <summary>
        /// Request to inject a string using transcode
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public void InjectString([IFWViewModelInterfaceMethodArgument(Description = @"The string to inject", DefaultValue = "")]string key)
        {
            if (InjectStringCommand != null)
            {
                // The string is forwarded unchanged, and null or empty strings are passed on too.
                // Nothing happens when no view has subscribed.
                InjectStringCommand(this, new StringEventArgs(key));
            }
        }
        /// <summary>
        /// Request to inject a key inside a web browser
        /// </summary>
        [IFWComposer(IsBrowsable = false)]
        public void InjectKey([IFWViewModelInterfaceMethodArgument(Description = @"The key string to inject", DefaultValue = "")]string key)
        {
            if (InjectKeyCommand != null)
            {
                // The key is handed over as a string. How it is turned into a keystroke is left to
                // the subscriber.
                InjectKeyCommand(this, new StringEventArgs(key));
            }
        }
        /// <summary>
        /// Method to trigger the take a snapshot in the web browser
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = @"Take a snapshot")]
        [IFWComposer(Category = @"Snapshot", SubCategory = " ", Family = " ", DisplayedName = @"Take Snapshot", Description = @"Save a snapshot of the web browser for export.", IsBrowsable = true)]
        public override void TakeSnapshot()
        {
            // This override only carries the composer attributes so the action appears in the
            // designer. The behaviour is the base class's.
            base.TakeSnapshot();
        }

        /// <summary>
        /// Stops the edition before disposing
        /// </summary>
        public override void Dispose()
        {
            // Edition is stopped before base.Dispose, so InputReleased is raised while the view
            // model can still route tree events. A keyboard that was opened is told to let go.
            StopEdition();
            // The base is disposed last. If this ran first, the release above would be raised from
            // a disposed object.
            base.Dispose();
        }

        #endregion
        #region Dependency properties

        #region AllowScroll

        /// <summary>
        /// Whether scrolling should be enabled or not. Scrolling bars should be displayed or not
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowScrollChanged;

        /// <summary>
        /// Raises the AllowScroll changed event
        /// </summary>
        /// <param name="refOldValue">AllowScroll old value</param>
        /// <param name="refNewValue">AllowScroll new value</param>
        protected void RaiseAllowScrollChanged(bool refOldValue, bool refNewValue)
        {
            // The delegate is copied to a local, so an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            IFWPropertyChangedEventHandler<bool> aEvent = AllowScrollChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of AllowScroll
        /// </summary>
        protected bool m_refAllowScroll = true;
        /// <summary>
        /// Gets or Sets AllowScroll value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Allow scroll", IsBrowsable = true, Category = "Web Browser")]
        public bool AllowScroll
        {
            get { return m_refAllowScroll; }
            set
            {
                bool oldValue = m_refAllowScroll;
                // The equality guard means assigning the current value raises neither
                // PropertyChanged nor AllowScrollChanged.
                if (m_refAllowScroll != value)
                {
                    m_refAllowScroll = value;

                    NotifyPropertyChanged("AllowScroll");
                    RaiseAllowScrollChanged(oldValue, m_refAllowScroll);
                }
            }
        }

        #endregion

        #region AllowZoom

        /// <summary>
        /// Zoom in, out or not
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowZoomChanged;

        /// <summary>
        /// Raises the AllowZoom changed event
        /// </summary>
        /// <param name="refOldValue">AllowZoom old value</param>
        /// <param name="refNewValue">AllowZoom new value</param>
        protected void RaiseAllowZoomChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = AllowZoomChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of AllowZoom
        /// </summary>
        protected bool m_refAllowZoom = true;

        /// <summary>
        /// Gets or sets AllowZoom value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Allow zoom", IsBrowsable = true, Category = "Web Browser")]
        public bool AllowZoom
        {
            get { return m_refAllowZoom; }
            set
            {
                bool oldValue = m_refAllowZoom;
                // Same rule here: an unchanged value raises no notification.
                if (m_refAllowZoom != value)
                {
                    m_refAllowZoom = value;

                    NotifyPropertyChanged("AllowZoom");
                    RaiseAllowZoomChanged(oldValue, m_refAllowZoom);
                }
            }
        }

        #endregion

        #region ZoomFactor

        /// <summary>
        /// Zoom value
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> ZoomFactorChanged;

        /// <summary>
        /// Raises the ZoomFactor changed event
        /// </summary>
        /// <param name="refOldValue">ZoomFactor old value</param>
        /// <param name="refNewValue">ZoomFactor new value</param>
        protected void RaiseZoomFactorChanged(int refOldValue, int refNewValue)
        {
            IFWPropertyChangedEventHandler<int> aEvent = ZoomFactorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if a ZoomFactor change is valid
        /// </summary>
        /// <param name="refOldValue">ZoomFactor old value</param>
        /// <param name="refRequestedValue">ZoomFactor requested value</param>
        /// <returns></returns>
        protected virtual bool ValidateZoomFactorChange(int refOldValue, int refRequestedValue)
        {
            // Runs after coercion, so only a change in the clamped value counts.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// ZoomFactor value is going to change
        /// </summary>
        /// <param name="refOldValue">ZoomFactor old value</param>
        /// <param name="refNewValue">ZoomFactor new value</param>
        protected virtual void HandleZoomFactorChanged(int refOldValue, int refNewValue)
        {
            //Handle ZoomFactor change..
        }

        /// <summary>
        /// Backing field of ZoomFactor
        /// </summary>
        protected int m_refZoomFactor = 100;

        /// <summary>
        /// Coerces the zoom factor into the correct range
        /// </summary>
        /// <param name="candidateValue">candidate value</param>
        /// <returns></returns>
        protected virtual int CoerceZoomFactor(int candidateValue)
        {
            // The floor comes first, then the ceiling. The result always lies in [25, 500]: 10
            // becomes 25, 800 becomes 500, and 150 stays 150.
            int r = Math.Max(candidateValue, 25);
            // These bounds match the IFWComposerRangeConstraint on ZoomFactor. Change both
            // together, or the designer and the setter will disagree.
            r = Math.Min(r, 500);

            return r;
        }

        /// <summary>
        /// Gets or sets ZoomFactor value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Zoom", IsBrowsable = true, Category = "Web Browser")]
        [IFWComposerRangeConstraint(Min = 25, Max = 500)]
        public int ZoomFactor
        {
            get { return m_refZoomFactor; }
            set
            {
                int oldValue = m_refZoomFactor;
                // The value is clamped before validation. Setting 600 while the zoom is already
                // 500 gives 500 again, so no event is raised.
                int newValue = CoerceZoomFactor(value);
                if (ValidateZoomFactorChange(oldValue, newValue))
                {
                    m_refZoomFactor = newValue;

                    // Overrides see the new value in the field before any listener is notified.
                    HandleZoomFactorChanged(oldValue, m_refZoomFactor);

                    // PropertyChanged comes before the typed ZoomFactorChanged event, with the
                    // same old and new values.
                    NotifyPropertyChanged("ZoomFactor");
                    RaiseZoomFactorChanged(oldValue, m_refZoomFactor);
                }
            }
        }

        #endregion

        #region ShowControls

        /// <summary>
        /// Whether to show controls (buttons) or not
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

        /// <summary>
        /// Raises the ShowControls changed event
        /// </summary>
        /// <param name="refOldValue">ShowControls old value</param>
        /// <param name="refNewValue">ShowControls new value</param>
        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = ShowControlsChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of ShowControls
        /// </summary>
        protected bool m_refShowControls = true;

        /// <summary>
        /// Gets or sets ShowControls value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Show navigation bar", IsBrowsable = true, Category = "Web Browser")]
        public bool ShowControls
        {
            get { return m_refShowControls; }
            set
            {
                bool oldValue = m_refShowControls;
                // Only a real change notifies. Listeners must not rely on getting an event when
                // they assign the current value.
                if (m_refShowControls != value)
                {
                    m_refShowControls = value;

                    NotifyPropertyChanged("ShowControls");
                    RaiseShowControlsChanged(oldValue, m_refShowControls);
                }
            }
        }

        #endregion

        #region AllowUrlEdition

        /// <summary>
        /// Raised when AllowUrlEdition property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowUrlEditionChanged;

        /// <summary>
        /// Raises the AllowUrlEdition changed event
        /// </summary>
        /// <param name="refOldValue">AllowUrlEdition old value</param>
        /// <param name="refNewValue">AllowUrlEdition new value</param>
        protected void RaiseAllowUrlEditionChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = AllowUrlEditionChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if AllowUrlEdition can change
        /// </summary>
        /// <param name="refOldValue">AllowUrlEdition old value</param>
        /// <param name="refRequestedValue">AllowUrlEdition new value</param>
        /// <returns></returns>
        protected virtual bool ValidateAllowUrlEditionChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// AllowUrlEdition change
        /// </summary>
        /// <param name="refOldValue">AllowUrlEdition old value</param>
        /// <param name="refNewValue">AllowUrlEdition new value</param>
        protected virtual void HandleAllowUrlEditionChanged(bool refOldValue, bool refNewValue)
        {
            //override this to handle AllowUrlEdition changed
        }

        /// <summary>
        /// Backing member of AllowUrlEdition property
        /// </summary>
        protected bool m_refAllowUrlEdition = false;

        /// <summary>
        /// Gets or sets AllowUrlEdition property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates if URL can be edited.", DisplayedName = @"Allow entry of new URLs", IsBrowsable = true, Category = @"Web Browser")]
        public bool AllowUrlEdition
        {
            get { return m_refAllowUrlEdition; }
            set
            {
                bool oldValue = m_refAllowUrlEdition;

                // Validation sits in a virtual method, so subclasses can refuse a change. A
                // refused value leaves the field as it was and raises nothing.
                if (ValidateAllowUrlEditionChange(oldValue, value))
                {
                    m_refAllowUrlEdition = value;

                    // The Handle hook runs between the assignment and the notifications, the same
                    // order as in the other validated properties.
                    HandleAllowUrlEditionChanged(oldValue, m_refAllowUrlEdition);

                    NotifyPropertyChanged("AllowUrlEdition");
                    RaiseAllowUrlEditionChanged(oldValue, m_refAllowUrlEdition);
                }
            }
        }

        #endregion

        #region AllowWebEdition

        /// <summary>
        /// Raised when AllowWebEdition property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowWebEditionChanged;

        /// <summary>
        /// Raises the AllowWebEdition changed event
        /// </summary>
        /// <param name="refOldValue">AllowWebEdition old value</param>
        /// <param name="refNewValue">AllowWebEdition new value</param>
        protected void RaiseAllowWebEditionChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = AllowWebEditionChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if AllowWebEdition can change
        /// </summary>
        /// <param name="refOldValue">AllowWebEdition old value</param>
        /// <param name="refRequestedValue">AllowWebEdition new value</param>
        /// <returns></returns>
        protected virtual bool ValidateAllowWebEditionChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// AllowWebEdition change
        /// </summary>
        /// <param name="refOldValue">AllowWebEdition old value</param>
        /// <param name="refNewValue">AllowWebEdition new value</param>
        protected virtual void HandleAllowWebEditionChanged(bool refOldValue, bool refNewValue)
        {
            //override this to handle AllowWebEdition changed
        }

        /// <summary>
        /// Backing member of AllowWebEdition property
        /// </summary>
        protected bool m_refAllowWebEdition = false;

        /// <summary>
        /// Gets or sets AllowWebEdition property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates if edition inside web browser is allowed", DisplayedName = @"Allow form entry", IsBrowsable = true, Category = @"Web Browser")]
        public bool AllowWebEdition
        {
            get { return m_refAllowWebEdition; }
            set
            {
                bool oldValue = m_refAllowWebEdition;

                // AllowWebEdition and AllowUrlEdition together decide whether ShowKeyboard can
                // start edition.
                if (ValidateAllowWebEditionChange(oldValue, value))
                {
                    m_refAllowWebEdition = value;
                    // Turning this off does not stop an edition already running. Only StopEdition
                    // or HideKeyboard ends it.
                    HandleAllowWebEditionChanged(oldValue, m_refAllowWebEdition);

                    NotifyPropertyChanged("AllowWebEdition");
                    RaiseAllowWebEditionChanged(oldValue, m_refAllowWebEdition);
                }
            }
        }

        #endregion

        #region AllowNavigation

        /// <summary>
        /// Whether to enable navigation (going back, forward, etc.)
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowNavigationChanged;

        /// <summary>
        /// Raises the AllowNavigation changed event
        /// </summary>
        /// <param name="refOldValue">AllowNavigation old value</param>
        /// <param name="refNewValue">AllowNavigation new value</param>
        protected void RaiseAllowNavigationChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = AllowNavigationChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// AllowNavigation change
        /// </summary>
        /// <param name="refOldValue">AllowNavigation old value</param>
        /// <param name="refNewValue">AllowNavigation new value</param>
        protected virtual void HandleAllowNavigationChanged(bool refOldValue, bool refNewValue)
        {
            //override this to handle AllowNavigation changed
        }

        /// <summary>
        /// Backing field for AllowNavigation
        /// </summary>
        protected bool m_refAllowNavigation = true;

        /// <summary>
        ///  Gets or sets the AllowNavigation value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Allow navigation", IsBrowsable = true, Category = "Web Browser")]
        public bool AllowNavigation
        {
            get { return m_refAllowNavigation; }
            set
            {
                bool oldValue = m_refAllowNavigation;
                if (m_refAllowNavigation != value)
                {
                    m_refAllowNavigation = value;

                    // AllowNavigation compares directly instead of using a Validate hook, so
                    // subclasses cannot veto the change. They can only react in
                    // HandleAllowNavigationChanged.
                    HandleAllowNavigationChanged(oldValue, m_refAllowNavigation);

                    NotifyPropertyChanged("AllowNavigation");
                    RaiseAllowNavigationChanged(oldValue, m_refAllowNavigation);
                }
            }
        }

        #endregion

        #region Color

        /// <summary>
        /// Color has changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

        /// <summary>
        /// Raises the Color changed event
        /// </summary>
        /// <param name="refOldValue">Color old value</param>
        /// <param name="refNewValue">Color new value</param>
        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = ColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if a Color change is valid
        /// </summary>
        /// <param name="refOldValue">Color old value</param>
        /// <param name="refRequestedValue">Color requested value</param>
        /// <returns></returns>
        protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // The check runs on the string form of the requested colour. A colour that does not
            // match is logged as an error and dropped without an event, and the old colour stays.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
                return false;
            }

            // Any value whose text matches ColorRegex is accepted, even one equal to the current
            // colour, so setting the same colour again still notifies.
            return true;
        }

        /// <summary>
        /// Backing field of Color
        /// </summary>
        protected IFWColor m_refColor;

        /// <summary>
        /// Gets or sets Color value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Color", IsBrowsable = false, Category = "Appearance")]
        public virtual IFWColor Color
        {
            get { return m_refColor; }
            set
            {
                IFWColor oldValue = m_refColor;
                if (ValidateColorChange(oldValue, value))
                {
                    m_refColor = value;

                    NotifyPropertyChanged("Color");
                    RaiseColorChanged(oldValue, m_refColor);
                }
            }
        }

        #endregion

        #region Control Bar Style

        #region NavigationBarFlat

        /// <summary>
        /// Raised when the NavigationBarFlat property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> NavigationBarFlatChanged;

        /// <summary>
        /// Raises the NavigationBarFlat changed event
        /// </summary>
        /// <param name="refOldValue">NavigationBarFlat old value</param>
        /// <param name="refNewValue">NavigationBarFlat new value</param>
        protected void RaiseNavigationBarFlatChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = NavigationBarFlatChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the NavigationBarFlat property
        /// </summary>
        protected bool m_refNavigationBarFlat = false;

        /// <summary>
        /// Gets or sets the NavigationBarFlat property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Flat", IsBrowsable = true, SubCategory = @"Navigation bar style", Category = @"Web Browser")]
        public bool NavigationBarFlat
        {
            get { return m_refNavigationBarFlat; }
            set
            {
                bool oldValue = m_refNavigationBarFlat;
                if (m_refNavigationBarFlat != value)
                {
                    m_refNavigationBarFlat = value;

                    NotifyPropertyChanged("NavigationBarFlat");
                    RaiseNavigationBarFlatChanged(oldValue, m_refNavigationBarFlat);
                }
            }
        }

        #endregion

        #region NavigationBarRadius

        /// <summary>
        /// Raised when the NavigationBarRadius property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> NavigationBarRadiusChanged;

        /// <summary>
        /// Raises the NavigationBarRadius property changed event
        /// </summary>
        /// <param name="refOldValue">NavigationBarRadius property old value</param>
        /// <param name="refNewValue">NavigationBarRadius property new value</param>
        protected void RaiseNavigationBarRadiusChanged(double refOldValue, double refNewValue)
        {
            IFWPropertyChangedEventHandler<double> aEvent = NavigationBarRadiusChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing member of the NavigationBarRadius property
        /// </summary>
        protected double m_refNavigationBarRadius = 10;

        /// <summary>
        /// Gets or sets the NavigationBarRadius property
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Radius", IsBrowsable = true, SubCategory = @"Navigation bar style", Category = @"Web Browser")]
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        public double NavigationBarRadius
        {
            get { return m_refNavigationBarRadius; }
            set
            {
                double oldValue = m_refNavigationBarRadius;
                // Radii are compared with IFWMathHelper.Equal instead of ==, so tiny
                // floating-point differences do not raise change events.
                if (!IFWMathHelper.Equal(m_refNavigationBarRadius, value))
                {
                    // The setter does not clamp. The 0–50 range is enforced only by the composer's
                    // range constraint.
                    m_refNavigationBarRadius = value;

                    NotifyPropertyChanged("NavigationBarRadius");
                    RaiseNavigationBarRadiusChanged(oldValue, m_refNavigationBarRadius);
                }
            }
        }

        #endregion

        #region NavigationBarFillColor

        /// <summary>
        /// Raised when the NavigationBarFillColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> NavigationBarFillColorChanged;

        /// <summary>
        /// Raises NavigationBarFillColor property changed event
        /// </summary>
        /// <param name="refOldValue">NavigationBarFillColor old value</param>
        /// <param name="refNewValue">NavigationBarFillColor new value</param>
        protected void RaiseNavigationBarFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = NavigationBarFillColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the NavigationBarFillColor property
        /// </summary>
        protected IFWColor m_refNavigationBarFillColor = new IFWColor(@"#CC000000");

        /// <summary>
        /// Gets or sets NavigationBarFillColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Fill color", IsBrowsable = true, SubCategory = @"Navigation bar style", Category = @"Web Browser")]
        public IFWColor NavigationBarFillColor
        {
            get { return m_refNavigationBarFillColor; }
            set
            {
                IFWColor oldValue = m_refNavigationBarFillColor;
                // Colours are compared with IFWColor's != operator. What counts as a change is
                // decided by that operator.
                if (m_refNavigationBarFillColor != value)
                {
                    m_refNavigationBarFillColor = value;

                    NotifyPropertyChanged("NavigationBarFillColor");
                    RaiseNavigationBarFillColorChanged(oldValue, m_refNavigationBarFillColor);
                }
            }
        }

        #endregion

        #region NavigationBarOutlineColor

        /// <summary>
        /// Raised when the NavigationBarOutlineColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> NavigationBarOutlineColorChanged;

        /// <summary>
        /// Raises NavigationBarOutlineColorChanged event
        /// </summary>
        /// <param name="refOldValue">NavigationBarOutlineColorChanged old value</param>
        /// <param name="refNewValue">NavigationBarOutlineColorChanged new value</param>
        protected void RaiseNavigationBarOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = NavigationBarOutlineColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field for NavigationBarOutlineColor property
        /// </summary>
        protected IFWColor m_refNavigationBarOutlineColor = new IFWColor(@"#CC000000");

        /// <summary>
        /// Gets or sets NavigationBarOutlineColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Outline color", IsBrowsable = true, SubCategory = @"Navigation bar style", Category = @"Web Browser")]
        public IFWColor NavigationBarOutlineColor
        {
            get { return m_refNavigationBarOutlineColor; }
            set
            {
                IFWColor oldValue = m_refNavigationBarOutlineColor;
                if (m_refNavigationBarOutlineColor != value)
                {
                    m_refNavigationBarOutlineColor = value;

                    NotifyPropertyChanged("NavigationBarOutlineColor");
                    RaiseNavigationBarOutlineColorChanged(oldValue, m_refNavigationBarOutlineColor);
                }
            }
        }

        #endregion

        #region ControlsFlat

        /// <summary>
        /// Raised when the ControlsFlat property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

        /// <summary>
        /// Raises the ControlsFlat property changed event
        /// </summary>
        /// <param name="refOldValue">ControlsFlat old value</param>
        /// <param name="refNewValue">ControlsFlat new value</param>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = ControlsFlatChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field for ControlsFlat
        /// </summary>
        protected bool m_refControlsFlat = false;

        /// <summary>
        /// Gets or sets ControlsFlat property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Flat", IsBrowsable = true, SubCategory = @"Navigation buttons style", Category = @"Web Browser")]
        public bool ControlsFlat
        {
            get { return m_refControlsFlat; }
            set
            {
                bool oldValue = m_refControlsFlat;
                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;

                    NotifyPropertyChanged("ControlsFlat");
                    RaiseControlsFlatChanged(oldValue, m_refControlsFlat);
                }
            }
        }

        #endregion

        #region ControlsRadius

        /// <summary>
        /// Raised when the ControlsRadius property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        /// <summary>
        /// Raises the ControlsRadius event
        /// </summary>
        /// <param name="refOldValue">ControlsRadius old value</param>
        /// <param name="refNewValue">ControlsRadius new value</param>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            IFWPropertyChangedEventHandler<double> aEvent = ControlsRadiusChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the ControlsRadius property
        /// </summary>
        protected double m_refControlsRadius = 16;

        /// <summary>
        /// Gets or sets ControlsRadius property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Radius", IsBrowsable = true, SubCategory = @"Navigation buttons style", Category = @"Web Browser")]
        [IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
        public double ControlsRadius
        {
            get { return m_refControlsRadius; }
            set
            {
                double oldValue = m_refControlsRadius;
                // Button radii use the same tolerant comparison. The 0–20 range is again left to
                // the composer.
                if (!IFWMathHelper.Equal(m_refControlsRadius, value))
                {
                    m_refControlsRadius = value;

                    NotifyPropertyChanged("ControlsRadius");
                    RaiseControlsRadiusChanged(oldValue, m_refControlsRadius);
                }
            }
        }

        #endregion

        #region ControlsFillColor

        /// <summary>
        /// Raised when the ControlsFillColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

        /// <summary>
        /// Raises ControlsFillColor property changed event
        /// </summary>
        /// <param name="refOldValue">ControlsFillColor old value</param>
        /// <param name="refNewValue">ControlsFillColor new value</param>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = ControlsFillColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the ControlsFillColor property
        /// </summary>
        protected IFWColor m_refControlsFillColor = new IFWColor(@"#CC000000");

        /// <summary>
        /// Gets or sets ControlsFillColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Fill color", IsBrowsable = true, SubCategory = @"Navigation buttons style", Category = @"Web Browser")]
        public IFWColor ControlsFillColor
        {
            get { return m_refControlsFillColor; }
            set
            {
                IFWColor oldValue = m_refControlsFillColor;
                if (m_refControlsFillColor != value)
                {
                    m_refControlsFillColor = value;

                    NotifyPropertyChanged("ControlsFillColor");
                    RaiseControlsFillColorChanged(oldValue, m_refControlsFillColor);
                }
            }
        }

        #endregion

        #region ControlsOutlineColor

        /// <summary>
        /// Raised when the ControlsOutlineColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

        /// <summary>
        /// Raises ControlsOutlineColorChanged event
        /// </summary>
        /// <param name="refOldValue">ControlsOutlineColorChanged old value</param>
        /// <param name="refNewValue">ControlsOutlineColorChanged new value</param>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = ControlsOutlineColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field for ControlsOutlineColor property
        /// </summary>
        protected IFWColor m_refControlsOutlineColor = new IFWColor(@"#CC000000");

        /// <summary>
        /// Gets or sets ControlsOutlineColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Outline color", IsBrowsable = true, SubCategory = @"Navigation buttons style", Category = @"Web Browser")]
        public IFWColor ControlsOutlineColor
        {
            get { return m_refControlsOutlineColor; }
            set
            {
                IFWColor oldValue = m_refControlsOutlineColor;
                if (m_refControlsOutlineColor != value)
                {
                    m_refControlsOutlineColor = value;

                    NotifyPropertyChanged("ControlsOutlineColor");
                    RaiseControlsOutlineColorChanged(oldValue, m_refControlsOutlineColor);
                }
            }
        }
        #endregion

        #region ControlsShadow

        /// <summary>
        /// Raised when the ControlsShadow property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

        /// <summary>
        /// Raises the ControlsShadow property changed event
        /// </summary>
        /// <param name="refOldValue">ControlsShadow old value</param>
        /// <param name="refNewValue">ControlsShadow new value</param>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = ControlsShadowChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field for ControlsShadow
        /// </summary>
        protected bool m_refControlsShadow = false;

        /// <summary>
        /// Gets or sets ControlsShadow property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Shadow", IsBrowsable = false, SubCategory = @"Navigation buttons style", Category = @"Web Browser")]
        public bool ControlsShadow
        {
            get { return m_refControlsShadow; }
            set
            {
                bool oldValue = m_refControlsShadow;
                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;

                    NotifyPropertyChanged("ControlsShadow");
                    RaiseControlsShadowChanged(oldValue, m_refControlsShadow);
                }
            }
        }

        #endregion

        #region AddressBarFlat

        /// <summary>
        /// Raised when the AddressBarFlat property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AddressBarFlatChanged;

        /// <summary>
        /// Raises the AddressBarFlat property changed event
        /// </summary>
        /// <param name="refOldValue">AddressBarFlat property old value</param>
        /// <param name="refNewValue">AddressBarFlat property new value</param>
        protected void RaiseAddressBarFlatChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = AddressBarFlatChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field for AddressBarFlat property
        /// </summary>
        protected bool m_refAddressBarFlat = false;

        /// <summary>
        /// Gets or sets AddressBarFlat property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Flat", IsBrowsable = true, SubCategory = @"Address bar style", Category = @"Web Browser")]
        public bool AddressBarFlat
        {
            get { return m_refAddressBarFlat; }
            set
            {
                bool oldValue = m_refAddressBarFlat;
                if (m_refAddressBarFlat != value)
                {
                    m_refAddressBarFlat = value;

                    NotifyPropertyChanged("AddressBarFlat");
                    RaiseAddressBarFlatChanged(oldValue, m_refAddressBarFlat);
                }
            }
        }

        #endregion

        #region AddressBarRadius
        /// <summary>
        /// Raised when the AddressBarRadius property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> AddressBarRadiusChanged;

        /// <summary>
        /// Raises the AddressBarRadius property changed event
        /// </summary>
        /// <param name="refOldValue">AddressBarRadius property old value</param>
        /// <param name="refNewValue">AddressBarRadius property new value</param>
        protected void RaiseAddressBarRadiusChanged(double refOldValue, double refNewValue)
        {
            IFWPropertyChangedEventHandler<double> aEvent = AddressBarRadiusChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing member of the AddressBarRadius property
        /// </summary>
        protected double m_refAddressBarRadius = 10;

        /// <summary>
        /// Gets or sets the AddressBarRadius property
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Radius", IsBrowsable = true, SubCategory = @"Address bar style", Category = @"Web Browser")]
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        public double AddressBarRadius
        {
            get { return m_refAddressBarRadius; }
            set
            {
                double oldValue = m_refAddressBarRadius;
                // Same tolerant compare as the other radii. Values outside 0–50 set from code are
                // stored as given.
                if (!IFWMathHelper.Equal(m_refAddressBarRadius, value))
                {
                    m_refAddressBarRadius = value;

                    NotifyPropertyChanged("AddressBarRadius");
                    RaiseAddressBarRadiusChanged(oldValue, m_refAddressBarRadius);
                }
            }
        }

        #endregion

        #region AddressBarFillColor
        /// <summary>
        /// Raised when the AddressBarFillColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> AddressBarFillColorChanged;

        /// <summary>
        /// Raises AddressBarFillColor property changed event
        /// </summary>
        /// <param name="refOldValue">AddressBarFillColor old value</param>
        /// <param name="refNewValue">AddressBarFillColor new value</param>
        protected void RaiseAddressBarFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = AddressBarFillColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing member of the AddressBarFillColor property
        /// </summary>
        protected IFWColor m_refAddressBarFillColor = new IFWColor(@"#00000000");

        /// <summary>
        /// Gets or sets AddressBarFillColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Fill color", IsBrowsable = true, SubCategory = @"Address bar style", Category = @"Web Browser")]
        public IFWColor AddressBarFillColor
        {
            get { return m_refAddressBarFillColor; }
            set
            {
                IFWColor oldValue = m_refAddressBarFillColor;
                if (m_refAddressBarFillColor != value)
                {
                    m_refAddressBarFillColor = value;

                    NotifyPropertyChanged("AddressBarFillColor");
                    RaiseAddressBarFillColorChanged(oldValue, m_refAddressBarFillColor);
                }
            }
        }

        #endregion

        #region AddressBarOutlineColor

        /// <summary>
        /// Raised when the AddressBarOutlineColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> AddressBarOutlineColorChanged;

        /// <summary>
        /// Raises AddressBarOutlineColor property changed event
        /// </summary>
        /// <param name="refOldValue">AddressBarOutlineColor old value</param>
        /// <param name="refNewValue">AddressBarOutlineColor new value</param>
        protected void RaiseAddressBarOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = AddressBarOutlineColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing member of the AddressBarOutlineColor property
        /// </summary>
        protected IFWColor m_refAddressBarOutlineColor = new IFWColor(@"#CC000000");

        /// <summary>
        /// Gets or sets AddressBarOutlineColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Outline color", IsBrowsable = true, SubCategory = @"Address bar style", Category = @"Web Browser")]
        public IFWColor AddressBarOutlineColor
        {
            get { return m_refAddressBarOutlineColor; }
            set
            {
                IFWColor oldValue = m_refAddressBarOutlineColor;
                if (m_refAddressBarOutlineColor != value)
                {
                    m_refAddressBarOutlineColor = value;

                    NotifyPropertyChanged("AddressBarOutlineColor");
                    RaiseAddressBarOutlineColorChanged(oldValue, m_refAddressBarOutlineColor);
                }
            }
        }
        #endregion

        #region AddressBarFontColor
        /// <summary>
        /// Raised when the AddressBarFontColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> AddressBarFontColorChanged;

        /// <summary>
        /// Raises AddressBarFontColor property changed event
        /// </summary>
        /// <param name="refOldValue">AddressBarFontColor old value</param>
        /// <param name="refNewValue">AddressBarFontColor new value</param>
        protected void RaiseAddressBarFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = AddressBarFontColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing member of the AddressBarFontColor property
        /// </summary>
        protected IFWColor m_refAddressBarFontColor = new IFWColor(@"#FFFFFFFF");

        /// <summary>
        /// Gets or sets AddressBarFontColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Font color", IsBrowsable = true, SubCategory = @"Address bar style", Category = @"Web Browser")]
        public IFWColor AddressBarFontColor
        {
            get { return m_refAddressBarFontColor; }
            set
            {
                IFWColor oldValue = m_refAddressBarFontColor;
                if (m_refAddressBarFontColor != value)
                {
                    m_refAddressBarFontColor = value;

                    NotifyPropertyChanged("AddressBarFontColor");
                    RaiseAddressBarFontColorChanged(oldValue, m_refAddressBarFontColor);
                }
            }
        }

        #endregion

        #endregion

        #region RenderWidth

        /// <summary>
        /// Raised when the webpage width property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> RenderWidthChanged;

        /// <summary>
        /// Raises RenderWidth property change event
        /// </summary>
        /// <param name="refOldValue">RenderWidth old value</param>
        /// <param name="refNewValue">RenderWidth new value</param>
        protected void RaiseRenderWidthChanged(int refOldValue, int refNewValue)
        {
            IFWPropertyChangedEventHandler<int> aEvent = RenderWidthChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the RenderWidth property
        /// </summary>
        protected int m_refRenderWidth = 1280;

        /// <summary>
        /// Gets or sets RenderWidth property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Webpage width", IsBrowsable = true, Category = "Web Browser")]
        [IFWComposerRangeConstraint(Min = 100, Max = 3840)]
        public int RenderWidth
        {
            get { return m_refRenderWidth; }
            set
            {
                int oldValue = m_refRenderWidth;
                // The width is not clamped here. The 100–3840 range applies only when it is edited
                // in the composer.
                if (m_refRenderWidth != value)
                {
                    m_refRenderWidth = value;

                    NotifyPropertyChanged("RenderWidth");
                    RaiseRenderWidthChanged(oldValue, m_refRenderWidth);
                }
            }
        }

        #endregion

        #region RenderHeight

        /// <summary>
        /// Raised when the webpage height property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> RenderHeightChanged;

        /// <summary>
        /// Raises the RenderHeight property changed event
        /// </summary>
        /// <param name="refOldValue">RenderHeight old value</param>
        /// <param name="refNewValue">RenderHeight new value</param>
        protected void RaiseRenderHeightChanged(int refOldValue, int refNewValue)
        {
            IFWPropertyChangedEventHandler<int> aEvent = RenderHeightChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field for the RenderHeight property
        /// </summary>
        protected int m_refRenderHeight = 800;

        /// <summary>
        /// Gets or sets RenderHeight property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Webpage height", IsBrowsable = false, SubCategory = "Web navigation control", Category = @"Web Browser")]
        public int RenderHeight
        {
            get { return m_refRenderHeight; }
            set
            {
                int oldValue = m_refRenderHeight;
                // The height has no range constraint at all and takes any int, including zero or
                // negative values.
                if (m_refRenderHeight != value)
                {
                    m_refRenderHeight = value;

                    NotifyPropertyChanged("RenderHeight");
                    RaiseRenderHeightChanged(oldValue, m_refRenderHeight);
                }
            }
        }

        #endregion

        #region WebEngine

        /// <summary>
        /// Raised when the WebEngine property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> WebEngineChanged;

        /// <summary>
        /// Raises the WebEngine property changed event
        /// </summary>
        /// <param name="refOldValue">WebEngine old value</param>
        /// <param name="refNewValue">WebEngine new value</param>
        protected void RaiseWebEngineChangedChanged(string refOldValue, string refNewValue)
        {
            IFWPropertyChangedEventHandler<string> aEvent = WebEngineChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the WebEngine property
        /// </summary>
        protected string m_refWebEngine = "Awesomium";

        /// <summary>
        /// Gets or sets WebEngine property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Web Engine", IsBrowsable = false, Category = @"Web browser - Advanced")]
        public string WebEngine
        {
            get { return m_refWebEngine; }
            set
            {
                string oldValue = m_refWebEngine;
                // String equality here is ordinal and case-sensitive, so a difference only in case
                // counts as a new engine name.
                if (m_refWebEngine != value)
                {
                    m_refWebEngine = value;

                    NotifyPropertyChanged("WebEngine");
                    RaiseWebEngineChangedChanged(oldValue, m_refWebEngine);
                }
            }
        }

        #endregion

        #region BackgroundColor

        /// <summary>
        /// Raised when the BackgroundColor property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;

        /// <summary>
        /// Raises BackgroundColor property changed event
        /// </summary>
        /// <param name="refOldValue">BackgroundColor old value</param>
        /// <param name="refNewValue">BackgroundColor new value</param>
        protected void RaiseBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWColor> aEvent = BackgroundColorChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing member of background color
        /// </summary>
        protected IFWColor m_refBackgroundColorColor = new IFWColor(@"#00000000");

        /// <summary>
        /// Gets or sets BackgroundColor property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Background color", IsBrowsable = false, Category = @"Web browser - Advanced")]
        public IFWColor BackgroundColor
        {
            get { return m_refBackgroundColorColor; }
            set
            {
                IFWColor oldValue = m_refBackgroundColorColor;
                if (m_refBackgroundColorColor != value)
                {
                    m_refBackgroundColorColor = value;

                    NotifyPropertyChanged("BackgroundColor");
                    RaiseBackgroundColorChanged(oldValue, m_refBackgroundColorColor);
                }
            }
        }

        #endregion

        #region RenderMode

        /// <summary>
        /// Raised when the RenderMode property is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<RenderMode> RenderModeChanged;

        /// <summary>
        /// Raises RenderMode property change event
        /// </summary>
        /// <param name="refOldValue">RenderMode old value</param>
        /// <param name="refNewValue">RenderMode new value</param>
        protected void RaiseRenderModeChanged(RenderMode refOldValue, RenderMode refNewValue)
        {
            IFWPropertyChangedEventHandler<RenderMode> aEvent = RenderModeChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<RenderMode>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the RenderMode property
        /// </summary>
        protected RenderMode m_refRenderMode = RenderMode.AssetRatio;

        /// <summary>
        /// Gets or sets RenderMode property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Render mode", IsBrowsable = false, Category = @"Web browser - Advanced")]
        public RenderMode RenderMode
        {
            get { return m_refRenderMode; }
            set
            {
                RenderMode oldValue = m_refRenderMode;
                if (m_refRenderMode != value)
                {
                    m_refRenderMode = value;

                    NotifyPropertyChanged("RenderMode");
                    RaiseRenderModeChanged(oldValue, m_refRenderMode);
                }
            }
        }

        #endregion

        #region InteractionMode

        /// <summary>
        /// Raised when the InteractionMode property is changed
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Raised when the interaction mode is changed.")]
        [IFWComposer(Category = @"Web Browser", SubCategory = " ", Family = " ", DisplayedName = @"Interaction mode changes", Description = @"Raised when the interaction mode is changed.", IsBrowsable = true)]
        public event IFWInteractionModeChangedTreeEventHandler InteractionModeChanged
        {
            add
            {
                AddTreeEventHandler(IFWInteractionModeChangedTreeEventArgs.INTERACTION_MODE_CHANGED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWInteractionModeChangedTreeEventArgs.INTERACTION_MODE_CHANGED, value);
            }
        }

        /// <summary>
        /// Raises InteractionMode property change event
        /// </summary>
        /// <param name="refOldValue">InteractionMode old value</param>
        /// <param name="refNewValue">InteractionMode new value</param>
        protected void RaiseInteractionModeChanged(InteractionMode refOldValue, InteractionMode refNewValue)
        {
            // Unlike the other properties, this change is broadcast as a tree event carrying both
            // modes, not as a CLR property event.
            RaiseEvent(new IFWInteractionModeChangedTreeEventArgs(this, refOldValue, refNewValue));
        }

        /// <summary>
        /// Backing field of the InteractionMode property
        /// </summary>
        protected InteractionMode m_refInteractionMode = InteractionMode.InteractWithWebControl;

        /// <summary>
        /// Gets or sets InteractionMode property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Interaction mode", IsBrowsable = true, SubCategory = "Web navigation control", Category = @"Web Browser")]
        public InteractionMode InteractionMode
        {
            get { return m_refInteractionMode; }
            set
            {
                InteractionMode oldValue = m_refInteractionMode;
                if (m_refInteractionMode != value)
                {
                    m_refInteractionMode = value;

                    NotifyPropertyChanged("InteractionMode");
                    // PropertyChanged goes out first, then the tree event, so tree listeners can
                    // read the new InteractionMode from this view model.
                    RaiseInteractionModeChanged(oldValue, m_refInteractionMode);
                }
            }
        }

        #endregion

        #region SimulatePhysicalInputsLetters

        /// <summary>
        /// Simulate physical inputs or not
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> SimulatePhysicalInputsLettersChanged;

        /// <summary>
        /// Raises the SimulatePhysicalInputsLetters changed event
        /// </summary>
        /// <param name="refOldValue">SimulatePhysicalInputsLetters old value</param>
        /// <param name="refNewValue">SimulatePhysicalInputsLetters new value</param>
        protected void RaiseSimulatePhysicalInputsLettersChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = SimulatePhysicalInputsLettersChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// SimulatePhysicalInputsLetters value is going to change
        /// </summary>
        /// <param name="refOldValue">SimulatePhysicalInputsLetters old value</param>
        /// <param name="refNewValue">SimulatePhysicalInputsLetters new value</param>
        protected virtual void HandleSimulatePhysicalInputsLettersChanged(bool refOldValue, bool refNewValue)
        {
            //Handle SimulatePhysicalInputsLetters change..
        }

        /// <summary>
        /// Backing field of SimulatePhysicalInputsLetters
        /// </summary>
        protected bool m_refSimulatePhysicalInputsLetters = false;

        /// <summary>
        /// Gets or sets SimulatePhysicalInputsLetters value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Simulate physical inputs on letters", IsBrowsable = false, Category = @"Web Browser")]
        public bool SimulatePhysicalInputsLetters
        {
            get { return m_refSimulatePhysicalInputsLetters; }
            set
            {
                bool oldValue = m_refSimulatePhysicalInputsLetters;
                if (m_refSimulatePhysicalInputsLetters != value)
                {
                    m_refSimulatePhysicalInputsLetters = value;
                    // The Handle hook runs before the notifications. A subclass that changes other
                    // state there has it ready when listeners read it.
                    HandleSimulatePhysicalInputsLettersChanged(oldValue, m_refSimulatePhysicalInputsLetters);

                    NotifyPropertyChanged("SimulatePhysicalInputsLetters");
                    RaiseSimulatePhysicalInputsLettersChanged(oldValue, m_refSimulatePhysicalInputsLetters);
                }
            }
        }

        #endregion

        #region SimulatePhysicalInputsModifiers

        /// <summary>
        /// Simulate physical inputs or not
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> SimulatePhysicalInputsModifiersChanged;

        /// <summary>
        /// Raises the SimulatePhysicalInputsModifiers changed event
        /// </summary>
        /// <param name="refOldValue">SimulatePhysicalInputsModifiers old value</param>
        /// <param name="refNewValue">SimulatePhysicalInputsModifiers new value</param>
        protected void RaiseSimulatePhysicalInputsModifiersChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = SimulatePhysicalInputsModifiersChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// SimulatePhysicalInputsModifiers value is going to change
        /// </summary>
        /// <param name="refOldValue">SimulatePhysicalInputsModifiers old value</param>
        /// <param name="refNewValue">SimulatePhysicalInputsModifiers new value</param>
        protected virtual void HandleSimulatePhysicalInputsModifiersChanged(bool refOldValue, bool refNewValue)
        {
            //Handle SimulatePhysicalInputsModifiers change..
        }

        /// <summary>
        /// Backing field of SimulatePhysicalInputsModifiers
        /// </summary>
        protected bool m_refSimulatePhysicalInputsModifiers = false;

        /// <summary>
        /// Gets or sets SimulatePhysicalInputsModifiers value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = @"Simulate physical modifiers inputs", IsBrowsable = false, Category = @"Web Browser")]
        public bool SimulatePhysicalInputsModifiers
        {
            get { return m_refSimulatePhysicalInputsModifiers; }
            set
            {
                bool oldValue = m_refSimulatePhysicalInputsModifiers;
                if (m_refSimulatePhysicalInputsModifiers != value)
                {
                    m_refSimulatePhysicalInputsModifiers = value;
                    HandleSimulatePhysicalInputsModifiersChanged(oldValue, m_refSimulatePhysicalInputsModifiers);

                    NotifyPropertyChanged("SimulatePhysicalInputsModifiers");
                    RaiseSimulatePhysicalInputsModifiersChanged(oldValue, m_refSimulatePhysicalInputsModifiers);
                }
            }
        }

        #endregion

        #region KeyboardButtonIcon

        /// <summary>
        /// Raised when KeyboardButtonIcon property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> KeyboardButtonIconChanged;

        /// <summary>
        /// Raises the KeyboardButtonIcon changed event
        /// </summary>
        /// <param name="refOldValue">KeyboardButtonIcon old value</param>
        /// <param name="refNewValue">KeyboardButtonIcon new value</param>
        protected void RaiseKeyboardButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            IFWPropertyChangedEventHandler<Uri> aEvent = KeyboardButtonIconChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if KeyboardButtonIcon can change
        /// </summary>
        /// <param name="refOldValue">KeyboardButtonIcon old value</param>
        /// <param name="refRequestedValue">KeyboardButtonIcon new value</param>
        /// <returns></returns>
        protected virtual bool ValidateKeyboardButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri != compares the values, so two separate Uri instances for the same address count
            // as unchanged.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// KeyboardButtonIcon change
        /// </summary>
        /// <param name="refOldValue">KeyboardButtonIcon old value</param>
        /// <param name="refNewValue">KeyboardButtonIcon new value</param>
        protected virtual void HandleKeyboardButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            //override this to handle KeyboardButtonIcon changed
        }

        /// <summary>
        /// Backing member of KeyboardButtonIcon property
        /// </summary>
        protected Uri m_refKeyboardButtonIcon = null;

        /// <summary>
        /// Gets or sets KeyboardButtonIcon property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates keyboard button icon", DisplayedName = @"Keyboard", IsBrowsable = true, Category = @"Controls", Role = IFWComposerResourceRole.Image)]
        public Uri KeyboardButtonIcon
        {
            get { return m_refKeyboardButtonIcon; }
            set
            {
                Uri oldValue = m_refKeyboardButtonIcon;
                if (ValidateKeyboardButtonIconChange(oldValue, value))
                {
                    // null is allowed and is the default, meaning no custom keyboard icon has been
                    // set.
                    m_refKeyboardButtonIcon = value;

                    HandleKeyboardButtonIconChanged(oldValue, m_refKeyboardButtonIcon);

                    NotifyPropertyChanged("KeyboardButtonIcon");
                    RaiseKeyboardButtonIconChanged(oldValue, m_refKeyboardButtonIcon);
                }
            }
        }

        #endregion

        #region RefreshButtonIcon

        /// <summary>
        /// Raised when RefreshButtonIcon property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> RefreshButtonIconChanged;

        /// <summary>
        /// Raises the RefreshButtonIcon changed event
        /// </summary>
        /// <param name="refOldValue">RefreshButtonIcon old value</param>
        /// <param name="refNewValue">RefreshButtonIcon new value</param>
        protected void RaiseRefreshButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            IFWPropertyChangedEventHandler<Uri> aEvent = RefreshButtonIconChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if RefreshButtonIcon can change
        /// </summary>
        /// <param name="refOldValue">RefreshButtonIcon old value</param>
        /// <param name="refRequestedValue">RefreshButtonIcon new value</param>
        /// <returns></returns>
        protected virtual bool ValidateRefreshButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// RefreshButtonIcon has change
        /// </summary>
        /// <param name="refOldValue">RefreshButtonIcon old value</param>
        /// <param name="refNewValue">RefreshButtonIcon new value</param>
        protected virtual void HandleRefreshButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            //override this to handle RefreshButtonIcon changed
        }

        /// <summary>
        /// Backing member of RefreshButtonIcon value
        /// </summary>
        protected Uri m_refRefreshButtonIcon = null;

        /// <summary>
        /// Gets or sets RefreshButtonIcon value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates refresh button icon", DisplayedName = @"Refresh", IsBrowsable = true, Category = @"Controls", Role = IFWComposerResourceRole.Image)]
        public Uri RefreshButtonIcon
        {
            get { return m_refRefreshButtonIcon; }
            set
            {
                Uri oldValue = m_refRefreshButtonIcon;

                if (ValidateRefreshButtonIconChange(oldValue, value))
                {
                    m_refRefreshButtonIcon = value;

                    HandleRefreshButtonIconChanged(oldValue, m_refRefreshButtonIcon);

                    NotifyPropertyChanged("RefreshButtonIcon");
                    RaiseRefreshButtonIconChanged(oldValue, m_refRefreshButtonIcon);
                }
            }
        }

        #endregion

        #region StopLoadingButtonIcon

        /// <summary>
        /// Raised when StopLoadingButtonIcon property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> StopLoadingButtonIconChanged;

        /// <summary>
        /// Raises the StopLoadingButtonIcon changed event
        /// </summary>
        /// <param name="refOldValue">StopLoadingButtonIcon old value</param>
        /// <param name="refNewValue">StopLoadingButtonIcon new value</param>
        protected void RaiseStopLoadingButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            IFWPropertyChangedEventHandler<Uri> aEvent = StopLoadingButtonIconChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if StopLoadingButtonIcon can change
        /// </summary>
        /// <param name="refOldValue">StopLoadingButtonIcon old value</param>
        /// <param name="refRequestedValue">StopLoadingButtonIcon new value</param>
        /// <returns></returns>
        protected virtual bool ValidateStopLoadingButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// StopLoadingButtonIcon has change
        /// </summary>
        /// <param name="refOldValue">StopLoadingButtonIcon old value</param>
        /// <param name="refNewValue">StopLoadingButtonIcon new value</param>
        protected virtual void HandleStopLoadingButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            //override this to handle StopLoadingButtonIcon changed
        }

        /// <summary>
        /// Backing member of StopLoadingButtonIcon value
        /// </summary>
        protected Uri m_refStopLoadingButtonIcon = null;

        /// <summary>
        /// Gets or sets StopLoadingButtonIcon value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates stop loading button icon", DisplayedName = @"Stop loading", IsBrowsable = true, Category = @"Controls", Role = IFWComposerResourceRole.Image)]
        public Uri StopLoadingButtonIcon
        {
            get { return m_refStopLoadingButtonIcon; }
            set
            {
                Uri oldValue = m_refStopLoadingButtonIcon;

                if (ValidateStopLoadingButtonIconChange(oldValue, value))
                {
                    m_refStopLoadingButtonIcon = value;

                    HandleStopLoadingButtonIconChanged(oldValue, m_refStopLoadingButtonIcon);

                    NotifyPropertyChanged("StopLoadingButtonIcon");
                    RaiseStopLoadingButtonIconChanged(oldValue, m_refStopLoadingButtonIcon);
                }
            }
        }

        #endregion

        #region NavigationIcon

        /// <summary>
        /// Raised when NavigationIcon property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> NavigationIconChanged;

        /// <summary>
        /// Raises the NavigationIcon changed event
        /// </summary>
        /// <param name="refOldValue">NavigationIcon old value</param>
        /// <param name="refNewValue">NavigationIcon new value</param>
        protected void RaiseNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
            IFWPropertyChangedEventHandler<Uri> aEvent = NavigationIconChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if NavigationIcon can change
        /// </summary>
        /// <param name="refOldValue">NavigationIcon old value</param>
        /// <param name="refRequestedValue">NavigationIcon new value</param>
        /// <returns></returns>
        protected virtual bool ValidateNavigationIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// NavigationIcon change
        /// </summary>
        /// <param name="refOldValue">NavigationIcon old value</param>
        /// <param name="refNewValue">NavigationIcon new value</param>
        protected virtual void HandleNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
            //override this to handle NavigationIcon changed
        }

        /// <summary>
        /// Backing member of NavigationIcon property
        /// </summary>
        protected Uri m_refNavigationIcon = null;

        /// <summary>
        /// Gets or sets NavigationIcon property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates navigation icon", DisplayedName = @"Navigation", IsBrowsable = true, Category = @"Controls", Role = IFWComposerResourceRole.Image)]
        public Uri NavigationIcon
        {
            get { return m_refNavigationIcon; }
            set
            {
                Uri oldValue = m_refNavigationIcon;
                if (ValidateNavigationIconChange(oldValue, value))
                {
                    m_refNavigationIcon = value;

                    HandleNavigationIconChanged(oldValue, m_refNavigationIcon);

                    NotifyPropertyChanged("NavigationIcon");
                    RaiseNavigationIconChanged(oldValue, m_refNavigationIcon);
                }
            }
        }

        #endregion

        #region Keyboard

        /// <summary>
        /// Raised when Keyboard property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWKeyboardType> KeyboardChanged;

        /// <summary>
        /// Raises the Keyboard changed event
        /// </summary>
        /// <param name="refOldValue">Keyboard old value</param>
        /// <param name="refNewValue">Keyboard new value</param>
        protected void RaiseKeyboardChanged(IFWKeyboardType refOldValue, IFWKeyboardType refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWKeyboardType> aEvent = KeyboardChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWKeyboardType>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if Keyboard can change
        /// </summary>
        /// <param name="refOldValue">Keyboard old value</param>
        /// <param name="refRequestedValue">Keyboard new value</param>
        /// <returns></returns>
        protected virtual bool ValidateKeyboardChange(IFWKeyboardType refOldValue, IFWKeyboardType refRequestedValue)
        {
            // The keyboard type is stored only. Changing it while editing does not restart the
            // input request.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Keyboard change
        /// </summary>
        /// <param name="refOldValue">Keyboard old value</param>
        /// <param name="refNewValue">Keyboard new value</param>
        protected virtual void HandleKeyboardChanged(IFWKeyboardType refOldValue, IFWKeyboardType refNewValue)
        {
            //override this to handle Keyboard changed
        }

        /// <summary>
        /// Backing member of Keyboard property
        /// </summary>
        protected IFWKeyboardType m_refKeyboard = IFWKeyboardType.ALPHANUMERIC;

        /// <summary>
        /// Gets or sets Keyboard property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Type of keyboard", DisplayedName = @"Keyboard", IsBrowsable = true, Category = @"Web Browser")]
        public IFWKeyboardType Keyboard
        {
            get { return m_refKeyboard; }
            set
            {
                IFWKeyboardType oldValue = m_refKeyboard;
                if (ValidateKeyboardChange(oldValue, value))
                {
                    m_refKeyboard = value;

                    HandleKeyboardChanged(oldValue, m_refKeyboard);

                    NotifyPropertyChanged("Keyboard");
                    RaiseKeyboardChanged(oldValue, m_refKeyboard);
                }
            }
        }

        #endregion

        #region IsInEdition

        /// <summary>
        /// Raised when IsInEdition property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsInEditionChanged;

        /// <summary>
        /// Raises the IsInEdition changed event
        /// </summary>
        /// <param name="refOldValue">IsInEdition old value</param>
        /// <param name="refNewValue">IsInEdition new value</param>
        protected void RaiseIsInEditionChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = IsInEditionChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if IsInEdition can change
        /// </summary>
        /// <param name="refOldValue">IsInEdition old value</param>
        /// <param name="refRequestedValue">IsInEdition new value</param>
        /// <returns></returns>
        protected virtual bool ValidateIsInEditionChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// IsInEdition change
        /// </summary>
        /// <param name="refOldValue">IsInEdition old value</param>
        /// <param name="refNewValue">IsInEdition new value</param>
        protected virtual void HandleIsInEditionChanged(bool refOldValue, bool refNewValue)
        {
            //override this to handle IsInEdition changed
        }

        /// <summary>
        /// Backing member of IsInEdition property
        /// </summary>
        protected bool m_refIsInEdition;

        /// <summary>
        /// Gets or sets IsInEdition property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates ...", DisplayedName = " ", IsBrowsable = false, Category = " ")]
        public bool IsInEdition
        {
            get { return m_refIsInEdition; }
            set
            {
                bool oldValue = m_refIsInEdition;
                // StartEdition and StopEdition check IsInEdition before they set it, so the
                // Validate guard never sees a redundant assignment from them.
                if (ValidateIsInEditionChange(oldValue, value))
                {
                    m_refIsInEdition = value;

                    // Overrides see the flag already switched but run before InputRequested or
                    // InputReleased is raised.
                    HandleIsInEditionChanged(oldValue, m_refIsInEdition);

                    NotifyPropertyChanged("IsInEdition");
                    RaiseIsInEditionChanged(oldValue, m_refIsInEdition);
                }
            }
        }

        #endregion

        #region FlowDirection

        /// <summary>
        /// Raised when FlowDirection property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWFlowDirection> FlowDirectionChanged;

        /// <summary>
        /// Raises the FlowDirection changed event
        /// </summary>
        /// <param name="refOldValue">FlowDirection old value</param>
        /// <param name="refNewValue">FlowDirection new value</param>
        protected void RaiseFlowDirectionChanged(IFWFlowDirection refOldValue, IFWFlowDirection refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWFlowDirection> aEvent = FlowDirectionChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWFlowDirection>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if FlowDirection can change
        /// </summary>
        /// <param name="refOldValue">FlowDirection old value</param>
        /// <param name="refRequestedValue">FlowDirection new value</param>
        /// <returns></returns>
        protected virtual bool ValidateFlowDirectionChange(IFWFlowDirection refOldValue, IFWFlowDirection refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// FlowDirection change
        /// </summary>
        /// <param name="refOldValue">FlowDirection old value</param>
        /// <param name="refNewValue">FlowDirection new value</param>
        protected virtual void HandleFlowDirectionChanged(IFWFlowDirection refOldValue, IFWFlowDirection refNewValue)
        {
            //override this to handle FlowDirection changed
        }

        /// <summary>
        /// Backing member of FlowDirection property
        /// </summary>
        protected IFWFlowDirection m_refFlowDirection;

        /// <summary>
        /// Gets or sets FlowDirection property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates the flow direction for input text", DisplayedName = " ", IsBrowsable = false, Category = " ")]
        public IFWFlowDirection FlowDirection
        {
            get { return m_refFlowDirection; }
            set
            {
                IFWFlowDirection oldValue = m_refFlowDirection;
                if (ValidateFlowDirectionChange(oldValue, value))
                {
                    m_refFlowDirection = value;

                    HandleFlowDirectionChanged(oldValue, m_refFlowDirection);

                    NotifyPropertyChanged("FlowDirection");
                    RaiseFlowDirectionChanged(oldValue, m_refFlowDirection);
                }
            }
        }

        #endregion
        #region InputHostIsEnabled
        /// <summary>
        /// Raised when InputHostIsEnabled property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> InputHostIsEnabledChanged;

        /// <summary>
        /// Raises the InputHostIsEnabled changed event
        /// </summary>
        /// <param name="refOldValue">InputHostIsEnabled old value</param>
        /// <param name="refNewValue">InputHostIsEnabled new value</param>
        protected void RaiseInputHostIsEnabledChanged(bool refOldValue, bool refNewValue)
        {
            IFWPropertyChangedEventHandler<bool> aEvent = this.InputHostIsEnabledChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if InputHostIsEnabled can change
        /// </summary>
        /// <param name="refOldValue">InputHostIsEnabled old value</param>
        /// <param name="refRequestedValue">InputHostIsEnabled new value</param>
        /// <returns></returns>
        protected virtual bool ValidateInputHostIsEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// InputHostIsEnabled changed
        /// </summary>
        /// <param name="refOldValue">InputHostIsEnabled old value</param>
        /// <param name="refNewValue">InputHostIsEnabled new value</param>
        protected virtual void HandleInputHostIsEnabledChanged(bool refOldValue, bool refNewValue)
        {
            //override this to handle InputHostIsEnabled changed
        }

        /// <summary>
        /// Backing member of InputHostIsEnabled property
        /// </summary>
        protected bool m_refInputHostIsEnabled = true;

        /// <summary>
        /// Gets or sets InputHostIsEnabled property value
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = @"Indicates if keyboard is inside web browser asset or not", DisplayedName = @"Display keyboard inside browser", IsBrowsable = true, Category = @"Web Browser")]
        public bool InputHostIsEnabled
        {
            get { return m_refInputHostIsEnabled; }
            set
            {
                bool oldValue = m_refInputHostIsEnabled;

                // When this is false, HandleInputRequest declines every request and the keyboard
                // is not hosted inside the browser.
                if (ValidateInputHostIsEnabledChange(oldValue, value))
                {
                    m_refInputHostIsEnabled = value;

                    HandleInputHostIsEnabledChanged(oldValue, m_refInputHostIsEnabled);

                    NotifyPropertyChanged("InputHostIsEnabled");
                    RaiseInputHostIsEnabledChanged(oldValue, m_refInputHostIsEnabled);
                }
            }
        }

        #endregion

        #region RequestContext

        /// <summary>
        /// Raised when RequestContext property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWInputRequestContext> RequestContextChanged;

        /// <summary>
        /// Raises the RequestContext changed event
        /// </summary>
        /// <param name="refOldValue">RequestContext old value</param>
        /// <param name="refNewValue">RequestContext new value</param>
        protected void RaiseRequestContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWInputRequestContext> aEvent = RequestContextChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWInputRequestContext>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if RequestContext can change
        /// </summary>
        /// <param name="refOldValue">RequestContext old value</param>
        /// <param name="refRequestedValue">RequestContext new value</param>
        /// <returns></returns>
        protected virtual bool ValidateRequestContextChange(IFWInputRequestContext refOldValue, IFWInputRequestContext refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// RequestContext change: creates the input visual for the new context
        /// </summary>
        /// <param name="refOldValue">RequestContext old value</param>
        /// <param name="refNewValue">RequestContext new value</param>
        protected virtual void HandleRequestContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            // The old source is unhooked before the new one is hooked. Otherwise a later release
            // from the old requestor would still reach OnRequestorSourceInputReleased.
            if (refOldValue != null)
            {
                refOldValue.RequestSource.InputReleased -= OnRequestorSourceInputReleased;
                // Dropping the visual releases its reference through
                // HandleCurrentInputVisualChanged.
                CurrentInputVisual = null;
            }

            if (refNewValue != null)
            {
                // A fresh visual is built for every context, and visuals are never reused across
                // requests.
                IFWInputVisualVM inputVisual = new IFWInputVisualVM(ServicesLocator);
                // The context is set before the visual is published, so CurrentInputVisual
                // listeners never see a visual without a context.
                inputVisual.Context = refNewValue;
                refNewValue.RequestSource.InputReleased += OnRequestorSourceInputReleased;
                // Assigning last means a visual is exposed only once its requestor is subscribed
                // for release.
                CurrentInputVisual = inputVisual;
            }
        }

        /// <summary>
        /// Backing member of RequestContext property
        /// </summary>
        protected IFWInputRequestContext m_refRequestContext;

        /// <summary>
        /// Gets or sets RequestContext property value
        /// </summary>
        public IFWInputRequestContext RequestContext
        {
            get { return m_refRequestContext; }
            set
            {
                IFWInputRequestContext oldValue = m_refRequestContext;
                if (ValidateRequestContextChange(oldValue, value))
                {
                    m_refRequestContext = value;

                    // The Handle hook subscribes and creates the visual before PropertyChanged
                    // fires, so bindings see a matching visual.
                    HandleRequestContextChanged(oldValue, m_refRequestContext);

                    NotifyPropertyChanged("RequestContext");
                    RaiseRequestContextChanged(oldValue, m_refRequestContext);
                }
            }
        }

        #endregion

        #region CurrentInputVisual

        /// <summary>
        /// Raised when CurrentInputVisual property changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWInputVisualVM> CurrentInputVisualChanged;

        /// <summary>
        /// Raises the CurrentInputVisual changed event
        /// </summary>
        /// <param name="refOldValue">CurrentInputVisual old value</param>
        /// <param name="refNewValue">CurrentInputVisual new value</param>
        protected void RaiseCurrentInputVisualChanged(IFWInputVisualVM refOldValue, IFWInputVisualVM refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWInputVisualVM> aEvent = CurrentInputVisualChanged;
            if (aEvent != null)
                aEvent(this, new IFWPropertyChangedEventArgs<IFWInputVisualVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Indicates if CurrentInputVisual can change
        /// </summary>
        /// <param name="refOldValue">CurrentInputVisual old value</param>
        /// <param name="refRequestedValue">CurrentInputVisual new value</param>
        /// <returns></returns>
        protected virtual bool ValidateCurrentInputVisualChange(IFWInputVisualVM refOldValue, IFWInputVisualVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// CurrentInputVisual change: manages the references on the visuals
        /// </summary>
        /// <param name="refOldValue">CurrentInputVisual old value</param>
        /// <param name="refNewValue">CurrentInputVisual new value</param>
        protected virtual void HandleCurrentInputVisualChanged(IFWInputVisualVM refOldValue, IFWInputVisualVM refNewValue)
        {
            // Reference counting stays balanced: each visual held by this view model gets exactly
            // one AddReference and one RemoveReference, both with a null key.
            if (refOldValue != null)
                refOldValue.RemoveReference(null);

            // The new visual is referenced only after the old one was released, so reassigning the
            // same visual is already stopped by the Validate check.
            if (refNewValue != null)
                refNewValue.AddReference(null);
        }

        /// <summary>
        /// Backing member of CurrentInputVisual property
        /// </summary>
        protected IFWInputVisualVM m_refCurrentInputVisual;

        /// <summary>
        /// Gets or sets CurrentInputVisual property value
        /// </summary>
        public IFWInputVisualVM CurrentInputVisual
        {
            get { return m_refCurrentInputVisual; }
            set
            {
                IFWInputVisualVM oldValue = m_refCurrentInputVisual;
                if (ValidateCurrentInputVisualChange(oldValue, value))
                {
                    m_refCurrentInputVisual = value;

                    // Reference bookkeeping happens before the notifications, so a listener never
                    // sees a visual that is not yet referenced.
                    HandleCurrentInputVisualChanged(oldValue, m_refCurrentInputVisual);

                    NotifyPropertyChanged("CurrentInputVisual");
                    RaiseCurrentInputVisualChanged(oldValue, m_refCurrentInputVisual);
                }
            }
        }

        #endregion

        #endregion
        #region Input

        /// <summary>
        /// Event raised when an input is requested
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = @"Event raised when an input is requested")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        public event IFWTreeEventHandler InputRequested
        {
            add
            {
                AddTreeEventHandler(IFWInputRequestedEventArgs.InputRequestedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWInputRequestedEventArgs.InputRequestedEvent, value);
            }
        }

        /// <summary>
        /// Raises the InputRequested event
        /// </summary>
        /// <param name="refRequestContext">The request context</param>
        protected void RaiseInputRequested(IFWInputRequestContext refRequestContext)
        {
            RaiseEvent(new IFWInputRequestedEventArgs(this, refRequestContext));
        }

        /// <summary>
        /// Starts the edition by requesting an input
        /// </summary>
        public void StartEdition()
        {
            // The guard makes StartEdition idempotent: a second call while editing sends no second
            // input request.
            if (!IsInEdition)
            {
                // The flag is set before the event is raised. A handler that reacts by calling
                // StartEdition again therefore returns at once.
                IsInEdition = true;
                // The request always asks for an "en" keyboard and uses the default
                // IFWInputDataType, whatever Keyboard or FlowDirection are set to.
                IFWInputRequestContext context = new IFWInputRequestContext(this, default(IFWInputDataType)) { DesiredLanguage = "en" };
                RaiseInputRequested(context);
            }
        }

        /// <summary>
        /// Event raised when an input is released
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = @"Event raised when an input is Released")]
        public event IFWTreeEventHandler InputReleased
        {
            add
            {
                AddTreeEventHandler(IFWInputReleasedEventArgs.InputReleasedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWInputReleasedEventArgs.InputReleasedEvent, value);
            }
        }

        /// <summary>
        /// Raises the InputReleased event
        /// </summary>
        protected void RaiseInputReleased()
        {
            RaiseEvent(new IFWInputReleasedEventArgs(this, this));
        }

        /// <summary>
        /// Stops the edition and releases the input
        /// </summary>
        public void StopEdition()
        {
            if (IsInEdition)
            {
                // The flag is cleared before InputReleased is raised, so a reentrant StopEdition
                // does not raise the release twice.
                IsInEdition = false;
                RaiseInputReleased();
            }
        }

        /// <summary>
        /// Handles an input command coming from the keyboard
        /// </summary>
        /// <param name="refCommand">The input command</param>
        /// <returns>true if the command has been handled</returns>
        public bool HandleInputCommand(IIFWInputCommand refCommand)
        {
            if (refCommand is IFWInputInsertStringCommand)
            {
                // The inserted text is forwarded through InjectString. The command is reported as
                // handled even if no view is subscribed.
                string value = ((IFWInputInsertStringCommand)refCommand).Value;
                InjectString(value);
                return true;
            }

            if (refCommand is IFWKeyboardInputCommand)
            {
                string key = ((IFWKeyboardInputCommand)refCommand).Key;
                // Keyboard commands are forwarded through InjectKey and reported as handled.
                InjectKey(key);
                return true;
            }

            // Any other command type is left for other handlers.
            return false;
        }

        /// <summary>
        /// Clears the request context when its requestor releases the input
        /// </summary>
        /// <param name="refSource">The source</param>
        /// <param name="refArgs">The event args</param>
        protected void OnRequestorSourceInputReleased(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // The direct cast assumes this handler is only attached to InputReleased sources.
            // Other args types would throw here.
            IFWInputReleasedEventArgs args = (IFWInputReleasedEventArgs)refArgs;
            // The context is cleared only when the release comes from the requestor of the current
            // context. A late release from an earlier requestor is ignored.
            if (RequestContext != null && args.Requestor == RequestContext.RequestSource)
            {
                // Clearing goes through the property, so the source is unhooked and the input
                // visual is dropped too.
                RequestContext = null;
            }
        }

        /// <summary>
        /// Handles an input request when the keyboard is hosted in the browser
        /// </summary>
        /// <param name="refContext">The request context</param>
        /// <returns>true if the request has been handled</returns>
        public bool HandleInputRequest(IFWInputRequestContext refContext)
        {
            // The request is accepted only when the keyboard is hosted in the browser and a
            // services locator exists, because the visual is built with it.
            if (InputHostIsEnabled && ServicesLocator != null)
            {
                // A new request replaces the current context. The previous requestor is unhooked
                // in HandleRequestContextChanged.
                RequestContext = refContext;
                return true;
            }

            // When declined, the current RequestContext is left unchanged.
            return false;
        }

        #endregion
    }
}
