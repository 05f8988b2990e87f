using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.ViewControls;
using SellaNex.Assets.Medias.Converters;
using SellaNex.Common;
using SellaNex.Controls.Advanced;
using SellaNex.Controls.Advanced.Events;
using SellaNex.Controls.Common;
using SellaNex.Controls.Features;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Styles.Strato.Controls;
using System.Windows.Input;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// This class is a default view control for IFiWAssets implementing the <see cref="IIFWXamlStoryboardContract"/> interface.
    /// </summary>
    [TemplatePart(Name = "PART_XamlStoryboard", Type = typeof(IFWXamlStoryboardPlayer))]
    [TemplatePart(Name = "PART_DefaultImage", Type = typeof(Image))]
    [TemplatePart(Name = "PART_btnPause", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnPlay", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnRewind", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_PositionTracker", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_PositionSlider", Type = typeof(IFWSlider))]
    [TemplatePart(Name = "PART_CurrentTime", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_TotalTime", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_PlayFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_PauseFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_RewindFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_StopFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_ManipulationFeedbackWhenPlaying", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_ManipulationFeedbackWhenPaused", Type = typeof(IIFWFeedbackProvider))]
    [TemplateVisualState(Name = "Playing", GroupName = "IFWXamlStoryboardPlayerStatesGroup")]
    [TemplateVisualState(Name = "Paused", GroupName = "IFWXamlStoryboardPlayerStatesGroup")]
    [TemplateVisualState(Name = "Stopped", GroupName = "IFWXamlStoryboardPlayerStatesGroup")]
    [TemplateVisualState(Name = "NavigationBarVisible", GroupName = "NavigationBarStatesGroup")]
    [TemplateVisualState(Name = "NavigationBarHidden", GroupName = "NavigationBarStatesGroup")]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultXamlStoryboardViewVM))]
    public class IFWDefaultXamlStoryboardViewControl : IFWAbstractAssetViewControl<IFWDefaultXamlStoryboardViewVM, IIFWXamlStoryboardContract>
    {
        #region Template parts

        /// <summary>
        /// The storyboard player template part.
        /// </summary>
        protected IFWXamlStoryboardPlayer m_refPARTXamlStoryboard;

        /// <summary>
        /// The default image template part.
        /// </summary>
        protected Image m_refPARTDefaultImage;

        /// <summary>
        /// The rewind button template part.
        /// </summary>
        protected IFWButton m_refPARTRewindButton;

        /// <summary>
        /// The pause button template part.
        /// </summary>
        protected IFWButton m_refPARTPauseButton;

        /// <summary>
        /// The play button template part.
        /// </summary>
        protected IFWButton m_refPARTPlayButton;

        /// <summary>
        /// The feedback played when playing is requested.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTPlayFeedback;

        /// <summary>
        /// The feedback played when pausing is requested.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTPauseFeedback;

        /// <summary>
        /// The feedback played when rewinding is requested.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTRewindFeedback;

        /// <summary>
        /// The feedback played when stopping is requested.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTStopFeedback;

        /// <summary>
        /// The feedback played when interactivity is enabled while playing.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTManipulationFeedbackWhenPlaying;

        /// <summary>
        /// The feedback played when interactivity is enabled while paused or stopped.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTManipulationFeedbackWhenPaused;

        /// <summary>
        /// The controls bar template part.
        /// </summary>
        protected IFWStratoButtonsBar m_refPARTControlsBar;

        /// <summary>
        /// The position tracker template part.
        /// </summary>
        protected Grid m_refPARTPositionTracker;

        /// <summary>
        /// The position slider template part.
        /// </summary>
        protected IFWSlider m_refPARTPositionSlider;

        /// <summary>
        /// The current time caption template part.
        /// </summary>
        protected TextBlock m_refPARTCurrentTime;

        /// <summary>
        /// The total time caption template part.
        /// </summary>
        protected TextBlock m_refPARTTotalTime;

        #endregion

        #region IsInteractivityEnabled

        // The key stays private so only this class can set the property. Outside code and
        // templates can read it and bind to IsInteractivityEnabledProperty, but cannot write it.
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey;

        /// <summary>
        /// Identifies the IsInteractivityEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInteractivityEnabledProperty;

        /// <summary>
        /// Gets whether the interactivity is enabled.
        /// </summary>
        public bool IsInteractivityEnabled
        {
            get { return (bool)GetValue(IsInteractivityEnabledProperty); }
        }

        /// <summary>
        /// Sets the IsInteractivityEnabled property.
        /// </summary>
        protected void SetIsInteractivityEnabled(bool value)
        {
            SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        /// <summary>
        /// Handles changes to the IsInteractivityEnabled property.
        /// </summary>
        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultXamlStoryboardViewControl refControl = (IFWDefaultXamlStoryboardViewControl)d;
            bool oldIsInteractivityEnabled = (bool)e.OldValue;
            bool newIsInteractivityEnabled = refControl.IsInteractivityEnabled;
            refControl.OnIsInteractivityEnabledChanged(oldIsInteractivityEnabled, newIsInteractivityEnabled);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsInteractivityEnabled property.
        /// </summary>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
        {
            // Feedback is played only on the switch to enabled, and only one kind is chosen.
            // Playing takes the playing feedback and returns early; Paused or Stopped take the
            // paused feedback.
            if (newIsInteractivityEnabled && TypedInterface != null)
            {
                if (TypedInterface.CurrentState == IFWXamlStoryboardPlayerState.Playing && m_refPARTManipulationFeedbackWhenPlaying != null)
                {
                    m_refPARTManipulationFeedbackWhenPlaying.DoFeedback(ServicesLocator);
                    return;
                }

                if (TypedInterface.CurrentState == IFWXamlStoryboardPlayerState.Paused || TypedInterface.CurrentState == IFWXamlStoryboardPlayerState.Stopped)
                {
                    if (m_refPARTManipulationFeedbackWhenPaused != null)
                    {
                        m_refPARTManipulationFeedbackWhenPaused.DoFeedback(ServicesLocator);
                    }
                }
            }
        }

        #endregion

        #region IsManipulatingPositionThumb

        // The key is private for the same reason: only the drag handlers of the position slider
        // set this flag.
        private static readonly DependencyPropertyKey IsManipulatingPositionThumbPropertyKey;

        /// <summary>
        /// Identifies the IsManipulatingPositionThumb dependency property.
        /// </summary>
        public static readonly DependencyProperty IsManipulatingPositionThumbProperty;

        /// <summary>
        /// Gets the IsManipulatingPositionThumb property. This dependency property indicates whether the user is manipulating the position thumb.
        /// </summary>
        [Description("Gets the IsManipulatingPositionThumb property. This dependency property indicates whether the user is manipulating the position thumb.")]
        [Category("IFWDefaultXamlStoryboardViewControl Properties")]
        public bool IsManipulatingPositionThumb
        {
            get { return (bool)GetValue(IsManipulatingPositionThumbProperty); }
        }

        /// <summary>
        /// Sets the IsManipulatingPositionThumb property.
        /// </summary>
        protected void SetIsManipulatingPositionThumb(bool value)
        {
            SetValue(IsManipulatingPositionThumbPropertyKey, value);
        }

        /// <summary>
        /// Handles changes to the IsManipulatingPositionThumb property.
        /// </summary>
        private static void OnIsManipulatingPositionThumbChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultXamlStoryboardViewControl refControl = (IFWDefaultXamlStoryboardViewControl)d;
            bool oldIsManipulatingPositionThumb = (bool)e.OldValue;
            bool newIsManipulatingPositionThumb = refControl.IsManipulatingPositionThumb;
            refControl.OnIsManipulatingPositionThumbChanged(oldIsManipulatingPositionThumb, newIsManipulatingPositionThumb);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsManipulatingPositionThumb property.
        /// </summary>
        protected virtual void OnIsManipulatingPositionThumbChanged(bool oldIsManipulatingPositionThumb, bool newIsManipulatingPositionThumb)
        {
            // Entering a drag pauses the player. Leaving it re-applies the view model state, so a
            // storyboard that was Playing before the drag plays again from the new position.
            UpdateCurrentStoryboardState(TypedInterface);
        }

        #endregion

        #region Constructors

        static IFWDefaultXamlStoryboardViewControl()
        {
            // The default is true. Because a dependency property's changed callback does not run
            // for its default value, no manipulation feedback is played before UpdateManipulation
            // first sets a value.
            IsInteractivityEnabledPropertyKey = DependencyProperty.RegisterReadOnly(
                "IsInteractivityEnabled",
                typeof(bool),
                typeof(IFWDefaultXamlStoryboardViewControl),
                new FrameworkPropertyMetadata(
                    true,
                    OnIsInteractivityEnabledChanged));

            IsInteractivityEnabledProperty = IsInteractivityEnabledPropertyKey.DependencyProperty;

            IsManipulatingPositionThumbPropertyKey = DependencyProperty.RegisterReadOnly(
                "IsManipulatingPositionThumb",
                typeof(bool),
                typeof(IFWDefaultXamlStoryboardViewControl),
                new FrameworkPropertyMetadata(
                    false,
                    OnIsManipulatingPositionThumbChanged));

            IsManipulatingPositionThumbProperty = IsManipulatingPositionThumbPropertyKey.DependencyProperty;

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWDefaultXamlStoryboardViewControl),
                new FrameworkPropertyMetadata(typeof(IFWDefaultXamlStoryboardViewControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWDefaultXamlStoryboardViewControl"/> class.
        /// </summary>
        public IFWDefaultXamlStoryboardViewControl()
        {
            PreviewTouchDown += OnPreviewTouchDown;
            PreviewMouseDown += OnPreviewMouseDown;
            // The last argument is handledEventsToo. It ensures drag changes are tracked even when
            // a slider or one of its parents has already marked the routed event handled.
            AddHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(OnAnyThumbDraggingChanged), true);

            m_timTemporaryToolbarTimer.Elapsed += OnToolbarTimerElapsed;
        }

        #endregion

        #region IFWAbstractViewControl implementation

        /// <summary>
        /// Redefined from <see cref="FrameworkElement"/>
        /// </summary>
        protected override Size MeasureOverride(Size refConstraintSize)
        {
            // The desired size starts as the full constraint. When the storyboard reports a
            // positive natural size, that size is scaled into the constraint. With a ratio of 0.5
            // on both axes, a natural size of 800x600 becomes 400x300.
            Size szDesiredSize = new Size(refConstraintSize.Width, refConstraintSize.Height);

            double naturalXamlStoryboardWidth = 0;
            double naturalXamlStoryboardHeight = 0;

            if (m_refPARTXamlStoryboard != null)
            {
                naturalXamlStoryboardWidth = m_refPARTXamlStoryboard.NaturalXamlStoryboardWidth;
                naturalXamlStoryboardHeight = m_refPARTXamlStoryboard.NaturalXamlStoryboardHeight;

                // A zero, negative or non-numeric natural size, as before the storyboard has
                // opened, skips scaling and leaves the raw constraint.
                if (IFWMathHelper.IsPositiveNumeric(naturalXamlStoryboardWidth) && IFWMathHelper.IsPositiveNumeric(naturalXamlStoryboardHeight))
                {
                    Size szUniformRatio = IFWVisualHelper.ComputeUniformRatio(new Size(naturalXamlStoryboardWidth, naturalXamlStoryboardHeight), szDesiredSize);

                    szDesiredSize = new Size(naturalXamlStoryboardWidth * szUniformRatio.Width, naturalXamlStoryboardHeight * szUniformRatio.Height);
                }
            }

            // An infinite or non-numeric axis, as under an unconstrained parent, falls back to the
            // natural size. Before any storyboard is loaded, that is 0.
            if (!IFWMathHelper.IsValidNumeric(szDesiredSize.Height))
                szDesiredSize.Height = naturalXamlStoryboardHeight;

            if (!IFWMathHelper.IsValidNumeric(szDesiredSize.Width))
                szDesiredSize.Width = naturalXamlStoryboardWidth;

            // The single template root is measured with the computed size, and its own desired
            // size is what this control reports.
            if (VisualChildrenCount > 0)
            {
                UIElement refVisual = GetVisualChild(0) as UIElement;

                if (refVisual != null)
                {
                    refVisual.Measure(szDesiredSize);

                    return refVisual.DesiredSize;
                }
            }

            return szDesiredSize;
        }

        /// <summary>
        /// Redefined from <see cref="FrameworkElement"/>
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0)
            {
                UIElement refVisual = GetVisualChild(0) as UIElement;

                if (refVisual != null)
                {
                    // The child is arranged at its desired size from the top-left corner, not
                    // stretched to the arrange bounds. The returned size matches, so any extra
                    // space offered by the parent is left unused.
                    refVisual.Arrange(new Rect(0, 0, refVisual.DesiredSize.Width, refVisual.DesiredSize.Height));

                    return refVisual.DesiredSize;
                }
            }

            return arrangeBounds;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when the source of the view control has changed.
        /// </summary>
        protected void OnSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateSource(DomainComponent);
        }

        /// <summary>
        /// Called when the source xaml of the view control has changed.
        /// </summary>
        protected void OnSourceXamlChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateSourceXaml(DomainComponent);
        }

        /// <summary>
        /// Called when the source storyboard of the view control has changed.
        /// </summary>
        protected void OnSourceStoryboardChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateSourceStoryboard(DomainComponent);
        }

        /// <summary>
        /// Called when the storyboard should start playing.
        /// </summary>
        protected void OnPlayRequested(object sender, EventArgs e)
        {
            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.Play();
            }

            if (m_refPARTPlayFeedback != null)
            {
                m_refPARTPlayFeedback.DoFeedback(ServicesLocator);
            }
        }

        /// <summary>
        /// Called when the storyboard should pause.
        /// </summary>
        protected void OnPauseRequested(object sender, EventArgs e)
        {
            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.Pause();
            }

            if (m_refPARTPauseFeedback != null)
            {
                m_refPARTPauseFeedback.DoFeedback(ServicesLocator);
            }
        }

        /// <summary>
        /// Called when the storyboard should stop.
        /// </summary>
        protected void OnStopRequested(object sender, EventArgs e)
        {
            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.Stop();
            }

            if (m_refPARTStopFeedback != null)
            {
                m_refPARTStopFeedback.DoFeedback(ServicesLocator);
            }
        }

        /// <summary>
        /// Called when the storyboard should rewind.
        /// </summary>
        protected void OnRewindRequested(object sender, EventArgs e)
        {
            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.Rewind();

                // The rewind button may itself provide feedback. In that case it plays before the
                // dedicated rewind feedback part.
                if (m_refPARTRewindButton is IIFWFeedbackProvider && m_refPARTRewindButton != null)
                {
                    (m_refPARTRewindButton as IIFWFeedbackProvider).DoFeedback(ServicesLocator);
                }
                if (m_refPARTRewindFeedback != null)
                {
                    m_refPARTRewindFeedback.DoFeedback(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Called when the speed has changed.
        /// </summary>
        protected void OnSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> e)
        {
            UpdateSpeed(TypedInterface);
        }

        /// <summary>
        /// Called when the position has changed.
        /// </summary>
        protected void OnPositionChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
        {
            // During a drag the slider is the source of the position, so it is not rewritten from
            // the view model. The dragged position is pushed into the player instead, so the
            // storyboard scrubs along with the thumb.
            if (!IsManipulatingPositionThumb)
            {
                UpdatePositionSlider(TypedInterface);
            }
            else
            {
                if (m_refPARTXamlStoryboard != null)
                {
                    m_refPARTXamlStoryboard.Position = TypedInterface.Position;
                }
            }

            // The captions are refreshed in both cases so the elapsed time follows the thumb while
            // dragging.
            UpdatePositionCaptions(TypedInterface);
        }

        /// <summary>
        /// Called when PauseWhenHidden has changed.
        /// </summary>
        protected void OnPauseWhenHiddenChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdatePauseWhenHidden(TypedInterface);
        }

        /// <summary>
        /// Called when current play state has changed.
        /// </summary>
        protected void OnCurrentStateChanged(object sender, IFWPropertyChangedEventArgs<IFWXamlStoryboardPlayerState> e)
        {
            UpdateCurrentStoryboardState(TypedInterface);
            UpdateVisualStates(TypedInterface);
        }

        /// <summary>
        /// Called when the Autoplay property has changed.
        /// </summary>
        protected void OnAutoplayChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateAutoplay(TypedInterface);
        }

        /// <summary>
        /// Called when the AutoplayOnRewind property has changed.
        /// </summary>
        protected void OnAutoplayOnRewindChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateAutoplayOnRewind(TypedInterface);
        }

        /// <summary>
        /// Called when the PlayLoop property has changed.
        /// </summary>
        protected void OnPlayLoopChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdatePlayLoop(TypedInterface);
        }

        /// <summary>
        /// Called when the LoadSource property has changed.
        /// </summary>
        protected void OnLoadSourceChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateLoadSource(TypedInterface);
        }

        /// <summary>
        /// Called when the InitialView property has changed.
        /// </summary>
        protected void OnInitialViewChanged(object sender, IFWPropertyChangedEventArgs<Uri> e)
        {
            UpdateInitialView(TypedInterface);
        }

        /// <summary>
        /// Called when the container content relation has changed.
        /// </summary>
        private void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            // Becoming Current restarts the toolbar countdown, and moving to Neighbour or Away
            // stops it. A Hidden relation leaves the timer as it is.
            if (args.NewValue == ContainerContentRelations.Current)
            {
                RestartTemporaryToolbarTimer();
            }
            else if (args.NewValue == ContainerContentRelations.Neighbour || args.NewValue == ContainerContentRelations.Away)
            {
                StopTemporaryToolbarTimer();
            }

            // Interactivity depends on the container relation, so it is re-evaluated on every
            // relation change.
            UpdateManipulation(TypedInterface);
        }

        /// <summary>
        /// Called when the ControlsFlat property in the AssetViewVM has changed
        /// </summary>
        private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsFlat(args.NewValue);
        }

        /// <summary>
        /// Called when the ControlsRadius property in the AssetViewVM has changed
        /// </summary>
        private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateControlsRadius(args.NewValue);
        }

        /// <summary>
        /// Called when the ControlsOutlineColor property in the AssetViewVM has changed
        /// </summary>
        private void OnAssetViewVMControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsOutlineColor(args.NewValue);
        }

        /// <summary>
        /// Called when the ControlsFillColor property in the AssetViewVM has changed
        /// </summary>
        private void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsFillColor(args.NewValue);
        }

        /// <summary>
        /// Called when the "show position tracking bar" has changed in the IFWDefaultXamlStoryboardViewVM
        /// </summary>
        protected void OnAssetViewVMShowPositionTrackingBarChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdatePositionTrackerVisibility(args.NewValue);
        }

        /// <summary>
        /// Called when the "ShowControls" has changed in the IFWDefaultXamlStoryboardViewVM
        /// </summary>
        protected void OnAssetViewVMShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateShowControlsBar(args.NewValue);
        }

        /// <summary>
        /// Called when the ControlsShadow property in the AssetViewVM has changed
        /// </summary>
        private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsShadow(args.NewValue);
        }

        /// <summary>
        /// Called when the media player end playing the media.
        /// </summary>
        protected void OnStoryboardEnded(object sender, RoutedEventArgs e)
        {
            if (TypedInterface != null)
            {
                TypedInterface.RaiseStoryboardEnded();
            }
        }

        /// <summary>
        /// Called when the media player opens the media file
        /// </summary>
        protected void OnStoryboardOpened(object sender, RoutedEventArgs e)
        {
            if (DomainComponent != null && TypedInterface != null)
            {
                TimeSpan ts;
                ts = new TimeSpan();
                Duration duration = m_refPARTXamlStoryboard.NaturalDuration;
                // NaturalDuration can be Automatic or Forever, which have no TimeSpan. In those
                // cases the duration handed to the domain component stays zero.
                if (duration.HasTimeSpan)
                    ts = m_refPARTXamlStoryboard.NaturalDuration.TimeSpan;

                // The duration and natural size are stored before the slider and captions are
                // refreshed. The slider Maximum and total-time caption below read Duration from
                // the domain component, so the new values must be in place first.
                DomainComponent.InitializeXamlStoryboardAttributes(ts,
                    m_refPARTXamlStoryboard.NaturalXamlStoryboardWidth,
                    m_refPARTXamlStoryboard.NaturalXamlStoryboardHeight);

                // The view model takes the player's actual state after opening. For example, it
                // becomes Playing when the player started on load.
                TypedInterface.SetCurrentState(m_refPARTXamlStoryboard.CurrentState);

                // Force refreshing the ViewControl bounds
                InvalidateMeasure();

                // Switch the view model to Nominal state.
                SwitchToNominal();

                UpdatePositionSlider(TypedInterface);
                UpdatePositionCaptions(TypedInterface);
            }
        }

        /// <summary>
        /// Called when the MediaPlayer PART_btnPause is clicked
        /// </summary>
        protected void OnPauseButtonClick(object sender, RoutedEventArgs e)
        {
            // Button presses are ignored until the player has loaded a source. They go through the
            // view model, whose PlayRequested, PauseRequested and RewindRequested events come back
            // to the handlers above, which drive the player.
            if (m_refPARTXamlStoryboard != null && m_refPARTXamlStoryboard.IsSourceLoaded)
            {
                TypedInterface.Pause();
            }
        }

        /// <summary>
        /// Called when the MediaPlayer PART_btnPlay is clicked
        /// </summary>
        protected void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            if (m_refPARTXamlStoryboard != null && m_refPARTXamlStoryboard.IsSourceLoaded)
            {
                TypedInterface.Play();
            }
        }

        /// <summary>
        /// Called when the MediaPlayer PART_btnRewind is clicked
        /// </summary>
        protected void OnRewindButtonClick(object sender, RoutedEventArgs e)
        {
            if (m_refPARTXamlStoryboard != null && m_refPARTXamlStoryboard.IsSourceLoaded)
                TypedInterface.Rewind();
        }

        /// <summary>
        /// Called when the PART_PositionSlider value has changed
        /// </summary>
        protected void OnPositionSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TypedInterface != null && m_refPARTPositionSlider.IsThumbDragging)
            {
                // Slider values are ticks (100 ns units), so they convert straight to a TimeSpan.
                // For example, a value of 25,000,000 gives 2.5 s. Only real drags are forwarded;
                // programmatic value changes made in UpdatePositionSlider are ignored so they do
                // not loop back.
                TypedInterface.Position = TimeSpan.FromTicks((long)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the PART_PositionSlider IsThumbDragging has changed
        /// </summary>
        protected void OnPositionSliderIsThumbDraggingChanged(object sender, RoutedEventArgs e)
        {
            if (TypedInterface != null)
            {
                if (m_refPARTPositionSlider.IsThumbDragging == true)
                {
                    SetIsManipulatingPositionThumb(true);

                    // While the thumb is dragged, the slider drives the view model position. The
                    // player-to-view-model binding is removed so the player cannot push its own
                    // position back and fight the drag.
                    UnbindViewModelPositionFromControlPosition();
                }
                else
                {
                    // The view model position is read before rebinding. Restoring the
                    // OneWayToSource binding pushes the player's current (stale, pre-drag)
                    // position into the view model, which would overwrite the position chosen by
                    // dragging.
                    TimeSpan time = TypedInterface.Position;

                    BindViewModelPositionToControlPosition();

                    if (m_refPARTXamlStoryboard != null)
                    {
                        // Writing the saved position into the player makes it seek there. Through
                        // the restored binding, the same value flows back into the view model.
                        m_refPARTXamlStoryboard.Position = time;
                    }

                    // This is cleared last, after the position is restored. The resulting state
                    // re-application then acts on a player that is already at the dragged
                    // position.
                    SetIsManipulatingPositionThumb(false);
                }
            }
        }

        /// <summary>
        /// Called when the MediaPlayer PART_StoryboardPlayer CurrentStateChanged.
        /// </summary>
        protected void OnStoryboardCurrentStateChanged(object sender, IFWXamlStoryboardPlayerStateChangedRoutedEventArgs e)
        {
            // Player state changes are ignored during a drag because the drag itself pauses the
            // player. Copying that Paused state into the view model would stop a playing
            // storyboard from resuming once the thumb is released. The inequality check avoids
            // echoing a state the view model already holds.
            if (TypedInterface != null && TypedInterface.CurrentState != e.NewState && !IsManipulatingPositionThumb)
            {
                TypedInterface.SetCurrentState(e.NewState);
            }
        }

        /// <summary>
        /// Called when any thumb dragging has changed.
        /// </summary>
        protected void OnAnyThumbDraggingChanged(object sender, RoutedEventArgs e)
        {
            IFWSlider slider = e.OriginalSource as IFWSlider;

            if (slider != null)
            {
                // Each slider is added at most once, so the count reflects distinct sliders being
                // dragged.
                if (slider.IsThumbDragging && !m_lstSlidersWithThumbDragging.Contains(slider))
                {
                    m_lstSlidersWithThumbDragging.Add(slider);
                }
                else if (!slider.IsThumbDragging && m_lstSlidersWithThumbDragging.Contains(slider))
                {
                    m_lstSlidersWithThumbDragging.Remove(slider);

                    // The countdown restarts only when a drag ends. The bar then stays for 5000 ms
                    // after release instead of hiding at once.
                    RestartTemporaryToolbarTimer();
                }

                UpdateVisualStates(TypedInterface);
            }
        }

        /// <summary>
        /// Called when the temporary toolbar is timed out.
        /// </summary>
        protected void OnToolbarTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread. The stop and the
            // visual-state change that follows must run on the UI thread, so the work is posted to
            // the Dispatcher rather than run here.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    StopTemporaryToolbarTimer();
                }
            ));
        }

        /// <summary>
        /// Called when a mouse down event occurs.
        /// </summary>
        protected void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OnPreviewInputDown(sender, e);
        }

        /// <summary>
        /// Called when a touch down event occurs.
        /// </summary>
        protected void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            OnPreviewInputDown(sender, e);
        }

        /// <summary>
        /// Called when an input down event occurs.
        /// </summary>
        protected void OnPreviewInputDown(object sender, InputEventArgs e)
        {
            // A press only matters while playing, since that is the only time the bar auto-hides.
            // The press shows the bar immediately and gives it another 5000 ms.
            if (TypedInterface != null && TypedInterface.CurrentState == IFWXamlStoryboardPlayerState.Playing)
            {
                if ((TypedInterface.ContainerContentRelation == ContainerContentRelations.Away) || (TypedInterface.ContainerContentRelation == ContainerContentRelations.Neighbour)
                    || TypedInterface.ContainerContentRelation == ContainerContentRelations.Current)
                {
                    RestartTemporaryToolbarTimer();

                    // The bar is set visible directly, in addition to the UpdateVisualStates call
                    // made by the restart, so the press always shows it regardless of container
                    // relation.
                    VisualStateManager.GoToState(this, "NavigationBarVisible", true);
                }
            }
        }

        #endregion

        #region TapRecognizerProvider implementation

        /// <summary>
        /// Called when a single tap has occurred.
        /// </summary>
        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
        }

        /// <summary>
        /// Called when a double tap has occurred.
        /// </summary>
        protected override void ManageDoubleTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
        }

        #endregion

        #region IFWAbstractViewControl helpers

        /// <summary>
        /// Switches the view model to Loading state
        /// </summary>
        protected void SwitchToLoading()
        {
            if (TypedInterface != null)
                TypedInterface.SwitchStateToLoading();
        }

        /// <summary>
        /// Switches the view model to Nominal state
        /// </summary>
        protected void SwitchToNominal()
        {
            if (TypedInterface != null)
                TypedInterface.SwitchStateToNominal();
        }

        /// <summary>
        /// Switches the view model to Error state
        /// </summary>
        protected void SwitchToError(string strError)
        {
            if (TypedInterface != null)
                TypedInterface.SwitchStateToError(strError);
        }

        #endregion

        #region Template

        /// <summary>
        /// Redefined from <see cref="IFWAbstractControl"/>
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            // The player settings are applied before the sources. This ensures that PlayAtLoad,
            // Loop, LoadSource and the other settings are already set when a new source makes the
            // player load.
            UpdateAutoplay(refAssetViewVM);
            UpdateAutoplayOnRewind(refAssetViewVM);
            UpdatePlayLoop(refAssetViewVM);
            UpdateLoadSource(refAssetViewVM);
            UpdatePauseWhenHidden(refAssetViewVM);
            UpdateSpeed(refAssetViewVM);
            UpdatePositionSlider(refAssetViewVM);
            UpdatePositionCaptions(refAssetViewVM);
            UpdateCurrentStoryboardState(refAssetViewVM);

            if (refAssetViewVM != null && refAssetViewVM.DomainComponent != null)
            {
                UpdateSource(refAssetViewVM.DomainComponent);
                UpdateSourceXaml(refAssetViewVM.DomainComponent);
                UpdateSourceStoryboard(refAssetViewVM.DomainComponent);
            }
            else
            {
                // Without a view model or domain component there is nothing to load, so the view
                // model (when present) is put into the error state.
                SwitchToError("Incomplete media element !");
            }

            UpdateVisualStates(refAssetViewVM);
            UpdateManipulation(refAssetViewVM);
            UpdateInitialView(refAssetViewVM);
            if (refAssetViewVM != null)
            {
                UpdateControlsFillColor(refAssetViewVM.ControlsFillColor);
                UpdateControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
                UpdateControlsRadius(refAssetViewVM.ControlsRadius);
                UpdatePositionTrackerVisibility(refAssetViewVM.ShowPositionTrackingBar);
                UpdateShowControlsBar(refAssetViewVM.ShowControls);
                UpdateControlsFlat(refAssetViewVM.ControlsFlat);
                UpdateControlsShadow(refAssetViewVM.ControlsShadow);
            }
        }

        /// <summary>
        /// Redefined from <see cref="IFWAbstractControl"/>
        /// </summary>
        protected override void GetTemplateParts()
        {
            // Sliders from a previous template are no longer children of this control. Clearing
            // the list stops a stale drag entry from pinning the toolbar visible.
            m_lstSlidersWithThumbDragging.Clear();

            m_refPARTPauseButton = (IFWButton)GetTemplateChild("PART_btnPause");
            m_refPARTPlayButton = (IFWButton)GetTemplateChild("PART_btnPlay");
            m_refPARTRewindButton = (IFWButton)GetTemplateChild("PART_btnRewind");
            m_refPARTXamlStoryboard = (IFWXamlStoryboardPlayer)GetTemplateChild("PART_XamlStoryboard");
            m_refPARTDefaultImage = (Image)GetTemplateChild("PART_DefaultImage");
            m_refPARTPlayFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_PlayFeedback");
            m_refPARTPauseFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_PauseFeedback");
            m_refPARTRewindFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_RewindFeedback");
            m_refPARTStopFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_StopFeedback");
            m_refPARTManipulationFeedbackWhenPlaying = (IIFWFeedbackProvider)GetTemplateChild("PART_ManipulationFeedbackWhenPlaying");
            m_refPARTManipulationFeedbackWhenPaused = (IIFWFeedbackProvider)GetTemplateChild("PART_ManipulationFeedbackWhenPaused");
            m_refPARTControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_ControlsBar");
            m_refPARTPositionTracker = (Grid)GetTemplateChild("PART_PositionTracker");
            m_refPARTPositionSlider = (IFWSlider)GetTemplateChild("PART_PositionSlider");
            m_refPARTCurrentTime = (TextBlock)GetTemplateChild("PART_CurrentTime");
            m_refPARTTotalTime = (TextBlock)GetTemplateChild("PART_TotalTime");
        }

        /// <summary>
        /// Redefined from <see cref="IFWAbstractControl"/>
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            // The position binding is cleared along with the event handlers. This prevents an
            // outgoing player from writing positions into the view model.
            if (m_refPARTXamlStoryboard != null)
            {
                UnbindViewModelPositionFromControlPosition();

                m_refPARTXamlStoryboard.StoryboardOpened -= OnStoryboardOpened;
                m_refPARTXamlStoryboard.StoryboardEnded -= OnStoryboardEnded;
                m_refPARTXamlStoryboard.CurrentStateChanged -= OnStoryboardCurrentStateChanged;
            }

            if (m_refPARTPlayButton != null)
                m_refPARTPlayButton.Click -= OnPlayButtonClick;

            if (m_refPARTPauseButton != null)
                m_refPARTPauseButton.Click -= OnPauseButtonClick;

            if (m_refPARTRewindButton != null)
                m_refPARTRewindButton.Click -= OnRewindButtonClick;

            if (m_refPARTPositionSlider != null)
            {
                m_refPARTPositionSlider.IsThumbDraggingChanged -= OnPositionSliderIsThumbDraggingChanged;
                m_refPARTPositionSlider.ValueChanged -= OnPositionSliderValueChanged;
            }
        }

        /// <summary>
        /// Redefined from <see cref="IFWAbstractControl"/>
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.StoryboardOpened += OnStoryboardOpened;
                m_refPARTXamlStoryboard.StoryboardEnded += OnStoryboardEnded;
                m_refPARTXamlStoryboard.CurrentStateChanged += OnStoryboardCurrentStateChanged;
            }

            if (m_refPARTPlayButton != null)
                m_refPARTPlayButton.Click += OnPlayButtonClick;

            if (m_refPARTPauseButton != null)
                m_refPARTPauseButton.Click += OnPauseButtonClick;

            if (m_refPARTRewindButton != null)
                m_refPARTRewindButton.Click += OnRewindButtonClick;

            if (m_refPARTPositionSlider != null)
            {
                m_refPARTPositionSlider.IsThumbDraggingChanged += OnPositionSliderIsThumbDraggingChanged;
                m_refPARTPositionSlider.ValueChanged += OnPositionSliderValueChanged;
            }

            // The binding is attached after the handlers. From then on, the player's position
            // flows into the view model.
            if (m_refPARTXamlStoryboard != null)
                BindViewModelPositionToControlPosition();
        }

        /// <summary>
        /// Redefined from <see cref="IFWAbstractControl"/>
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPARTXamlStoryboard != null)
            {
                // The player is disposed here because this control owns it. A new template
                // provides a new instance.
                m_refPARTXamlStoryboard.Dispose();
                m_refPARTXamlStoryboard = null;
            }

            if (m_refPARTDefaultImage != null)
            {
                // The image source is cleared so the loaded bitmap is no longer referenced by the
                // old template part.
                m_refPARTDefaultImage.Source = null;
                m_refPARTDefaultImage = null;
            }

            m_refPARTRewindButton = null;
            m_refPARTPauseButton = null;
            m_refPARTPlayButton = null;
            m_refPARTManipulationFeedbackWhenPlaying = null;
            m_refPARTManipulationFeedbackWhenPaused = null;
            m_refPARTControlsBar = null;
        }

        /// <summary>
        /// Redefined from <see cref="IFWAbstractControl"/>
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWXamlStoryboardContract refOldValue, IIFWXamlStoryboardContract refNewValue)
        {
            // Handlers are removed from the old component first. This ensures a component that is
            // no longer shown cannot keep driving this control or keep it reachable.
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnSourceChanged;
                refOldValue.SourceXamlChanged -= OnSourceXamlChanged;
                refOldValue.SourceStoryboardChanged -= OnSourceStoryboardChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnSourceChanged;
                refNewValue.SourceXamlChanged += OnSourceXamlChanged;
                refNewValue.SourceStoryboardChanged += OnSourceStoryboardChanged;

                // A new domain component brings new sources and durations, so every part is
                // refreshed from the current view model.
                InitializeTemplatePartsFromAssetViewVM(TypedInterface);
            }
        }

        /// <summary>
        /// Redefined from <see cref="IFWAbstractControl"/>
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWDefaultXamlStoryboardViewVM refOldValue, IFWDefaultXamlStoryboardViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.AutoplayChanged -= OnAutoplayChanged;
                refOldValue.AutoplayOnRewindChanged -= OnAutoplayOnRewindChanged;
                refOldValue.PlayLoopChanged -= OnPlayLoopChanged;
                refOldValue.LoadSourceChanged -= OnLoadSourceChanged;
                refOldValue.InitialViewChanged -= OnInitialViewChanged;
                refOldValue.CurrentStateChanged -= OnCurrentStateChanged;
                refOldValue.PauseWhenHiddenChanged -= OnPauseWhenHiddenChanged;
                refOldValue.SpeedChanged -= OnSpeedChanged;
                refOldValue.PositionChanged -= OnPositionChanged;
                refOldValue.PlayRequested -= OnPlayRequested;
                refOldValue.PauseRequested -= OnPauseRequested;
                refOldValue.StopRequested -= OnStopRequested;
                refOldValue.RewindRequested -= OnRewindRequested;
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                refOldValue.ShowPositionTrackingBarChanged -= OnAssetViewVMShowPositionTrackingBarChanged;
                refOldValue.ShowControlsChanged -= OnAssetViewVMShowControlsChanged;
                refOldValue.ControlsFillColorChanged -= OnAssetViewVMControlsFillColorChanged;
                refOldValue.ControlsOutlineColorChanged -= OnAssetViewVMControlsOutlineColorChanged;
                refOldValue.ControlsRadiusChanged -= OnAssetViewVMControlsRadiusChanged;
                refOldValue.ControlsFlatChanged -= OnAssetViewVMControlsFlatChanged;
                refOldValue.ControlsShadowChanged -= OnAssetViewVMControlsShadowChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.AutoplayChanged += OnAutoplayChanged;
                refNewValue.AutoplayOnRewindChanged += OnAutoplayOnRewindChanged;
                refNewValue.PlayLoopChanged += OnPlayLoopChanged;
                refNewValue.LoadSourceChanged += OnLoadSourceChanged;
                refNewValue.InitialViewChanged += OnInitialViewChanged;
                refNewValue.CurrentStateChanged += OnCurrentStateChanged;
                refNewValue.PauseWhenHiddenChanged += OnPauseWhenHiddenChanged;
                refNewValue.SpeedChanged += OnSpeedChanged;
                refNewValue.PositionChanged += OnPositionChanged;
                refNewValue.PlayRequested += OnPlayRequested;
                refNewValue.PauseRequested += OnPauseRequested;
                refNewValue.StopRequested += OnStopRequested;
                refNewValue.RewindRequested += OnRewindRequested;
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
                refNewValue.ShowPositionTrackingBarChanged += OnAssetViewVMShowPositionTrackingBarChanged;
                refNewValue.ShowControlsChanged += OnAssetViewVMShowControlsChanged;
                refNewValue.ControlsFillColorChanged += OnAssetViewVMControlsFillColorChanged;
                refNewValue.ControlsOutlineColorChanged += OnAssetViewVMControlsOutlineColorChanged;
                refNewValue.ControlsRadiusChanged += OnAssetViewVMControlsRadiusChanged;
                refNewValue.ControlsFlatChanged += OnAssetViewVMControlsFlatChanged;
                refNewValue.ControlsShadowChanged += OnAssetViewVMControlsShadowChanged;
            }

            // This is called even with a null view model. Each Update method checks its own
            // inputs, so a null simply leaves the parts unchanged.
            InitializeTemplatePartsFromAssetViewVM(refNewValue);
        }

        protected void UpdateVisualStates(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                IFWXamlStoryboardPlayerState state = refAssetViewVM.CurrentState;
                // The visual state names must equal the enum member names (Playing, Paused,
                // Stopped), as declared in the TemplateVisualState attributes.
                VisualStateManager.GoToState(this, Enum.GetName(typeof(IFWXamlStoryboardPlayerState), state), true);

                // The bar stays visible while the hide timer is counting or while any slider
                // inside this control is being dragged. That way a slow drag never loses its
                // toolbar halfway through, however long it takes.
                if (m_timTemporaryToolbarTimer.Enabled == true || m_lstSlidersWithThumbDragging.Count > 0)
                {
                    VisualStateManager.GoToState(this, "NavigationBarVisible", true);
                }
                else
                {
                    // With no timer running and no drag under way, the bar stays visible whenever
                    // the storyboard is not playing and the asset is not hidden. While playing, it
                    // hides.
                    if (refAssetViewVM.CurrentState != IFWXamlStoryboardPlayerState.Playing && refAssetViewVM.ContainerContentRelation != ContainerContentRelations.Hidden)
                    {
                        VisualStateManager.GoToState(this, "NavigationBarVisible", true);
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "NavigationBarHidden", true);
                    }
                }
            }
        }

        private void UpdateManipulation(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                // Interactivity is on only when the asset is a Neighbour or Away in its container.
                // When it is Current or Hidden, interactivity is turned off.
                if (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Neighbour || refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Away)
                {
                    SetIsInteractivityEnabled(true);
                }
                else
                {
                    SetIsInteractivityEnabled(false);
                }
            }
        }

        /// <summary>
        /// Update default image from the view model
        /// </summary>
        protected void UpdateInitialView(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (m_refPARTDefaultImage != null)
            {
                // The previous image is cleared first. A null InitialView then leaves the default
                // image empty instead of showing the last one.
                m_refPARTDefaultImage.Source = null;

                if (TypedInterface != null && TypedInterface.InitialView != null && m_refPARTDefaultImage != null)
                {
                    // The image is created from the view model URI between BeginInit and EndInit.
                    // Loading follows the default BitmapImage behaviour.
                    BitmapImage bmpDefaultImage = new BitmapImage();
                    bmpDefaultImage.BeginInit();
                    bmpDefaultImage.UriSource = TypedInterface.InitialView;
                    bmpDefaultImage.EndInit();
                    m_refPARTDefaultImage.Source = bmpDefaultImage;
                }
            }
        }

        /// <summary>
        /// Updates the media player's source from the view model
        /// </summary>
        protected void UpdateSource(IIFWXamlStoryboardContract refDomainComponent)
        {
            // The view model enters the Loading state on every source change. It leaves that state
            // only when the player raises StoryboardOpened, which calls SwitchToNominal.
            SwitchToLoading();

            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.Source = refDomainComponent.Source;
            }
        }

        /// <summary>
        /// Updates the media player's source xaml from the view model
        /// </summary>
        protected void UpdateSourceXaml(IIFWXamlStoryboardContract refDomainComponent)
        {
            SwitchToLoading();

            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.SourceXaml = refDomainComponent.SourceXaml;
            }
        }

        /// <summary>
        /// Updates the media player's source storyboard from the view model
        /// </summary>
        protected void UpdateSourceStoryboard(IIFWXamlStoryboardContract refDomainComponent)
        {
            SwitchToLoading();

            if (m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.SourceStoryboard = refDomainComponent.SourceStoryboard;
            }
        }

        /// <summary>
        /// Updates the media player's speed from the view model
        /// </summary>
        protected void UpdateSpeed(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (TypedInterface != null && m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.SpeedRatio = TypedInterface.Speed;
            }
        }

        /// <summary>
        /// Updates the PART_PositionSlider from the view model
        /// </summary>
        protected void UpdatePositionSlider(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTPositionSlider != null)
            {
                if (refAssetViewVM.DomainComponent != null)
                {
                    // The slider range is measured in ticks. A 90 s storyboard gives a Maximum of
                    // 900,000,000. Maximum is set before Value so the value is not limited by the
                    // old range.
                    m_refPARTPositionSlider.Maximum = refAssetViewVM.DomainComponent.Duration.Ticks;
                }
                m_refPARTPositionSlider.Value = refAssetViewVM.Position.Ticks;
            }
        }

        /// <summary>
        /// Updates the PART_CurrentTime and PART_totalTime from the view model
        /// </summary>
        protected void UpdatePositionCaptions(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (m_refPARTCurrentTime != null)
                {
                    if (m_refPARTXamlStoryboard == null || m_refPARTXamlStoryboard.CurrentState != IFWXamlStoryboardPlayerState.Stopped)
                    {
                        if (refAssetViewVM != null)
                        {
                            // The converter takes ticks as a double. For example, 600,000,000
                            // ticks is one minute.
                            m_refPARTCurrentTime.Text = m_refTicksToDurationConverter.Convert((double)refAssetViewVM.Position.Ticks, null, null, null) as String;
                        }
                        else
                        {
                            m_refPARTCurrentTime.Text = m_refTicksToDurationConverter.Convert(null, null, null, null) as String;
                        }
                    }
                    else
                    {
                        // A stopped storyboard always shows zero elapsed time, whatever position
                        // the view model still holds.
                        m_refPARTCurrentTime.Text = m_refTicksToDurationConverter.Convert(0d, null, null, null) as String;
                    }
                }

                if (m_refPARTTotalTime != null)
                {
                    if (refAssetViewVM != null && refAssetViewVM.DomainComponent != null)
                    {
                        m_refPARTTotalTime.Text = m_refTicksToDurationConverter.Convert((double)refAssetViewVM.DomainComponent.Duration.Ticks, null, null, null) as String;
                    }
                    else
                    {
                        m_refPARTTotalTime.Text = m_refTicksToDurationConverter.Convert(null, null, null, null) as String;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the media player's pause when hidden property from the view model
        /// </summary>
        protected void UpdatePauseWhenHidden(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (TypedInterface != null && m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.PauseWhenHidden = TypedInterface.PauseWhenHidden;
            }
        }

        /// <summary>
        /// Updates the media player's current state from the view model
        /// </summary>
        protected void UpdateCurrentStoryboardState(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (TypedInterface != null)
            {
                // While the thumb is held, the player is always paused, whatever state the view
                // model reports.
                if (IsManipulatingPositionThumb == true)
                {
                    m_refPARTXamlStoryboard.Pause();
                }
                else
                {
                    // A command is sent only when the player and view model disagree. This avoids
                    // restarting or re-stopping a player that is already in the requested state.
                    if (m_refPARTXamlStoryboard != null && m_refPARTXamlStoryboard.CurrentState != TypedInterface.CurrentState)
                    {
                        switch (TypedInterface.CurrentState)
                        {
                            case IFWXamlStoryboardPlayerState.Playing:
                                m_refPARTXamlStoryboard.Play();
                                break;
                            case IFWXamlStoryboardPlayerState.Paused:
                                m_refPARTXamlStoryboard.Pause();
                                break;
                            case IFWXamlStoryboardPlayerState.Stopped:
                                m_refPARTXamlStoryboard.Stop();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the player Autoplay property from viewmodel
        /// </summary>
        protected void UpdateAutoplay(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (TypedInterface != null && m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.PlayAtLoad = TypedInterface.Autoplay;
            }
        }

        /// <summary>
        /// Updates the player AutoplayOnRewind property from viewmodel
        /// </summary>
        protected void UpdateAutoplayOnRewind(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (TypedInterface != null && m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.PlayAfterRewind = TypedInterface.AutoplayOnRewind;
            }
        }

        /// <summary>
        /// Updates the player PlayLoop property from viewmodel
        /// </summary>
        protected void UpdatePlayLoop(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (TypedInterface != null && m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.Loop = TypedInterface.PlayLoop;
            }
        }

        /// <summary>
        /// Updates the player LoadSource property from viewmodel
        /// </summary>
        protected void UpdateLoadSource(IFWDefaultXamlStoryboardViewVM refAssetViewVM)
        {
            if (TypedInterface != null && m_refPARTXamlStoryboard != null)
            {
                m_refPARTXamlStoryboard.LoadSource = TypedInterface.LoadSource;
            }
        }

        /// <summary>
        /// Update the Fill Color of the control bar using the color from the Viewmodel
        /// </summary>
        protected void UpdateControlsFillColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                // IFWColor channels map one to one onto a WPF Color. A null colour leaves the
                // current bar colour unchanged.
                m_refPARTControlsBar.BackgroundColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        /// <summary>
        /// Update the Outline Color of the control bar using the color from the Viewmodel
        /// </summary>
        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BorderColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        /// <summary>
        /// Update the Radius of the control bar using the radius from the Viewmodel
        /// </summary>
        protected void UpdateControlsRadius(double radius)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.CornerRadius = radius;
            }
        }

        /// <summary>
        /// Update the ControlsFlat property of the control bar using the value from the Viewmodel
        /// </summary>
        protected void UpdateControlsFlat(bool ControlsFlat)
        {
            if (m_refPARTControlsBar != null)
            {
                // A flat bar hides both volume layers, and a non-flat bar shows both.
                m_refPARTControlsBar.IsVolume1Visible = !ControlsFlat;
                m_refPARTControlsBar.IsVolume2Visible = !ControlsFlat;
            }
        }

        /// <summary>
        /// Updates the visibility of the position tracker from the view model
        /// </summary>
        protected void UpdatePositionTrackerVisibility(bool bShowPositionTracker)
        {
            if (m_refPARTPositionTracker != null)
                m_refPARTPositionTracker.Visibility = bShowPositionTracker ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Updates the visibility of the control bar from the view model
        /// </summary>
        private void UpdateShowControlsBar(bool showControls)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.Visibility = showControls ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Update the shadow of the control bar using the value from the Viewmodel
        /// </summary>
        protected void UpdateControlsShadow(bool controlsShadow)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsShadowVisible = controlsShadow;
            }
        }

        /// <summary>
        /// Binds The viewmodel Position property to the storyboard player Position property
        /// </summary>
        protected void BindViewModelPositionToControlPosition()
        {
            Binding refBinding = new Binding();
            refBinding.Path = new PropertyPath("Position");
            refBinding.Source = TypedInterface;
            // OneWayToSource means the player writes its position into the view model, but the
            // view model never writes back through the binding. View model position changes reach
            // the player only through OnPositionChanged and the end of a drag.
            refBinding.Mode = BindingMode.OneWayToSource;

            m_refPARTXamlStoryboard.SetBinding(IFWXamlStoryboardPlayer.PositionProperty, refBinding);
        }

        /// <summary>
        /// Unbinds The viewmodel Position property from the storyboard player Position property
        /// </summary>
        protected void UnbindViewModelPositionFromControlPosition()
        {
            m_refPARTXamlStoryboard.ClearValue(IFWXamlStoryboardPlayer.PositionProperty);
        }

        /// <summary>
        /// Stops temporary toolbar timer
        /// </summary>
        protected void StopTemporaryToolbarTimer()
        {
            if (m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Stop();

                UpdateVisualStates(TypedInterface);
            }
        }

        /// <summary>
        /// Restarts temporary toolbar timer
        /// </summary>
        protected void RestartTemporaryToolbarTimer()
        {
            if (m_timTemporaryToolbarTimer != null)
            {
                // Stopping before starting resets the countdown. Each call gives the toolbar a
                // full 5000 ms again, not just what was left of the previous interval.
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Start();

                UpdateVisualStates(TypedInterface);
            }
        }

        /// <summary>
        /// Releases the inner storage and resources used by the control to be garbage collected when no more 
        /// references exist on the control.
        /// 
        /// Redefined from <see cref="IIFWDisposable.Dispose()"/>
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // The timer field is nulled below. The null checks in StopTemporaryToolbarTimer and
            // RestartTemporaryToolbarTimer then turn later calls into no-ops after disposal.
            if (m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Elapsed -= OnToolbarTimerElapsed;
                m_timTemporaryToolbarTimer = null;
            }

            // A new delegate over the same instance method compares equal to the one added in the
            // constructor, so this removes that handler.
            RemoveHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(OnAnyThumbDraggingChanged));

            PreviewTouchDown -= OnPreviewTouchDown;
            PreviewMouseDown -= OnPreviewMouseDown;
        }

        /// <summary>
        /// Represents a <see cref="Timer"/> that triggers after 5000 ms elapsed to hide the temporary toolbar.
        /// </summary>
        protected Timer m_timTemporaryToolbarTimer = new Timer(5000);

        /// <summary>
        /// Represents a type that define the old play state before the user begins to drag the progress thumb.
        /// </summary>
        protected IFWXamlStoryboardPlayerState m_refMediaStateBeforeDragging = IFWXamlStoryboardPlayerState.Playing;

        /// <summary>
        /// List of sliders that are currently dragged.
        /// </summary>
        protected List<IFWSlider> m_lstSlidersWithThumbDragging = new List<IFWSlider>();

        /// <summary>
        /// Defines the TicksToDurationConverter.
        /// </summary>
        protected IFWTicksToDurationStringConverter m_refTicksToDurationConverter = new IFWTicksToDurationStringConverter();
        #endregion
    }
}
