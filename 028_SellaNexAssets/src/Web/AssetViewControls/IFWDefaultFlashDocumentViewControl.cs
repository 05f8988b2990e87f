/*
 * Hosts a Flash player template part and drives it from a typed view model and its domain
 * component. Play, pause, stop and reload requests arrive as routed commands, as command events
 * raised by the view model, or as template button clicks that call back into the view model. Each
 * path that reaches the player ends by syncing the visual state to the player's reported state.
 * Template parts are resolved in GetTemplateParts, wired in BindToTemplateParts, and unwired and
 * released in UnbindFromTemplateParts and ClearTemplateParts. View-model values are pushed onto
 * the parts by InitializeTemplatePartsFromAssetViewVM once the parts exist, then kept current
 * through change events subscribed in OnTypedInterfaceChanged. Keyboard handling toggles the view
 * model's edition mode and forwards injected strings and keys to the player.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Web.AssetViews;
using SellaNex.Assets.Web.Contracts;
using SellaNex.Commands;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using SellaNex.Styles.Strato.Controls;
using SellaNex.Assets.Attributes;
using SellaNex.WebBrowser;
using System.Windows.Media;
using SellaNex.Assets.DomainComponents;
using System.Windows.Threading;

namespace SellaNex.Assets.Web.AssetViewControls
{
    /// <summary>
    /// WPF template control of the <c>IFWDefaultFlashDocumentViewControl</c>
    /// </summary>
    [TemplateVisualState(Name = "Playing", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "Paused", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "Stopped", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "MediaFailed", GroupName = "IFWMediaStatesGroup")]    
    [TemplatePart(Name = "PART_FlashPlayer", Type = typeof (IFWFlashControl))]
    [TemplatePart(Name = "PART_PlayFeedback", Type = typeof (IFWStratoFeedback))]
    [TemplatePart(Name = "PART_PauseFeedback", Type = typeof (IFWStratoFeedback))]
    [TemplatePart(Name = "PART_RewindFeedback", Type = typeof (IFWStratoFeedback))]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_ManipulationFeedback", Type = typeof(IFWStratoFeedback))]
    [TemplatePart(Name = "PART_btnRewind", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnPause", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnPlay", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_ErrorFileName", Type = typeof(Run))]
    [TemplatePart(Name = "PART_InputHost", Type = typeof(IFWInputVisualControl))]
    [TemplatePart(Name = "PART_KeyboardOverlay", Type = typeof(Border))]
    [TemplateVisualState(Name = "NavigationBarVisible", GroupName = "NavigationBarStatesGroup")]
    [TemplateVisualState(Name = "NavigationBarHidden", GroupName = "NavigationBarStatesGroup")]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultFlashDocumentViewVM))]
    public class IFWDefaultFlashDocumentViewControl : IFWAbstractAssetViewControl<IFWDefaultFlashDocumentViewVM, IIFWFlashDocumentContract>
    {
        // Length of the temporary keyboard window in milliseconds. TryShowTemporaryKeyboard passes
        // it through TimeSpan.FromMilliseconds, so 3000 gives a three-second interval before
        // OnTemporaryKeyboardTimerTick ends edition.
        protected const double c_KEYBOARD_FLASH_DURATION = 3000d;

        // PlayFlash, PauseFlash and ReloadFlash run their feedback parts only while this is true;
        // the player actions themselves happen either way.
        protected bool m_bUserActionEnabled;
        // Timer and flag of the temporary keyboard window. TryShowTemporaryKeyboard sets both
        // together, and StopTemporaryKeyboardTimer tears the timer down only while the flag is
        // true.
        protected DispatcherTimer m_temporaryKeyboardTimer;
        protected bool m_isTemporaryKeyboard;

        // Template part references filled by GetTemplateParts. The optional ones may be null, so
        // each use below checks for null first.
        private IFWFlashControl m_refPARTFlashPlayer;
        private IFWStratoFeedback m_refPARTPlayFeedback;
        private IFWStratoFeedback m_refPARTPauseFeedback;
        private IFWStratoFeedback m_refPARTRewindFeedback;
        private IFWStratoButtonsBar m_refPARTControlsBar;
        private IFWButton m_refPARTbtnRewind;
        private IFWButton m_refPARTbtnPause;
        private IFWButton m_refPARTbtnPlay;
        private IFWStratoFeedback m_refPARTManipulationFeedback;
        private Run m_refPARTErrorFileName;
        // Resolved as an optional part. When it is absent, AllowKeyboard only changes the player's
        // simulated input settings, and edition can't be toggled from a button.
        protected IFWStratoToggleImageButton m_refPARTKeyboardButton;
        protected IFWInputVisualControl m_refPARTInputHost;
        protected Border m_refPARTKeyboardOverlay;

        static IFWDefaultFlashDocumentViewControl()
        {
            // Points the default style key at this type, so WPF looks up the theme style keyed by
            // this class rather than the base class style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (IFWDefaultFlashDocumentViewControl),
                                                     new FrameworkPropertyMetadata(typeof (IFWDefaultFlashDocumentViewControl)));
        }

        public IFWDefaultFlashDocumentViewControl()
            : base()
        {
            // Routed commands reaching this control run the same play, stop and pause paths as the
            // view model's command events. Their CanExecute handlers always report true, so this
            // control never disables these commands.
            CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.PlayFlash
                                                 , OnPlayFlash
                                                 , CanPlayFlash));
            CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.StopFlash
                                                 , OnStopFlash
                                                 , CanStopFlash));
            CommandBindings.Add(new CommandBinding(IFWWebBrowserCommands.PauseFlash
                                                 , OnPauseFlash
                                                 , CanPauseFlash));            
        }

        #region Commands handling

        private void OnPlayFlash(object source, EventArgs e)
        {
            PlayFlash();            
        }

        private void CanPlayFlash(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnStopFlash(object source, EventArgs e)
        {
            StopFlash();
        }

        private void CanStopFlash(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        
        private void OnPauseFlash(object source, EventArgs e)
        {
            PauseFlash();            
        }

        private void CanPauseFlash(object source, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        // Has no routed command binding; it is reached only through the view model's ReloadCommand
        // event.
        private void OnReloadFlash(object source, EventArgs e)
        {
            ReloadFlash();
        }

        #endregion

        #region Abstract members implementation

        // Moves the SourceChanged subscription from the old domain component to the new one, so at
        // most one component can redirect the player at a time. After subscribing, UpdateSource
        // pushes the current source right away instead of waiting for the next change.
        protected override void OnDomainComponentChanged(IIFWFlashDocumentContract refOldValue, IIFWFlashDocumentContract refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnDomainComponentSourceChanged;
            }           
            
            base.OnDomainComponentChanged(refOldValue, refNewValue);            

            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnDomainComponentSourceChanged;               
                UpdateSource(TypedInterface);
            }
        }

        protected override void OnTypedInterfaceChanged(IFWDefaultFlashDocumentViewVM oldInterface, IFWDefaultFlashDocumentViewVM newInterface)
        {

            // Runs the base logic first, then detaches every handler from the old view model and
            // attaches the same set to the new one. Each += below has a matching -=, so a replaced
            // view model no longer drives this control.
            base.OnTypedInterfaceChanged(oldInterface, newInterface);

            if (oldInterface != null)
            {
                oldInterface.PlayCommand -= OnPlayFlash;
                oldInterface.PauseCommand -= OnPauseFlash;
                oldInterface.StopCommand -= OnStopFlash;
                oldInterface.ReloadCommand -= OnReloadFlash;
                oldInterface.ContainerContentRelationChanged -= OnAssetViewVMContainerContentRelationChanged;
                oldInterface.ShowControlsChanged -= OnAssetViewVMShowControlsChanged;
                oldInterface.ControlsFillColorChanged -= OnAssetViewVMControlsFillColorChanged;
                oldInterface.ControlsOutlineColorChanged -= OnAssetViewVMControlsOutlineColorChanged;
                oldInterface.ControlsRadiusChanged -= OnAssetViewVMControlsRadiusChanged;
                oldInterface.ControlsFlatChanged -= OnAssetViewVMControlsFlatChanged;
                oldInterface.ControlsShadowChanged -= OnAssetViewVMControlsShadowChanged;
                oldInterface.AllowKeyboardChanged -= OnAssetViewVMAllowKeyboardChanged;
                oldInterface.KeyboardChanged -= OnAssetViewVMKeyboardChanged;
                oldInterface.InputHostIsEnabledChanged -= OnAssetViewVMInputHostIsEnabledChanged;
                oldInterface.IsTransparentChanged -= OnAssetView_IsTransparentChanged;
                oldInterface.RenderHeightChanged -= OnAssetViewVMRenderHeightChanged;
                oldInterface.RenderWidthChanged -= OnAssetViewVMRenderWidthChanged;
                oldInterface.RenderModeChanged -= OnAssetViewVMRenderModeChanged;
                oldInterface.WebEngineChanged -= OnAssetViewVM_WebEngineChanged;
                oldInterface.UseCustomRenderSizeChanged -= OnAssetViewVMCustomRenderSizeChanged;
                oldInterface.CurrentInputVisualChanged -= OnCurrentInpuVisualChanged;
                oldInterface.InjectStringCommand -= OnInjectString;
                oldInterface.InjectKeyCommand -= OnInjectKey;
                // Besides clearing any running temporary keyboard window, this always calls
                // StopEdition on the outgoing view model, so it is not left in edition mode.
                StopTemporaryKeyboardTimer(oldInterface);                
            }

            if (newInterface != null)
            {
                // Pushes the new view model's current values onto the parts before its change
                // events are hooked. This does nothing if the template has not been applied yet.
                InitializeTemplatePartsFromAssetViewVM(newInterface);

                newInterface.PlayCommand += OnPlayFlash;
                newInterface.PauseCommand += OnPauseFlash;
                newInterface.StopCommand += OnStopFlash;
                newInterface.ReloadCommand += OnReloadFlash;
                newInterface.ContainerContentRelationChanged += OnAssetViewVMContainerContentRelationChanged;
                newInterface.ShowControlsChanged += OnAssetViewVMShowControlsChanged;
                newInterface.ControlsFillColorChanged += OnAssetViewVMControlsFillColorChanged;
                newInterface.ControlsOutlineColorChanged += OnAssetViewVMControlsOutlineColorChanged;
                newInterface.ControlsRadiusChanged += OnAssetViewVMControlsRadiusChanged;
                newInterface.ControlsFlatChanged += OnAssetViewVMControlsFlatChanged;
                newInterface.ControlsShadowChanged += OnAssetViewVMControlsShadowChanged;
                newInterface.AllowKeyboardChanged += OnAssetViewVMAllowKeyboardChanged;
                newInterface.KeyboardChanged += OnAssetViewVMKeyboardChanged;
                newInterface.InputHostIsEnabledChanged += OnAssetViewVMInputHostIsEnabledChanged;
                newInterface.IsTransparentChanged += OnAssetView_IsTransparentChanged;
                newInterface.RenderModeChanged += OnAssetViewVMRenderModeChanged;                
                newInterface.RenderHeightChanged += OnAssetViewVMRenderHeightChanged;
                newInterface.RenderWidthChanged += OnAssetViewVMRenderWidthChanged;
                newInterface.WebEngineChanged += OnAssetViewVM_WebEngineChanged;
                newInterface.UseCustomRenderSizeChanged += OnAssetViewVMCustomRenderSizeChanged;
                newInterface.CurrentInputVisualChanged += OnCurrentInpuVisualChanged;
                newInterface.InjectStringCommand += OnInjectString;
                newInterface.InjectKeyCommand += OnInjectKey;
            }
        }

        // Gives the input host the view model's current input visual. A non-null visual moves to
        // the KeyboardOpen state and null moves to KeyboardClosed. Nothing happens when the input
        // host part is missing.
        protected virtual void OnCurrentInpuVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWInputVisualVM> args)
        {
            if (m_refPARTInputHost != null)
            {
                m_refPARTInputHost.ViewModel = args.NewValue;
                if (m_refPARTInputHost.ViewModel != null)
                {
                    VisualStateManager.GoToState(this, "KeyboardOpen", true);
                }
                else
                {
                    VisualStateManager.GoToState(this, "KeyboardClosed", true);
                }
            }
        }

        private void OnAssetViewVM_WebEngineChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateWebEngine(args.NewValue);
        }
        
        private void OnAssetViewVMRenderModeChanged(object sender, IFWPropertyChangedEventArgs<RenderMode> args)
        {
            UpdateRenderMode(args.NewValue);
        }

        private void UpdateRenderMode(RenderMode mode)
        {
        }

        // Applies AllowKeyboard in three places: the keyboard button's visibility, the player's
        // simulated letter and modifier input, and, when true, a temporary keyboard window (which
        // only acts in design mode).
        private void UpdateAllowKeyboard(bool value)
        {
            if (m_refPARTKeyboardButton != null)
            {
                m_refPARTKeyboardButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.SimulatePhysicalInputsLetters = value;
                m_refPARTFlashPlayer.SimulatePhysicalInputsModifiers = value;
            }
            if (value)
            {
                TryShowTemporaryKeyboard();
            }
        }

        // Custom size on copies the view model's RenderHeight and RenderWidth. Custom size off
        // falls back to the domain component's FlashHeight and FlashWidth. For example, with
        // FlashWidth 800 and FlashHeight 600, switching custom size off restores 800x600 whatever
        // custom values were set.
        private void OnAssetViewVMCustomRenderSizeChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_refPARTFlashPlayer != null)
            {
                if (args.NewValue && TypedInterface != null)
                {
                    m_refPARTFlashPlayer.RenderHeight = TypedInterface.RenderHeight;
                    m_refPARTFlashPlayer.RenderWidth = TypedInterface.RenderWidth;
                }
                else if(DomainComponent != null)
                {
                    m_refPARTFlashPlayer.RenderHeight = DomainComponent.FlashHeight;
                    m_refPARTFlashPlayer.RenderWidth = DomainComponent.FlashWidth;
                }
            }
        }

        private void OnAssetViewVMRenderWidthChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            // Width and height edits reach the player only while UseCustomRenderSize is true;
            // otherwise the domain component's size stays in force.
            if (m_refPARTFlashPlayer != null && TypedInterface.UseCustomRenderSize)
            {
                m_refPARTFlashPlayer.RenderWidth = args.NewValue;
            }
        }

        private void OnAssetViewVMRenderHeightChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            if (m_refPARTFlashPlayer != null && TypedInterface.UseCustomRenderSize)
            {
                m_refPARTFlashPlayer.RenderHeight = args.NewValue;
            }
        }

        protected void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            // ShowControls is reapplied after the relation changes because UpdateShowControls
            // forces the bar hidden in previewing relations. Without this second call, a bar
            // hidden during preview would stay hidden after returning to a displaying relation.
            UpdateOnContainerState(args.NewValue);
            UpdateShowControls(TypedInterface.ShowControls);
        }

        protected virtual void OnAssetViewVMShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateShowControls(args.NewValue);
        }

        private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsFlat(args.NewValue);
        }
        
        private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateControlsRadius(args.NewValue);
        }
        
        private void OnAssetViewVMControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsOutlineColor(args.NewValue);
        }
        
        private void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsFillColor(args.NewValue);
        }

        private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsShadow(args.NewValue);
        }

        private void OnAssetViewVMAllowKeyboardChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateAllowKeyboard(args.NewValue);
        }

        protected void OnAssetViewVMKeyboardChanged(object sender, IFWPropertyChangedEventArgs<IFWKeyboardType> args)
        {
            // A changed keyboard type restarts the temporary keyboard window so the new keyboard
            // is shown briefly.
            TryShowTemporaryKeyboard();
        }

        private void OnAssetViewVMInputHostIsEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Enabling or disabling the input host also restarts the temporary keyboard window.
            TryShowTemporaryKeyboard();
        }

        private void OnAssetView_IsTransparentChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_refPARTFlashPlayer != null)
            {
                this.m_refPARTFlashPlayer.IsTransparent = args.NewValue;
            }
        }

        // Reloads the player, plays the rewind feedback when user actions are enabled, syncs the
        // visual state, then raises Reloaded on the view model. Without a player the whole method
        // is skipped and no event is raised.
        protected void ReloadFlash()
        {
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.ReloadFlash();

                if (m_bUserActionEnabled && m_refPARTRewindFeedback != null)
                    m_refPARTRewindFeedback.DoFeedback(ServicesLocator);

                UpdatePlayingVisualState();
                
                TypedInterface.RaiseReloaded();
            }
        }

        // Same pattern as ReloadFlash, but stop has no feedback part.
        protected void StopFlash()
        {
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.StopFlash();

                UpdatePlayingVisualState();

                TypedInterface.RaiseStopped();
            }
        }

        // Play starts the player, runs the play feedback if enabled, syncs the visual state and
        // raises Playing on the view model. All of this happens only when the player part exists.
        protected void PlayFlash()
        {
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.PlayFlash();

                if (m_bUserActionEnabled && m_refPARTPlayFeedback != null)
                    m_refPARTPlayFeedback.DoFeedback(ServicesLocator);

                UpdatePlayingVisualState();

                TypedInterface.RaisePlaying();
            }
        }

        // Mirrors PlayFlash with the pause feedback and the Paused event.
        protected void PauseFlash()
        {
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.PauseFlash();

                if (m_bUserActionEnabled && m_refPARTPauseFeedback != null)
                    m_refPARTPauseFeedback.DoFeedback(ServicesLocator);

                UpdatePlayingVisualState();

                TypedInterface.RaisePaused();
            }
        }
        
        #endregion

        #region Private methods       

        // A source change on the domain component navigates the player straight to the new source,
        // unlike UpdateSource, which only sets Home. It needs the view model, its domain component
        // and the player all present.
        protected void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (TypedInterface != null && TypedInterface.DomainComponent != null && m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.Navigate(TypedInterface.DomainComponent.Source);
                UpdatePlayingVisualState();
            }
        }

        // Template buttons don't touch the player here; they route the request through the view
        // model's Reload, Pause and Play.
        protected void OnRewindButtonClickClick(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null)
            {
                return;
            }

            TypedInterface.Reload();
        }
        
        protected void OnPauseButtonClick(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null)
            {
                return;
            }

            TypedInterface.Pause();            

        }
        
        protected void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null)
            {
                return;
            }

            TypedInterface.Play();
            
        }

        // The keyboard overlay's height becomes the bottom edge of the player's
        // TranslateBoundaries. For example, an overlay 300 units high gives Thickness(0, 0, 0,
        // 300) and leaves the sides and top at zero.
        private void OnKeyboardOverlaySizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.TranslateBoundaries = new Thickness(0, 0, 0, e.NewSize.Height);
            }
        }

        // Mirrors the keyboard state reported by the web control. Open sets the player's
        // IsKeyboardOpen and starts edition; closed reverses both through HideKeyboard.
        private void OnWebControlKeyboardStateChanged(object sender, RoutedEventArgs e)
        {
            var webControl = sender as IFWWebControl;

            if (webControl.IsKeyboardOpen)
            {
                ShowKeyboard();
            }
            else
            {
                HideKeyboard();
            }
        }

        // Shows the local path of the failing source in the error text when that part and the
        // domain component exist. The MediaFailed state is entered even if they do not.
        private void OnSWFFailedToLoad(object source, RoutedEventArgs e)
        {
            if (m_refPARTErrorFileName != null && TypedInterface != null && TypedInterface.DomainComponent != null)
            {
                m_refPARTErrorFileName.Text = TypedInterface.DomainComponent.Source.LocalPath;
            }

            VisualStateManager.GoToState(this, "MediaFailed", true);
        }

        // When loading finishes, the domain component's IsLoading is cleared. If the component is
        // also an IFWMediaVM, its file status is marked Existing.
        private void OnFlashPlayerFinishLoading(object sender, RoutedEventArgs e)
        {
            if (DomainComponent != null)
            {
                DomainComponent.IsLoading = false;
                if (DomainComponent is IFWMediaVM)
                {
                    (DomainComponent as IFWMediaVM).FileExistingStatus = IFWFileExistingStatus.Existing;
                }
            }
        }

        #endregion

        #region Template methods oveload

        public override void OnApplyTemplate()
        {
            // After the template is applied, the visual state is set to match the player's current
            // state, so a fresh template does not start in a stale media state.
            base.OnApplyTemplate();

            UpdatePlayingVisualState();
        }
        
        // Removes exactly the handlers that BindToTemplateParts adds, part by part, skipping parts
        // that were never found.
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTbtnRewind != null)
            {
                m_refPARTbtnRewind.Click -= OnRewindButtonClickClick;
            }

            if (m_refPARTbtnPause != null)
            {
                m_refPARTbtnPause.Click -= OnPauseButtonClick;
            }

            if (m_refPARTbtnPlay != null)
            {
                m_refPARTbtnPlay.Click -= OnPlayButtonClick;
            }

            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.FinishLoading -= OnFlashPlayerFinishLoading;
                m_refPARTFlashPlayer.KeyboardStateChanged -= OnWebControlKeyboardStateChanged;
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
        }

        protected override void GetTemplateParts()
        {
            // Passing true makes GetPART throw when a part is missing or has the wrong type. The
            // player and the three buttons are required; the rest are optional and may come back
            // null.
            m_refPARTFlashPlayer = GetPART<IFWFlashControl>("PART_FlashPlayer", true);
            m_refPARTPlayFeedback = GetPART<IFWStratoFeedback>("PART_PlayFeedback", false);
            m_refPARTPauseFeedback = GetPART<IFWStratoFeedback>("PART_PauseFeedback", false);
            m_refPARTRewindFeedback = GetPART<IFWStratoFeedback>("PART_RewindFeedback", false);
            m_refPARTControlsBar = GetPART<IFWStratoButtonsBar>("PART_ControlsBar", false);
            m_refPARTbtnRewind = GetPART<IFWButton>("PART_btnRewind", true);
            m_refPARTbtnPause = GetPART<IFWButton>("PART_btnPause", true);
            m_refPARTbtnPlay = GetPART<IFWButton>("PART_btnPlay", true);
            m_refPARTManipulationFeedback = GetPART<IFWStratoFeedback>("PART_ManipulationFeedback", false);
            m_refPARTErrorFileName = GetPART<Run>("PART_ErrorFileName", false);
            m_refPARTKeyboardButton = GetPART<IFWStratoToggleImageButton>("PART_KeyboardButton", false);
            m_refPARTKeyboardOverlay = GetPART<Border>("PART_KeyboardOverlay", false);
            // Fetched with an as-cast, so a missing or mistyped input host yields null rather than
            // an exception. When present, it receives this control's ServicesLocator.
            m_refPARTInputHost = GetTemplateChild("PART_InputHost") as IFWInputVisualControl;

            if (m_refPARTInputHost != null)
            {
                m_refPARTInputHost.ServicesLocator = ServicesLocator;
            }
        }

        protected override void ClearTemplateParts()
        {
            // The player is disposed before its reference is dropped; the other parts are only
            // released.
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.Dispose();
                m_refPARTFlashPlayer = null;
            }

            m_refPARTPlayFeedback = null;
            m_refPARTPauseFeedback = null;
            m_refPARTRewindFeedback = null;
            m_refPARTControlsBar = null;
            m_refPARTbtnRewind = null;
            m_refPARTbtnPause = null;
            m_refPARTbtnPlay = null;
            m_refPARTKeyboardButton = null;
            m_refPARTManipulationFeedback = null;
        }

        protected override void BindToTemplateParts()
        {
            // Hooks the player's loading and keyboard events, the three button clicks, the
            // overlay's size and both toggle events of the keyboard button, skipping any missing
            // part.
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.FinishLoading += OnFlashPlayerFinishLoading;
                m_refPARTFlashPlayer.KeyboardStateChanged += OnWebControlKeyboardStateChanged;
            }

            if (m_refPARTbtnRewind != null)
            {
                m_refPARTbtnRewind.Click += OnRewindButtonClickClick;
            }

            if (m_refPARTbtnPause != null)
            {
                m_refPARTbtnPause.Click += OnPauseButtonClick;
            }

            if (m_refPARTbtnPlay != null)
            {
                m_refPARTbtnPlay.Click += OnPlayButtonClick;
            }

            if (m_refPARTKeyboardOverlay != null)
            {
                m_refPARTKeyboardOverlay.SizeChanged += OnKeyboardOverlaySizeChanged;
            }

            if (m_refPARTKeyboardButton != null)
            {
                m_refPARTKeyboardButton.Checked += OnKeyboardButtonIsCheckedChanged;
                m_refPARTKeyboardButton.Unchecked += OnKeyboardButtonIsCheckedChanged;
            }
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultFlashDocumentViewVM refAssetViewVM)
        {
            // Does nothing until template parts are resolved. After that it pushes the full set of
            // view-model values onto the parts, starting with the source.
            if (AreTemplatePartsResolved)
            {
                UpdateSource(refAssetViewVM);

                if (refAssetViewVM != null)
                {
                    if (refAssetViewVM.DomainComponent != null)
                    {
                        refAssetViewVM.DomainComponent.IsLoading = false;
                        // The domain size is applied only when custom size is off; the block below
                        // covers the custom case. This way the player ends with exactly one of the
                        // two sizes.
                        if (m_refPARTFlashPlayer != null && !refAssetViewVM.UseCustomRenderSize)
                        {
                            m_refPARTFlashPlayer.RenderHeight = refAssetViewVM.DomainComponent.FlashHeight;
                            m_refPARTFlashPlayer.RenderWidth = refAssetViewVM.DomainComponent.FlashWidth;
                        }
                        
                    }

                    if (m_refPARTFlashPlayer != null)
                    {
                        if (refAssetViewVM.UseCustomRenderSize)
                        {
                            m_refPARTFlashPlayer.RenderHeight = refAssetViewVM.RenderHeight;
                            m_refPARTFlashPlayer.RenderWidth = refAssetViewVM.RenderWidth;
                        }
                        m_refPARTFlashPlayer.IsTransparent = refAssetViewVM.IsTransparent;
                    }


                    // Reapplies every styling and behavior value, so a control that gets its
                    // template late still matches the view model.
                    UpdateOnContainerState(refAssetViewVM.ContainerContentRelation);
                    UpdateShowControls(refAssetViewVM.ShowControls);
                    UpdateControlsFillColor(refAssetViewVM.ControlsFillColor);
                    UpdateControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
                    UpdateControlsRadius(refAssetViewVM.ControlsRadius);
                    UpdateControlsFlat(refAssetViewVM.ControlsFlat);
                    UpdateControlsShadow(refAssetViewVM.ControlsShadow);
                    UpdateWebEngine(refAssetViewVM.WebEngine);                    
                    UpdateRenderMode(refAssetViewVM.RenderMode);
                    UpdateAllowKeyboard(refAssetViewVM.AllowKeyboard);
                }
            }
        }

        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            // Tap recognition goes to the base class only in previewing relations. In displaying
            // relations taps are swallowed here, and UpdateOnContainerState makes the player
            // itself hit-test visible instead.
            if (TypedInterface.ContainerContentRelation == ContainerContentRelations.PartiallyPreviewing ||
                TypedInterface.ContainerContentRelation == ContainerContentRelations.Previewing)
            {
                base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
            }
        }

        #endregion

        // Opens the player's keyboard and starts edition. Nothing happens without a player.
        private void ShowKeyboard()
        {
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.IsKeyboardOpen = true;

                if (TypedInterface != null)
                {
                    TypedInterface.StartEdition();
                }
            }
        }

        // Closes the player's keyboard and stops edition. Nothing happens without a player.
        private void HideKeyboard()
        {
            if (m_refPARTFlashPlayer != null)
            {
                m_refPARTFlashPlayer.IsKeyboardOpen = false;

                if (TypedInterface != null)
                {
                    TypedInterface.StopEdition();
                }
            }
        }

        // Acts only in design mode, meaning the runtime service is registered and reports
        // IsInDesignMode, and only with a view model. It first ends any running window and
        // edition. Then, if AllowKeyboard is true, it starts edition and a fresh 3000 ms timer, so
        // repeated calls within three seconds restart the window instead of stacking timers.
        protected void TryShowTemporaryKeyboard()
        {
            if (TypedInterface != null &&
                ServicesLocator.HasService<IIFWRuntimeService>() &&
                ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
            {
                StopTemporaryKeyboardTimer(TypedInterface);

                if (TypedInterface.AllowKeyboard == false)
                {
                    return;
                }

                m_isTemporaryKeyboard = true;

                TypedInterface.StartEdition();

                m_temporaryKeyboardTimer = new DispatcherTimer();
                m_temporaryKeyboardTimer.Interval = TimeSpan.FromMilliseconds(c_KEYBOARD_FLASH_DURATION);
                m_temporaryKeyboardTimer.Tick += OnTemporaryKeyboardTimerTick;
                m_temporaryKeyboardTimer.Start();                
            }
        }

        // Stops the timer and unhooks Tick before dropping the reference, so the discarded timer
        // can't call back. StopEdition runs even when no window was active.
        protected void StopTemporaryKeyboardTimer(IFWDefaultFlashDocumentViewVM typedInterface)
        {
            if (m_isTemporaryKeyboard && m_temporaryKeyboardTimer != null)
            {
                m_isTemporaryKeyboard = false;

                m_temporaryKeyboardTimer.Stop();
                m_temporaryKeyboardTimer.Tick -= OnTemporaryKeyboardTimerTick;
                m_temporaryKeyboardTimer = null;
            }

            if (typedInterface != null)
            {
                typedInterface.StopEdition();
            }
        }

        // Ends the window after the first tick, because StopTemporaryKeyboardTimer stops and
        // discards the timer.
        protected void OnTemporaryKeyboardTimerTick(object sender, EventArgs e)
        {
            StopTemporaryKeyboardTimer(TypedInterface);
        }

        // Sets the player's Home only for an absolute URI; a relative or null source leaves the
        // previous Home. The visual state is synced either way.
        protected void UpdateSource(IFWDefaultFlashDocumentViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && refAssetViewVM.DomainComponent != null && m_refPARTFlashPlayer != null)
            {
                if (refAssetViewVM.DomainComponent.Source != null && TypedInterface.DomainComponent.Source.IsAbsoluteUri)
                {
                    m_refPARTFlashPlayer.Home = refAssetViewVM.DomainComponent.Source;
                }

                UpdatePlayingVisualState();
            }
        }

        // Checked and Unchecked share this handler. A true IsChecked starts edition, while false
        // or indeterminate stops it, each only if the edition state actually differs.
        protected void OnKeyboardButtonIsCheckedChanged(object sender, RoutedEventArgs e)
        {
            if (TypedInterface == null)
            {
                return;
            }

            if (m_refPARTKeyboardButton == null)
            {
                return;
            }

            if (m_refPARTKeyboardButton.IsChecked.HasValue && m_refPARTKeyboardButton.IsChecked.Value)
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

        // Maps the player state to a visual state. Any other player state falls to default and
        // leaves the current visual state, so for example MediaFailed stays.
        protected void UpdatePlayingVisualState()
        {
            if (m_refPARTFlashPlayer != null)
            {
                switch (m_refPARTFlashPlayer.State)
                {
                    case FlashPlayerState.Playing:
                        VisualStateManager.GoToState(this, "Playing", true);
                        break;
                    case FlashPlayerState.Stopped:
                        VisualStateManager.GoToState(this, "Stopped", true);
                        break;
                    case FlashPlayerState.Paused:
                        VisualStateManager.GoToState(this, "Paused", true);
                        break;
                    default:
                        break;
                }
            }
        }

        // Only Displaying and PartiallyDisplaying run the manipulation feedback and make the
        // player hit-test visible. Every other relation, including both previewing ones, turns the
        // player's hit testing off. Nothing happens before the parts are resolved.
        protected void UpdateOnContainerState(ContainerContentRelations state)
        {
            if (AreTemplatePartsResolved)
            {
                var bHitTest = false;

                switch (state)
                {
                    case ContainerContentRelations.Displaying:
                    case ContainerContentRelations.PartiallyDisplaying:
                        if (m_refPARTManipulationFeedback != null)
                        {
                            m_refPARTManipulationFeedback.DoFeedback(ServicesLocator);
                        }
                        bHitTest = true;
                        break;
                }

                if (m_refPARTFlashPlayer != null)
                {
                    m_refPARTFlashPlayer.IsHitTestVisible = bHitTest;
                }
            }
        }

        // Virtual so derived controls can change the visibility rules. Without the bar part or a
        // view model, the request is ignored.
        protected virtual void UpdateShowControls(bool bShowControls)
        {
            if (m_refPARTControlsBar == null)
            {
                return;
            }

            if (TypedInterface == null)
            {
                return;
            }

            // Container content relation is either being display (previewing) or mediaplayer is a group member,
            // the control bar must be hidden (prevent it from being shown by duplication and will never be shown)
            if (TypedInterface.ContainerContentRelation == ContainerContentRelations.PartiallyPreviewing ||
                TypedInterface.ContainerContentRelation == ContainerContentRelations.Previewing)
            {
                bShowControls = false;
            }
            
            m_refPARTControlsBar.Visibility = (bShowControls) ? Visibility.Visible : Visibility.Collapsed;
        }

        // Copies the alpha, red, green and blue channels into a WPF Color. A null color leaves the
        // current background unchanged.
        protected void UpdateControlsFillColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BackgroundColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        // Same channel copy as the fill color, applied to the bar's border.
        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BorderColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsRadius(double dRadius)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.CornerRadius = dRadius;
            }
        }

        // Flat hides both volume layers of the bar, and non-flat shows both.
        protected void UpdateControlsFlat(bool bControlsFlat)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTControlsBar.IsVolume2Visible = !bControlsFlat;
            }
        }

        protected void UpdateControlsShadow(bool bControlsShadow)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsShadowVisible = bControlsShadow;
            }
        }

        // Static lookup shared by every instance. It is built on the first UpdateWebEngine call
        // that has a player, from plugin metadata for AbstractIFWWebView keyed by engine name, and
        // it is not rebuilt afterwards.
        private static ILookup<string, IWebEngineMetadata> m_engineToMetadatas = null;

        private void UpdateWebEngine(string engineName)
        {
            if (m_refPARTFlashPlayer != null)
            {

                if (m_engineToMetadatas == null)
                {
                    var pluginService = ServicesLocator.Resolve<IIFWPlugInsService>();
                    m_engineToMetadatas = pluginService.GetMetadataOfType<IWebEngineMetadata, AbstractIFWWebView>().ToLookup(k => k.WebEngine);
                }

                IWebEngineMetadata engineMetaData = null;
                // When several plugins share a name, the highest Priority wins; for example,
                // priorities 1 and 5 pick the 5. An unknown name sets the player's WebEngine to
                // null.
                if (m_engineToMetadatas.Contains(engineName))
                {
                    engineMetaData = m_engineToMetadatas[engineName].OrderByDescending(m => m.Priority).FirstOrDefault();
                }

                if (engineMetaData != null)
                {
                    m_refPARTFlashPlayer.WebEngine = engineMetaData.WebEngineType;
                }
                else
                {
                    m_refPARTFlashPlayer.WebEngine = null;
                }
            }
        }


        // For a critical part, a missing or mistyped child throws with a message naming the part
        // and the expected type. For a non-critical one, a missing child returns null.
        private T GetPART<T>(string name, bool isCritical)
        {
            var templatePart = GetTemplateChild(name);

            if (isCritical && (templatePart == null || !(templatePart is T)))
            {
                throw new Exception("An IFWFlashDocumentViewControl must have a " + name + " with " + typeof(T).Name + " type");
            }

            return (T)(object)templatePart;
        }

        private void OnInjectString(object sender, StringEventArgs e)
        {
            ManageKeyboardStringInjection(e.Value);
        }

        // Only "Space", "Back" and "Return" map to keys. Any other string becomes Key.None, which
        // is still passed to ManageKeyboardSystemKeyInjection.
        private void OnInjectKey(object sender, StringEventArgs e)
        {
            string keyString = e.Value;
            Key key;
            switch (keyString)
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

        // Takes the current value from the keyboard input button that raised the event and injects
        // it as a string. The event is marked handled even when the source is not such a button.
        private void InputButtonSendKey(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as IFWKeyboardInputButton;
            if (button != null)
            {
                string key = button.GetCurrentKeyValue();
                ManageKeyboardStringInjection(key);
            }
            e.Handled = true;
        }

        private void ManageKeyboardStringInjection(string str)
        {
            // Empty strings are dropped before they reach the player.
            if (str.Length < 1)
            {
                return;
            }

            if (null != m_refPARTFlashPlayer)
            {
                m_refPARTFlashPlayer.InjectString(str);
            }
        }

        // Same pattern as InputButtonSendKey, but sends the system button's Key value through the
        // key path.
        private void SystemButtonSendKey(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as IFWKeyboardSystemButton;
            if (button != null)
            {
                Key key = button.KeyValue;
                ManageKeyboardSystemKeyInjection(key);
            }
            e.Handled = true;
        }

        private void ManageKeyboardSystemKeyInjection(Key key)
        {
            // Left and right Alt, Ctrl and Shift are filtered out. Every other key, including
            // Key.None, goes to the player when it exists.
            if (key != Key.LeftAlt && key != Key.LeftCtrl && key != Key.LeftShift &&
            key != Key.RightAlt && key != Key.RightCtrl && key != Key.RightShift)
            {
                if (m_refPARTFlashPlayer != null)
                {
                    m_refPARTFlashPlayer.InjectKey(key);
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
