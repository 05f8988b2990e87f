/*
 * Keeps three content layers, a background host, an annotation toolbar and an input host container
 * in step with a screen view model. When the typed view model is replaced, OnTypedInterfaceChanged
 * moves every event subscription from the old model to the new one. Those events then drive the
 * toolbar's visibility, open state and centred position, and the input container's binding,
 * layout, show and hide. Derived classes supply the input container model and its layout through
 * three abstract members, while template parts are fetched, bound, unbound and disposed through
 * base overrides. Mouse and touch share one path: press captures the device, gaining capture
 * starts a gesture, moves feed it, and release drops capture, which ends it.
 */
#region Using Directives

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Surface.Presentation.Input;

using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common;
using SellaNex.Controls.Common.Annotations;
using SellaNex.MGRE.Gestures;
using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.Interfaces.Closable;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Events;
using SellaNex.Helpers;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.Presentation.Views;
using SellaNex.Presentation.Visuals.Screen;

using SellaNex.Styles.Strato.Controls;

#endregion

namespace SellaNex.Presentation.View
{
    [TemplatePart(Name = "PART_MiddleLayer", Type = typeof(LayerControl))]
    [TemplatePart(Name = "PART_AnnotationControl", Type = typeof(IFWAnnotationControl))]
    [TemplatePart(Name = "PART_InputHostContainer", Type = typeof(IIFWContainerControl))]
    [TemplatePart(Name = "PART_TopLayer", Type = typeof(LayerControl))]
    [TemplatePart(Name = "PART_AnnotationToolBarContainer", Type = typeof(IIFWClosable))]
    [TemplatePart(Name = "PART_AnnotationToolBar", Type = typeof(IFWInkCanvasToolBar))]
    [TemplatePart(Name = "PART_BackgroundHost", Type = typeof(ContentControl))]
    [TemplatePart(Name = "PART_BottomLayer", Type = typeof(LayerControl))]
	public abstract partial class ScreenViewControl<T> : IFWAbstractViewControl<T> where T : ScreenViewVM
	{
        #region Protected/Internal Fields
        /// <summary>
        /// Delay in milliseconds before the placeholder request context set in design mode is
        /// removed again; each input configuration change restarts this countdown.
        /// </summary>
        protected const int TEMPO_DESIGNMODE_INPUT = 3000;

        /// <summary>
        /// True while OnAnnotationToolbarContainerSizeChanged is subscribed, so repeated position
        /// updates on an unmeasured toolbar add the handler only once. It is reset when the handler
        /// removes itself or when the template parts are unbound.
        /// </summary>
        private bool m_bHandlesAnnotationToolbarSizeChanged = false;
        /// <summary>
        /// Created on the first design-mode configuration change and reused afterwards. Its Elapsed
        /// event runs on a pool thread, so its handler marshals to the dispatcher. Dispose stops
        /// and unhooks it.
        /// </summary>
        protected System.Timers.Timer m_refTemporaryDesignModeInputTimer = null;
        protected int m_refLastDesignModeInputConfigurationChanges = 0;
        /// <summary>
        /// Placeholder String-typed context, created once in design mode with the runtime language,
        /// so the input can be previewed without a real requestor. The timer handler compares it by
        /// reference, so only this placeholder is ever removed.
        /// </summary>
        protected IFWInputRequestContext m_refTemporaryDesignModeRequestContext = null;
        /// <summary>
        /// Set when showing was requested but could not finish, either because the input host part
        /// did not exist yet or because the input view had no desired size.
        /// </summary>
        protected bool m_bHasToShowInputHostContainer = false;
        /// <summary>
        /// Runs for 500 ms after an animated hide, matching the 0.5 second animation, and drops
        /// itself when it fires.
        /// </summary>
        protected System.Timers.Timer m_refTemporaryTimerForHide = null;
        
        /// <summary>
        /// Cached once in OnApplyTemplate from the player runtime status service. It turns off
        /// device capture, move processing and the show animation.
        /// </summary>
        private bool m_isInDesignMode = false;

        /// <summary>
        /// Input location taken from a location or offset request and cleared by
        /// ClearTemporaryInfos; it is protected so derived layout code can read it.
        /// </summary>
        protected Point? m_ptTemporaryPoint = null;
        /// <summary>
        /// Container position captured before the first location request, so it can be put back
        /// when the input is hidden.
        /// </summary>
        protected Point? m_ptTemporaryContainerPosition = null;

        /// <summary>
        /// Window whose KeyDown is hooked while the control is loaded; it is kept so the handler
        /// can be removed from that same window on unload.
        /// </summary>
        protected Window m_refParentWindow = null;
        
        #endregion

        #region Templates

        #region Fields
        
        /// <summary>
        /// Template parts, all fetched in GetTemplateParts and disposed and cleared in
        /// ClearTemplateParts. Any of them is null when the template lacks it or it has another
        /// type, so each use checks first.
        /// </summary>
        protected ContentControl m_refPART_BackgroundHost = null;
        protected LayerControl m_refPART_BottomLayer = null;
        protected LayerControl m_refPART_MiddleLayer = null;
        protected LayerControl m_refPART_TopLayer = null;
        protected IIFWClosable m_refPART_AnnotationToolBarContainer = null;
        protected IFWAnnotationControl m_refPART_AnnotationControl = null;
	    protected IFWInkCanvasToolBar m_refPART_AnnotationToolBar = null;
        
        /// <summary>
        /// Hosts the input visual; GetTemplateParts gives it a hidden container model straight
        /// away.
        /// </summary>
        protected IIFWContainerControl m_refPART_InputHostContainer = null;
        
        #endregion

        #region Methods

        #region Abstract Methods

        /// <summary>
        /// Returns a new container model for the input host. GetTemplateParts sets IsVisible on the
        /// result without a null check, so it must not return null there. ShowInputHostContainer
        /// also calls it when the host has no container.
        /// </summary>
        protected abstract IFWContainerVM PrepareInputContainerForInputVisual();

        /// <summary>
        /// Sizes and places the container. desiredSize may be null when the input view is missing.
        /// forcePositionFromVM is true for position, scale, background and location-request
        /// changes, and false for move, rotate and close permission changes and for a plain show.
        /// </summary>
        protected abstract void UpdateInputContainerForInputVisual(IFWContainerVM inputContainer, IFWSize desiredSize, FrameworkElement requestorControl, bool forcePositionFromVM = false);

        /// <summary>
        /// Subscribed to the current input view in BindToInputVisual and removed in
        /// UnbindFromInputVisual, so a derived class sees size changes only from the bound visual.
        /// </summary>
        protected abstract void OnInputViewDesiredSizeChanged(object sender, IFWPropertyChangedEventArgs<IFWSize> args);

        #endregion

        #region Event Method Handlers
        
        /// <summary>
        /// Feeds the toolbar's open state back to the view model: closing or closed turns drawing
        /// off, and opening or opened turns it on. Changes while the control is unloaded or hidden
        /// are ignored.
        /// </summary>
        protected void OnPARTAnnotationToolBarContainerCloseStateChanged(object sender, IFWClosableStateChangedRoutedEventArgs e)
        {
            if (TypedInterface == null) return;
            if (!this.IsLoaded || !this.IsVisible) return;

            switch (e.NewState)
            {
                case IFWClosableState.Closed:
                case IFWClosableState.Closing:
                    TypedInterface.TurnDrawingModeOff();
                    break;
                case IFWClosableState.Opened:
                case IFWClosableState.Opening:
                    TypedInterface.TurnDrawingModeOn();
                    break;
            }
        }

        /// <summary>
        /// Both drawing mode events open or close the toolbar to match IsToolActivated.
        /// </summary>
        protected void OnScreenViewVMDrawingModeActivated(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateAnnotationToolbarContainerStates();
        }

        protected void OnScreenViewVMDrawingModeDeactivated(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateAnnotationToolbarContainerStates();
        }

        /// <summary>
        /// Registered for icon width, height, X and Y changes; each one recentres the toolbar.
        /// </summary>
        protected void OnScreenViewVMDrawingToolIconPositionOrSizeChanged(object sender, EventArgs args)
        {
            UpdateAnnotationToolbarContainerPosition();
        }

        protected void OnScreenViewVMShowDrawingToolsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateAnnotationToolbarContainer();
        }
        
        #endregion

        #region Protected Methods

        /// <summary>
        /// This method will be called before the control is rendered, so that it contain's WPF specific forcings
        /// </summary>
        protected override void PrepareForSnapshot()
        {
            base.PrepareForSnapshot();

            var element = m_refPART_AnnotationToolBarContainer as FrameworkElement;
            if (element != null)
            {
                // Hidden rather than Collapsed keeps the toolbar's layout space, so the captured
                // screen is not rearranged. The toolbar is only touched when it would otherwise
                // show.
                if (TypedInterface.ShowDrawingTools)
                {
                    element.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Mirrors PrepareForSnapshot in reverse order: the toolbar is made visible again before
        /// the base restore runs.
        /// </summary>
        protected override void RestoreAfterSnapshot()
        {
            var element = m_refPART_AnnotationToolBarContainer as FrameworkElement;
            if (element != null)
            {
                if (TypedInterface.ShowDrawingTools)
                {
                    element.Visibility = Visibility.Visible;
                }
            }
            
            base.RestoreAfterSnapshot();
        }
        
        /// <summary>
        /// Full toolbar refresh: visibility from ShowDrawingTools, design-mode dimming, then open
        /// state and position. With no view model the toolbar is collapsed.
        /// </summary>
        protected void UpdateAnnotationToolbarContainer()
        {
            bool bShowDrawingTools = false;
            if (m_refPART_AnnotationToolBarContainer != null)
            {
                if (TypedInterface != null)
                {
                    bShowDrawingTools = TypedInterface.ShowDrawingTools;
                }

                var element = m_refPART_AnnotationToolBarContainer as FrameworkElement;
                if (element != null)
                {
                    element.Visibility = bShowDrawingTools ? Visibility.Visible : Visibility.Collapsed;
                    var bIsInDesignMode = false;

                    if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                    {
                        bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
                    }

                    // In design mode the toolbar shows at 35% opacity and ignores hits, so it can
                    // be seen but not used.
                    element.Opacity = bIsInDesignMode ? .35 : 1;
                    element.IsHitTestVisible = !bIsInDesignMode;
                }
            }
            
            // These run even when the part is missing; both return early on a null part.
            UpdateAnnotationToolbarContainerStates();
            UpdateAnnotationToolbarContainerPosition();
        }

		/// <summary>
		/// Opens or closes the toolbar to match IsToolActivated; it does nothing until both the
		/// part and the view model exist.
		/// </summary>
		protected void UpdateAnnotationToolbarContainerStates()
		{
            if (m_refPART_AnnotationToolBarContainer == null || TypedInterface == null) return;
            if (TypedInterface.IsToolActivated)
            {
                m_refPART_AnnotationToolBarContainer.Open(true);
            }
            else
            {
                m_refPART_AnnotationToolBarContainer.Close(true);
            }
        }

        /// <summary>
        /// Centres the toolbar on the drawing tool location. Example: location (400, 300) with a
        /// 200 by 80 toolbar gives Left 300 and Top 260.
        /// </summary>
        protected void UpdateAnnotationToolbarContainerPosition()
        {
            if (TypedInterface == null) return;
            if (m_refPART_AnnotationToolBarContainer != null)
            {
                var element = m_refPART_AnnotationToolBarContainer as FrameworkElement;
                if (element != null)
                {
                    if (element.ActualWidth > 0 && element.ActualHeight > 0)
                    {
                        Canvas.SetTop(element, TypedInterface.DrawingToolLocationY - element.ActualHeight / 2D);
                        Canvas.SetLeft(element, TypedInterface.DrawingToolLocationX - element.ActualWidth / 2D);
                    }
                    else
                    {
                        // Before the first measure the size is zero and centring would be off, so
                        // the update is deferred to the first SizeChanged.
                        if (!m_bHandlesAnnotationToolbarSizeChanged)
                        {
                            element.SizeChanged += OnAnnotationToolbarContainerSizeChanged;
                            m_bHandlesAnnotationToolbarSizeChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-shot handler: it removes itself, then reruns the full toolbar refresh, which now
        /// finds a non-zero size and places the toolbar.
        /// </summary>
        private void OnAnnotationToolbarContainerSizeChanged(object sender, SizeChangedEventArgs args)
        {
            var refElement = sender as FrameworkElement;
            if (refElement != null)
            {
                refElement.SizeChanged -= OnAnnotationToolbarContainerSizeChanged;
                m_bHandlesAnnotationToolbarSizeChanged = false;
            }

            UpdateAnnotationToolbarContainer();
        }

        
        /// <summary>
        /// The old visual is unbound first, so its reference and size handler are released. The
        /// container is hidden only when no new visual follows, so switching visuals does not run a
        /// hide animation before the show.
        /// </summary>
        protected virtual void OnCurrentInputVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWInputVisualVM> args)
        {
            IFWInputVisualVM refOldInputVisualVM = args.OldValue;
            IFWInputVisualVM refNewInputVisualVM = args.NewValue;
            
            if (refOldInputVisualVM != null)
            {
                UnbindFromInputVisual(refOldInputVisualVM);

                if (refNewInputVisualVM == null)
                {
                    HideInputHostContainer();
                }
            }

            if (refNewInputVisualVM != null)
            {
                BindToInputVisual(refNewInputVisualVM);
                ShowInputHostContainer();
            }
        }
        
        /// <summary>
        /// Releases what BindToInputVisual took. Each bind must be matched by one unbind on the
        /// same visual to keep its reference count balanced.
        /// </summary>
        protected void UnbindFromInputVisual(IFWInputVisualVM refInputVisualVM)
        {
            if (refInputVisualVM == null) return;

            // Release desired size event
            if (refInputVisualVM.InputView != null)
            {
                refInputVisualVM.InputView.DesiredSizeChanged -= OnInputViewDesiredSizeChanged;
            }

            refInputVisualVM.RemoveReference();
        }
        protected void BindToInputVisual(IFWInputVisualVM refInputVisualVM)
        {
            if (refInputVisualVM == null) return;

            // The reference is taken even when InputView is null; the size handler is added only
            // when a view exists.
            refInputVisualVM.AddReference();

            // Listen to desired size event
            if (refInputVisualVM.InputView != null)
            {
                refInputVisualVM.InputView.DesiredSizeChanged += OnInputViewDesiredSizeChanged;
            }
        }

        /// <summary>
        /// Hides the input host with a bottom-left animation lasting 0.5 s when
        /// InputShowHideWithAnimation is set, and instantly otherwise. In manual visibility mode
        /// with the input marked visible nothing happens, so IsInputVisible keeps the input on
        /// screen.
        /// </summary>
        protected void HideInputHostContainer()
        {
            if (TypedInterface == null) return;
            if (TypedInterface.ManuallyChangeInputVisibility && TypedInterface.IsInputVisible) return;

            m_bHasToShowInputHostContainer = false;
            if (m_refPART_InputHostContainer != null)
            {
                if (m_refPART_InputHostContainer.ContainerInterface != null)
                {
                    m_refPART_InputHostContainer.ContainerInterface.Hide(IFWVisibilityAnimationType.BottomLeft, TypedInterface.InputShowHideWithAnimation ? .5 : 0D, Animations.Tweening.IFWTweeningTypes.eEaseInOut, 1, Animations.IFWAnimationRepeatBehaviors.eAutoReverse, 0, false);
                                    
                    // Without animation, the saved position is restored at once through
                    // ClearTemporaryInfos.
                    if (TypedInterface.InputShowHideWithAnimation)
                    {
                        m_refTemporaryTimerForHide = new System.Timers.Timer(500);
                        m_refTemporaryTimerForHide.Elapsed += OnTemporaryTimerForHideElapsed;
                        m_refTemporaryTimerForHide.Start();
                    }
                    else
                    {
                        ClearTemporaryInfos();
                    }
                }
            }
        }

        /// <summary>
        /// Called on a timer thread; it stops and forgets the hide timer. A later call after the
        /// field is cleared returns at once.
        /// </summary>
        protected void OnTemporaryTimerForHideElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_refTemporaryTimerForHide == null) return;

            m_refTemporaryTimerForHide.Elapsed -= OnTemporaryTimerForHideElapsed;
            m_refTemporaryTimerForHide.Stop();
            m_refTemporaryTimerForHide = null;
        }
        /// <summary>
        /// Forgets the requested point and moves the container back to the position saved by
        /// SaveTemporaryInputHostContainerPosition. It then clears that saved position, so the next
        /// request captures a fresh one.
        /// </summary>
        protected void ClearTemporaryInfos()
        {
            m_ptTemporaryPoint = null;
            if (m_refPART_InputHostContainer == null) return;
            
            // Restore position
            var refContainerWithPosition = m_refPART_InputHostContainer.ContainerInterface as IIFWContainerWithPosition;
            if (refContainerWithPosition != null)
            {
                // Any position was set
                if (m_ptTemporaryContainerPosition != null)
                {
                    refContainerWithPosition.X = ((Point)m_ptTemporaryContainerPosition).X;
                    refContainerWithPosition.Y = ((Point)m_ptTemporaryContainerPosition).Y;
                }
            }
            m_ptTemporaryContainerPosition = null;
        }

        protected void SaveTemporaryInputHostContainerPosition()
        {
            // Only the first position is kept, so ClearTemporaryInfos puts the container back
            // where it stood before any location request.
            if (m_ptTemporaryContainerPosition != null || m_refPART_InputHostContainer == null) return;

            var refContainerWithPosition = m_refPART_InputHostContainer.ContainerInterface as IIFWContainerWithPosition;
            if (refContainerWithPosition != null)
            {
                m_ptTemporaryContainerPosition = new Point(refContainerWithPosition.X, refContainerWithPosition.Y);
            }
        }
        
        /// <summary>
        /// Nothing happens without a current input visual. If the input host part is not built yet,
        /// or the input view has no desired size, only the pending flag is set.
        /// </summary>
        protected void ShowInputHostContainer()
        {
            if (TypedInterface == null || TypedInterface.CurrentInputVisual == null) return;

            if (m_refPART_InputHostContainer == null)
            {
                m_bHasToShowInputHostContainer = true;
                return;
            }
            
            // In manual mode IsInputVisible decides, so a hidden input stays hidden even when a
            // new visual arrives.
            if (TypedInterface.ManuallyChangeInputVisibility && !TypedInterface.IsInputVisible) return;

            // Make sure it has a container
            IFWContainerVM refHostContainer = m_refPART_InputHostContainer.ContainerInterface ?? PrepareInputContainerForInputVisual();
            if (refHostContainer != null)
            {
                // Give to it the desired visual
                refHostContainer.Visual = TypedInterface.CurrentInputVisual;

                // Update the desired container properties if any ?
                IFWSize desiredSize = null;
                if (TypedInterface.CurrentInputVisual != null)
                {
                    if (TypedInterface.CurrentInputVisual.InputView != null)
                    {
                        // The visual learns its container and is marked visible only when it has
                        // an input view; its desired size then drives centring in the derived
                        // layout.
                        TypedInterface.CurrentInputVisual.ContainerInterface = refHostContainer;
                        TypedInterface.CurrentInputVisual.IsVisible = true;

                        // Compute desired input size to center it
                        desiredSize = TypedInterface.CurrentInputVisual.InputView.DesiredSize;
                    }
                }

                // Layout runs before the container is attached to the host, with no requestor and
                // no forced position.
                UpdateInputContainerForInputVisual(refHostContainer, desiredSize, null);

                m_refPART_InputHostContainer.Interface = refHostContainer;
                m_refPART_InputHostContainer.ContainerInterface = refHostContainer;

                // Show it
                if (desiredSize != null)
                {
                    // The show runs with no animation in design mode or when animation is off, and
                    // over 0.5 s otherwise.
                    refHostContainer.Show(IFWVisibilityAnimationType.BottomLeft, m_isInDesignMode || !TypedInterface.InputShowHideWithAnimation ? 0 : .5, Animations.Tweening.IFWTweeningTypes.eEaseInOut, 1, Animations.IFWAnimationRepeatBehaviors.eAutoReverse, 0, false);
                    // Queued at background priority, so the host is re-measured and redrawn after
                    // the show has started and pending layout work is done.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            var refControl = m_refPART_InputHostContainer as Control;
                            if (refControl != null)
                            {
                                refControl.InvalidateMeasure();
                                refControl.InvalidateArrange();
                                refControl.InvalidateVisual();
                            }
                        }));
                }
                else
                {
                    m_bHasToShowInputHostContainer = true;
                }
            }
        }
	    
	    /// <summary>
	    /// Permission changes keep the container's current position (false); the position, scale
	    /// and background changes below reapply the view model position (true).
	    /// </summary>
	    protected virtual void OnScreenViewVMInputConfigurationChanged(object sender, EventArgs args)
        {
            UpdateInputContainerConfiguration(false);
        }

        protected virtual void OnScreenViewVMInputPositionConfigurationChanged(object sender, EventArgs args)
        {
            UpdateInputContainerConfiguration(true);
        }

        protected virtual void OnScreenViewVMInputScaleFactorConfigurationChanged(object sender, EventArgs args)
        {
            UpdateInputContainerConfiguration(true);
        }

        protected virtual void OnScreenViewVMInputBackgroundColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateInputContainerConfiguration(true);
        }

        /// <summary>
        /// Both manual visibility properties route to ManuallyChangeInputVisibility, which acts
        /// only in manual mode.
        /// </summary>
        protected virtual void OnScreenViewVMManuallyChangeInputVisibilityChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
	    {
	        ManuallyChangeInputVisibility();
	    }

	    protected virtual void OnScreenViewVMIsInputVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
	    {
	        ManuallyChangeInputVisibility();
	    }

	    /// <summary>
	    /// Lays out the input container again from the view model. In design mode it first restarts
	    /// the placeholder timer; if no request context exists, it installs the placeholder and
	    /// returns without a layout pass on this call.
	    /// </summary>
	    protected void UpdateInputContainerConfiguration(bool forcePositionFromVM)
        {
            if (TypedInterface == null) return;
            if (m_refPART_InputHostContainer == null) return;

            bool bIsInDesignMode = false;
            string sLanguage = null;

            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                IIFWRuntimeService refRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>();
                bIsInDesignMode = refRuntimeService.IsInDesignMode;
                sLanguage = refRuntimeService.RuntimeLanguage;
            }

            if (bIsInDesignMode)
            {
                if (m_refTemporaryDesignModeInputTimer == null)
                {
                    m_refTemporaryDesignModeInputTimer = new System.Timers.Timer(TEMPO_DESIGNMODE_INPUT);
                    m_refTemporaryDesignModeInputTimer.Elapsed += OnTemporaryInputTimerElapsed;
                }

                if (m_refTemporaryDesignModeInputTimer != null)
                {
                    // Stop then Start restarts the countdown, so the placeholder is removed 3000
                    // ms after the latest change rather than after the first.
                    m_refTemporaryDesignModeInputTimer.Stop();
                    m_refTemporaryDesignModeInputTimer.Start();
                }

                if (TypedInterface.RequestContext == null)
                {
                    if (m_refTemporaryDesignModeRequestContext == null)
                    {
                        m_refTemporaryDesignModeRequestContext = new IFWInputRequestContext(null, IFWInputDataType.String)
                        {
                            DesiredLanguage = sLanguage
                        };
                    }
                    TypedInterface.RequestContext = m_refTemporaryDesignModeRequestContext;
                    return;
                }
            }

            // Outside that placeholder case a current input visual is required; desiredSize stays
            // null when the visual has no input view.
            if (TypedInterface.CurrentInputVisual == null) return;
            
            IFWSize desiredSize = null;
            if (TypedInterface.CurrentInputVisual.InputView != null)
            {
                desiredSize = TypedInterface.CurrentInputVisual.InputView.DesiredSize;
            }
            UpdateInputContainerForInputVisual(m_refPART_InputHostContainer.ContainerInterface, desiredSize, null, forcePositionFromVM);
        }

	    /// <summary>
	    /// Runs on a timer thread, so the check goes through the dispatcher. The context is cleared
	    /// only while it is still the placeholder, which leaves a real requestor's context alone.
	    /// </summary>
	    protected virtual void OnTemporaryInputTimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    if (TypedInterface == null) return;

                    if (TypedInterface.RequestContext == m_refTemporaryDesignModeRequestContext)
                    {
                        TypedInterface.RequestContext = null;
                    }
                }));
        }

	    #endregion

        #region Public Methods

        #region Initialisation Method
        /// <summary>
        /// Constructor
        /// </summary>
        protected ScreenViewControl()
		{
			// Loaded and Unloaded hook and release the parent window key handler; Dispose removes
			// the Loaded subscription.
			m_ptTemporaryPoint = null;
			m_ptTemporaryContainerPosition = null;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
		}
		#endregion

        #region Base Methods Override

        /// <summary>
        /// Enables gesture management for this control and caches design mode. m_isInDesignMode
        /// stays false when the runtime service does not implement IPlayerRuntimeStatusService.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            MultitouchGestureManager.SetAreGesturesManaged(this, true);

            if (ServicesLocator != null)
            {
                IPlayerRuntimeStatusService refPlayerRuntimeService = ServicesLocator.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService;
                m_isInDesignMode = refPlayerRuntimeService != null ? refPlayerRuntimeService.IsInDesignMode : false;
            }
        }
        
        /// <summary>
        /// Moves every view model subscription from the old model to the new one, so the removal
        /// and addition lists must stay identical. Input visual references follow the same swap:
        /// unbind on the old model, bind on the new.
        /// </summary>
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                if (refOldValue.Screen != null)
                {
                    UnbindFromScreenVM(refOldValue.Screen);
                }
                refOldValue.ScreenChanged -= OnScreenVMChanged;
                
                refOldValue.DrawingModeActivated -= OnScreenViewVMDrawingModeActivated;
                refOldValue.DrawingModeDeactivated -= OnScreenViewVMDrawingModeDeactivated;
                refOldValue.DrawingToolIconHeightChanged -= OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refOldValue.DrawingToolIconWidthChanged -= OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refOldValue.DrawingToolLocationXChanged -= OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refOldValue.DrawingToolLocationYChanged -= OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refOldValue.ShowDrawingToolsChanged -= OnScreenViewVMShowDrawingToolsChanged;

                refOldValue.CurrentInputVisualChanged -= OnCurrentInputVisualChanged;
                refOldValue.InputLocationXChanged -= OnScreenViewVMInputPositionConfigurationChanged;
                refOldValue.InputLocationYChanged -= OnScreenViewVMInputPositionConfigurationChanged;
                refOldValue.AllowMoveInputControlChanged -= OnScreenViewVMInputConfigurationChanged;
                refOldValue.AllowRotateInputControlChanged -= OnScreenViewVMInputConfigurationChanged;
                refOldValue.AllowCloseInputControlChanged -= OnScreenViewVMInputConfigurationChanged;
                refOldValue.ScaleFactorInputControlChanged -= OnScreenViewVMInputScaleFactorConfigurationChanged;
                refOldValue.InputBackgroundColorChanged -= OnScreenViewVMInputBackgroundColorChanged;
                refOldValue.ManuallyChangeInputVisibilityChanged -= OnScreenViewVMManuallyChangeInputVisibilityChanged;
                refOldValue.IsInputVisibleChanged -= OnScreenViewVMIsInputVisibleChanged;
                refOldValue.ScreenLoadingModeChanged -= OnScreenViewVMLoadingModeChanged;
                refOldValue.LocationRequested -= OnScreenViewLocationRequested;
                refOldValue.LocationByOffsetRequested -= OnScreenViewLocationByOffsetRequested;

                UnbindFromInputVisual(refOldValue.CurrentInputVisual);
                
                // Hides only when no new model follows, so a swap goes straight to showing the new
                // model's input.
                if (refNewValue == null)
                {
                    HideInputHostContainer();
                }
            }

            if (refNewValue != null)
            {
                if (refNewValue.Screen != null)
                {
                    BindToScreenVM(refNewValue.Screen);
                }
                refNewValue.ScreenChanged += OnScreenVMChanged;
                
                refNewValue.DrawingModeActivated += OnScreenViewVMDrawingModeActivated;
                refNewValue.DrawingModeDeactivated += OnScreenViewVMDrawingModeDeactivated;
                refNewValue.DrawingToolIconHeightChanged += OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refNewValue.DrawingToolIconWidthChanged += OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refNewValue.DrawingToolLocationXChanged += OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refNewValue.DrawingToolLocationYChanged += OnScreenViewVMDrawingToolIconPositionOrSizeChanged;
                refNewValue.ShowDrawingToolsChanged += OnScreenViewVMShowDrawingToolsChanged;

                refNewValue.CurrentInputVisualChanged += OnCurrentInputVisualChanged;
                refNewValue.InputLocationXChanged += OnScreenViewVMInputPositionConfigurationChanged;
                refNewValue.InputLocationYChanged += OnScreenViewVMInputPositionConfigurationChanged;
                refNewValue.AllowMoveInputControlChanged += OnScreenViewVMInputConfigurationChanged;
                refNewValue.AllowRotateInputControlChanged += OnScreenViewVMInputConfigurationChanged;
                refNewValue.AllowCloseInputControlChanged += OnScreenViewVMInputConfigurationChanged;
                refNewValue.ScaleFactorInputControlChanged += OnScreenViewVMInputScaleFactorConfigurationChanged;
                refNewValue.InputBackgroundColorChanged += OnScreenViewVMInputBackgroundColorChanged;
                refNewValue.ManuallyChangeInputVisibilityChanged += OnScreenViewVMManuallyChangeInputVisibilityChanged;
                refNewValue.IsInputVisibleChanged += OnScreenViewVMIsInputVisibleChanged;
                refNewValue.ScreenLoadingModeChanged += OnScreenViewVMLoadingModeChanged;
                refNewValue.LocationRequested += OnScreenViewLocationRequested;
                refNewValue.LocationByOffsetRequested += OnScreenViewLocationByOffsetRequested;

                BindToInputVisual(refNewValue.CurrentInputVisual);
                ShowInputHostContainer();
            }

            // Runs for any change, including a change to null, to refresh the toolbar and
            // background.
            UpdateAnnotationToolbarContainer();
            UpdateBackgroundVisualControl();
        }

        /// <summary>
        /// Offsets apply to the position saved before the first request, not to the latest point.
        /// Example: saved (100, 200) and offset (30, -50) give (130, 150); a second offset (10, 10)
        /// then gives (110, 210).
        /// </summary>
        protected void OnScreenViewLocationByOffsetRequested(object sender, IFWGenericEventArgs<System.Windows.Point> e)
        {
            if (m_refPART_InputHostContainer == null) return;
            
            // Only if container has no defined position
            var refContainerWithPosition = m_refPART_InputHostContainer.ContainerInterface as IIFWContainerWithPosition;
            // Containers without a settable position ignore the request. This check also ensures
            // that SaveTemporaryInputHostContainerPosition has a position to store, so the Value
            // read below has one.
            if (refContainerWithPosition == null) return;

            // Save percus position if needed
            SaveTemporaryInputHostContainerPosition();
            
            m_ptTemporaryPoint = new Point(m_ptTemporaryContainerPosition.Value.X + e.Param.X, m_ptTemporaryContainerPosition.Value.Y + e.Param.Y);

            UpdateInputContainerConfiguration(true);
        }

        /// <summary>
        /// Takes the requested point as an absolute location; the original position is still saved,
        /// so hiding restores it.
        /// </summary>
        protected void OnScreenViewLocationRequested(object sender, IFWGenericEventArgs<System.Windows.Point> e)
        {
            if (m_refPART_InputHostContainer == null || TypedInterface == null) return;
            
            // Only if container has no defined position
            var refContainerWithPosition = m_refPART_InputHostContainer.ContainerInterface as IIFWContainerWithPosition;
            if (refContainerWithPosition == null) return;

            // Save percus position if needed
            SaveTemporaryInputHostContainerPosition();
            
            m_ptTemporaryPoint = e.Param;
            
            UpdateInputContainerConfiguration(true);
        }

        /// <summary>
        /// Toolbar position and state are refreshed here because the toolbar's size and loaded
        /// state may not have been available earlier.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateAnnotationToolbarContainerPosition();
            UpdateAnnotationToolbarContainerStates();
            
            // Global shortcuts
            m_refParentWindow = IFWVisualHelper.GetWindow(this);
            if (m_refParentWindow != null)
            {
                m_refParentWindow.KeyDown += OnParentWindowOnKeyDown;
            }

        }

        /// <summary>
        /// Unhooks from the window saved on load, which may no longer be the current ancestor.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (m_refParentWindow != null)
            {
                m_refParentWindow.KeyDown -= OnParentWindowOnKeyDown;
                m_refParentWindow = null;
            }
        }

        /// <summary>
        /// Window-wide shortcut handler. Keys are left alone while a multi-focus text box or an
        /// editing input requestor has them, so typing is not turned into commands.
        /// </summary>
        protected virtual void OnParentWindowOnKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            if (TypedInterface == null) return;

            var focusedElement = args.OriginalSource as FrameworkElement;
            var focusedElementInputRequestor = focusedElement != null ? focusedElement.DataContext as IIFWInputRequestor : null;

            if (args.OriginalSource is IFWMultiFocusTextBox) return;
            if (focusedElementInputRequestor != null)
            {
                if (focusedElementInputRequestor.IsInEdition) return;
            }

            // Check keys which should not be taken into account; with Alt held the real key is the system key
            var key = (args.Key == System.Windows.Input.Key.System) ? args.SystemKey : args.Key;
            // Modifier-only and dead-key presses are dropped. Example: Alt+F arrives as Key.System
            // with SystemKey F, so F is raised; pressing Alt alone resolves to LeftAlt and is
            // dropped.
            if ((key == System.Windows.Input.Key.LeftCtrl)
                || (key == System.Windows.Input.Key.RightCtrl)
                || (key == System.Windows.Input.Key.LeftShift)
                || (key == System.Windows.Input.Key.RightShift)
                || (key == System.Windows.Input.Key.LeftAlt)
                || (key == System.Windows.Input.Key.RightAlt)
                || (key == System.Windows.Input.Key.LWin)
                || (key == System.Windows.Input.Key.RWin)
                || (key == System.Windows.Input.Key.DeadCharProcessed)
                || (key == System.Windows.Input.Key.System)
                )
            {
                return;
            }

            // Modifiers are read from the keyboard device, so Ctrl+S arrives as S with Control.
            TypedInterface.RaiseKeyPressed(key, args.KeyboardDevice.Modifiers);
        }
        private void OnScreenViewVMBackgroundAssetChanged(object sender, IFWPropertyChangedEventArgs<AssetVM> args)
        {
            UpdateBackgroundVisualControl();
        }

        protected virtual void OnScreenViewVMLoadingModeChanged(object sender, IFWPropertyChangedEventArgs<ScreenLoadingMode> args)
        {
            UpdateScreenLoadingMode();
        }

        /// <summary>
        /// Moves the background asset subscription when the screen model is replaced.
        /// </summary>
        private void OnScreenVMChanged(object sender, IFWPropertyChangedEventArgs<ScreenVM> args)
        {
            if (args.OldValue != null)
            {
                UnbindFromScreenVM(args.OldValue);
            }

            if (args.NewValue != null)
            {
                BindToScreenVM(args.NewValue);
            }
        }
        /// <summary>
        /// Creates the visual host once and reuses it. When there is no screen model, the previous
        /// visual remains. A services locator is required, and it is passed to the host on each
        /// call.
        /// </summary>
        protected virtual void UpdateBackgroundVisualControl()
        {
            if (m_refPART_BackgroundHost != null)
            {
                if (ServicesLocator != null)
                {
                    if (m_refPART_BackgroundHost.Content == null)
                    {
                        m_refPART_BackgroundHost.Content = new IFWVisualHostControl();
                    }

                    var refBackgroundHost = m_refPART_BackgroundHost.Content as IFWVisualHostControl;
                    if (refBackgroundHost != null)
                    {
                        if (TypedInterface != null)
                        {
                            if (TypedInterface.Screen != null)
                            {
                                refBackgroundHost.Visual = TypedInterface.Screen.BackgroundAsset;
                            }
                        }
                        refBackgroundHost.ServicesLocator = ServicesLocator;
                    }
                }
            }
        }
        
        /// <summary>
        /// Reads the parts from the applied template; an absent part, or one of the wrong type,
        /// becomes null.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPART_BackgroundHost = GetTemplateChild("PART_BackgroundHost") as ContentControl;
            m_refPART_BottomLayer = GetTemplateChild("PART_BottomLayer") as LayerControl;
            m_refPART_MiddleLayer = GetTemplateChild("PART_MiddleLayer") as LayerControl;
            m_refPART_TopLayer = GetTemplateChild("PART_TopLayer") as LayerControl;
            m_refPART_AnnotationToolBarContainer = GetTemplateChild("PART_AnnotationToolBarContainer") as IIFWClosable;
            m_refPART_AnnotationControl = GetTemplateChild("PART_AnnotationControl") as IFWAnnotationControl;
            m_refPART_AnnotationToolBar = GetTemplateChild("PART_AnnotationToolBar") as IFWInkCanvasToolBar;
            
            m_refPART_InputHostContainer = GetTemplateChild("PART_InputHostContainer") as IIFWContainerControl;
            if (m_refPART_InputHostContainer != null)
            {
                m_refPART_InputHostContainer.ServicesLocator = ServicesLocator;

                // The input host receives a hidden container immediately, so later shows only swap
                // in the visual.
                IFWContainerVM refContainerVM = PrepareInputContainerForInputVisual();
                refContainerVM.IsVisible = false;
                
                m_refPART_InputHostContainer.Interface = refContainerVM;
                m_refPART_InputHostContainer.ContainerInterface = refContainerVM;
            }
        }
        
        /// <summary>
        /// Only the toolbar's close state is bound here; UnbindFromTemplateParts holds the matching
        /// removal.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPART_AnnotationToolBarContainer != null)
            {
                m_refPART_AnnotationToolBarContainer.CloseStateChanged += OnPARTAnnotationToolBarContainerCloseStateChanged;
            }
        }

        protected override void UnbindFromTemplateParts()
        {
            if (m_refPART_AnnotationToolBarContainer != null)
            {
                m_refPART_AnnotationToolBarContainer.CloseStateChanged -= OnPARTAnnotationToolBarContainerCloseStateChanged;
                
                // Also drops a pending one-shot size handler, so it cannot fire on a toolbar from
                // a previous template.
                if (m_bHandlesAnnotationToolbarSizeChanged)
                {
                    var element = m_refPART_AnnotationToolBarContainer as FrameworkElement;
                    if (element != null)
                    {
                        element.SizeChanged -= OnAnnotationToolbarContainerSizeChanged;
                        m_bHandlesAnnotationToolbarSizeChanged = false;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes each part and clears its field. The background host's visual host is disposed
        /// before its content is emptied.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPART_BackgroundHost != null)
            {
                if (m_refPART_BackgroundHost.Content != null)
                {
                    var refBackgroundHost = m_refPART_BackgroundHost.Content as IFWVisualHostControl;
                    if (refBackgroundHost != null)
                    {
                        refBackgroundHost.Dispose();
                    }

                    m_refPART_BackgroundHost.Content = null;
                }
                m_refPART_BackgroundHost = null;
            }
            if (m_refPART_BottomLayer != null)
            {   
                // ManagedControls and ResourceHandlers are disposed by the parent
                m_refPART_BottomLayer.Dispose();
                m_refPART_BottomLayer = null;
            }
            if (m_refPART_MiddleLayer != null)
            {   
                // ManagedControls and ResourceHandlers are disposed by the parent
                m_refPART_MiddleLayer.Dispose();
                m_refPART_MiddleLayer = null;
            }
            if (m_refPART_TopLayer != null)
            {   
                // ManagedControls and ResourceHandlers are disposed by the parent
                m_refPART_TopLayer.Dispose();
                m_refPART_TopLayer = null;
            }
            if (m_refPART_AnnotationToolBarContainer is IDisposable)
            {
                (m_refPART_AnnotationToolBarContainer as IDisposable).Dispose();
                m_refPART_AnnotationToolBarContainer = null;
            }
            if (m_refPART_AnnotationToolBar != null)
            {
                m_refPART_AnnotationToolBar.Dispose();
                m_refPART_AnnotationToolBar = null;
            }
            if (m_refPART_AnnotationControl != null)
            {
                m_refPART_AnnotationControl.Dispose();
                m_refPART_AnnotationControl = null;
            }
            
            if (m_refPART_InputHostContainer != null)
            {
                m_refPART_InputHostContainer.Dispose();
                m_refPART_InputHostContainer = null;
            }
        }

        /// <summary>
        /// Initial sync once the template parts exist: layer visibility, background and toolbar.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(T refAssetViewVM)
        {
            UpdateScreenLoadingMode();
            UpdateBackgroundVisualControl();
            UpdateAnnotationToolbarContainer();
        }
        
        /// <summary>
        /// Acts only in manual visibility mode, where IsInputVisible alone shows or hides the
        /// container.
        /// </summary>
        protected virtual void ManuallyChangeInputVisibility()
        {
            if (TypedInterface == null) return;
            if (TypedInterface.ManuallyChangeInputVisibility)
            {
                if (TypedInterface.IsInputVisible)
                {
                    ShowInputHostContainer();
                }
                else
                {
                    HideInputHostContainer();
                }
            }
        }
        /// <summary>
        /// Layers are shown in design mode or when loading is Complete, and collapsed for any other
        /// loading mode.
        /// </summary>
        protected virtual void UpdateScreenLoadingMode()
        {
            if (TypedInterface == null) return;
            
            bool bIsInDesignMode = false;
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWRuntimeService>())
            {
                bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
            }

            if (bIsInDesignMode || TypedInterface.ScreenLoadingMode == ScreenLoadingMode.Complete)
            {
                if (m_refPART_BottomLayer != null)
                {
                    m_refPART_BottomLayer.Visibility = System.Windows.Visibility.Visible;
                }
                if (m_refPART_MiddleLayer != null)
                {
                    m_refPART_MiddleLayer.Visibility = System.Windows.Visibility.Visible;
                }
                if (m_refPART_TopLayer != null)
                {
                    m_refPART_TopLayer.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (m_refPART_BottomLayer != null)
                {
                    m_refPART_BottomLayer.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (m_refPART_MiddleLayer != null)
                {
                    m_refPART_MiddleLayer.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (m_refPART_TopLayer != null)
                {
                    m_refPART_TopLayer.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        #endregion
        
        #region Screen VM Binding Methods

	    /// <summary>
	    /// Only the background asset is tracked on the screen model; UnbindFromScreenVM removes the
	    /// same handler.
	    /// </summary>
	    protected virtual void BindToScreenVM(ScreenVM screen)
        {
            if (screen == null) return;

            screen.BackgroundAssetChanged += OnScreenViewVMBackgroundAssetChanged;
        }

	    protected virtual void UnbindFromScreenVM(ScreenVM screen)
        {
            if (screen == null) return;
            
            screen.BackgroundAssetChanged -= OnScreenViewVMBackgroundAssetChanged;
        }

        #endregion
        
        #region IDisposable Methods
        
		/// <summary>
		/// Removes the Loaded handler, then stops and unhooks the design-mode timer before the base
		/// disposal.
		/// </summary>
		override public void Dispose()
		{
		    Loaded -= OnLoaded;

            if (m_refTemporaryDesignModeInputTimer != null)
            {
                m_refTemporaryDesignModeInputTimer.Stop();
                m_refTemporaryDesignModeInputTimer.Elapsed -= OnTemporaryInputTimerElapsed;
                m_refTemporaryDesignModeInputTimer = null;
            }
		    
			base.Dispose();
		}
        
        #endregion

        #endregion

        #endregion

        #endregion

        #region Input Handling

        #region Mouse Handling
        
        /// <summary>
        /// Only left-button presses that the helper reports as not touch go to the shared path;
        /// touch reaches it through OnTouchDown. Every mouse event is marked handled here, whether
        /// or not it was forwarded.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

			if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
			{
				if (SellaNex.Input.IFWInputHelpers.MouseEventIsNotATouch(e))
				{
				    OnInputDeviceDown(e);
				}
			}

            e.Handled = true;
        }
        /// <summary>
        /// Capture gain goes through the same touch check, so only non-touch mouse capture starts a
        /// gesture here.
        /// </summary>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            
			if (SellaNex.Input.IFWInputHelpers.MouseEventIsNotATouch(e))
			{
			    OnGotInputDeviceCapture(e);
			}

			e.Handled = true;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
			base.OnMouseMove(e);

            // Mouse moves count only while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
				if (SellaNex.Input.IFWInputHelpers.MouseEventIsNotATouch(e))
				{
				    OnInputDeviceMove(e);
				}
            }

			e.Handled = true;
        }
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            
			if (SellaNex.Input.IFWInputHelpers.MouseEventIsNotATouch(e))
			{
			    OnLostInputDeviceCapture(e);
			}

			e.Handled = true;
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
			base.OnMouseUp(e);

			// A left-button release drops capture, which ends the gesture through the lost-capture
			// path.
			if (e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
			{
				if (SellaNex.Input.IFWInputHelpers.MouseEventIsNotATouch(e))
				{
				    OnInputDeviceUp(e);
				}
			}

			e.Handled = true;
        }
        
        #endregion
        #region Touch Handling
        /// <summary>
        /// The touch overrides pass every event straight to the shared handlers, with no button or
        /// source filtering.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);

            OnInputDeviceDown(e);
        }

        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);

            OnGotInputDeviceCapture(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            OnInputDeviceMove(e);
        }

        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);

            OnLostInputDeviceCapture(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);

            OnInputDeviceUp(e);
        }
        #endregion

        /// <summary>
        /// Handles mouse button down and touch down events
        /// </summary>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            // Outside design mode the control takes focus and captures the device; the resulting
            // capture event reaches OnGotInputDeviceCapture, which starts the gesture. In design
            // mode nothing is captured, so no gesture begins.
            if (!m_isInDesignMode)
            {
                this.Focus();
			    TouchExtensions.Capture(e.Device, this);
			    e.Handled = true;
            }
        }
        /// <summary>
        /// Handles mouse capture and touch capture events
        /// </summary>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            // Starts a gesture only when this control owns the capture, ignoring capture taken by
            // children.
            if (TouchExtensions.GetCaptured(e.Device) == this)
            {
                MultitouchGestureManager.ProcessTouchDown(this, e.Device);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Handles mouse move and touch move events
        /// </summary>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // Moves feed the gesture only outside design mode and while this control holds
            // capture.
            if (!m_isInDesignMode)
            {
                if (TouchExtensions.GetCaptured(e.Device) == this)
                {
                    MultitouchGestureManager.ProcessTouchMove(this, e.Device);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Handles mouse capture lost and touch capture lost events
        /// </summary>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            // OriginalSource is checked because capture is already gone; the gesture ends when
            // this control itself lost the device.
            if (e.OriginalSource == this)
            {
                MultitouchGestureManager.ProcessTouchUp(this, e.Device);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Handles mouse button up and touch up events
        /// </summary>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            // Releasing capture raises the lost-capture event, which ends the gesture in
            // OnLostInputDeviceCapture. This also runs in design mode, where no capture was taken.
            TouchExtensions.Capture(e.Device, null);
			e.Handled = true;
        }

        #endregion
    }
}
