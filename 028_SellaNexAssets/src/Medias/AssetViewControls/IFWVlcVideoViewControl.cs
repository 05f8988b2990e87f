using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Assets.Medias.Controls;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.Converters;
using SellaNex.Assets.ViewControls;
using SellaNex.Base.Deferring;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Controls.Common.Media;
using SellaNex.Controls.Common.Media.Events;
using SellaNex.Controls.Features;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Helpers.Video;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// Defines an IFWVlcVideoViewControl IFWUIViewControl.
    /// </summary>
    [TemplatePart(Name = "PART_btnPause", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnPlay", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnRewind", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_RewindContainer", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_VideoRenderer", Type = typeof(IFWVlcVideoPlayer))]
    [TemplatePart(Name = "PART_DefaultImage", Type = typeof(IFWImageControl))]
    [TemplatePart(Name = "PART_MediaFeedback", Type = typeof(IFWMediaPlayerFeedback))]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_PositionTracker", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_VideoPositionSlider", Type = typeof(IFWSlider))]
    [TemplatePart(Name = "PART_VolumeController", Type = typeof(IFWPopupVolumeController))]
    [TemplatePart(Name = "PART_CurrentTime", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_TotalTime", Type = typeof(TextBlock))]
    [TemplateVisualState(Name = "Playing", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "Paused", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "Stopped", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "NavigationBarVisible", GroupName = "NavigationBarStatesGroup")]
    [TemplateVisualState(Name = "NavigationBarHidden", GroupName = "NavigationBarStatesGroup")]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWVlcVideoViewVM))]
    public class IFWVlcVideoViewControl : IFWAbstractAssetViewControl<IFWVlcVideoViewVM, IIFWVideoContract>
    {
        #region Public constants
        /// <summary>
        /// The precision in second. The greater this value is, the PlayerEvent will be less frequently called
        /// </summary>
        public const int PRECISION_IN_SECONDS_FOR_RAISING_REACHED_TIME_EVENT = 1;
        #endregion

        #region Control properties
        #region IsInteractivityEnabled
        #region PropertyKey
        /// <summary>
        /// IsInteractivityEnabled DependencyPropertyKey
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey = 
            DependencyProperty.RegisterReadOnly("IsInteractivityEnabled", 
                typeof (bool), typeof (IFWVlcVideoViewControl),
                new FrameworkPropertyMetadata(true, OnIsInteractivityEnabledChanged));
        #endregion

        #region Property
        /// <summary>
        /// IsInteractivityEnabled DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsInteractivityEnabledProperty =
            IsInteractivityEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the IsInteractivityEnabled property.  This dependency property 
        /// indicates whether the interaction with touch and manipulation events should be active
        /// </summary>
        public bool IsInteractivityEnabled
        {
            get { return (bool)GetValue(IsInteractivityEnabledProperty); }
        }

        protected void SetIsInteractivityEnabled(bool value)
        {
            SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoViewControl control = (IFWVlcVideoViewControl)d;

            bool oldIsInteractivityEnabled = (bool)e.OldValue;
            bool newIsInteractivityEnabled = control.IsInteractivityEnabled;
            control.OnIsInteractivityEnabledChanged(oldIsInteractivityEnabled, newIsInteractivityEnabled);
        }

        /// <summary>
        /// This method is invoked when the IsInteractivityEnabled property changes.
        /// </summary>
        /// <param name="oldIsInteractivityEnabled">The old value of the IsInteractivityEnabled property.</param>
        /// <param name="newIsInteractivityEnabled">The new value of the IsInteractivityEnabled property.</param>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, bool newIsInteractivityEnabled)
        {
            // Feedback is replayed only on a change to interactive, and it follows the view model
            // state: Playing plays it, Paused or Stopped pauses it.
            if (newIsInteractivityEnabled && TypedInterface != null)
            {
                // If control becomes interactive and content should be playing, 
                // and feedback exist, then demand feedback to be played
                if (TypedInterface.CurrentState == IFWMediaState.Playing && m_refPARTMediaFeedback != null)
                {
                    m_refPARTMediaFeedback.DoPlayFeedback(ServicesLocator);
                }
                // Else if control becomes interactive and content should be not playing, 
                // and feedback exist and is visible, then demand end of feedback to be played
                else if ((TypedInterface.CurrentState == IFWMediaState.Paused || TypedInterface.CurrentState == IFWMediaState.Stopped)
                         && m_refPARTMediaFeedback != null)
                {
                    m_refPARTMediaFeedback.DoPauseFeedback(ServicesLocator);
                }
            }
        }
        #endregion
        #endregion

        #region IsManipulatingPositionThumb
        #region PropertyKey
        /// <summary>
        /// IsManipulatingPositionThumb DependencyPropertyKey
        /// </summary>
        private static readonly DependencyPropertyKey IsManipulatingPositionThumbPropertyKey =
                DependencyProperty.RegisterReadOnly("IsManipulatingPositionThumb", typeof(bool), typeof(IFWVlcVideoViewControl),
                                                    new FrameworkPropertyMetadata(false, OnIsManipulatingPositionThumbChanged));
        #endregion

        #region Property
        /// <summary>
        /// IsManipulatingPositionThumb DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsManipulatingPositionThumbProperty = IsManipulatingPositionThumbPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the IsManipulatingPositionThumb property.  This dependency property 
        /// indicates whether the user is manipulating the position thumb.
        /// </summary>
        [Description("Gets the IsManipulatingPositionThumb property. This dependency property indicates whether the user is manipulating the position thumb.")]
        [Category("IFWDefaultVideoViewControl Properties")]
        public bool IsManipulatingPositionThumb
        {
            get { return (bool)GetValue(IsManipulatingPositionThumbProperty); }
        }

        protected void SetIsManipulatingPositionThumb(bool value)
        {
            SetValue(IsManipulatingPositionThumbPropertyKey, value);
        }

        private static void OnIsManipulatingPositionThumbChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoViewControl control = (IFWVlcVideoViewControl)d;

            bool oldIsManipulatingPositionThumb = (bool)e.OldValue;
            bool newIsManipulatingPositionThumb = control.IsManipulatingPositionThumb;
            control.OnIsManipulatingPositionThumbChanged(oldIsManipulatingPositionThumb, newIsManipulatingPositionThumb);
        }

        /// <summary>
        /// This method is invoked when the IsManipulatingPositionThumb property changes.
        /// </summary>
        /// <param name="oldIsManipulatingPositionThumb">The old value of the IsManipulatingPositionThumb property.</param>
        /// <param name="newIsManipulatingPositionThumb">The new value of the IsManipulatingPositionThumb property.</param>
        protected virtual void OnIsManipulatingPositionThumbChanged(bool oldIsManipulatingPositionThumb, bool newIsManipulatingPositionThumb)
        {
            UpdateCurrentVideoState(TypedInterface);
        }
        #endregion
        #endregion

        #region PosterUri
        #region PropertyKey
        /// <summary>
        /// PosterUri DependencyPropertyKey
        /// </summary>
        private static readonly DependencyPropertyKey PosterUriPropertyKey = DependencyProperty.RegisterReadOnly("PosterUri",
            typeof(Uri), typeof(IFWVlcVideoViewControl),
            new FrameworkPropertyMetadata(null, OnPosterUriChanged));
        #endregion

        #region Property

        /// <summary>
        /// PosterUri DependencyProperty
        /// </summary>
        public static readonly DependencyProperty PosterUriProperty = PosterUriPropertyKey.DependencyProperty;

        public Uri PosterUri
        {
            get { return (Uri)GetValue(PosterUriProperty); }
        }

        protected void SetPosterUri(Uri value)
        {
            SetValue(PosterUriPropertyKey, value);
        }

        private static void OnPosterUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVlcVideoViewControl control = (IFWVlcVideoViewControl)d;

            Uri oldPosterUri = (Uri)e.OldValue;
            Uri newPosterUri = control.PosterUri;
            control.OnPosterUriChanged(oldPosterUri, newPosterUri);
        }

        protected virtual void OnPosterUriChanged(Uri oldPosterUri, Uri newPosterUri)
        {
            // A null poster, as set at the start of UpdatePoster, does nothing here. Only an
            // actual poster may update dimensions and switch to the nominal state.
            if (newPosterUri != null)
            {
                // Is media dimension unknown
                if (TypedInterface != null 
                    && TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame 
                    && DomainComponent != null)
                {
                    // When width or height is not yet known, the poster image size serves as the
                    // video's intrinsic size. For example, a 1920×1080 first-frame poster yields a
                    // measure based on 1920×1080.
                    if (!IFWMathHelper.IsPositiveNumeric(DomainComponent.VideoWidth) 
                        || !IFWMathHelper.IsPositiveNumeric(DomainComponent.VideoHeight))
                    {
                        try
                        {
                            Size imageSize = IFWMediaHelper.GetImageSizeFromUri(newPosterUri);
                            if (!imageSize.IsEmpty)
                            {
                                //Update media dimensions
                                DomainComponent.InitializeVideoAttributes(DomainComponent.Duration, (int)imageSize.Width, (int)imageSize.Height);

                                //Request measure, as we know intrisinc dim
                                InvalidateMeasure();
                            }
                            else
                            {
                                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Can't get image size of poster.", IFWLogPriority.High);
                            }
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Can't get image size of poster. Exception: " + ex, IFWLogPriority.High);
                        }
                    }
                }
                
                // Now a poster is defined (but is it set to be shown)
                SwitchToNominal();
            }
        }
        #endregion
        #endregion
        #endregion

        #region Members
        #region UI Controls
        protected IFWVlcVideoPlayer m_refPARTVideoPlayer;
        protected IFWImageControl m_refPARTDefaultImage;
        protected IFWButton m_refPARTRewindButton;
        protected IFWButton m_refPARTPauseButton;
        protected IFWButton m_refPARTPlayButton;
        protected Panel m_refPARTRewindContainer;
        protected IFWMediaPlayerFeedback m_refPARTMediaFeedback;
        protected IFWStratoButtonsBar m_refPARTControlsBar;
        protected Grid m_refPARTPositionTracker;
        protected IFWSlider m_refPARTVideoPositionSlider;
        protected IFWPopupVolumeController m_refPARTVolumeController;
        protected TextBlock m_refPARTCurrentTime;
        protected TextBlock m_refPARTTotalTime;
        #endregion

        /// <summary>
        /// Indicates whether the local media feedbacks should be ignored.
        /// </summary>
        protected bool m_bIgnoreMediaFeedback;

        /// <summary>
        /// Timer hiding the controls bar some time after the last interaction.
        /// </summary>
        protected Timer m_timTemporaryToolbarTimer = new Timer(5000);

        /// <summary>
        /// It is not permitted to update the player position (CAN BE FIXED).
        /// So when the TypedInterface position is updated don't take it into account
        /// </summary>
        protected bool m_bSettingTypedInterfacePositionFromVideoPosition = false;

        /// <summary>
        /// Known media state before dragging.
        /// When thumb drag ends, this state can be restored thanks to this value
        /// </summary>
        protected IFWMediaState m_refMediaStateBeforeDragging = IFWMediaState.Playing;

        /// <summary>
        /// List of slider that currently have thumb dragging.
        /// </summary>
        /// <remarks>
        /// Is used to avoid hide volume slider or position slider whereas the user is using it.
        /// </remarks>
        protected List<IFWSlider> m_lstSlidersWithThumbDragging = new List<IFWSlider>();

        /// <summary>
        /// The last position saved.
        /// </summary>
        protected TimeSpan m_refLastSavedPosition = TimeSpan.Zero;

        /// <summary>
        /// The cancellation token for the video thumbnail rendering task.
        /// </summary>
        protected IIFWCancellationToken m_refPosterRequestCancellationToken;

        /// <summary>
        /// Number of delayed visual states updates requested.
        /// </summary>
        protected int delayedCount;
        #endregion

        #region Converters
        protected IFWTicksToDurationStringConverter m_refTicksToDurationConverter = new IFWTicksToDurationStringConverter();
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes the default style of the control.
        /// </summary>
        static IFWVlcVideoViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWVlcVideoViewControl), new FrameworkPropertyMetadata(typeof(IFWVlcVideoViewControl)));
        }

        /// <summary>
        /// Initializes a new VideoPlayerControl.
        /// </summary>
        public IFWVlcVideoViewControl()
        {
            // Slider dragging monitoring (to only hide controls when possible)
            AddHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(OnAnyThumbDraggingChanged), true);

            m_timTemporaryToolbarTimer.Elapsed += OnToolbarTimerElapsed;
            IsVisibleChanged += OnIsVisibleChanged;
        }
        #endregion

        #region Layout override
        /// <summary>
        /// Determines how big this control should be (as long as it does not exceed the constraint)
        /// </summary>
        /// <param name="refConstraintSize">The area really reserved for this control</param>
        /// <returns>The area necessary for this control (as long as it does not exceed the constraint)</returns>
        protected override Size MeasureOverride(Size refConstraintSize)
        {
            Size szeResult = new Size(refConstraintSize.Width, refConstraintSize.Height);
            double dblSourceWidth = 0;
            double dblSourceHeight = 0;

            if (DomainComponent != null)
            {
                dblSourceWidth = DomainComponent.VideoWidth;
                dblSourceHeight = DomainComponent.VideoHeight;
            }

            if (m_refPARTVideoPlayer != null && m_refPARTVideoPlayer.IsLoaded)
            {
                // The size reported by a loaded player takes priority over the stored dimensions,
                // but only when both sides are positive.
                Size refVidePlayerSize = m_refPARTVideoPlayer.NaturalVideoSize;
                if (refVidePlayerSize.Width > 0 && refVidePlayerSize.Height > 0)
                {
                    dblSourceWidth = m_refPARTVideoPlayer.NaturalVideoSize.Width;
                    dblSourceHeight = m_refPARTVideoPlayer.NaturalVideoSize.Height;
                }
            }

            // If dimension of the video can be computed
            if (IFWMathHelper.IsPositiveNumeric(dblSourceWidth) && IFWMathHelper.IsPositiveNumeric(dblSourceHeight))
            {
                // The source is scaled uniformly to fit the constraint. For example, 1920×1080 in
                // 960×800 gives ratio 0.5 and a result of 960×540.
                Size uniformRatio = IFWVisualHelper.ComputeUniformRatio(new Size(dblSourceWidth, dblSourceHeight), szeResult);
                szeResult = new Size(dblSourceWidth * uniformRatio.Width, dblSourceHeight * uniformRatio.Height);
            }

            // Ensure video height is valid. Could lead to errors down the line from source video metadata
            if (!IFWMathHelper.IsValidNumeric(szeResult.Height))
            {
                szeResult.Height = dblSourceHeight;
            }

            // Ensure video width is valid. Could lead to errors down the line from source video metadata
            if (!IFWMathHelper.IsValidNumeric(szeResult.Width))
            {
                szeResult.Width = dblSourceWidth;
            }

            // The measured size comes from the first visual child (the template root) when one
            // exists. Otherwise it is the computed video size.
            if (VisualChildrenCount > 0)
            {
                UIElement refElement = GetVisualChild(0) as UIElement;
                if (refElement != null)
                {
                    refElement.Measure(szeResult);
                    return refElement.DesiredSize;
                }
            }

            return szeResult;
        }

        /// <summary>
        /// Arranges the children of this control.
        /// </summary>
        /// <param name="arrangeBounds">The arrangement area</param>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0)
            {
                UIElement refElement = GetVisualChild(0) as UIElement;
                if (refElement != null)
                {
                    // The child is arranged at its desired size from the top-left, not stretched
                    // to arrangeBounds.
                    refElement.Arrange(new Rect(0, 0, refElement.DesiredSize.Width, refElement.DesiredSize.Height));
                    return refElement.DesiredSize;
                }
            }
            return arrangeBounds;
        }
        #endregion

        #region AssetViewVM Properties events
        /// <summary>
        /// Referenced object is a <see cref="IFWVlcVideoViewVM"/>
        /// </summary>
        /// <param name="refSource"></param>
        /// <param name="refArgs"></param>
        protected void OnSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateSource(DomainComponent);
            UpdatePoster(TypedInterface);
        }

        /// <summary>
        /// Event triggered on Play button pressure
        /// </summary>
        /// <param name="sender">Triggering sender</param>
        /// <param name="e">EventArgs of the event</param>
        protected void OnPlayRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.Play();
            }

            // Execute local behaviours
            if (!m_bIgnoreMediaFeedback && m_refPARTMediaFeedback != null)
            {
                m_refPARTMediaFeedback.DoPlayFeedback(ServicesLocator);
            }
        }

        /// <summary>
        /// Event triggered on Pause button pressure
        /// </summary>
        /// <param name="sender">Triggering sender</param>
        /// <param name="e">EventArgs of the event</param>
        protected void OnPauseRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.Pause();
            }

            // Execute local behaviours
            if (!m_bIgnoreMediaFeedback && m_refPARTMediaFeedback != null)
            {
                m_refPARTMediaFeedback.DoPauseFeedback(ServicesLocator);
            }
        }

        /// <summary>
        /// Event triggered on Stop button pressure
        /// </summary>
        /// <param name="sender">Triggering sender</param>
        /// <param name="e">EventArgs of the event</param>
        protected void OnStopRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.Stop();
            }
        }

        /// <summary>
        /// Event triggered on Rewind button pressure
        /// </summary>
        /// <param name="sender">Triggering sender</param>
        /// <param name="e">EventArgs of the event</param>
        protected void OnRewindRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideoPlayer != null)
            {
                // Rewind feedback runs only if a player exists, unlike play and pause feedback.
                m_refPARTVideoPlayer.Rewind();

                // Execute local behaviours
                if (!m_bIgnoreMediaFeedback)
                {
                    if (m_refPARTRewindButton is IIFWFeedbackProvider && m_refPARTRewindButton != null)
                    {
                        (m_refPARTRewindButton as IIFWFeedbackProvider).DoFeedback(ServicesLocator);
                    }

                    if (m_refPARTMediaFeedback != null)
                    {
                        m_refPARTMediaFeedback.DoRewindFeedback(ServicesLocator);
                    }
                }
            }
        }

        /// <summary>
        /// Speed changed
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Contains property old and new values</param>
        protected void OnSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> e)
        {
            UpdateSpeed(TypedInterface);
        }

        /// <summary>
        /// Referenced object is a <see cref="IFWDefaultVideoViewVM"/> 
        /// </summary>
        /// <param name="refSource"></param>
        /// <param name="refArgs"></param>
        protected void OnVolumeChanged(IFWTreeViewModel refSource, IFWVolumeChangedTreeEventArgs refArgs)
        {
            UpdateVolume(TypedInterface);
        }

        /// <summary>
        /// Occurs when the PopupVolumeDisplayTime property change (Expressed in seconds)
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Contains property old and new values</param>
        protected void OnVolumePopupDisplayTimeChanged(object sender, IFWPropertyChangedEventArgs<double> e)
        {
            UpdateVolumePopupDisplayTime(TypedInterface);
        }

        /// <summary>
        /// Position changed.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Contains property old and new values</param>
        protected void OnAssetViewVMPositionChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
        {
            // If should not refresh when stopped
            if (TypedInterface.CurrentState == IFWMediaState.Stopped)
            {
                return;
            }

            // Prevent updating slider when user does it
            if (!IsManipulatingPositionThumb)
            {
                UpdateVideoPositionSlider(TypedInterface);
            }

            // Video position update. Prevent not designed recursion
            if (!m_bSettingTypedInterfacePositionFromVideoPosition 
                && m_refPARTVideoPlayer != null 
                && TypedInterface != null)
            {
                m_refPARTVideoPlayer.Position = TypedInterface.Position;
            }

            UpdateVideoPositionCaptions(TypedInterface);
        }

        /// <summary>
        /// Occurs when the PauseWhenHidden property change.
        /// </summary>
        /// <remarks>
        /// Indicates whether to pause the videoPlayer when it is hidden.
        /// Hidden happens when the application is set to background/inactive.
        /// </remarks>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnPauseWhenHiddenChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdatePauseWhenHidden(TypedInterface);
        }

        /// <summary>
        /// Occurs when the CurrentState property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnCurrentStateChanged(object sender, IFWPropertyChangedEventArgs<IFWMediaState> e)
        {
            UpdateCurrentVideoState(TypedInterface);
            UpdateVisualStates(TypedInterface, true);
        }

        /// <summary>
        /// Occurs when the autoplay property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnAutoplayChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateAutoplay(TypedInterface);
        }

        /// <summary>
        /// Occurs when the AutoplayOnRewind property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnAutoplayOnRewindChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateAutoplayOnRewind(TypedInterface);
        }

        /// <summary>
        /// Occurs when the PlayLoop property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnPlayLoopChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdatePlayLoop(TypedInterface);
        }

        /// <summary>
        /// Occurs when the StartupVideoPosition property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnStartupVideoPositionChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> e)
        {
            UpdatePoster(TypedInterface);
        }

        /// <summary>
        /// Occurs when the LoadSource property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnLoadSourceChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
        }

        /// <summary>
        /// Occurs when the IdleImageType property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        protected void OnIdleImageTypeChanged(object sender, IFWPropertyChangedEventArgs<IFWVideoIdleImageType> args)
        {
            UpdatePoster(TypedInterface);
        }

        /// <summary>
        /// Occurs when the InitialView property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnInitialViewChanged(object sender, IFWPropertyChangedEventArgs<Uri> e)
        {
            UpdatePoster(TypedInterface);
        }

        /// <summary>
        /// Occurs when the ContainerContentRelation property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            // Becoming Current starts the hide countdown, leaving to Last or Next stops it, and
            // other relations leave the timer as it is.
            if (args.NewValue == ContainerContentRelations.Current)
            {
                RestartTemporaryToolbarTimer();
            }
            else if (args.NewValue == ContainerContentRelations.Last || args.NewValue == ContainerContentRelations.Next)
            {
                StopTemporaryToolbarTimer();
            }

            // To take into account z-order impact on manipulation
            UpdateManipulation(TypedInterface);

            // Deferred because of bug when change from Last/Next to Current: Controls bars are not presented until something interact with application IA
            UpdateVisualStates(TypedInterface);

            // Any change of relation closes the volume popup.
            CloseVolumePopupMenu();
        }

        /// <summary>
        /// Occurs when the ControlsFlat property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsFlat(args.NewValue);
        }

        /// <summary>
        /// Occurs when the ControlsRadius property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateControlsRadius(args.NewValue);
        }

        /// <summary>
        /// Occurs when the ControlsOutlineColor property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnAssetViewVMControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsOutlineColor(args.NewValue);
        }

        /// <summary>
        /// Occurs when the ControlsFillColor property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsFillColor(args.NewValue);
        }

        /// <summary>
        /// Occurs when the ShowPositionTrackingBar property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        protected void OnAssetViewVMShowPositionTrackingBarChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdatePositionTrackerVisibility(args.NewValue);
        }

        /// <summary>
        /// Occurs when the ShowVolumeController property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        protected void OnAssetViewVMShowVolumeControllerChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateVolumeControllerVisibility(args.NewValue);
        }

        /// <summary>
        /// Occurs when the ShowControls property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        protected void OnAssetViewVMShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateShowControlsBar(args.NewValue);
        }

        /// <summary>
        /// Occurs when the ControlsShadow property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsShadow(args.NewValue);
        }

        /// <summary>
        /// Occurs when the BehaviorWhenEnded property change.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnAssetViewVMBehaviorWhenEndedChanged(object sender, IFWPropertyChangedEventArgs<IFWVideoBehaviorWhenEnded> args)
        {
            UpdateBehaviorWhenEnded(TypedInterface);
        }

        /// <summary>
        /// Occurs when the volume icons has changed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="args">Event args</param>
        void OnVolumeIconsChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            UpdateVolumeControllerIcons();
        }

        #endregion

        #region Player events

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Triggered when the player has reach the end of the media
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">EventArgs of the event</param>
        protected void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // With PlayLoop set, the player's end is not reported. Looping is reported through
            // OnMediaPlayerLooped instead.
            if (TypedInterface != null && !TypedInterface.PlayLoop)
            {
                // The ended events are raised through the UI thread at Input priority. The view
                // model is re-checked because it may be detached before the call runs.
                this.InvokeOnUIThread(() =>
                {
                    if (TypedInterface != null)
                    {
                        TypedInterface.RaiseMediaEnded();
                        TypedInterface.RaiseEnded();
                    }
                }, DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Occurs when the player has open the media.
        /// Player finished to open content (video or imgae object loading).
        /// </summary>
        /// <param name="sender">Right now, it is a IFWVlcVideoPlayer</param>
        /// <param name="e">Media opening event arguments</param>
        protected void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            if (DomainComponent != null && TypedInterface != null)
            {
                TimeSpan timDuration = new TimeSpan();
                IFWVlcVideoPlayer player = m_refPARTVideoPlayer;
                if (player != null)
                {
                    Duration refNaturalDuration = player.NaturalDuration;
                    if (refNaturalDuration.HasTimeSpan)
                    {
                        timDuration = player.NaturalDuration.TimeSpan;
                    }
                }

                // Get media infos and update domain component length and video dimensions
                IFWMediaHelper.GetVideoInfos(DomainComponent.Source, infos =>
                {
                    if (player == null || DomainComponent == null || TypedInterface == null)
                    {
                        return;
                    }

                    // Only when no media info is available are the dimensions initialised from the
                    // player's natural size. Width and height must be set for dimension-dependent
                    // layout to work.
                    if (infos == null)
                    {
                        //Initialize default domain component values
                        //Actualizing video content with UI data.
                        //Initializing Width and Height is MANDATORY for the AbstractDimensionServiceBehavior to work !!!
                        DomainComponent.InitializeVideoAttributes(timDuration, (int)player.NaturalVideoSize.Width, (int)player.NaturalVideoSize.Height);
                    }

                    // Restaure old states
                    TypedInterface.SetCurrentState(player.CurrentState);

                    // Update other stuff
                    InvalidateMeasure();
                    SwitchToNominal();

                }, true);

                // The slider and captions are refreshed immediately with the duration already
                // known, without waiting for the info callback.
                UpdateVideoPositionSlider(TypedInterface);
                UpdateVideoPositionCaptions(TypedInterface);
            }
        }

        /// <summary>
        /// Called when MediaPlayer position changed event is raised.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">PlayerEventArgs containing the new position.</param>
        protected void OnMediaPositionChanged(object sender, IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> args)
        {
            if (TypedInterface != null && m_refPARTVideoPlayer != null)
            {
                // The view model position is synchronised on every player tick, before the
                // whole-second throttling below.
                UpdateTypedInterfacePosition();

                // Compute approximative position in seconds.
                TimeSpan refTime = m_refPARTVideoPlayer.Position;
                // Positions are truncated to whole seconds on both sides, so 12.9 s and 12.1 s
                // both count as 12. The reached time event fires only once the whole second moves
                // by at least PRECISION_IN_SECONDS_FOR_RAISING_REACHED_TIME_EVENT.
                int iTime = (int)Math.Truncate(refTime.TotalSeconds);
                int iLastSaved = (int)Math.Truncate(m_refLastSavedPosition.TotalSeconds);

                // If reached time has changed (at least 1 second after the latest time event changes time)
                if (Math.Abs((iTime - iLastSaved)) >= PRECISION_IN_SECONDS_FOR_RAISING_REACHED_TIME_EVENT)
                {
                    // The saved position is updated even when no event is raised below, so a
                    // paused seek does not trigger a burst of events once playback resumes.
                    m_refLastSavedPosition = TimeSpan.FromSeconds(iTime);

                    // Avoid raising event for nothing
                    if (m_refPARTVideoPlayer.CurrentState == IFWMediaState.Playing
                        || (m_refPARTVideoPositionSlider != null && m_refPARTVideoPositionSlider.IsThumbDragging))
                    {
                        TypedInterface.RaiseReachedTime(m_refLastSavedPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the pause button is clicked.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnPauseButtonClick(object sender, RoutedEventArgs e)
        {
            TypedInterface.Pause();
        }

        /// <summary>
        /// Occurs when the play button is clicked.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            TypedInterface.Play();
        }

        /// <summary>
        /// Occurs when the rewind button is clicked.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnRewindButtonClick(object sender, RoutedEventArgs e)
        {
            TypedInterface.Rewind();
        }

        /// <summary>
        /// Occurs when the VideoPositionSlider's value is changed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnVideoPositionSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only positions coming from a thumb drag are pushed to the view model. Programmatic
            // Value writes from UpdateVideoPositionSlider also raise ValueChanged and must not
            // loop back. The slider value is in ticks, so 50,000,000 becomes 5 seconds.
            if (TypedInterface != null && m_refPARTVideoPositionSlider.IsThumbDragging)
            {
                TypedInterface.Position = TimeSpan.FromTicks((long)e.NewValue);
            }
        }

        /// <summary>
        /// Occurs when the VideoPositionSlider's thumb is moving.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnVideoPositionSliderIsThumbDraggingChanged(object sender, RoutedEventArgs e)
        {
            if (TypedInterface != null)
            {
                if (m_refPARTVideoPositionSlider.IsThumbDragging)
                {
                    // Raising the flag triggers UpdateCurrentVideoState, which pauses the player
                    // for the duration of the drag.
                    SetIsManipulatingPositionThumb(true);
                }
                else
                {
                    TimeSpan refPosition = TypedInterface.Position;
                    if (m_refPARTVideoPlayer != null)
                    {
                        m_refPARTVideoPlayer.Position = refPosition;
                    }

                    SetIsManipulatingPositionThumb(false);
                    TypedInterface.RaiseTimelineMoved();
                }
            }
        }

        /// <summary>
        /// Occurs when the VideoVolume value is changed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnVideoVolumeValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TypedInterface != null)
            {
                TypedInterface.Volume = e.NewValue;
            }
        }

        /// <summary>
        /// Occurs when the player CurrentState changed
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        /// <remarks>Specific implementation</remarks>
        protected void OnMediaCurrentStateChanged(object sender, IFWMediaStateChangedRoutedEventArgs e)
        {
            // State changes reported by the player are not copied to the view model during a thumb
            // drag. The pause forced by the drag is thus not recorded as the user's state. Equal
            // states are also skipped to avoid a redundant change notification.
            if (TypedInterface != null && TypedInterface.CurrentState != e.NewState && !IsManipulatingPositionThumb)
            {
                TypedInterface.SetCurrentState(e.NewState);
            }
        }

        /// <summary>
        /// Occurs when the StopWhenEnded property is true and media is re-launched.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="routedEventArgs">Event args.</param>
        protected void OnMediaPlayerLooped(object sender, RoutedEventArgs routedEventArgs)
        {
            this.InvokeOnUIThread(() =>
            {
                if (TypedInterface != null)
                {
                    TypedInterface.RaiseLooped();

                    // A loop also counts as a rewind, so rewind handlers run on each loop as well.
                    TypedInterface.RaiseRewound();
                }
            }, DispatcherPriority.Input);
        }

        /// <summary>
        /// Occurs when the player go to first frame
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnMediaRewound(object sender, RoutedEventArgs e)
        {
            this.InvokeOnUIThread(() =>
            {
                if (TypedInterface != null)
                {
                    TypedInterface.RaiseRewound();
                }
            }, DispatcherPriority.Input);
        }

        private void OnMediaBuffering(object sender, IFWGenericRoutedEventArgs<int> args)
        {
            UpdateVisualStates(TypedInterface);
        }

        /// <summary>
        /// Override of the OnMediaIsSourceLoadedChanged method.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">IFWPropertyChangedEventArgs.</param>
        protected void OnMediaIsSourceLoadedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateVisualStates(TypedInterface);
        }

        #endregion

        #region Slider event
        /// <summary>
        /// Occurs when any thumb of any slide start or stop dragging.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        protected void OnAnyThumbDraggingChanged(object sender, RoutedEventArgs e)
        {
            // Handled-too registration in the constructor means drags from any slider in the
            // template, including the volume popup, are tracked here.
            IFWSlider refSlider = e.OriginalSource as IFWSlider;
            if (refSlider != null)
            {
                //Check thumb draggiggn status
                if (refSlider.IsThumbDragging && !m_lstSlidersWithThumbDragging.Contains(refSlider))
                {
                    //Slider begins dragging the thumb
                    m_lstSlidersWithThumbDragging.Add(refSlider);
                }
                else if (!refSlider.IsThumbDragging && m_lstSlidersWithThumbDragging.Contains(refSlider))
                {
                    //Slider stopped dragging the thumb
                    m_lstSlidersWithThumbDragging.Remove(refSlider);
                    // When a drag ends, the hide timer restarts, so the bar stays for the full
                    // interval after the user lets go.
                    RestartTemporaryToolbarTimer();
                }

                UpdateVisualStates(TypedInterface);
            }
        }
        #endregion

        #region Other events
        protected void OnToolbarTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Timers.Timer raises Elapsed on a thread-pool thread. The stop and the visual state
            // update are marshalled to the UI dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(StopTemporaryToolbarTimer));
        }
        #endregion

        #region IFWUIViewControl touch overrides 
        /// <summary>
        /// Adds the processing of tap gesture to VM.
        /// </summary>
        protected override void OnPreviewInputDown(InputEventArgs e)
        {
            base.OnPreviewInputDown(e);

            // Volume popup should be hidden when resume the application
            // And when user tap outside of it
            if (TypedInterface != null && !TypedInterface.IsTapBehaviorActive)
            {
                ManageRestartTimerOnTap();
            }

            if (m_refPARTVolumeController != null)
            {
                // Only visual sources can be tested for ancestry. A tap anywhere outside the
                // volume controller closes its popup.
                if (e.OriginalSource is Visual || e.OriginalSource is Visual3D)
                {
                    if (!m_refPARTVolumeController.IsAncestorOf(e.OriginalSource as DependencyObject))
                    {
                        CloseVolumePopupMenu();
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a value indicating if a tap is on a button or in free space.
        /// </summary>
        /// <param name="refCapturedElement">Element that captured the contact input.</param>
        /// <param name="localPosition">LocalPosition of the contact input in element.</param>
        /// <param name="screenPosition">ScreenPosition of the contact input.</param>
        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            bool bHasPreviouslyManageTap = ManageRestartTimerOnTap();
            if (!bHasPreviouslyManageTap)
            {
                base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
            }
        }

        /// <summary>
        /// Call restat Timer on tap event for the time bar temporary show.
        /// </summary>
        /// <returns>If media controlBar is visible.</returns>
        protected bool ManageRestartTimerOnTap()
        {
            // If control bar shouldn't be shown, no need to go further
            if (!TypedInterface.ShowControls)
            {
                return false;
            }

            // If we are in not responsive state, no need to go further
            if (TypedInterface.ContainerContentRelation == ContainerContentRelations.Before || TypedInterface.ContainerContentRelation == ContainerContentRelations.After)
            {
                return false;
            }

            // If active timer or there are non-empty slider list, then we don't need to restart timer.
            if ((m_timTemporaryToolbarTimer != null && m_timTemporaryToolbarTimer.Enabled) || m_lstSlidersWithThumbDragging.Count > 0)
            {
                return false;
            }

            // Don't follow up if not playing and still in current relation
            if (TypedInterface.CurrentState != IFWMediaState.Playing && TypedInterface.ContainerContentRelation != ContainerContentRelations.Current)
            {
                return false;
            }

            // Reinitialize controls visibility
            RestartTemporaryToolbarTimer();
            return true;
        }
        #endregion

        #region States

        protected void SwitchToLoading()
        {
            if (TypedInterface != null)
            {
                TypedInterface.SwitchStateToLoading();
            }
        }

        protected void SwitchToNominal()
        {
            if (TypedInterface != null)
            {
                TypedInterface.SwitchStateToNominal();
            }
        }

        protected void SwitchToError(string strError)
        {
            if (TypedInterface != null)
            {
                TypedInterface.SwitchStateToError(strError);
            }
        }

        #endregion

        #region Override
        /// <summary>
        /// Initializes the UI parts of the control.
        /// </summary>
        /// <param name="refAssetViewVM">The TypedInterface referenced by this control.</param>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWVlcVideoViewVM refAssetViewVM)
        {
            // The order matters. Player options such as autoplay, loop, volume and speed are set
            // before the position and source are applied, so they are in effect when the new
            // source loads.
            UpdateAutoplay(refAssetViewVM);
            UpdateAutoplayOnRewind(refAssetViewVM);
            UpdatePlayLoop(refAssetViewVM);
            UpdatePauseWhenHidden(refAssetViewVM);
            UpdateVolume(refAssetViewVM);
            UpdateVolumePopupDisplayTime(refAssetViewVM);
            UpdateSpeed(refAssetViewVM);
            UpdateVideoPositionSlider(refAssetViewVM);
            UpdateVideoPositionCaptions(refAssetViewVM);
            UpdateCurrentVideoState(refAssetViewVM);

            if (m_refPARTVideoPlayer != null && refAssetViewVM != null)
            {
                m_refPARTVideoPlayer.Position = refAssetViewVM.Position;
            }

            UpdateBehaviorWhenEnded(refAssetViewVM);

            // Actualizing domain component
            if (refAssetViewVM != null && refAssetViewVM.DomainComponent != null)
            {
                UpdateSource(refAssetViewVM.DomainComponent);
            }
            else
            {
                // A missing view model or component puts the view model into the error state
                // instead of loading.
                SwitchToError("Incomplete media element !");
            }

            UpdateVisualStates(refAssetViewVM);
            UpdateManipulation(refAssetViewVM);
            UpdatePoster(refAssetViewVM);

            //Forcing first update of color and radius
            if (refAssetViewVM != null)
            {
                // Appearance values are pushed once here, because change events only fire on later
                // changes.
                UpdateControlsFillColor(refAssetViewVM.ControlsFillColor);
                UpdateControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
                UpdateControlsRadius(refAssetViewVM.ControlsRadius);
                UpdatePositionTrackerVisibility(refAssetViewVM.ShowPositionTrackingBar);
                UpdateVolumeControllerVisibility(refAssetViewVM.ShowVolumeController);
                UpdateVolumeControllerIcons();
                UpdateShowControlsBar(refAssetViewVM.ShowControls);
                UpdateControlsFlat(refAssetViewVM.ControlsFlat);
                UpdateControlsShadow(refAssetViewVM.ControlsShadow);
            }
        }

        /// <summary>
        /// Gets the Template parts.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPARTPauseButton = GetTemplateChild("PART_btnPause") as IFWButton;
            m_refPARTPlayButton = GetTemplateChild("PART_btnPlay") as IFWButton;
            m_refPARTRewindButton = GetTemplateChild("PART_btnRewind") as IFWButton;
            m_refPARTRewindContainer = GetTemplateChild("PART_RewindContainer") as Panel;
            m_refPARTVideoPlayer = (GetTemplateChild("PART_VideoRenderer") as IFWVlcVideoPlayer) ?? (GetTemplateChild("PART_VideoPlayer") as IFWVlcVideoPlayer);
            m_refPARTDefaultImage = GetTemplateChild("PART_DefaultImage") as IFWImageControl;
            m_refPARTMediaFeedback = GetTemplateChild("PART_MediaFeedback") as IFWMediaPlayerFeedback;
            m_refPARTControlsBar = GetTemplateChild("PART_ControlsBar") as IFWStratoButtonsBar;
            m_refPARTPositionTracker = GetTemplateChild("PART_PositionTracker") as Grid;
            m_refPARTVideoPositionSlider = GetTemplateChild("PART_VideoPositionSlider") as IFWSlider;
            m_refPARTVolumeController = GetTemplateChild("PART_VolumeController") as IFWPopupVolumeController;
            m_refPARTCurrentTime = GetTemplateChild("PART_CurrentTime") as TextBlock;
            m_refPARTTotalTime = GetTemplateChild("PART_TotalTime") as TextBlock;
        }

        /// <summary>
        /// Unbind Events or notifications of template element.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.DurationChanged -= OnMediaOpened;
                m_refPARTVideoPlayer.MediaEnded -= OnMediaEnded;
                m_refPARTVideoPlayer.CurrentStateChanged -= OnMediaCurrentStateChanged;
                m_refPARTVideoPlayer.PositionChanged -= OnMediaPositionChanged;
                m_refPARTVideoPlayer.Rewound -= OnMediaRewound;
                m_refPARTVideoPlayer.Looped -= OnMediaPlayerLooped;
                m_refPARTVideoPlayer.MediaBuffering -= OnMediaBuffering;
            }

            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Click -= OnPlayButtonClick;
            }

            if (m_refPARTPauseButton != null)
            {
                m_refPARTPauseButton.Click -= OnPauseButtonClick;
            }

            if (m_refPARTRewindButton != null)
            {
                m_refPARTRewindButton.Click -= OnRewindButtonClick;
            }

            if (m_refPARTVideoPositionSlider != null)
            {
                m_refPARTVideoPositionSlider.IsThumbDraggingChanged -= OnVideoPositionSliderIsThumbDraggingChanged;
                m_refPARTVideoPositionSlider.ValueChanged -= OnVideoPositionSliderValueChanged;
            }

            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.CurrentValueChanged -= OnVideoVolumeValueChanged;
            }
        }

        /// <summary>
        /// Binds the TemplatedElement (implementation may require access to specific attributes).
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPARTVideoPlayer != null)
            {
                // OnMediaOpened is attached to DurationChanged, so it runs again each time the
                // player reports a new duration.
                m_refPARTVideoPlayer.DurationChanged += OnMediaOpened;
                m_refPARTVideoPlayer.MediaEnded += OnMediaEnded;
                m_refPARTVideoPlayer.CurrentStateChanged += OnMediaCurrentStateChanged;
                m_refPARTVideoPlayer.PositionChanged += OnMediaPositionChanged;
                m_refPARTVideoPlayer.Rewound += OnMediaRewound;
                m_refPARTVideoPlayer.Looped += OnMediaPlayerLooped;
                m_refPARTVideoPlayer.MediaBuffering += OnMediaBuffering;
            }

            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Click += OnPlayButtonClick;
            }

            if (m_refPARTPauseButton != null)
            {
                m_refPARTPauseButton.Click += OnPauseButtonClick;
            }

            if (m_refPARTRewindButton != null)
            {
                m_refPARTRewindButton.Click += OnRewindButtonClick;
            }

            if (m_refPARTVideoPositionSlider != null)
            {
                m_refPARTVideoPositionSlider.IsThumbDraggingChanged += OnVideoPositionSliderIsThumbDraggingChanged;
                m_refPARTVideoPositionSlider.ValueChanged += OnVideoPositionSliderValueChanged;
            }

            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.CurrentValueChanged += OnVideoVolumeValueChanged;
            }

            // After binding, the view model position is seeded from the newly attached player.
            UpdateTypedInterfacePosition();
        }

        /// <summary>
        /// Clears template parts.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            // Reinitialize thumb dragging
            m_lstSlidersWithThumbDragging.Clear();

            // The player and default image are disposed, not just dropped, because they own media
            // resources. Other parts are only released.
            if (m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.Dispose();
                m_refPARTVideoPlayer = null;
            }

            if (m_refPARTDefaultImage != null)
            {
                m_refPARTDefaultImage.SourceUri = null;
                m_refPARTDefaultImage.Dispose();
                m_refPARTDefaultImage = null;
            }

            m_refPARTRewindContainer = null;
            m_refPARTRewindButton = null;
            m_refPARTPauseButton = null;
            m_refPARTPlayButton = null;
            m_refPARTMediaFeedback = null;
            m_refPARTControlsBar = null;
            m_refPARTVolumeController = null;
        }

        /// <summary>
        /// Occurs when DomainComponent property changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected override void OnDomainComponentChanged(IIFWVideoContract refOldValue, IIFWVideoContract refNewValue)
        {
            // Handlers are detached from the old component before base processing and attached to
            // the new one afterwards. The parts are then re-initialised because size, duration and
            // source all depend on the component.
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnSourceChanged;
                refOldValue.CanSeekChanged -= OnCanSeekChanged;
            }

            // A null new component leaves the handlers detached and skips re-initialisation.
            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnSourceChanged;
                refNewValue.CanSeekChanged += OnCanSeekChanged;
                InitializeTemplatePartsFromAssetViewVM(TypedInterface);
            }
        }

        void OnCanSeekChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (TypedInterface != null)
            {
                UpdatePositionTrackerVisibility(TypedInterface.ShowPositionTrackingBar);
                UpdateRewindButtonVisibility(TypedInterface.ShowRewindButton);
            }
        }

        /// <summary>
        /// Occurs when TypedInterface property changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected override void OnTypedInterfaceChanged(IFWVlcVideoViewVM refOldValue, IFWVlcVideoViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.AutoplayChanged -= OnAutoplayChanged;
                refOldValue.AutoplayOnRewindChanged -= OnAutoplayOnRewindChanged;
                refOldValue.PlayLoopChanged -= OnPlayLoopChanged;
                refOldValue.StartupVideoPositionChanged -= OnStartupVideoPositionChanged;
                refOldValue.LoadSourceChanged -= OnLoadSourceChanged;
                refOldValue.IdleImageTypeChanged -= OnIdleImageTypeChanged;
                refOldValue.InitialViewChanged -= OnInitialViewChanged;
                refOldValue.CurrentStateChanged -= OnCurrentStateChanged;
                refOldValue.PauseWhenHiddenChanged -= OnPauseWhenHiddenChanged;
                refOldValue.VolumeChanged -= OnVolumeChanged;
                refOldValue.VolumePopupDisplayTimeChanged -= OnVolumePopupDisplayTimeChanged;
                refOldValue.SpeedChanged -= OnSpeedChanged;
                refOldValue.PositionChanged -= OnAssetViewVMPositionChanged;
                refOldValue.PlayRequested -= OnPlayRequested;
                refOldValue.PauseRequested -= OnPauseRequested;
                refOldValue.StopRequested -= OnStopRequested;
                refOldValue.RewindRequested -= OnRewindRequested;
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                refOldValue.ShowVolumeControllerChanged -= OnAssetViewVMShowVolumeControllerChanged;
                refOldValue.ShowPositionTrackingBarChanged -= OnAssetViewVMShowPositionTrackingBarChanged;
                refOldValue.ShowControlsChanged -= OnAssetViewVMShowControlsChanged;
                refOldValue.ControlsFillColorChanged -= OnAssetViewVMControlsFillColorChanged;
                refOldValue.ControlsOutlineColorChanged -= OnAssetViewVMControlsOutlineColorChanged;
                refOldValue.ControlsRadiusChanged -= OnAssetViewVMControlsRadiusChanged;
                refOldValue.ControlsFlatChanged -= OnAssetViewVMControlsFlatChanged;
                refOldValue.ControlsShadowChanged -= OnAssetViewVMControlsShadowChanged;
                refOldValue.BehaviorWhenEndedChanged -= OnAssetViewVMBehaviorWhenEndedChanged;
                refOldValue.MuteIconChanged -= OnVolumeIconsChanged;
                refOldValue.VolumeLevel1IconChanged -= OnVolumeIconsChanged;
                refOldValue.VolumeLevel2IconChanged -= OnVolumeIconsChanged;
                refOldValue.VolumeLevel3IconChanged -= OnVolumeIconsChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.AutoplayChanged += OnAutoplayChanged;
                refNewValue.AutoplayOnRewindChanged += OnAutoplayOnRewindChanged;
                refNewValue.PlayLoopChanged += OnPlayLoopChanged;
                refNewValue.StartupVideoPositionChanged += OnStartupVideoPositionChanged;
                refNewValue.LoadSourceChanged += OnLoadSourceChanged;
                refNewValue.IdleImageTypeChanged += OnIdleImageTypeChanged;
                refNewValue.InitialViewChanged += OnInitialViewChanged;
                refNewValue.CurrentStateChanged += OnCurrentStateChanged;
                refNewValue.PauseWhenHiddenChanged += OnPauseWhenHiddenChanged;
                refNewValue.VolumeChanged += OnVolumeChanged;
                refNewValue.VolumePopupDisplayTimeChanged += OnVolumePopupDisplayTimeChanged;
                refNewValue.SpeedChanged += OnSpeedChanged;
                refNewValue.PositionChanged += OnAssetViewVMPositionChanged;
                refNewValue.PlayRequested += OnPlayRequested;
                refNewValue.PauseRequested += OnPauseRequested;
                refNewValue.StopRequested += OnStopRequested;
                refNewValue.RewindRequested += OnRewindRequested;
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
                refNewValue.ShowPositionTrackingBarChanged += OnAssetViewVMShowPositionTrackingBarChanged;
                refNewValue.ShowVolumeControllerChanged += OnAssetViewVMShowVolumeControllerChanged;
                refNewValue.ShowControlsChanged += OnAssetViewVMShowControlsChanged;
                refNewValue.ControlsFillColorChanged += OnAssetViewVMControlsFillColorChanged;
                refNewValue.ControlsOutlineColorChanged += OnAssetViewVMControlsOutlineColorChanged;
                refNewValue.ControlsRadiusChanged += OnAssetViewVMControlsRadiusChanged;
                refNewValue.ControlsFlatChanged += OnAssetViewVMControlsFlatChanged;
                refNewValue.ControlsShadowChanged += OnAssetViewVMControlsShadowChanged;
                refNewValue.BehaviorWhenEndedChanged += OnAssetViewVMBehaviorWhenEndedChanged;
                refNewValue.MuteIconChanged += OnVolumeIconsChanged;
                refNewValue.VolumeLevel1IconChanged += OnVolumeIconsChanged;
                refNewValue.VolumeLevel2IconChanged += OnVolumeIconsChanged;
                refNewValue.VolumeLevel3IconChanged += OnVolumeIconsChanged;
            }

            // Called even for a null view model. Each Update method then does nothing, and the
            // source branch switches to error.
            InitializeTemplatePartsFromAssetViewVM(refNewValue);
        }
        #endregion

        #region Update UI from data context change
        #region Media States
        protected void UpdateVisualStates(IFWVlcVideoViewVM refAssetViewVM, bool delayed = true, int nCount = 0)
        {   
            if (refAssetViewVM != null)
            {
                if (delayed)
                {
                    // The captured count records which delayed request this was. The counter only
                    // grows, and the value is passed along for tracing without changing what the
                    // update does.
                    int count = delayedCount++;
                    // Named tasks sharing the key "UpdateVideoVisualState_" plus this instance's
                    // hash code coalesce a burst of requests. A request arriving within 150 ms of
                    // an earlier one is expected to replace it, so only one visual state update
                    // runs after things settle.
                    IFWNamedTask.AddNamedTask("UpdateVideoVisualState_" + GetHashCode(), 150, () =>
                    {
                        UpdateVisualStates(refAssetViewVM, false, count);
                    });
                    return;
                }

                // Once an update runs directly, any delayed update still queued under the same key
                // is cancelled so that it cannot apply an older view later.
                IFWNamedTask.CancelNamedTask("UpdateVideoVisualState_" + GetHashCode());

                // Send priority applies the states ahead of other queued dispatcher work, so the
                // bar and media state change in the same pass as the event that asked for them.
                this.InvokeOnUIThread(() =>
                {
                    IFWMediaState refState = refAssetViewVM.CurrentState;

                    VisualStateManager.GoToState(this, Enum.GetName(typeof(IFWMediaState), refState), false);
                    // While the hide timer is running, or any slider thumb is being dragged, the
                    // bar stays visible whatever the media state. This keeps it from disappearing
                    // under the user's finger.
                    if ((m_timTemporaryToolbarTimer != null && m_timTemporaryToolbarTimer.Enabled) || m_lstSlidersWithThumbDragging.Count > 0)
                    {
                        VisualStateManager.GoToState(this, "NavigationBarVisible", true);
                    }
                    else
                    {
                        // Control bar is used depending on media state.
                        if (refAssetViewVM.CurrentState != IFWMediaState.Playing)
                        {
                            if (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Next || refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Last)
                            {
                                VisualStateManager.GoToState(this, "NavigationBarVisible", true);
                            }
                            else
                            {
                                VisualStateManager.GoToState(this, "NavigationBarHidden", true);
                            }
                        }
                        else
                        {
                            VisualStateManager.GoToState(this, "NavigationBarHidden", true);
                        }

                    }
                }, DispatcherPriority.Send);
            }
        }

        private void UpdateManipulation(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                // Interactivity is true only for Next and Last. Current, Before and After disable
                // it.
                if (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Next || refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Last)
                {
                    SetIsInteractivityEnabled(true);
                }
                else
                {
                    SetIsInteractivityEnabled(false);
                }

            }
        }

        protected void UpdatePoster(IFWVlcVideoViewVM refAssetViewVM)
        {
            // The poster is cleared first, and any previous thumbnail request is cancelled. A slow
            // render of the old source or start position therefore cannot set the poster after a
            // newer request.
            SetPosterUri(null);

            if (m_refPosterRequestCancellationToken != null)
            {
                m_refPosterRequestCancellationToken.Cancel();
                m_refPosterRequestCancellationToken = null;
            }

            if (refAssetViewVM == null)
            {
                return;
            }

            switch (refAssetViewVM.IdleImageType)
            {
                case IFWVideoIdleImageType.VideoFrame:
                    {
                        if (DomainComponent == null || DomainComponent.Source == null)
                        {
                            return;
                        }

                        if (m_refPARTVideoPlayer != null)
                        {
                            // The player's start-up position is set to the same position that the
                            // thumbnail is rendered from, so the poster matches the first frame
                            // shown.
                            m_refPARTVideoPlayer.StartUpPosition = refAssetViewVM.StartupVideoPosition;
                        }

                        // A delayed task avoid render thumbnail multiple times when source is changing many times in same time (happen in particular with page transition animations)
                        IFWNamedTask.AddNamedTask("VideoControl_GetImageFromVideo_" + GetHashCode(), 150,
                             () => this.InvokeOnUIThread(() =>
                             {
                                 if (DomainComponent != null && DomainComponent.Source != null && refAssetViewVM != null)
                                 {
                                     // The returned token is kept so that the next UpdatePoster
                                     // can cancel this render. The rendered image arrives in
                                     // OnImagePosterRendered.
                                     m_refPosterRequestCancellationToken = IFWMediaHelper.GetImageFromVideo(DomainComponent.Source, refAssetViewVM.StartupVideoPosition, OnImagePosterRendered, true);
                                 }
                             }, DispatcherPriority.Normal));

                        break;
                    }

                case IFWVideoIdleImageType.Image:
                    {
                        if (refAssetViewVM.InitialView != null)
                        {
                            SetPosterUri(refAssetViewVM.InitialView);
                        }

                        break;
                    }
                // Any IdleImageType other than the two handled values throws. Adding an enum value
                // requires a case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnImagePosterRendered(IFWAsyncVideoBitmapRenderResult result)
        {
            if (result.Succeed)
            {
                // Set poster to null when may have been externally set or working
                if (TypedInterface != null && TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame)
                {
                    SetPosterUri(result.RenderedImage);
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Failed generate video thumbnail for '" + result.VideoSource + "'.", result.Exception, IFWLogPriority.High);
                
                // If rendering fails, the state still leaves loading, so the control is not stuck
                // waiting for a poster that will never come.
                if (TypedInterface != null && TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame)
                {
                    SwitchToNominal();
                }
            }
        }

        protected void UpdateSource(IIFWVideoContract refDomainComponent)
        {
            Uri uriSource = null;
            if (refDomainComponent != null)
            {
                uriSource = refDomainComponent.Source;
            }

            if (m_refPARTVideoPlayer != null)
            {
                // If data is readable as is
                bool isContineousPlayPending = refDomainComponent != null && refDomainComponent.IsContineousPlayPending;
                // The pending continuous play flag is passed with the source so the player can
                // keep playing across the change.
                m_refPARTVideoPlayer.ChangeSource(uriSource, isContineousPlayPending);
            }

            if (TypedInterface != null)
            {
                //Media controls visibility (like duration)
                UpdatePositionTrackerVisibility(TypedInterface.ShowPositionTrackingBar);
                UpdateRewindButtonVisibility(TypedInterface.ShowRewindButton);
            }
        }

        protected void UpdateRewindButtonVisibility(bool bShowRewindButton)
        {
            // The rewind button and the position tracker show only when requested and the media
            // can seek. Without a domain component their visibility is left unchanged.
            if (m_refPARTRewindContainer != null && DomainComponent != null)
            {
                m_refPARTRewindContainer.Visibility = bShowRewindButton && DomainComponent.CanSeek ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected void UpdateSpeed(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.SpeedRatio = refAssetViewVM.Speed;
            }
        }

        protected void UpdateVolume(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (m_refPARTVideoPlayer != null)
                {
                    m_refPARTVideoPlayer.Volume = refAssetViewVM.Volume;
                }

                if (m_refPARTVolumeController != null)
                {
                    m_refPARTVolumeController.CurrentValue = refAssetViewVM.Volume;
                }
            }
        }

        protected void UpdateVolumePopupDisplayTime(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.VolumePopupDisplayTime = refAssetViewVM.VolumePopupDisplayTime;
            }
        }

        protected void UpdateVideoPositionSlider(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideoPositionSlider != null)
            {
                if (refAssetViewVM.DomainComponent != null)
                {
                    // The slider maximum and value are both in ticks, so a 2-minute duration gives
                    // a maximum of 1,200,000,000.
                    m_refPARTVideoPositionSlider.Maximum = refAssetViewVM.DomainComponent.Duration.Ticks;
                }

                m_refPARTVideoPositionSlider.Value = refAssetViewVM.Position.Ticks;
            }
        }

        protected void UpdateVideoPositionCaptions(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (m_refPARTCurrentTime != null)
                {
                    // Captions are built from ticks by the duration converter. Without a
                    // component, the total caption is whatever the converter returns for null.
                    m_refPARTCurrentTime.Text = m_refTicksToDurationConverter.Convert((double)refAssetViewVM.Position.Ticks, null, null, null) as string;
                }

                if (m_refPARTTotalTime != null)
                {
                    if (refAssetViewVM.DomainComponent != null)
                    {
                        m_refPARTTotalTime.Text = m_refTicksToDurationConverter.Convert((double)refAssetViewVM.DomainComponent.Duration.Ticks, null, null, null) as string;
                    }
                    else
                    {
                        m_refPARTTotalTime.Text = m_refTicksToDurationConverter.Convert(null, null, null, null) as string;
                    }
                }
            }
        }

        protected void UpdatePauseWhenHidden(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.PauseWhenHidden = refAssetViewVM.PauseWhenHidden;
            }
        }

        protected void UpdateCurrentVideoState(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                // During a thumb drag the player is always paused, regardless of the view model
                // state. When the drag ends, OnIsManipulatingPositionThumbChanged calls this again
                // and the view model state is reapplied.
                if (IsManipulatingPositionThumb)
                {
                    if (m_refPARTVideoPlayer != null)
                    {
                        m_refPARTVideoPlayer.Pause();
                    }
                }
                else
                {
                    if (m_refPARTVideoPlayer != null)
                    {
                        switch (refAssetViewVM.CurrentState)
                        {
                            case IFWMediaState.Playing:
                                // Each player command is sent only when the player's own state
                                // differs, so a state echoed back from the player does not restart
                                // or re-stop it.
                                if (m_refPARTVideoPlayer.CurrentState != refAssetViewVM.CurrentState)
                                {
                                    m_refPARTVideoPlayer.Play();
                                }
                                break;

                            case IFWMediaState.Paused:
                                if (m_refPARTVideoPlayer.CurrentState != refAssetViewVM.CurrentState)
                                {
                                    m_refPARTVideoPlayer.Pause();
                                }
                                break;

                            case IFWMediaState.Stopped:
                                if (m_refPARTVideoPlayer.CurrentState != refAssetViewVM.CurrentState)
                                {
                                    m_refPARTVideoPlayer.Stop();
                                }

                                // Update poster display when it shoud be shown (especially when video end)
                                if (refAssetViewVM.BehaviorWhenEnded == IFWVideoBehaviorWhenEnded.ShowStartupImage && refAssetViewVM.IdleImageType == IFWVideoIdleImageType.Image)
                                {
                                    UpdatePoster(refAssetViewVM);
                                }
                                else
                                {
                                    SetPosterUri(null);
                                }
                                break;

                            case IFWMediaState.Failed:
                                if (TypedInterface != null && DomainComponent != null)
                                {
                                    // The error is forwarded to the view model and logged, and
                                    // only when both the view model and the domain component are
                                    // present.
                                    string strError = "The video '" + DomainComponent.Source + "' can't be loaded, check if its format is well supported.";
                                    TypedInterface.SwitchStateToError(strError);
                                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, strError, IFWLogPriority.High);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }

        protected void UpdateAutoplay(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                IIFWRuntimeService refService = null;
                // Design-mode detection relies on an optional runtime service. When it is absent,
                // the view model's autoplay setting is applied.
                if ((ServicesLocator != null) && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                {
                    refService = ServicesLocator.Resolve<IIFWRuntimeService>();
                }

                // Autoplay is always off in design mode.
                if (refService != null && refService.IsInDesignMode)
                {
                    if (m_refPARTVideoPlayer != null)
                    {
                        m_refPARTVideoPlayer.PlayAtLoad = false;
                    }
                }
                else if (m_refPARTVideoPlayer != null)
                {
                    m_refPARTVideoPlayer.PlayAtLoad = refAssetViewVM.Autoplay;
                }
            }
        }

        protected void UpdateAutoplayOnRewind(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.PlayAfterRewind = refAssetViewVM.AutoplayOnRewind;
            }
        }

        protected void UpdatePlayLoop(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.Loop = refAssetViewVM.PlayLoop;
            }
        }

        protected void UpdateBehaviorWhenEnded(IFWVlcVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideoPlayer != null)
            {
                m_refPARTVideoPlayer.BehaviorWhenEnded = refAssetViewVM.BehaviorWhenEnded;
            }
        }

        protected void UpdateControlsFillColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && null != color)
            {
                // Null colours are ignored, so the previous colour stays.
                m_refPARTControlsBar.BackgroundColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }

            if (m_refPARTVolumeController != null && null != color)
            {
                m_refPARTVolumeController.BackgroundColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && null != color)
            {
                m_refPARTControlsBar.BorderColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }

            if (m_refPARTVolumeController != null && null != color)
            {
                m_refPARTVolumeController.BorderColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsRadius(double radius)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.CornerRadius = radius;
            }

            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.CornerRadius = radius;
            }
        }

        protected void UpdateControlsFlat(bool bControlsFlat)
        {
            if (m_refPARTControlsBar != null)
            {
                // The flat style hides both volume decorations on the bar and on the popup.
                m_refPARTControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTControlsBar.IsVolume2Visible = !bControlsFlat;
            }
            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.IsVolume1Visible = !bControlsFlat;
                m_refPARTVolumeController.IsVolume2Visible = !bControlsFlat;
            }
        }

        protected void UpdatePositionTrackerVisibility(bool bShowPositionTracker)
        {
            if (m_refPARTPositionTracker != null && DomainComponent != null)
            {
                m_refPARTPositionTracker.Visibility = bShowPositionTracker && DomainComponent.CanSeek ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected void UpdateVolumeControllerVisibility(bool bShowVolumeController)
        {
            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.Visibility = bShowVolumeController ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected void UpdateVolumeControllerIcons()
        {
            if (m_refPARTVolumeController == null)
            {
                return;
            }

            if (TypedInterface == null)
            {
                return;
            }

            IFWObservableCollection<IFWVolumeLevelDefinition> lstVolumeLevelDefinitions = new IFWObservableCollection<IFWVolumeLevelDefinition>();
            // The running lower bound starts at 0, so the first defined level begins at silence
            // when there is no mute icon.
            double oldMaxVolume = 0;
            if (TypedInterface.MuteIcon != null)
            {
                // Mute covers the range 0 to 0.0001. Each later level starts at the previous
                // level's maximum, so the ranges stay contiguous.
                lstVolumeLevelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.MuteIcon, MinVolume = 0, MaxVolume = 0.0001 });
                oldMaxVolume = 0.0001;
            }

            if (TypedInterface.VolumeLevel1Icon != null)
            {
                lstVolumeLevelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.VolumeLevel1Icon, MinVolume = oldMaxVolume, MaxVolume = 0.333333 });
                oldMaxVolume = 0.333333;
            }

            if (TypedInterface.VolumeLevel2Icon != null)
            {
                lstVolumeLevelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.VolumeLevel2Icon, MinVolume = oldMaxVolume, MaxVolume = 0.666666 });
                oldMaxVolume = 0.666666;
            }
            else
            {
                // When there is no level 2 icon, the previous level is stretched to 0.66666 so
                // that no volume range is left without an icon. For example, with mute and level 1
                // only, level 1 ends up covering 0.0001 to 1 after the next step.
                IFWVolumeLevelDefinition lastVolumeLevelDefinition = lstVolumeLevelDefinitions.LastOrDefault();
                if (lastVolumeLevelDefinition != null)
                {
                    lastVolumeLevelDefinition.MaxVolume = 0.66666;
                    oldMaxVolume = 0.66666;
                }
            }

            if (TypedInterface.VolumeLevel3Icon != null)
            {
                lstVolumeLevelDefinitions.Add(new IFWVolumeLevelDefinition() { ImageUri = TypedInterface.VolumeLevel3Icon, MinVolume = oldMaxVolume, MaxVolume = 1 });
            }
            else
            {
                // When there is no level 3 icon, the last defined level is extended to 1, so the
                // full 0 to 1 volume range always maps to an icon when at least one icon exists.
                IFWVolumeLevelDefinition lastVolumeLevelDefinition = lstVolumeLevelDefinitions.LastOrDefault();
                if (lastVolumeLevelDefinition != null)
                {
                    lastVolumeLevelDefinition.MaxVolume = 1;
                }
            }
            // A new collection is assigned on each call rather than modified in place, so the
            // controller receives the whole set at once.
            m_refPARTVolumeController.VolumeLevelDefinitions = lstVolumeLevelDefinitions;
        }

        private void UpdateShowControlsBar(bool showControls)
        {
            if (m_refPARTControlsBar != null)
            {
                // The bar is collapsed rather than hidden, so it takes no layout space.
                m_refPARTControlsBar.Visibility = showControls == true ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected void UpdateControlsShadow(bool bControlsShadow)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsShadowVisible = bControlsShadow;
            }

            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.IsShadowVisible = bControlsShadow;
            }
        }
        #endregion

        protected void UpdateTypedInterfacePosition()
        {
            if (TypedInterface != null && m_refPARTVideoPlayer != null)
            {
                // The flag is raised around the write so the view model's PositionChanged echo,
                // handled in OnAssetViewVMPositionChanged, does not write the same position back
                // into the player. Both statements run on the calling thread, so the flag is only
                // true during this assignment.
                m_bSettingTypedInterfacePositionFromVideoPosition = true;
                TypedInterface.Position = m_refPARTVideoPlayer.Position;
                m_bSettingTypedInterfacePositionFromVideoPosition = false;
            }
        }

        protected void StopTemporaryToolbarTimer()
        {
            if (m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Stop();
            }

            // Stopping the timer changes the visibility rule in UpdateVisualStates, so the states
            // are re-evaluated after each stop.
            UpdateVisualStates(TypedInterface);
        }

        protected void RestartTemporaryToolbarTimer()
        {
            if (m_timTemporaryToolbarTimer != null)
            {
                // Stop then Start resets the interval, so the bar hides 5000 ms after the most
                // recent interaction.
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Start();
            }

            UpdateVisualStates(TypedInterface);
        }

        protected void CloseVolumePopupMenu()
        {
            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.ClosePopup();
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Dispose the control instance.
        /// </summary>
        public override void Dispose()
        {
            // The timer is stopped and unhooked before being dropped, so a pending Elapsed cannot
            // touch a disposed control. Later timer calls are guarded by null checks.
            if (m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Elapsed -= OnToolbarTimerElapsed;
                m_timTemporaryToolbarTimer = null;
            }

            // Removes the handler added in the constructor.
            RemoveHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(OnAnyThumbDraggingChanged));

            base.Dispose();
        }
        #endregion
    }
}
