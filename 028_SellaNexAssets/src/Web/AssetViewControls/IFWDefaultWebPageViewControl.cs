/*
 * Shows a web page inside a templated control and keeps it in step with a view model and that
 * model's domain web page. OnTypedInterfaceChanged subscribes to the view model's command and
 * property-change events, and AttachWebPage hooks the domain page's navigation events, so requests
 * from either side become calls on the browser template part. GetTemplateParts fetches the parts,
 * BindToTemplateParts wires their events, and InitializeTemplatePartsFromAssetViewVM pushes the
 * model's state onto them through UpdateAll. Keyboard and edition state flow through StartEdition
 * and StopEdition on the view model. UpdateToContainerRelation derives visual states, hit testing
 * and enabled flags from the container relation, and it remembers whether edition was active so it
 * can restore it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media.Imaging;

using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Web.Contracts;
using SellaNex.Assets.Web.AssetViews;
using SellaNex.Assets.Web.AssetViews.Events;
using SellaNex.Controls.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Styles.Strato.Controls;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Controls.Features;
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Assets.Inputs;
using SellaNex.WebBrowser;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.Commands;
using SellaNex.Focus;

namespace SellaNex.Assets.Web.AssetViewControls
{
    /// <summary>
    /// The Web page view.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultWebPageViewVM))]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_ForwardButton", Type = typeof(IFWStratoImageButton))]
    [TemplatePart(Name = "PART_KeyboardButton", Type = typeof(IFWStratoToggleImageButton))]
    [TemplatePart(Name = "PART_TextCurrentURL", Type = typeof(IFWTextBox))]
    [TemplatePart(Name = "PART_MainGrid", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_ManipulationFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_Keyboard", Type = typeof(IFWKeyboard))]
    [TemplatePart(Name = "PART_AddressBar", Type = typeof(IFWStratoFrame))]
    [TemplatePart(Name = "PART_BackwardButton", Type = typeof(IFWStratoImageButton))]
    [TemplatePart(Name = "PART_RefreshButton", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_StopButton", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_WebBrowser", Type = typeof(IFWWebControl))]
    [TemplatePart(Name = "PART_ScrollIndicator", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ControlsContainer", Type = typeof(IFWStratoFrame))]
    [TemplatePart(Name = "PART_InputHost", Type = typeof(IFWInputVisualControl))]
    [TemplatePart(Name = "PART_KeyboardOverlay", Type = typeof(Border))]
    public class IFWDefaultWebPageViewControl : IFWAbstractAssetViewControl<IFWDefaultWebPageViewVM, IIFWWebPageContract>
    {
        #region static elements

        /// <summary>
        /// Registers this type as its own default style key, so WPF looks up the template keyed by
        /// this class and not the base type's style; GetTemplateParts depends on that template
        /// supplying the PART_ elements.
        /// </summary>
        static IFWDefaultWebPageViewControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultWebPageViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultWebPageViewControl)));
        }
        #endregion

        #region private members
        /// <summary>
        /// Milliseconds that the design-time temporary keyboard stays up before
        /// OnTemporaryKeyboardTimerTick ends edition; 3000 keeps it up for three seconds.
        /// </summary>
        protected const double c_KEYBOARD_FLASH_DURATION = 3000;
        /// <summary>
        /// Maps each engine name to its plug-in metadata and is shared by all instances.
        /// UpdateWebEngine builds it on its first call that has a browser part and never rebuilds
        /// it, so plug-ins registered later are not seen.
        /// </summary>
        static ILookup<string, IWebEngineMetadata> m_engineToMetadatas = null;
        /// <summary>
        /// True once the URL box has accepted an input-up; while it is false, the next accepted
        /// input-up selects the whole URL. Input on the browser clears it, and so does a Return
        /// that navigates.
        /// </summary>
        bool m_isUrlTextFocused;
        /// <summary>
        /// True only while UpdateToContainerRelation runs; OnCurrentInpuVisualChanged reads it so
        /// keyboard visual states switch without transitions during that window.
        /// </summary>
        bool m_bIsFocusStateChanging;
        /// <summary>
        /// Records that edition was active, so that returning to Content or
        /// ContainerCapturingFocusOrTapsInside restarts it. ShowKeyboard sets it, and so does
        /// UpdateToContainerRelation when it stops edition; HideKeyboard clears it, and so does a
        /// restore.
        /// </summary>
        bool m_bKeyboardWasOpened = false;
        /// <summary>
        /// Timer for the design-time temporary keyboard; TryShowTemporaryKeyboard creates it and
        /// StopTemporaryKeyboardTimer stops and drops it.
        /// </summary>
        protected System.Windows.Threading.DispatcherTimer m_temporaryKeyboardTimer;
        /// <summary>
        /// True while a temporary keyboard session is running; StopTemporaryKeyboardTimer checks it
        /// so the timer is torn down once.
        /// </summary>
        protected bool m_isTemporaryKeyboard = false;
        #endregion

        #region protected members

        /// <summary>
        /// Browser part. GetPART throws when it is missing, and ClearTemplateParts disposes it and
        /// sets it to null, so most handlers check it for null before use.
        /// </summary>
        protected IFWWebControl m_refPARTWebBrowser;
        protected IFWKeyboard m_refPARTKeyboard;
        protected IFWStratoFrame m_refPARTControlsContainer;
        protected IFWStratoFrame m_refPARTAddressBar;
        protected IFWStratoImageButton m_refPARTBackwardButton;
        protected IFWStratoImageButton m_refPARTForwardButton;
        protected IFWButton m_refPARTRefreshButton;
        protected IFWButton m_refPARTStopButton;
        protected IFWStratoToggleImageButton m_refPARTKeyboardButton;
        protected IFWTextBox m_refPARTTextCurrentURL;
        protected FrameworkElement m_refPARTScrollIndicator;
        protected IIFWFeedbackProvider m_refPARTManipulationFeedback;
        protected Panel m_refPARTControlsBar;
        protected Panel m_refPARTMainGrid;
        protected IFWInputVisualControl m_refPARTInputHost;
        protected Border m_refPARTKeyboardOverlay;
        #endregion

        /// <summary>
        /// Routes the browser commands raised inside this control to local handlers. Several
        /// Executed handlers take plain EventArgs because they are also subscribed to the view
        /// model's command events in OnTypedInterfaceChanged. The keyboard injection methods query
        /// GetFocusedElementInContext(this), which relies on this control being marked as a new
        /// focus context.
        /// </summary>
        public IFWDefaultWebPageViewControl()
        {
            // Bind the command
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.Backward, OnBackwardExecuted, CanBackwardExecute));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.Forward, OnForwardExecuted, CanForwardExecute));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.GoHome, OnGoHomeExecuted, CanGoHomeExecute));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.Refresh, OnRefreshExecuted, CanRefreshExecute));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.StopLoading, OnStopLoadingExecuted, CanStopLoadingExecute));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.CloseKeyboard, OnCloseKeyboardExecuted, CanExecuteCloseKeyboard));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.ClearCache, OnClearCacheExecuted, CanExecuteClearCache));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.MuteAll, OnMuteAllExecuted, CanExecuteMuteAll));
            this.CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.UnMuteAll, OnUnmuteAllExecuted, CanExecuteUnmuteAll));
            IFWFocusContext.SetIsNewContext(this, true);
        }

        #region command handlers
        /// <summary>
        /// Does not call the browser part; GoBack runs in OnWebPageBackward when the domain page
        /// raises its Backward event. The view model is told afterwards that the user browsed back.
        /// </summary>
        private void OnBackwardExecuted(object source, EventArgs e)
        {
            TypedInterface.DomainComponent.BackwardAction();
            TypedInterface.RaiseBrowsedBack();
        }

        private void CanBackwardExecute(object source, CanExecuteRoutedEventArgs e)
        {
            // True only when a browser part exists and its history has a previous entry.
            // OnWebBrowserCurrentUrlChanged calls InvalidateRequerySuggested, so this check runs
            // again after each URL change.
            e.CanExecute = m_refPARTWebBrowser != null && m_refPARTWebBrowser.CanGoBack();
        }

        /// <summary>
        /// Same path as going back: the domain page is asked to move forward, and OnWebPageForward
        /// makes the browser call.
        /// </summary>
        private void OnForwardExecuted(object source, EventArgs e)
        {
            TypedInterface.DomainComponent.ForwardAction();
            TypedInterface.RaiseBrowsedForward();
        }

        private void CanForwardExecute(object source, CanExecuteRoutedEventArgs e)
        {
            // True only when a browser part exists and there is a forward history entry.
            e.CanExecute = m_refPARTWebBrowser != null && m_refPARTWebBrowser.CanGoForward();
        }

        private void OnGoHomeExecuted(object source, EventArgs e)
        {
            // The browser goes to its Home URI in OnWebPageGoHome; UpdateSource sets Home from the
            // page source.
            TypedInterface.DomainComponent.GoHomeAction();
        }

        private void CanGoHomeExecute(object source, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, even before a template or a browser part exists.
            e.CanExecute = true;
        }

        private void OnRefreshExecuted(object source, EventArgs e)
        {
            // The reload reaches the browser through OnWebPageRefresh; the view model is then told
            // the page was reloaded.
            TypedInterface.DomainComponent.RefreshAction();
            TypedInterface.RaiseReloaded();
        }

        private void CanRefreshExecute(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Unlike the back, forward, home and refresh handlers, this one tolerates a null view
        /// model and a null domain page. Without a page it still raises the loading-stopped
        /// notification.
        /// </summary>
        private void OnStopLoadingExecuted(object source, EventArgs e)
        {
            var typedInterface = TypedInterface;
            if (typedInterface != null)
            {
                if (typedInterface.DomainComponent != null)
                    typedInterface.DomainComponent.StopLoadingAction();
                typedInterface.RaiseLoadingStopped();
            }
        }

        private void CanStopLoadingExecute(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Closing the keyboard ends edition through HideKeyboard, which also clears the remembered
        /// keyboard state.
        /// </summary>
        private void OnCloseKeyboardExecuted(object source, ExecutedRoutedEventArgs e)
        {
            HideKeyboard();
        }

        private void CanExecuteCloseKeyboard(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Calls the browser part directly instead of going through the domain page, and does
        /// nothing until a template is applied.
        /// </summary>
        private void OnClearCacheExecuted(object source, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
                m_refPARTWebBrowser.ClearCache();
        }

        private void CanExecuteClearCache(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// MuteAll(true) mutes and OnUnmuteAllExecuted passes false to unmute; both return silently
        /// without a browser part.
        /// </summary>
        private void OnMuteAllExecuted(object source, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
                m_refPARTWebBrowser.MuteAll(true);
        }

        private void CanExecuteMuteAll(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnUnmuteAllExecuted(object source, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
                m_refPARTWebBrowser.MuteAll(false);
        }

        private void CanExecuteUnmuteAll(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Moves every subscription from the old view model to the new one. The -= list and the +=
        /// list must stay symmetric, or a replaced model would keep calling into this control. The
        /// base class runs first. The old model's web page is detached, and its temporary keyboard
        /// and edition are ended before the new model is hooked up.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWDefaultWebPageViewVM oldInterface, IFWDefaultWebPageViewVM newInterface)
        {
            base.OnTypedInterfaceChanged(oldInterface, newInterface);
            if (oldInterface != null)
            {
                // The old page's navigation handlers come off here; OnDomainComponentChanged
                // handles a page that is replaced while the view model stays.
                if (oldInterface.DomainComponent != null)
                    DetachWebPage(oldInterface.DomainComponent);
                oldInterface.BackwardCommand -= OnBackwardExecuted;
                oldInterface.ForwardCommand -= OnForwardExecuted;
                oldInterface.ReloadCommand -= OnRefreshExecuted;
                oldInterface.StopLoadingCommand -= OnStopLoadingExecuted;
                // OpenUrlCommand is the only string-carrying navigation entry; OnOpenUrlCommand
                // validates the text as an absolute URI.
                oldInterface.OpenUrlCommand -= OnOpenUrlCommand;
                oldInterface.ClearCacheCommand -= OnClearCacheExecuted;
                oldInterface.MuteAllCommand -= OnMuteAllExecuted;
                oldInterface.UnMuteAllCommand -= OnUnmuteAllExecuted;

                // Behaviour settings that change the browser part or keyboard availability while
                // the view model is live.
                oldInterface.AllowScrollChanged -= OnAssetViewVMAllowScrollChanged;
                oldInterface.AllowZoomChanged -= OnAssetViewVMAllowZoomChanged;
                oldInterface.AllowUrlEditionChanged -= OnAssetViewVMAllowUrlEditionChanged;
                oldInterface.AllowWebEditionChanged -= OnAssetViewVMAllowWebEditionChanged;
                oldInterface.KeyboardChanged -= OnAssetViewVMKeyboardChanged;
                oldInterface.InputHostIsEnabledChanged -= OnAssetViewVMInputHostIsEnabledChanged;
                oldInterface.RenderModeChanged -= OnAssetViewVMRenderModeChanged;
                oldInterface.RenderHeightChanged -= OnAssetViewVMRenderHeightChanged;
                oldInterface.RenderWidthChanged -= OnAssetViewVMRenderWidthChanged;
                oldInterface.WebEngineChanged -= OnAssetViewVMWebEngineChanged;
                oldInterface.InteractionModeChanged -= OnAssetViewVMInteractionModeChanged;

                oldInterface.NavigationBarFillColorChanged -= OnAssetViewVMNavigationBarFillColorChanged;
                oldInterface.NavigationBarOutlineColorChanged -= OnAssetViewVMNavigationBarOutlineColorChanged;
                oldInterface.NavigationBarRadiusChanged -= OnAssetViewVMNavigationBarRadiusChanged;
                oldInterface.NavigationBarFlatChanged -= OnAssetViewVMNavigationBarFlatChanged;

                oldInterface.ControlsFillColorChanged -= OnAssetViewVMNavigationControlsFillColorChanged;
                oldInterface.ControlsOutlineColorChanged -= OnAssetViewVMNavigationControlsOutlineColorChanged;
                oldInterface.ControlsRadiusChanged -= OnAssetViewVMNavigationControlsRadiusChanged;
                oldInterface.ControlsFlatChanged -= OnAssetViewVMNavigationControlsFlatChanged;

                oldInterface.AddressBarFillColorChanged -= OnAssetViewVMAddressBarFillColorChanged;
                oldInterface.AddressBarOutlineColorChanged -= OnAssetViewVMAddressBarOutlineColorChanged;
                oldInterface.AddressBarRadiusChanged -= OnAssetViewVMAddressBarRadiusChanged;
                oldInterface.AddressBarFlatChanged -= OnAssetViewVMAddressBarFlatChanged;

                // ShowControlsChanged drives the navigation bar's visibility and visual state.
                oldInterface.ShowControlsChanged -= OnAssetViewVMShowNavigationBarChanged;

                oldInterface.AddressBarFontColorChanged -= OnAssetViewVMAddressBarFontColorChanged;
                oldInterface.BackgroundColorChanged -= OnAssetViewVMAddressBarBackgroundColorChanged;

                oldInterface.AllowNavigationChanged -= OnAssetViewVMAllowNavigationChanged;

                oldInterface.ContainerContentRelationChanged -= OnAssetViewVMContainerContentRelationChanged;
                oldInterface.IsInEditionChanged -= OnAssetViewVMIsInEditionChanged;
                // Input-visual changes open or close the keyboard visual state through the input
                // host.
                oldInterface.CurrentInputVisualChanged -= OnCurrentInpuVisualChanged;

                // String and key injection requests from the view model go to the element focused
                // in this control's focus context.
                oldInterface.InjectStringCommand -= OnInjectString;
                oldInterface.InjectKeyCommand -= OnInjectKey;

                oldInterface.SimulatePhysicalInputsLettersChanged -= OnAssetViewVMSimulatePhysicalInputsLettersChanged;
                oldInterface.SimulatePhysicalInputsModifiersChanged -= OnAssetViewVMSimulatePhysicalInputsModifiersChanged;
                oldInterface.ZoomFactorChanged -= OnAssetViewVMZoomFactorChanged;

                // Calls StopEdition on the outgoing model even when no temporary keyboard runs, so
                // the model is not left in edition.
                StopTemporaryKeyboardTimer(oldInterface);
            }

            // When DomainComponent is null, only the web-page handlers are skipped; they are
            // attached once a domain component is assigned.
            if (newInterface != null)
            {
                // AttachWebPage detaches first, so a page that OnDomainComponentChanged already
                // attached does not get a second subscription.
                if (newInterface.DomainComponent != null)
                    AttachWebPage(newInterface.DomainComponent);
                // The same Executed handlers used by the routed command bindings serve the model's
                // command events.
                newInterface.BackwardCommand += OnBackwardExecuted;
                newInterface.ForwardCommand += OnForwardExecuted;
                newInterface.ReloadCommand += OnRefreshExecuted;
                newInterface.StopLoadingCommand += OnStopLoadingExecuted;
                newInterface.OpenUrlCommand += OnOpenUrlCommand;
                newInterface.ClearCacheCommand += OnClearCacheExecuted;
                newInterface.MuteAllCommand += OnMuteAllExecuted;
                newInterface.UnMuteAllCommand += OnUnmuteAllExecuted;

                newInterface.AllowScrollChanged += OnAssetViewVMAllowScrollChanged;
                newInterface.AllowZoomChanged += OnAssetViewVMAllowZoomChanged;
                newInterface.AllowUrlEditionChanged += OnAssetViewVMAllowUrlEditionChanged;
                newInterface.AllowWebEditionChanged += OnAssetViewVMAllowWebEditionChanged;
                newInterface.KeyboardChanged += OnAssetViewVMKeyboardChanged;
                newInterface.InputHostIsEnabledChanged += OnAssetViewVMInputHostIsEnabledChanged;
                newInterface.RenderModeChanged += OnAssetViewVMRenderModeChanged;
                newInterface.RenderHeightChanged += OnAssetViewVMRenderHeightChanged;
                newInterface.RenderWidthChanged += OnAssetViewVMRenderWidthChanged;
                newInterface.WebEngineChanged += OnAssetViewVMWebEngineChanged;
                newInterface.InteractionModeChanged += OnAssetViewVMInteractionModeChanged;

                newInterface.NavigationBarFillColorChanged += OnAssetViewVMNavigationBarFillColorChanged;
                newInterface.NavigationBarOutlineColorChanged += OnAssetViewVMNavigationBarOutlineColorChanged;
                newInterface.NavigationBarRadiusChanged += OnAssetViewVMNavigationBarRadiusChanged;
                newInterface.NavigationBarFlatChanged += OnAssetViewVMNavigationBarFlatChanged;

                newInterface.ControlsFillColorChanged += OnAssetViewVMNavigationControlsFillColorChanged;
                newInterface.ControlsOutlineColorChanged += OnAssetViewVMNavigationControlsOutlineColorChanged;
                newInterface.ControlsRadiusChanged += OnAssetViewVMNavigationControlsRadiusChanged;
                newInterface.ControlsFlatChanged += OnAssetViewVMNavigationControlsFlatChanged;

                newInterface.AddressBarFillColorChanged += OnAssetViewVMAddressBarFillColorChanged;
                newInterface.AddressBarOutlineColorChanged += OnAssetViewVMAddressBarOutlineColorChanged;
                newInterface.AddressBarRadiusChanged += OnAssetViewVMAddressBarRadiusChanged;
                newInterface.AddressBarFlatChanged += OnAssetViewVMAddressBarFlatChanged;

                newInterface.ShowControlsChanged += OnAssetViewVMShowNavigationBarChanged;

                newInterface.AddressBarFontColorChanged += OnAssetViewVMAddressBarFontColorChanged;
                newInterface.BackgroundColorChanged += OnAssetViewVMAddressBarBackgroundColorChanged;

                newInterface.AllowNavigationChanged += OnAssetViewVMAllowNavigationChanged;

                newInterface.ContainerContentRelationChanged += OnAssetViewVMContainerContentRelationChanged;
                newInterface.IsInEditionChanged += OnAssetViewVMIsInEditionChanged;
                newInterface.CurrentInputVisualChanged += OnCurrentInpuVisualChanged;

                // Injection events let the view model type into the page without the on-screen
                // keyboard buttons.
                newInterface.InjectStringCommand += OnInjectString;
                newInterface.InjectKeyCommand += OnInjectKey;

                newInterface.SimulatePhysicalInputsLettersChanged += OnAssetViewVMSimulatePhysicalInputsLettersChanged;
                newInterface.SimulatePhysicalInputsModifiersChanged += OnAssetViewVMSimulatePhysicalInputsModifiersChanged;
                newInterface.ZoomFactorChanged += OnAssetViewVMZoomFactorChanged;
            }
        }

        /// <summary>
        /// Hands the new input visual to the input host and switches to KeyboardOpen, or to
        /// KeyboardClosed when the visual is null. Transitions are animated, except while
        /// UpdateToContainerRelation is running.
        /// </summary>
        protected virtual void OnCurrentInpuVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWInputVisualVM> args)
        {
            if (m_refPARTInputHost != null)
            {
                m_refPARTInputHost.ViewModel = args.NewValue;
                VisualStateManager.GoToState(this, m_refPARTInputHost.ViewModel != null ? "KeyboardOpen" : "KeyboardClosed", !m_bIsFocusStateChanging);
            }
        }

        /// <summary>
        /// UpdateRenderMode subscribes this only in AssetRatio mode. Sizes with zero height are
        /// ignored. Once the control is loaded the update is delayed; before that it runs at once.
        /// </summary>
        private void OnWebBrowserSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height > 0)
            {
                UpdateRenderRatio(IsLoaded);
            }
        }

        /// <summary>
        /// With delayed true, queues a named task keyed by this control's hash code, and that task
        /// posts UpdateRenderRatio to the dispatcher. OnAssetViewVMRenderWidthChanged uses the same
        /// key, and Dispose cancels it. With delayed false, the pending task is cancelled and the
        /// ratio is applied synchronously.
        /// </summary>
        private void UpdateRenderRatio(bool delayed)
        {
            if (delayed)
            {
                SellaNex.Helpers.IFWNamedTask.AddNamedTask(this.GetHashCode().ToString(), 500, () =>
                {
                    // The named task's callback may run off the UI thread, so the work that
                    // touches the browser part is posted to the dispatcher.
                    Dispatcher.BeginInvoke(new Action(UpdateRenderRatio));
                });
            }
            else
            {
                // Cancels first, so a queued delayed update does not apply a stale size after this
                // synchronous one.
                SellaNex.Helpers.IFWNamedTask.CancelNamedTask(this.GetHashCode().ToString());
                UpdateRenderRatio();
            }
        }

        /// <summary>
        /// Keeps the render size proportional to the on-screen size: RenderHeight = RenderWidth ×
        /// ActualHeight / ActualWidth. For a 400×300 browser with RenderWidth 1280 that gives 0.75
        /// × 1280 = 960.
        /// </summary>
        private void UpdateRenderRatio()
        {
            if (m_refPARTWebBrowser != null)
            {
                double ratio = m_refPARTWebBrowser.ActualHeight / m_refPARTWebBrowser.ActualWidth;
                m_refPARTWebBrowser.RenderHeight = ratio * m_refPARTWebBrowser.RenderWidth;
            }
        }

        /// <summary>
        /// Only the browser part holds this setting; UpdateAll reapplies it from the model after
        /// each template change.
        /// </summary>
        private void UpdateSimulatePhysicialInputsModifiers(bool value)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.SimulatePhysicalInputsModifiers = value;
            }
        }

        private void UpdateSimulatePhysicialInputsLetters(bool value)
        {
            if (m_refPARTWebBrowser !=  null)
            {
                m_refPARTWebBrowser.SimulatePhysicalInputsLetters = value;
            }
        }

        /// <summary>
        /// Removes the browser-driving handlers from a domain page. AttachWebPage calls this first,
        /// so repeated attaches leave a single subscription.
        /// </summary>
        private void DetachWebPage(IIFWWebPageContract webPage)
        {
            webPage.Backward -= OnWebPageBackward;
            webPage.Forward -= OnWebPageForward;
            webPage.Refresh -= OnWebPageRefresh;
            webPage.GoHome -= OnWebPageGoHome;
            webPage.StopLoading -= OnWebPageStopLoading;
            webPage.Navigate -= OnWebPageNavigate;
            webPage.PropertyChanged -= OnWebPagePropertyChanged;
        }

        /// <summary>
        /// Each domain-page event becomes the matching browser call (GoBack, GoForward, Refresh,
        /// Navigate to Home, Stop, Navigate to a URI), and whitelist property changes are copied to
        /// the browser.
        /// </summary>
        private void AttachWebPage(IIFWWebPageContract webPage)
        {
            DetachWebPage(webPage);
            webPage.Backward += OnWebPageBackward;
            webPage.Forward += OnWebPageForward;
            webPage.Refresh += OnWebPageRefresh;
            webPage.GoHome += OnWebPageGoHome;
            webPage.StopLoading += OnWebPageStopLoading;
            webPage.Navigate += OnWebPageNavigate;
            webPage.PropertyChanged += OnWebPagePropertyChanged;
        }

        /// <summary>
        /// Follows the replacement of the domain page. The source-changed hook moves with the page
        /// in all cases, but navigation hooks are attached only when a view model exists; otherwise
        /// OnTypedInterfaceChanged attaches them when a model arrives. The new page's source is
        /// loaded at once, and its whitelist is seeded with a synthetic NavigationWhitelist
        /// property change.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWWebPageContract refOldValue, IIFWWebPageContract refNewValue)
        {
            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // The old page's source changes must stop reloading this browser.
                refOldValue.SourceChanged -= OnDomainComponentSourceChanged;
                DetachWebPage(refOldValue);
            }
            if (refNewValue != null)
            {
                // A later change to this page's source reloads the browser through UpdateSource.
                refNewValue.SourceChanged += OnDomainComponentSourceChanged;
                if (TypedInterface != null)
                    AttachWebPage(refNewValue);

                // Sets Home and navigates to the new page's source, then updates the navigation
                // bar, whose visual state depends on having a source.
                UpdateSource();

                //Update whitelist with domain component new value
                OnWebPagePropertyChanged(refNewValue, new PropertyChangedEventArgs("NavigationWhitelist"));
            }
        }

        /// <summary>
        /// Pushes the model's whole state onto freshly fetched parts. Nothing happens without a
        /// model or without the browser part; in that case UpdateAll is skipped as well.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultWebPageViewVM refAssetViewVM)
        {
            if (refAssetViewVM == null)
            {
                return;
            }

            //Update web browser
            if (m_refPARTWebBrowser != null)
            {
                // Scroll, zoom and zoom factor are copied directly; later changes arrive through
                // the matching model handlers.
                m_refPARTWebBrowser.AllowScroll = refAssetViewVM.AllowScroll;
                m_refPARTWebBrowser.AllowZoom = refAssetViewVM.AllowZoom;
                m_refPARTWebBrowser.ZoomFactor = refAssetViewVM.ZoomFactor;

                m_refPARTWebBrowser.RenderWidth = refAssetViewVM.RenderWidth;
                // RenderHeight is taken from the model only in FixedSize mode; in AssetRatio mode
                // UpdateRenderMode computes it from the on-screen ratio.
                if (refAssetViewVM.RenderMode == RenderMode.FixedSize)
                {
                    m_refPARTWebBrowser.RenderHeight = refAssetViewVM.RenderHeight;
                }

                // Keyboard buttons raise SendKeyEvent, and these handlers on the browser part turn
                // the presses into string or key injections into the focused element.
                m_refPARTWebBrowser.AddHandler(IFWKeyboardInputButton.SendKeyEvent, new RoutedEventHandler(InputButtonSendKey));
                m_refPARTWebBrowser.AddHandler(IFWKeyboardSystemButton.SendKeyEvent, new RoutedEventHandler(SystemButtonSendKey));

                // Runs only when the domain page already has a source.
                if (refAssetViewVM.DomainComponent != null && refAssetViewVM.DomainComponent.Source != null)
                {
                    // Clears the page's loading flag and sets Home to its source, so GoHome has a
                    // target before any navigation.
                    refAssetViewVM.DomainComponent.IsLoading = false;
                    m_refPARTWebBrowser.Home = refAssetViewVM.DomainComponent.Source;
                }

                if (m_refPARTTextCurrentURL != null)
                {
                    // Here URL editing depends only on AllowUrlEdition; UpdateAll narrows it by
                    // container relation through UpdateUrlBar.
                    m_refPARTTextCurrentURL.IsEnabled = refAssetViewVM.AllowUrlEdition;
                    m_refPARTTextCurrentURL.Focusable = refAssetViewVM.AllowUrlEdition;
                }

                // Applies styling, engine, render mode, navigation permission, interaction mode,
                // input simulation and container relation in one pass.
                UpdateAll(refAssetViewVM);
            }
        }

        /// <summary>
        /// a = abstract or auto-implemented ; m = manual ; o = optional ; r = required
        /// |   |
        /// a | o | System.Windows.FrameworkElement.MinHeight
        /// a | o | System.Windows.FrameworkElement.MaxHeight
        /// m | r | PART_WebBrowser
        /// a | o | PART_ControlsContainer
        /// </summary>
        protected override void GetTemplateParts()
        {
            // Get template part : Web Browser
            m_refPARTWebBrowser = GetPART<IFWWebControl>("PART_WebBrowser");

            // Every part fetched with GetPART is mandatory: a missing part or one of the wrong
            // type throws. The input host is the one optional part.
            m_refPARTControlsContainer = GetPART<IFWStratoFrame>("PART_ControlsContainer");
            m_refPARTAddressBar = GetPART<IFWStratoFrame>("PART_AddressBar");
            m_refPARTBackwardButton = GetPART<IFWStratoImageButton>("PART_BackwardButton");
            m_refPARTForwardButton = GetPART<IFWStratoImageButton>("PART_ForwardButton");
            m_refPARTRefreshButton = GetPART<IFWButton>("PART_RefreshButton");
            m_refPARTStopButton = GetPART<IFWButton>("PART_StopButton");
            m_refPARTKeyboardButton = GetPART<IFWStratoToggleImageButton>("PART_KeyboardButton");
            m_refPARTTextCurrentURL = GetPART<IFWTextBox>("PART_TextCurrentURL");
            m_refPARTControlsBar = GetPART<Panel>("PART_ControlsBar");
            m_refPARTMainGrid = GetPART<Panel>("PART_MainGrid");
            // The keyboard overlay's height later becomes the browser's bottom translate boundary.
            m_refPARTKeyboardOverlay = GetPART<Border>("PART_KeyboardOverlay");

            // Looked up without GetPART, so a template without an input host still loads; when the
            // host is present it receives this control's services locator.
            m_refPARTInputHost = GetTemplateChild("PART_InputHost") as IFWInputVisualControl;
            if (m_refPARTInputHost != null)
                m_refPARTInputHost.ServicesLocator = ServicesLocator;

            // Runs once: OnLoaded_PARTWebBrowser removes itself after it copies the whitelist.
            m_refPARTWebBrowser.Loaded += OnLoaded_PARTWebBrowser;
        }

        /// <summary>
        /// Removes the loaded hook and disposes the browser before dropping the reference;
        /// afterwards the null checks in the handlers turn browser calls into no-ops.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            //Unbind some things
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.Loaded -= OnLoaded_PARTWebBrowser;
                // The browser is disposed here, not only released, because the next template
                // fetches a new one.
                m_refPARTWebBrowser.Dispose();
                m_refPARTWebBrowser = null;
            }
            m_refPARTKeyboard = null;

            m_refPARTControlsContainer = null;
            m_refPARTAddressBar = null;
            m_refPARTBackwardButton = null;
            m_refPARTForwardButton = null;
            m_refPARTRefreshButton = null;
            m_refPARTStopButton = null;

            m_refPARTTextCurrentURL = null;
            m_refPARTScrollIndicator = null;
            m_refPARTManipulationFeedback = null;
            m_refPARTControlsBar = null;
        }

        /// <summary>
        /// a = abstract or auto-implemented ; m = manual ; o = optional ; r = required
        /// |   |
        /// a | o | PART_ControlsContainer (Button : Back, Forward et Refresh)
        /// a | o | PART_TextCurrentURL
        /// a | o | IIFWExtensibleComponent <?>
        /// </summary>
        protected override void BindToTemplateParts()
        {            
            //Bind partWebBrowser
            if (m_refPARTWebBrowser != null)
            {
                // Loading events swap the refresh and stop buttons, keyboard state changes drive
                // edition, and URL changes are copied to the domain page.
                m_refPARTWebBrowser.BeginLoading += OnWebBrowserBeginLoading;
                m_refPARTWebBrowser.FinishLoading += OnWebBrowserFinishLoading;
                m_refPARTWebBrowser.KeyboardStateChanged += OnWebControlKeyboardStateChanged;
                m_refPARTWebBrowser.CurrentUrlChanged += OnWebBrowserCurrentUrlChanged;
                // Forbidden-navigation routed events are registered on this control instead of on
                // the browser part and are passed on to the view model.
                AddHandler(AbstractIFWWebView.ForbiddenLinkClickedEvent, new ForbiddenNavigationHandler(OnWebBrowserForbiddenLinkClicked));
                AddHandler(AbstractIFWWebView.ForbiddenURLRequestedEvent, new ForbiddenNavigationHandler(OnWebBrowserForbiddenURLRequested));
                // Any touch or mouse press on the browser moves focus in this control's context
                // away from the URL box.
                m_refPARTWebBrowser.PreviewTouchDown += OnWebControl_InputDown;
                m_refPARTWebBrowser.PreviewMouseDown += OnWebControl_InputDown;
            }

            //Bind partTextCurrentURL
            if (m_refPARTTextCurrentURL != null)
            {
                // Return in the URL box navigates and ends edition.
                m_refPARTTextCurrentURL.KeyDown += OnTextCurrentURLKeyDown;
                // Passing true for handledEventsToo lets these handlers still receive touch and
                // mouse up after the text box has marked them handled.
                m_refPARTTextCurrentURL.AddHandler(TouchUpEvent, new RoutedEventHandler(OnTextCurrentURLInputUp), true);
                m_refPARTTextCurrentURL.AddHandler(MouseUpEvent, new RoutedEventHandler(OnTextCurrentURLInputUp), true);
            }

            if (m_refPARTKeyboardOverlay != null)
            {
                // The browser's bottom translate boundary follows the overlay height.
                m_refPARTKeyboardOverlay.SizeChanged += OnKeyboardOverlaySizeChanged;
            }

            if (m_refPARTKeyboardButton != null)
            {
                // Checked and Unchecked share one handler, which reads IsChecked.
                m_refPARTKeyboardButton.Checked += OnKeyboardButtonIsCheckedChanged;
                m_refPARTKeyboardButton.Unchecked += OnKeyboardButtonIsCheckedChanged;
            }

            // Link clicks inside the browser reach the view model as RaiseLinkClicked with the
            // clicked URL.
            AddHandler(AbstractIFWWebView.LinkClickedEvent, new UrlChangedEventHandler(OnLinkClicked));
        }

        /// <summary>
        /// Clears the URL-box flag so the next tap there selects all text again, and gives the
        /// browser focus in the context so injected keys go to the page.
        /// </summary>
        private void OnWebControl_InputDown(object sender, EventArgs e)
        {
            m_isUrlTextFocused = false;
            IFWFocusContext.SetIsFocusedInContext(m_refPARTWebBrowser);
        }

        private void OnLinkClicked(object o, UrlEventArgs args)
        {
            if (TypedInterface != null)
                TypedInterface.RaiseLinkClicked(args.Url);
        }

        /// <summary>
        /// Removes the browser, URL box, overlay and keyboard button handlers, and the SizeChanged
        /// hook that UpdateRenderMode may have added.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            //Unbind partWebBrowser
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.SizeChanged -= OnWebBrowserSizeChanged;
                m_refPARTWebBrowser.BeginLoading -= OnWebBrowserBeginLoading;
                m_refPARTWebBrowser.FinishLoading -= OnWebBrowserFinishLoading;
                m_refPARTWebBrowser.CurrentUrlChanged -= OnWebBrowserCurrentUrlChanged;
                RemoveHandler(AbstractIFWWebView.ForbiddenLinkClickedEvent, new ForbiddenNavigationHandler(OnWebBrowserForbiddenLinkClicked));
                RemoveHandler(AbstractIFWWebView.ForbiddenURLRequestedEvent, new ForbiddenNavigationHandler(OnWebBrowserForbiddenURLRequested));
                m_refPARTWebBrowser.PreviewTouchDown -= OnWebControl_InputDown;
                m_refPARTWebBrowser.PreviewMouseDown -= OnWebControl_InputDown;
            }
            //UnBind partTextCurrentURL
            if (m_refPARTTextCurrentURL != null)
            {
                m_refPARTTextCurrentURL.KeyDown -= OnTextCurrentURLKeyDown;
                // RemoveHandler matches by target and method, so a new delegate instance removes
                // the one added earlier.
                m_refPARTTextCurrentURL.RemoveHandler(TouchUpEvent, new RoutedEventHandler(OnTextCurrentURLInputUp));
                m_refPARTTextCurrentURL.RemoveHandler(MouseUpEvent, new RoutedEventHandler(OnTextCurrentURLInputUp));
            }

            if (m_refPARTKeyboardOverlay != null)
            {
                m_refPARTKeyboardOverlay.SizeChanged -= OnKeyboardOverlaySizeChanged;
            }

            if (m_refPARTKeyboardButton != null)
            {
                m_refPARTKeyboardButton.Checked -= OnKeyboardButtonIsCheckedChanged;
                m_refPARTKeyboardButton.Unchecked -= OnKeyboardButtonIsCheckedChanged;
            }
            
            RemoveHandler(AbstractIFWWebView.LinkClickedEvent, new UrlChangedEventHandler(OnLinkClicked));
        }

        /// <summary>
        /// The snapshot shows only the browser part, scaled uniformly and centered, without the
        /// navigation bar.
        /// </summary>
        protected override BitmapFrame TakeSnapshotOverride()
        {
            var result = IFWScreenshotMaker.GetBitmapFrameFromUIElement(
                m_refPARTWebBrowser,
                Stretch.Uniform,
                AlignmentX.Center,
                AlignmentY.Center);

            return result;
        }

        void OnWebBrowserBeginLoading(object sender, RoutedEventArgs e)
        {
            // When controls are hidden, the buttons are left untouched.
            if (!TypedInterface.ShowControls)
                return;

            // While loading, the stop button takes the refresh button's place.
            if (m_refPARTRefreshButton != null)
                m_refPARTRefreshButton.Visibility = Visibility.Hidden;

            if (m_refPARTStopButton != null)
                m_refPARTStopButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches the buttons back and, when history exists in either direction, reports the
        /// current URL to the view model. With empty history, for example after the very first page
        /// load, no URL change is raised.
        /// </summary>
        void OnWebBrowserFinishLoading(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null || m_refPARTWebBrowser == null)
                return;

            // Change stop to refresh
            if (TypedInterface.ShowControls)
            {
                if (m_refPARTRefreshButton != null)
                    m_refPARTRefreshButton.Visibility = Visibility.Visible;

                if (m_refPARTStopButton != null)
                    m_refPARTStopButton.Visibility = Visibility.Hidden;
            }

            // Change back and forward button status
            if (m_refPARTWebBrowser.CanGoBack() || m_refPARTWebBrowser.CanGoForward())
            {
                // Tells the view model the browser's current URL once loading finishes.
                TypedInterface.RaiseUrlChanged(m_refPARTWebBrowser.CurrentUrl);
            }
        }

        /// <summary>
        /// Copies the domain page's whitelist once the browser has loaded and then unsubscribes, so
        /// later loads do not repeat it; later whitelist changes arrive through
        /// OnWebPagePropertyChanged.
        /// </summary>
        void OnLoaded_PARTWebBrowser(object sender, RoutedEventArgs e)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.Loaded -= OnLoaded_PARTWebBrowser;

                if (this.DomainComponent != null)
                {
                    m_refPARTWebBrowser.NavigationWhitelist = this.DomainComponent.NavigationWhitelist;
                }
            }
        }

        void OnKeyboardOverlaySizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_refPARTWebBrowser != null)
            {
                // Reserves room at the bottom of the browser equal to the overlay height; an
                // overlay 320 high gives Thickness(0, 0, 0, 320).
                m_refPARTWebBrowser.TranslateBoundaries = new Thickness(0, 0, 0, e.NewSize.Height);
            }
        }

        /// <summary>
        /// Reacts to the browser opening or closing its own keyboard. When the browser's keyboard
        /// opens, the container relation is applied again, then ShowKeyboard runs if web edition is
        /// allowed. When it closes, HideKeyboard runs only if web edition is allowed.
        /// </summary>
        void OnWebControlKeyboardStateChanged(object sender, RoutedEventArgs e)
        {
            IFWWebControl webControl = sender as IFWWebControl;
            if (webControl == null)
            {
                return;
            }

            if (webControl.IsKeyboardOpen)
            {
                // Applying the relation first lets ShowKeyboard test the current relation and
                // restore any remembered edition.
                UpdateToContainerRelation();

                if (TypedInterface != null && TypedInterface.AllowWebEdition)
                {
                    ShowKeyboard();
                }
            }
            else
            {
                if (TypedInterface != null)
                {
                    if (TypedInterface.AllowWebEdition)
                        HideKeyboard();
                }
            }
        }

        /// <summary>
        /// The second event parameter is stored as the domain page's current URL. The command
        /// manager is then asked to re-query, so back and forward enablement follows.
        /// </summary>
        protected virtual void OnWebBrowserCurrentUrlChanged(object sender, IFWGenericRoutedEventArgs<Uri, Uri> args)
        {
            if (this.DomainComponent != null)
            {
                this.DomainComponent.CurrentUrl = args.SecondParam;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Only the fact of the click reaches the view model; the blocked URL is not passed on.
        /// </summary>
        protected void OnWebBrowserForbiddenLinkClicked(object sender, UrlEventArgs e)
        {
            var viewVM = TypedInterface;
            if(viewVM != null)
                viewVM.RaiseForbiddenLinkClick();
        }

        /// <summary>
        /// Same pattern as forbidden links, for URLs requested without a click.
        /// </summary>
        protected void OnWebBrowserForbiddenURLRequested(object sender, UrlEventArgs e)
        {
            var viewVM = TypedInterface;
            if(viewVM != null)
                viewVM.RaiseForbiddenUrlRequested();
        }

        /// <summary>
        /// Keeps edition in step with the toggle: checking starts edition if it is not already
        /// running, and unchecking stops it if it is. OnAssetViewVMIsInEditionChanged sets
        /// IsChecked in return, and these guards keep that round trip from calling StartEdition or
        /// StopEdition twice.
        /// </summary>
        protected void OnKeyboardButtonIsCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null)
                return;
            if (m_refPARTKeyboardButton == null)
                return;

            // IsChecked is a nullable bool; both null and false count as unchecked.
            if (m_refPARTKeyboardButton.IsChecked != null && m_refPARTKeyboardButton.IsChecked.Value)
            {
                if (!TypedInterface.IsInEdition)
                {
                    TypedInterface.StartEdition();
                }
            }
            else if (TypedInterface.IsInEdition)
            {
                TypedInterface.StopEdition();
            }
        }

        /// <summary>
        /// Return in the URL box navigates to the browser's CurrentUrl, ends edition, and clears
        /// the URL-box flag so the next tap selects all text again.
        /// </summary>
        private void OnTextCurrentURLKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                m_refPARTWebBrowser.Navigate(m_refPARTWebBrowser.CurrentUrl);
                m_isUrlTextFocused = false;
                TypedInterface.StopEdition();
            }
        }

        /// <summary>
        /// Reacts only when the view model allows URL editing and the URL box is enabled. The first
        /// accepted input-up selects all the text, so a box showing a 24-character URL gets
        /// selection 0 to 24 and typing replaces it. Later taps leave the caret where it was
        /// placed. Every accepted tap starts edition.
        /// </summary>
        private void OnTextCurrentURLInputUp(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null)
                return;

            if (!TypedInterface.AllowUrlEdition)
                return;

            if (!m_refPARTTextCurrentURL.IsEnabled)
                return;
            
            // Select everything on the first input up
            if (m_refPARTTextCurrentURL != null && !m_isUrlTextFocused)
            {
                m_refPARTTextCurrentURL.SelectionStart = 0;
                m_refPARTTextCurrentURL.SelectionLength = m_refPARTTextCurrentURL.Text.Length;
            }

            // Stays set until input on the browser or a Return clears it.
            m_isUrlTextFocused = true;

            TypedInterface.StartEdition();
        }

        /// <summary>
        /// Reacts only to NavigationWhitelist changes and ignores other page properties.
        /// OnDomainComponentChanged calls this directly with a synthetic event to seed the
        /// whitelist.
        /// </summary>
        void OnWebPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var webPage = sender as IIFWWebPageContract;
            if (m_refPARTWebBrowser != null && webPage != null)
            {
                if (e.PropertyName == "NavigationWhitelist")
                {
                    m_refPARTWebBrowser.NavigationWhitelist = webPage.NavigationWhitelist;
                }
            }
        }

        /// <summary>
        /// A changed page source sets Home and navigates again, as for a new page.
        /// </summary>
        void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateSource();
        }

        void OnWebPageStopLoading(object sender, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.Stop();
            }
        }

        /// <summary>
        /// Home comes from the page source, set by UpdateSource and
        /// InitializeTemplatePartsFromAssetViewVM.
        /// </summary>
        void OnWebPageGoHome(object sender, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.Navigate(m_refPARTWebBrowser.Home);
            }
        }

        void OnWebPageRefresh(object sender, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.Refresh();
            }
        }

        void OnWebPageForward(object sender, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.GoForward();
            }
        }

        void OnWebPageBackward(object sender, EventArgs e)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.GoBack();
            }
        }

        /// <summary>
        /// Navigates to the URI carried by the page's Navigate event.
        /// </summary>
        void OnWebPageNavigate(object sender, IFWTreeEventArgs<Uri> e)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.Navigate(e.Param);
            }
        }

        /// <summary>
        /// Reads the value from the view model instead of from args, so the browser matches the
        /// model at the moment of the call.
        /// </summary>
        void OnAssetViewVMAllowScrollChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.AllowScroll = TypedInterface.AllowScroll;
            }
        }

        void OnAssetViewVMAllowZoomChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_refPARTWebBrowser == null)
                return;
            
            m_refPARTWebBrowser.AllowZoom = TypedInterface.AllowZoom;
        }

        /// <summary>
        /// URL edition affects both the URL box and the keyboard button; turning it on also calls
        /// TryShowTemporaryKeyboard, which acts only in design mode.
        /// </summary>
        void OnAssetViewVMAllowUrlEditionChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateUrlBar();
            UpdateKeyboardButton();

            // Show temporary keyboard
            if (args.NewValue)
                TryShowTemporaryKeyboard();
        }

        /// <summary>
        /// Web edition only affects whether the keyboard button shows; turning it on calls
        /// TryShowTemporaryKeyboard as well.
        /// </summary>
        void OnAssetViewVMAllowWebEditionChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateKeyboardButton();

            // Show temporary keyboard
            if (args.NewValue)
                TryShowTemporaryKeyboard();
        }

        void OnAssetViewVMSimulatePhysicalInputsLettersChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateSimulatePhysicialInputsLetters(args.NewValue);
        }

        void OnAssetViewVMSimulatePhysicalInputsModifiersChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateSimulatePhysicialInputsModifiers(args.NewValue);
        }

        /// <summary>
        /// Any keyboard type change calls TryShowTemporaryKeyboard; the new type is not read here.
        /// </summary>
        protected void OnAssetViewVMKeyboardChanged(object sender, IFWPropertyChangedEventArgs<IFWKeyboardType> args)
        {
            TryShowTemporaryKeyboard();
        }

        void OnAssetViewVMInputHostIsEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // show the temporary keyboard
            TryShowTemporaryKeyboard();
        }

        /// <summary>
        /// The styling handlers that follow pass the new value to the matching Update method, which
        /// UpdateAll also uses for the initial state.
        /// </summary>
        void OnAssetViewVMNavigationBarFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateNavigationBarFillColor(args.NewValue);
        }

        void OnAssetViewVMNavigationBarOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateNavigationBarOutlineColor(args.NewValue);
        }

        void OnAssetViewVMNavigationBarRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateNavigationBarRadius(args.NewValue);
        }

        void OnAssetViewVMNavigationBarFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateNavigationBarFlat(args.NewValue);
        }

        void OnAssetViewVMNavigationControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateNavigationControlsFillColor(args.NewValue);
        }

        void OnAssetViewVMNavigationControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateNavigationControlsOutlineColor(args.NewValue);
        }

        void OnAssetViewVMNavigationControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateNavigationControlsRadius(args.NewValue);
        }

        void OnAssetViewVMNavigationControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateNavigationControlsFlat(args.NewValue);
        }

        void OnAssetViewVMAddressBarFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateAddressBarFillColor(args.NewValue);
        }

        void OnAssetViewVMAddressBarOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateAddressBarOutlineColor(args.NewValue);
        }

        void OnAssetViewVMAddressBarRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateAddressBarRadius(args.NewValue);
        }

        void OnAssetViewVMAddressBarFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateAddressBarFlat(args.NewValue);
        }

        void OnAssetViewVMShowNavigationBarChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateShowNavigationBar(args.NewValue);
        }

        void OnAssetViewVMAddressBarFontColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateAddressBarFontColor(args.NewValue);
        }

        void OnAssetViewVMAddressBarBackgroundColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateBackgroundColor(args.NewValue);
        }

        /// <summary>
        /// Applies visual state, hit testing and edition again for the new relation.
        /// </summary>
        protected void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            UpdateToContainerRelation();
        }

        void OnAssetViewVMAllowNavigationChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateAllowNavigation(args.NewValue);
        }

        void OnAssetViewVMZoomFactorChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            UpdateZoomFactor(args.NewValue);
        }

        void OnAssetViewVMWebEngineChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateWebEngine(args.NewValue);
        }

        /// <summary>
        /// Render-width changes are delayed through the named task keyed by this control's hash
        /// code and then applied on the dispatcher. FixedSize copies the width, AssetRatio copies
        /// it and recomputes the height, and AssetSize ignores it. In AssetRatio with a 400×300
        /// browser, a width of 1024 gives RenderHeight 768.
        /// </summary>
        void OnAssetViewVMRenderWidthChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            Helpers.IFWNamedTask.AddNamedTask(this.GetHashCode().ToString(), 500, () =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (m_refPARTWebBrowser != null)
                    {
                        if (TypedInterface.RenderMode == RenderMode.FixedSize)
                        {
                            m_refPARTWebBrowser.RenderWidth = args.NewValue;
                        }
                        else if (TypedInterface.RenderMode == RenderMode.AssetRatio)
                        {
                            m_refPARTWebBrowser.RenderWidth = args.NewValue;
                            UpdateRenderRatio();
                        }
                    }
                }));
            });
        }

        void OnAssetViewVMRenderHeightChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            // Height matters only in FixedSize; AssetRatio derives it from the width and AssetSize
            // leaves sizing to the browser.
            if (m_refPARTWebBrowser != null && TypedInterface.RenderMode == RenderMode.FixedSize)
            {
                {
                    m_refPARTWebBrowser.RenderHeight = args.NewValue;
                }
            }
        }

        void OnAssetViewVMRenderModeChanged(object sender, IFWPropertyChangedEventArgs<RenderMode> args)
        {
            UpdateRenderMode(args.NewValue);
        }

        #region Update methods
        /// <summary>
        /// Runs UpdateToContainerRelation last, which itself runs UpdateUrlBar and
        /// UpdateKeyboardButton again with the final relation, so those two end with values
        /// consistent with it.
        /// </summary>
        void UpdateAll(IFWDefaultWebPageViewVM refAssetViewVM)
        {
            UpdateShowNavigationBar(refAssetViewVM.ShowControls);
            UpdateKeyboardButton();
            UpdateNavigationBarFillColor(refAssetViewVM.NavigationBarFillColor);
            UpdateNavigationBarOutlineColor(refAssetViewVM.NavigationBarOutlineColor);
            UpdateNavigationBarRadius(refAssetViewVM.NavigationBarRadius);
            UpdateNavigationBarFlat(refAssetViewVM.NavigationBarFlat);

            UpdateNavigationControlsFillColor(refAssetViewVM.ControlsFillColor);
            UpdateNavigationControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
            UpdateNavigationControlsRadius(refAssetViewVM.ControlsRadius);
            UpdateNavigationControlsFlat(refAssetViewVM.ControlsFlat);

            UpdateAddressBarFillColor(refAssetViewVM.AddressBarFillColor);
            UpdateAddressBarOutlineColor(refAssetViewVM.AddressBarOutlineColor);
            UpdateAddressBarRadius(refAssetViewVM.AddressBarRadius);
            UpdateAddressBarFlat(refAssetViewVM.AddressBarFlat);

            UpdateAddressBarFontColor(refAssetViewVM.AddressBarFontColor);

            UpdateBackgroundColor(refAssetViewVM.BackgroundColor);

            UpdateWebEngine(refAssetViewVM.WebEngine);
            UpdateRenderMode(refAssetViewVM.RenderMode);
            UpdateAllowNavigation(refAssetViewVM.AllowNavigation);
            UpdateInteractionMode(refAssetViewVM);

            UpdateSimulatePhysicialInputsLetters(refAssetViewVM.SimulatePhysicalInputsLetters);
            UpdateSimulatePhysicialInputsModifiers(refAssetViewVM.SimulatePhysicalInputsModifiers);

            UpdateToContainerRelation();
        }
        
        /// <summary>
        /// The button shows when URL or web edition is allowed and is enabled only in Content or
        /// ContainerCapturingFocusOrTapsInside. In design mode a visible button stays shown but
        /// disabled. With AllowWebEdition true and ContainerTapsInside, the button is visible and
        /// disabled.
        /// </summary>
        void UpdateKeyboardButton()
        {
            if (m_refPARTKeyboardButton != null && TypedInterface != null)
            {
                bool visible = TypedInterface.AllowUrlEdition || TypedInterface.AllowWebEdition;
                if(visible)
                    m_refPARTKeyboardButton.Visibility = Visibility.Visible;
                else
                    m_refPARTKeyboardButton.Visibility = Visibility.Collapsed;

                // In the tap and content-capturing relations the browser ignores hit tests, so the
                // button is disabled there too.
                if (TypedInterface.ContainerContentRelation == ContainerContentRelations.ContainerCapturingFocusOrTapsInside
                    || TypedInterface.ContainerContentRelation == ContainerContentRelations.Content)
                    m_refPARTKeyboardButton.IsEnabled = true;
                else
                    m_refPARTKeyboardButton.IsEnabled = false;

                // Force display in design mode.
                if (visible && ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
                {
                    m_refPARTKeyboardButton.Visibility = Visibility.Visible;
                    m_refPARTKeyboardButton.IsEnabled = false;
                }
            }
        }

        void UpdateAllowNavigation(bool value)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.IsNavigationAllowed = value;
            }
        }

        void UpdateZoomFactor(int value)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.ZoomFactor = value;
            }
        }

        /// <summary>
        /// NavigationBarAllowed needs both ShowControls and a domain page with a source, while part
        /// visibility follows ShowControls alone. With ShowControls true and no source, the parts
        /// show but the state is NavigationBarDisabled.
        /// </summary>
        void UpdateShowNavigationBar(bool args)
        {
            bool source = (args && this.DomainComponent != null && this.DomainComponent.Source != null);
            VisualStateManager.GoToState(this, source ? "NavigationBarAllowed" : "NavigationBarDisabled", true);

            if (m_refPARTControlsContainer != null)
            {
                m_refPARTControlsContainer.Visibility = args ? System.Windows.Visibility.Visible
                                                                 : System.Windows.Visibility.Collapsed;
            }

            if (m_refPARTTextCurrentURL != null)
            {
                m_refPARTTextCurrentURL.Visibility = args ? System.Windows.Visibility.Visible
                                                          : System.Windows.Visibility.Collapsed;
            }

            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.Visibility = args ? System.Windows.Visibility.Visible
                                                                 : System.Windows.Visibility.Collapsed;
            }

            // The address bar's visibility also depends on ShowControls, so the URL bar is updated
            // again here.
            UpdateUrlBar();
        }

        /// <summary>
        /// The URL box is editable only in ContainerCapturingContent,
        /// ContainerCapturingFocusOrTapsInside or Content, and only with URL edition allowed. The
        /// address bar shows only when URL edition and controls are both on.
        /// </summary>
        void UpdateUrlBar()
        {
            if (TypedInterface == null)
                return;

            // True for the relations that let the URL box be edited.
            var isUrlEditableRelation = 
                TypedInterface.ContainerContentRelation == ContainerContentRelations.ContainerCapturingContent
                    || TypedInterface.ContainerContentRelation == ContainerContentRelations.ContainerCapturingFocusOrTapsInside
                    || TypedInterface.ContainerContentRelation == ContainerContentRelations.Content;

            // Focusable and IsEnabled move together, so a disabled box cannot hold keyboard focus.
            if (m_refPARTTextCurrentURL != null)
            {
                m_refPARTTextCurrentURL.Focusable = 
                    isUrlEditableRelation && TypedInterface.AllowUrlEdition;
                m_refPARTTextCurrentURL.IsEnabled = 
                    isUrlEditableRelation && TypedInterface.AllowUrlEdition;
            }

            if (m_refPARTAddressBar != null)
            {
                m_refPARTAddressBar.Visibility = TypedInterface.AllowUrlEdition && TypedInterface.ShowControls ?
                    Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The IFWColor channels map one to one onto a WPF Color; A=255, R=0, G=128, B=255 gives an
        /// opaque #FF0080FF.
        /// </summary>
        void UpdateNavigationBarFillColor(IFWColor args)
        {
            if (m_refPARTControlsContainer != null)
                m_refPARTControlsContainer.WidgetColor = System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B);
        }

        void UpdateNavigationBarOutlineColor(IFWColor args)
        {
            if (m_refPARTControlsContainer != null)
                m_refPARTControlsContainer.BorderColor = System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B);
        }

        void UpdateNavigationBarRadius(double args)
        {
            if (m_refPARTControlsContainer != null)
                m_refPARTControlsContainer.CornerRadius = args;
        }

        /// <summary>
        /// Flat hides both volume layers: true hides them and false shows them.
        /// </summary>
        void UpdateNavigationBarFlat(bool args)
        {
            if (m_refPARTControlsContainer != null)
            {
                m_refPARTControlsContainer.IsVolume1Visible = !args;
                m_refPARTControlsContainer.IsVolume2Visible = !args;
            }
        }

        /// <summary>
        /// One color is applied to the back, forward and keyboard buttons; the refresh and stop
        /// buttons are not restyled.
        /// </summary>
        void UpdateNavigationControlsFillColor(IFWColor args)
        {
            var color = System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B);

            if (m_refPARTBackwardButton != null)
                m_refPARTBackwardButton.WidgetColor = color;
            if (m_refPARTForwardButton != null)
                m_refPARTForwardButton.WidgetColor = color;
            if (m_refPARTKeyboardButton != null)
                m_refPARTKeyboardButton.WidgetColor = color;
        }

        void UpdateNavigationControlsOutlineColor(IFWColor args)
        {
            var color = System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B);

            if (m_refPARTBackwardButton != null)
                m_refPARTBackwardButton.BorderColor = color;
            if (m_refPARTForwardButton != null)
                m_refPARTForwardButton.BorderColor = color;
            if (m_refPARTKeyboardButton != null)
                m_refPARTKeyboardButton.BorderColor = color;
        }

        void UpdateNavigationControlsRadius(double args)
        {
            if (m_refPARTBackwardButton != null)
                m_refPARTBackwardButton.CornerRadius = args;
            if (m_refPARTForwardButton != null)
                m_refPARTForwardButton.CornerRadius = args;
            if (m_refPARTKeyboardButton != null)
                m_refPARTKeyboardButton.CornerRadius = args;
        }

        void UpdateNavigationControlsFlat(bool args)
        {
            if (m_refPARTBackwardButton != null)
            {
                m_refPARTBackwardButton.IsVolume1Visible = !args;
                m_refPARTBackwardButton.IsVolume2Visible = !args;
            }
            if (m_refPARTForwardButton != null)
            {
                m_refPARTForwardButton.IsVolume1Visible = !args;
                m_refPARTForwardButton.IsVolume2Visible = !args;
            }
            if (m_refPARTKeyboardButton != null)
            {
                m_refPARTKeyboardButton.IsVolume1Visible = !args;
                m_refPARTKeyboardButton.IsVolume2Visible = !args;
            }
        }

        void UpdateAddressBarFillColor(IFWColor args)
        {
            if (m_refPARTAddressBar != null)
                m_refPARTAddressBar.WidgetColor = System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B);
        }

        void UpdateAddressBarOutlineColor(IFWColor args)
        {
            if (m_refPARTAddressBar != null)
                m_refPARTAddressBar.BorderColor = System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B);
        }

        void UpdateAddressBarRadius(double args)
        {
            if (m_refPARTAddressBar != null)
                m_refPARTAddressBar.CornerRadius = args;
        }
        
        void UpdateAddressBarFlat(bool args)
        {
            if (m_refPARTAddressBar != null)
            {
                m_refPARTAddressBar.IsVolume1Visible = !args;
                m_refPARTAddressBar.IsVolume2Visible = !args;
            }
        }

        /// <summary>
        /// A new brush is created on each change and holds the address bar's text color.
        /// </summary>
        void UpdateAddressBarFontColor(IFWColor args)
        {
            if (m_refPARTTextCurrentURL != null)
                m_refPARTTextCurrentURL.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B));
        }

        /// <summary>
        /// Paints the main grid behind the browser and bars with a new brush.
        /// </summary>
        void UpdateBackgroundColor(IFWColor args)
        {
            // Update backgroung
            if (m_refPARTMainGrid != null)
                m_refPARTMainGrid.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(args.A, args.R, args.G, args.B));
        }

        /// <summary>
        /// Sets the browser's engine type from a name. The lookup is built once from plug-in
        /// metadata for AbstractIFWWebView and grouped by WebEngine name. When several plug-ins
        /// share a name, the highest Priority wins: priorities 1 and 5 give the 5. An unknown name
        /// logs an error and sets WebEngine to null.
        /// </summary>
        void UpdateWebEngine(string engineName)
        {
            if (m_refPARTWebBrowser == null)
                return;

            if(m_engineToMetadatas == null)
            {
                var pluginsService = ServicesLocator.Resolve<IIFWPlugInsService>();
                m_engineToMetadatas = pluginsService.GetMetadataOfType<IWebEngineMetadata, AbstractIFWWebView>()
                    .ToLookup(k => k.WebEngine);
                // An empty lookup is logged but kept, so later calls do not query the plug-in
                // service again.
                if (m_engineToMetadatas.Count < 1)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "IFWDefaultWebPageViewControl : No WebEngine plugins found !", IFWLogPriority.High);
                }
            }
            
            IWebEngineMetadata metadata = null;
            // A missing name leaves metadata null, which leads to the error branch.
            if (m_engineToMetadatas.Contains(engineName))
            {
                metadata = m_engineToMetadatas[engineName].OrderByDescending(m => m.Priority).FirstOrDefault();
            }

            if (metadata != null)
            {
                m_refPARTWebBrowser.WebEngine = metadata.WebEngineType;
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "IFWDefaultWebPageViewControl : Cannot find the specified WebEngine !", IFWLogPriority.High);
                m_refPARTWebBrowser.WebEngine = null;
            }
        }

        /// <summary>
        /// Always removes the SizeChanged hook first, so only AssetRatio keeps it and entering
        /// AssetRatio again never adds it twice. AssetSize turns off the custom render size.
        /// FixedSize copies both dimensions. AssetRatio copies the width and computes the height
        /// from the on-screen ratio, truncated to an integer: 1280 × 300/400 gives 960.
        /// </summary>
        void UpdateRenderMode(RenderMode mode)
        {
            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.SizeChanged -= OnWebBrowserSizeChanged;
                if (mode == RenderMode.AssetSize)
                {
                    m_refPARTWebBrowser.UseCustomRenderSize = false;
                }
                else if (mode == RenderMode.FixedSize)
                {
                    m_refPARTWebBrowser.RenderHeight = TypedInterface.RenderHeight;
                    m_refPARTWebBrowser.RenderWidth = TypedInterface.RenderWidth;
                    m_refPARTWebBrowser.UseCustomRenderSize = true;
                }
                else if (mode == RenderMode.AssetRatio)
                {
                    m_refPARTWebBrowser.RenderWidth = TypedInterface.RenderWidth;
                    // Before layout ActualHeight is 0, so the ratio is skipped; once layout gives
                    // the browser a height, OnWebBrowserSizeChanged computes it.
                    if (m_refPARTWebBrowser.ActualHeight > 0)
                    {
                        double ratio = m_refPARTWebBrowser.ActualHeight / m_refPARTWebBrowser.ActualWidth;
                        m_refPARTWebBrowser.RenderHeight = (int)(ratio * m_refPARTWebBrowser.RenderWidth);
                    }
                    m_refPARTWebBrowser.SizeChanged += OnWebBrowserSizeChanged;
                    m_refPARTWebBrowser.UseCustomRenderSize = true;
                }
            }
        }

        /// <summary>
        /// InteractWithWebControl turns InteractWithContent on for the browser and
        /// InteractWithContent turns it off; other modes leave the current setting.
        /// </summary>
        void UpdateInteractionMode(IFWDefaultWebPageViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTWebBrowser != null)
            {
                switch (refAssetViewVM.InteractionMode)
                {
                    case InteractionMode.InteractWithWebControl:
                        m_refPARTWebBrowser.InteractWithContent = true;
                        break;
                    case InteractionMode.InteractWithContent:
                        m_refPARTWebBrowser.InteractWithContent = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Passes taps to the base recognizer only in ContainerTapsInside or ContainerTapsOutside;
        /// other relations skip base tap recognition.
        /// </summary>
        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            if (TypedInterface.ContainerContentRelation == ContainerContentRelations.ContainerTapsInside
                || TypedInterface.ContainerContentRelation == ContainerContentRelations.ContainerTapsOutside)
            {
                base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
            }
        }

        void ShowKeyboard()
        {
            // Show keyboard only at runtime and not at design time.
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>()
                && ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                // In design mode nothing happens; TryShowTemporaryKeyboard handles the keyboard
                // there.
                return;
            }

            // Records the open keyboard before the relation check, so a later move to an
            // interactive relation can restore edition.
            m_bKeyboardWasOpened = true;

            if (m_refPARTWebBrowser != null && TypedInterface != null)
            {
                // KeyboardShown is raised and edition started only when the content is
                // interactive.
                if (TypedInterface.ContainerContentRelation == ContainerContentRelations.ContainerCapturingFocusOrTapsInside
                    || TypedInterface.ContainerContentRelation == ContainerContentRelations.Content)
                {
                    TypedInterface.RaiseKeyboardShown();
                    TypedInterface.StartEdition();
                }
            }
        }

        void HideKeyboard()
        {
            // Cleared in all cases, so UpdateToContainerRelation does not restore edition after an
            // explicit close.
            m_bKeyboardWasOpened = false;

            if (m_refPARTWebBrowser != null && TypedInterface != null)
            {
                TypedInterface.RaiseKeyboardHidden();
                TypedInterface.StopEdition();
            }
        }

        /// <summary>
        /// Fetches a required part and throws with the part and type names when it is missing or of
        /// another type; the cast through object lets an unconstrained T be returned.
        /// </summary>
        T GetPART<T>(string name)
        {
            var part = GetTemplateChild(name);
            if (part == null || (part is T) == false)
                throw new Exception("An IFWWebPageRenderer must have a " + name + " with " + typeof(T).Name + " type");

            return (T)(object)part;
        }
        #endregion
        /// <summary>
        /// Sets Home to the page source and navigates there; with no page or no source, both get
        /// null. Then updates the navigation bar, whose state depends on having a source.
        /// </summary>
        void UpdateSource()
        {
            Uri uri = null;
            if (DomainComponent != null && DomainComponent.Source != null)
                uri = DomainComponent.Source;

            if (m_refPARTWebBrowser != null)
            {
                m_refPARTWebBrowser.Home = uri;
                m_refPARTWebBrowser.Navigate(uri);
            }

            // Update controls
            if (TypedInterface != null)
                UpdateShowNavigationBar(TypedInterface.ShowControls);
        }

        /// <summary>
        /// Injects the pressed key button's current value as text; the event is marked handled even
        /// when its source is not an input button.
        /// </summary>
        private void InputButtonSendKey(object sender, RoutedEventArgs e)
        {
            IFWKeyboardInputButton inputButton = e.OriginalSource as IFWKeyboardInputButton;

            if (inputButton != null)
            {
                string str = inputButton.GetCurrentKeyValue();

                ManageKeyboardStringInjection(str);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Empty or null strings are dropped. When nothing in this control's focus context has
        /// focus, the browser gets focus first, so the text goes to the page.
        /// </summary>
        private void ManageKeyboardStringInjection(string str)
        {
            if (String.IsNullOrEmpty(str))
                return;

            IInputableElement focusedElementInContext = IFWFocusContext.GetFocusedElementInContext(this);

            if (focusedElementInContext == null)
            {
                IFWFocusContext.SetIsFocusedInContext(m_refPARTWebBrowser);
                focusedElementInContext = IFWFocusContext.GetFocusedElementInContext(this);
            }

            if (focusedElementInContext != null)
                focusedElementInContext.InjectString(str);
        }

        /// <summary>
        /// Injects the system button's key; the event is always marked handled.
        /// </summary>
        private void SystemButtonSendKey(object sender, RoutedEventArgs e)
        {
            IFWKeyboardSystemButton systemButton = e.OriginalSource as IFWKeyboardSystemButton;

            if (systemButton != null)
            {
                Key key = systemButton.KeyValue;

                ManageKeyboardSystemKeyInjection(key);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Modifier keys on their own are not injected; every other key, Key.None included, goes to
        /// the focused element. A Return while the URL box has focus also navigates to the
        /// browser's CurrentUrl and ends edition, as OnTextCurrentURLKeyDown does.
        /// </summary>
        private void ManageKeyboardSystemKeyInjection(Key key)
        {
            if (key != Key.LeftAlt && key != Key.LeftCtrl && key != Key.LeftShift
                && key != Key.RightAlt && key != Key.RightCtrl && key != Key.RightShift)
            {
                IInputableElement focusedElementInContext = IFWFocusContext.GetFocusedElementInContext(this);

                if (focusedElementInContext != null)
                    focusedElementInContext.InjectKey(key);

                if (m_refPARTTextCurrentURL == focusedElementInContext && key == Key.Return && m_refPARTWebBrowser != null)
                {
                    m_refPARTWebBrowser.Navigate(m_refPARTWebBrowser.CurrentUrl);
                    m_isUrlTextFocused = false;
                    TypedInterface.StopEdition();
                }
            }
        }

        /// <summary>
        /// Acts only in design mode. When URL or web edition is allowed, it starts a temporary
        /// edition session that ends after c_KEYBOARD_FLASH_DURATION milliseconds. The previous
        /// timer is stopped first, which also calls StopEdition, so each change restarts the full
        /// interval.
        /// </summary>
        protected void TryShowTemporaryKeyboard()
        {
            // Show temporary keyboard when design time.
            if (TypedInterface != null && ServicesLocator.HasService<IIFWRuntimeService>()
                && ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                StopTemporaryKeyboardTimer(TypedInterface);

                // With no edition allowed, the StopEdition call above is all that happens.
                if (!TypedInterface.AllowUrlEdition && !TypedInterface.AllowWebEdition)
                {
                    return;
                }

                m_isTemporaryKeyboard = true;
                
                TypedInterface.StartEdition();

                // A new timer is created each time; the old one was dropped by
                // StopTemporaryKeyboardTimer.
                m_temporaryKeyboardTimer = new System.Windows.Threading.DispatcherTimer();
                m_temporaryKeyboardTimer.Interval = TimeSpan.FromMilliseconds(c_KEYBOARD_FLASH_DURATION);
                m_temporaryKeyboardTimer.Tick += OnTemporaryKeyboardTimerTick;
                m_temporaryKeyboardTimer.Start();
            }
        }

        /// <summary>
        /// Tears down the timer only while a temporary keyboard is active, but calls StopEdition on
        /// the given model in every case; OnTypedInterfaceChanged uses that for the outgoing model.
        /// </summary>
        protected void StopTemporaryKeyboardTimer(IFWDefaultWebPageViewVM typedInterface)
        {
            if (m_isTemporaryKeyboard && m_temporaryKeyboardTimer != null)
            {   
                m_isTemporaryKeyboard = false;
                
                m_temporaryKeyboardTimer.Stop();
                m_temporaryKeyboardTimer.Tick -= OnTemporaryKeyboardTimerTick;
                m_temporaryKeyboardTimer = null;
            }
            
            if (typedInterface != null)
                typedInterface.StopEdition();
        }

        /// <summary>
        /// The first tick stops and drops the timer, so it fires once.
        /// </summary>
        protected void OnTemporaryKeyboardTimerTick(object sender, EventArgs e)
        {
            StopTemporaryKeyboardTimer(TypedInterface);
        }

        /// <summary>
        /// Keeps the toggle in step with edition. When edition ends, the URL box drops its focus
        /// visuals and any temporary keyboard timer is stopped. Setting IsChecked raises
        /// OnKeyboardButtonIsCheckedChanged, whose guards find the state already matching.
        /// </summary>
        void OnAssetViewVMIsInEditionChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (TypedInterface == null)
                return;

            if (m_refPARTKeyboardButton != null)
                m_refPARTKeyboardButton.IsChecked = args.NewValue;

            if (!args.NewValue)
            {
                if (m_refPARTTextCurrentURL != null)
                    m_refPARTTextCurrentURL.UpdateFocusVisualState(false);

                if (m_isTemporaryKeyboard)
                    StopTemporaryKeyboardTimer(TypedInterface);
            }
        }

        /// <summary>
        /// Reads the mode from the current model, not from the event arguments.
        /// </summary>
        protected void OnAssetViewVMInteractionModeChanged(IFWTreeViewModel refSource, IFWInteractionModeChangedTreeEventArgs refArgs)
        {
            UpdateInteractionMode(TypedInterface);
        }

        /// <summary>
        /// Accepts only absolute URIs; a bare word with no scheme is ignored without error. Valid
        /// URIs go through the domain page's NavigateAction.
        /// </summary>
        private void OnOpenUrlCommand(object sender, StringEventArgs e)
        {
            if(m_refPARTWebBrowser != null)
            {
                Uri uri = null;
                if(Uri.TryCreate(e.Value, UriKind.Absolute, out uri))
                {
                    this.TypedInterface.DomainComponent.NavigateAction(uri);
                }
            }
        }

        private void OnInjectString(object sender, StringEventArgs e)
        {
            ManageKeyboardStringInjection(e.Value);
        }

        /// <summary>
        /// Maps the names Space, Back and Return to keys; any other name becomes Key.None, which
        /// ManageKeyboardSystemKeyInjection still injects.
        /// </summary>
        private void OnInjectKey(object sender, StringEventArgs e)
        {
            String value = e.Value;
            Key key;
            switch(value)
            {
                case "Space":
                    key = Key.Space;
                    break;
                case "Back":
                    key = Key.Back;
                    break;
                case "Return":
                    key = Key.Return;
                    break;
                default:
                    key = Key.None;
                    break;
            }
            ManageKeyboardSystemKeyInjection(key);
        }

        /// <summary>
        /// Tap and content-capturing relations end any edition, remembering it, place the bar
        /// outside, make the browser ignore hit tests, enable the controls only for
        /// ContainerCapturingContent, and hide the address bar. Content and
        /// ContainerCapturingFocusOrTapsInside restore remembered edition, place the bar inside
        /// when controls show, and re-enable everything. Every relation ends with a refresh of the
        /// URL bar and keyboard button.
        /// </summary>
        protected void UpdateToContainerRelation()
        {
            // Stays set for the whole method, so keyboard visual states changed meanwhile skip
            // their transitions.
            m_bIsFocusStateChanging = true;

            if (TypedInterface != null)
            {
                switch (TypedInterface.ContainerContentRelation)
                {
                    case ContainerContentRelations.ContainerTapsInside:
                    case ContainerContentRelations.ContainerTapsOutside:
                    case ContainerContentRelations.ContainerCapturingContent:

                        if (m_refPARTWebBrowser != null && TypedInterface != null && TypedInterface.IsInEdition)
                        {
                            // Records the edition before StopEdition, so returning to an
                            // interactive relation can start it again.
                            m_bKeyboardWasOpened = true;
                            TypedInterface.StopEdition();
                        }

                        VisualStateManager.GoToState(this, "NavigationBarPositionOutside", true);

                        if (m_refPARTWebBrowser != null)
                            m_refPARTWebBrowser.IsHitTestVisible = false;

                        // Only ContainerCapturingContent keeps the navigation controls usable
                        // while the browser ignores hit tests.
                        var isControlsContainerTemplatePart = TypedInterface.ContainerContentRelation == ContainerContentRelations.ContainerCapturingContent;
                        
                        if (m_refPARTControlsContainer != null)
                            m_refPARTControlsContainer.IsEnabled = isControlsContainerTemplatePart;

                        // Opacity 0 hides the address bar while it keeps its layout space.
                        if (m_refPARTAddressBar != null)
                            m_refPARTAddressBar.Opacity = 0;

                        break;
                    case ContainerContentRelations.Content:
                    case ContainerContentRelations.ContainerCapturingFocusOrTapsInside:
                        // Restarts edition only when it was remembered from an earlier relation or
                        // an open keyboard.
                        if (m_refPARTWebBrowser != null && TypedInterface != null && m_bKeyboardWasOpened)
                            TypedInterface.StartEdition();

                        m_bKeyboardWasOpened = false;

                        // The inside position is applied only when controls are shown; otherwise
                        // the previous bar position state stays.
                        if (TypedInterface.ShowControls)
                            VisualStateManager.GoToState(this, "NavigationBarPositionInside", true);

                        if (m_refPARTWebBrowser != null)
                            m_refPARTWebBrowser.IsHitTestVisible = true;
                        if (m_refPARTControlsContainer != null)
                            m_refPARTControlsContainer.IsEnabled = true;
                        if (m_refPARTAddressBar != null)
                            m_refPARTAddressBar.Opacity = 1;
                        break;
                }
            }

            UpdateUrlBar();
            UpdateKeyboardButton();

            m_bIsFocusStateChanging = false;
        }

        public override void Dispose()
        {
            // Cancels the pending named render task keyed by this control's hash code, then
            // disposes the URL box before the base disposal.
            Helpers.IFWNamedTask.CancelNamedTask(this.GetHashCode().ToString());
            if (m_refPARTTextCurrentURL != null)
                m_refPARTTextCurrentURL.DisposeGeneric();
            base.Dispose();
        }
        #endregion
    }
}
