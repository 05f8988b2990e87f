namespace SellaNex.Assets.Medias.AssetViewControls
{
    #region Namespace Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Windows.Threading;

    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Medias.AssetViews;
    using SellaNex.Assets.Medias.AssetViews.Events;
    using SellaNex.Assets.Medias.Contracts;
    using SellaNex.Assets.Medias.Controls;
    using SellaNex.Assets.Medias.Converters;
    using SellaNex.Assets.ViewControls;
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

    #endregion

    /// <summary>
    /// Represents the Infowall's default video view control.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultVideoViewVM))]
    [TemplatePart(Name = "PART_ManipulationFeedbackWhenPaused", Type = typeof(IIFWFeedbackProvider))]
    [TemplateVisualState(Name = "Stopped", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "Paused", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "Playing", GroupName = "IFWMediaStatesGroup")]
    [TemplateVisualState(Name = "NavigationBarVisible", GroupName = "NavigationBarStatesGroup")]
    [TemplateVisualState(Name = "NavigationBarHidden", GroupName = "NavigationBarStatesGroup")]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_RewindContainer", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_btnPause", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnPlay", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_btnRewind", Type = typeof(IFWButton))]
    [TemplatePart(Name = "PART_CurrentTime", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_TotalTime", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_PositionTracker", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_VideoPositionSlider", Type = typeof(IFWSlider))]
    [TemplatePart(Name = "PART_VolumeController", Type = typeof(IFWPopupVolumeController))]
    [TemplatePart(Name = "PART_Video", Type = typeof(IFWMedia))]
    [TemplatePart(Name = "PART_DefaultImage", Type = typeof(IFWImageControl))]
    [TemplatePart(Name = "PART_PlayFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_PauseFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_RewindFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_StopFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_ManipulationFeedbackWhenPlaying", Type = typeof(IIFWFeedbackProvider))]
    public class IFWDefaultVideoViewControl : IFWAbstractAssetViewControl<IFWDefaultVideoViewVM, IIFWVideoContract>
    {
        #region Constants

        /// <summary>
        /// A constant whose value indicates the precision in seconds before raising <see cref="IFWDefaultVideoViewControl"/> reached time event.
        /// </summary>
        public const int PRECISION_IN_SECONDS_FOR_RAISING_REACHED_TIME_EVENT = 1;

        #endregion

        #region Fields

        /// <summary>
        /// A field which stores the video behind the template.
        /// </summary>
        protected IFWMedia m_refPARTVideo;

        /// <summary>
        /// A field which stores the default image behind the template.
        /// </summary>
        protected IFWImageControl m_refPARTDefaultImage;

        /// <summary>
        /// A field which stores the rewind button behind the template.
        /// </summary>
        protected IFWButton m_refPARTRewindButton;

        /// <summary>
        /// A field which stores the pause button behind the template.
        /// </summary>
        protected IFWButton m_refPARTPauseButton;

        /// <summary>
        /// A field which stores the play button behind the template.
        /// </summary>
        protected IFWButton m_refPARTPlayButton;

        /// <summary>
        /// A field which stores the container for rewind button behind the template.
        /// </summary>
        protected Panel m_refPARTRewindContainer;

        /// <summary>
        /// A field which stores the feedback behind the play button behind the template.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTPlayFeedback;

        /// <summary>
        /// A field which stores the feedback behind the pause button behind the template.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTPauseFeedback;

        /// <summary>
        /// A field which stores the feedback behind the rewind button behind the template.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTRewindFeedback;

        /// <summary>
        /// A field which stores the feedback behind the stop button behind the template.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTStopFeedback;

        /// <summary>
        /// A field which stores the feedback behind when this control is manipulated when playing behind the template.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTManipulationFeedbackWhenPlaying;

        /// <summary>
        /// A field which stores the feedback behind when this control is manipulated when paused behind the template.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTManipulationFeedbackWhenPaused;

        /// <summary>
        /// A field which stores the play bar behind the template.
        /// </summary>
        protected IFWStratoButtonsBar m_refPARTControlsBar;

        /// <summary>
        /// A field which stores the position tracker behind the template.
        /// </summary>
        protected Grid m_refPARTPositionTracker;

        /// <summary>
        /// A field which stores the video position slider behind the template.
        /// </summary>
        protected IFWSlider m_refPARTVideoPositionSlider;

        /// <summary>
        /// A field which stores the volume controller component behind the template.
        /// </summary>
        protected IFWPopupVolumeController m_refPARTVolumeController;

        /// <summary>
        /// A field which stores the current time behind the template.
        /// </summary>
        protected TextBlock m_refPARTCurrentTime;

        /// <summary>
        /// A field which stores the total time behind the template.
        /// </summary>
        protected TextBlock m_refPARTTotalTime;

        /// <summary>
        /// A field which stores if the position is currently being set via the typed interface thanks to the video position.
        /// </summary>
        protected bool m_bSettingTypedInterfacePositionFromVideoPosition;

        /// <summary>
        /// A field which stores if the some user action are enabled.
        /// </summary>
        protected bool m_bUserActionEnabled;

        /// <summary>
        /// A field which stores the is playing status before the source change.
        /// </summary>
        protected bool m_refSourceChangeIsPlaying;

        /// <summary>
        /// A field which is true if the last displayed image was the video's ending image.
        /// </summary>
        protected bool m_bPosterIsLastImage;

        /// <summary>
        /// A field which stores a value indicating at startup if the video is stopped, if true the source
        /// will be unloaded, otherwise it will simply stop the video, letting it initialized so if you call
        /// play after stopping, it will directly play.
        /// </summary>
        protected bool m_bUnloadSourceRequestedWhenStopped;

        /// <summary>
        /// A field which stores the timer for temporary toolbar behind the template.
        /// </summary>
        protected Timer m_timTemporaryToolbarTimer = new Timer(5000);

        /// <summary>
        /// A field which stores the media state just before a manipulation of the position thumb
        /// </summary>
        protected IFWMediaState m_refMediaStateBeforeDragging = IFWMediaState.Playing;

        /// <summary>
        /// A field which store a list of sliders witch theirs thumb being dragged.
        /// </summary>
        protected List<IFWSlider> m_lstSlidersWithThumbDragging = new List<IFWSlider>();

        /// <summary>
        /// A field which converts ticks time of a TimeSpan to duration string.
        /// </summary>
        protected IFWTicksToDurationStringConverter m_refTicksToDurationConverter = new IFWTicksToDurationStringConverter();

        /// <summary>
        /// A field which stores the last position value with a whole second precision.
        /// </summary>
        protected TimeSpan m_refLastSavedPosition = TimeSpan.Zero;

        /// <summary>
        /// A field which stores the video position at the source change.
        /// </summary>
        protected TimeSpan m_refSourceChangePosition = TimeSpan.Zero;

        /// <summary>
        /// A field which indicates whether the video source (if exists) points to a distant file or not.
        /// </summary>
        protected bool m_bIsDistantFile;

        #endregion Fields

        /// <summary>
        /// Identifies the read-only <see cref="IsInteractivityEnabled" /> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsInteractivityEnabled",
                typeof(bool),
                typeof(IFWDefaultVideoViewControl),
                new FrameworkPropertyMetadata(true, OnIsInteractivityEnabledChanged));

        /// <summary>
        /// Identifies the read-only <see cref="IsInteractivityEnabled" /> dependency property.
        /// The underlying type is <see cref="System.Boolean" />.
        /// This dependency property indicates whether this control is interactivity enabled.
        /// </summary>
        public static readonly DependencyProperty IsInteractivityEnabledProperty =
            IsInteractivityEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the read-only <see cref="IsManipulatingPositionThumb" /> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey IsManipulatingPositionThumbPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsManipulatingPositionThumb",
                typeof(bool),
                typeof(IFWDefaultVideoViewControl),
                new FrameworkPropertyMetadata(false, OnIsManipulatingPositionThumbChanged));

        /// <summary>
        /// Identifies the read-only <see cref="IsManipulatingPositionThumb" /> dependency property.
        /// The underlying type is <see cref="System.Boolean" />.
        /// This dependency property indicates whether the user is manipulating the position thumb.
        /// </summary>
        public static readonly DependencyProperty IsManipulatingPositionThumbProperty =
            IsManipulatingPositionThumbPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the read-only <see cref="PosterUri" /> dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey PosterUriPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "PosterUri",
                typeof(Uri),
                typeof(IFWDefaultVideoViewControl),
                new FrameworkPropertyMetadata(null, OnPosterUriChanged));

        /// <summary>
        /// Identifies the read-only <see cref="PosterUri" /> dependency property.
        /// The underlying type is <see cref="System.Uri" />.
        /// <para>This dependency property indicates the source URI of the poster image.</para>
        /// </summary>
        public static readonly DependencyProperty PosterUriProperty =
            PosterUriPropertyKey.DependencyProperty;

        #region Properties

        /// <summary>
        /// Gets the IsInteractivityEnabled property which indicates whether this control is interactivity enabled.
        /// </summary>
        public bool IsInteractivityEnabled
        {
            get
            {
                return (bool) this.GetValue(IsInteractivityEnabledProperty);
            }
        }

        /// <summary>
        /// Sets a IsInteractivityEnabled property value which indicates whether this control is interactivity enabled.
        /// </summary>
        /// <param name="value">The value.</param>
        protected void SetIsInteractivityEnabled(bool value)
        {
            this.SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        /// <summary>
        /// This method is called when the <see cref="IsInteractivityEnabledProperty"/>'s value has changed.
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The dependency property changed event arguments.</param>
        private static void OnIsInteractivityEnabledChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultVideoViewControl source = (IFWDefaultVideoViewControl)d;
            bool oldIsInteractivityEnabled = (bool)e.OldValue;
            bool newIsInteractivityEnabled = source.IsInteractivityEnabled;

            source.OnIsInteractivityEnabledChanged(oldIsInteractivityEnabled, newIsInteractivityEnabled);
        }

        /// <summary>
        /// OnIsInteractivityEnabledChanged method is called when the "IsInteractivityEnabled" property changed.
        /// </summary>
        /// <param name="oldIsInteractivityEnabled">Old value for the "IsInteractivityEnabled" property.</param>
        /// <param name="newIsInteractivityEnabled">New value for the "IsInteractivityEnabled" property.</param>
        protected virtual void OnIsInteractivityEnabledChanged(bool oldIsInteractivityEnabled, 
            bool newIsInteractivityEnabled)
        {
            // Feedback is given only when interactivity turns on. It depends on the current state:
            // the playing feedback when playing, the paused feedback when paused or stopped.
            if(!newIsInteractivityEnabled || this.TypedInterface == null)
                return;
            if(this.TypedInterface.CurrentState == IFWMediaState.Playing && m_refPARTManipulationFeedbackWhenPlaying != null)
                m_refPARTManipulationFeedbackWhenPlaying.DoFeedback(this.ServicesLocator);
            else if((this.TypedInterface.CurrentState == IFWMediaState.Paused || this.TypedInterface.CurrentState == IFWMediaState.Stopped))
            {
                if (m_refPARTManipulationFeedbackWhenPaused != null)
                    m_refPARTManipulationFeedbackWhenPaused.DoFeedback(this.ServicesLocator);
            }
        }

        /// <summary>
        /// Gets the IsManipulatingPositionThumb property. This dependency property
        /// indicates whether the user is manipulating the position thumb.
        /// </summary>
        [Description("Gets the IsManipulatingPositionThumb property. This dependency property indicates whether the user is manipulating the position thumb.")]
        [Category("IFWDefaultVideoViewControl Properties")]
        public bool IsManipulatingPositionThumb
        {
            get
            {
                return (bool)this.GetValue(IsManipulatingPositionThumbProperty);
            }
        }

        /// <summary>
        /// Sets the IsManipulatingPositionThumb property. This dependency property
        /// indicates whether the user is manipulating the position thumb.
        /// </summary>
        /// <param name="value">The value.</param>
        protected void SetIsManipulatingPositionThumb(bool value)
        {
            this.SetValue(IsManipulatingPositionThumbPropertyKey, value);
        }

        /// <summary>
        /// This method is called when IsManipulatingPositionThumbProperty's value has changed.
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The dependency property changed event arguments.</param>
        private static void OnIsManipulatingPositionThumbChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultVideoViewControl source = (IFWDefaultVideoViewControl)d;
            bool oldIsManipulatingPositionThumb = (bool)e.OldValue;
            bool newIsManipulatingPositionThumb = source.IsManipulatingPositionThumb;

            source.OnIsManipulatingPositionThumbChanged(oldIsManipulatingPositionThumb, newIsManipulatingPositionThumb);
        }

        /// <summary>
        /// OnIsManipulatingPositionThumbChanged method is called when the "IsManipulatingPositionThumb" property changed.
        /// </summary>
        /// <param name="oldIsManipulatingPositionThumb">Old value for the "IsManipulatingPositionThumb" property.</param>
        /// <param name="newIsManipulatingPositionThumb">New value for the "IsManipulatingPositionThumb" property.</param>
        protected virtual void OnIsManipulatingPositionThumbChanged(
            bool oldIsManipulatingPositionThumb,
            bool newIsManipulatingPositionThumb)
        {
            // Any change of the drag flag re-syncs the video with the view model state. Starting a
            // drag pauses the video; ending it restores the view model state.
            UpdateCurrentVideoState(this.TypedInterface);
        }

        /// <summary>
        /// Gets the PosterUri property which indicates the source URI of the poster image.
        /// </summary>
        public Uri PosterUri
        {
            get
            {
                return (Uri)this.GetValue(PosterUriProperty);
            }
        }

        /// <summary>
        /// Sets the PosterUri property which indicates the source URI of the poster image.
        /// </summary>
        /// <param name="value">The value.</param>
        protected void SetPosterUri(Uri value)
        {
            this.SetValue(PosterUriPropertyKey, value);
        }

        /// <summary>
        /// This method is called when the <see cref="PosterUriProperty"/>'s value has changed.
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The dependency property changed event arguments.</param>
        private static void OnPosterUriChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultVideoViewControl source = (IFWDefaultVideoViewControl)d;
            Uri oldPosterUri = (Uri)e.OldValue;
            Uri newPosterUri = source.PosterUri;

            source.OnPosterUriChanged(oldPosterUri, newPosterUri);
        }

        /// <summary>
        /// OnPosterUriChanged method is called when the "PosterUri" property changed.
        /// </summary>
        /// <param name="oldPosterUri">Old value for the "PosterUri" property.</param>
        /// <param name="newPosterUri">New value for the "PosterUri" property.</param>
        protected virtual void OnPosterUriChanged(Uri oldPosterUri, Uri newPosterUri)
        {
            if(newPosterUri != null)
            {
                // When the domain size is not positive, the poster's pixel size is used as the
                // video size so measure has an aspect ratio before the stream opens.
                if(this.TypedInterface != null && this.TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame
                    && this.DomainComponent != null && (!IFWMathHelper.IsPositiveNumeric(this.DomainComponent.VideoWidth) || !IFWMathHelper.IsPositiveNumeric(this.DomainComponent.VideoHeight)))
                {
                    // If there is no video width or height correctly initialized, we set ones from the image poster

                    try
                    {
                        System.Windows.Size imageSize = IFWMediaHelper.GetImageSizeFromUri(newPosterUri);
                        if(!imageSize.IsEmpty)
                        {
                            // The existing duration is kept; only the width and height come from
                            // the poster.
                            this.DomainComponent.InitializeVideoAttributes(this.DomainComponent.Duration, (int)imageSize.Width, (int)imageSize.Height);
                            this.InvalidateMeasure();
                        }
                        else
                            IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Can't get image size of poster.", IFWLogPriority.Medium);
                    }
                    catch(Exception e)
                    {
                        IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Can't get image size of poster. Exception: " + e, IFWLogPriority.Medium);
                    }
                }
                // Any non-null poster ends the loading state, including when reading its size
                // failed.
                this.SwitchToNominal();
            }
        }
        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWDefaultVideoViewControl"/> class.
        /// </summary>
        static IFWDefaultVideoViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWDefaultVideoViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultVideoViewControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWDefaultVideoViewControl"/> class.
        /// </summary>
        public IFWDefaultVideoViewControl()
        {
            // Passing true for handledEventsToo means drags on sliders that mark the event handled
            // are still tracked.
            this.AddHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(this.OnAnyThumbDraggingChanged), true);
            m_timTemporaryToolbarTimer.Elapsed += OnToolbarTimerElapsed;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #region Methods

        /// <summary>
        /// Measures the child elements of type UIElement of a IFWDefaultVideoViewControl in anticipation of arranging them during IFWDefaultVideoViewControl.ArrangeOverride.
        /// </summary>
        /// <param name="refConstraintSize">An upper limit IFWDefaultVideoViewControl should not exceed.</param>
        /// <returns>
        /// This implementation of clips its children size based on the maximum constraint size.
        /// </returns>
        protected override Size MeasureOverride(Size refConstraintSize)
        {
            // The constraint is the starting size. When the natural or domain size is positive, it
            // is shrunk or stretched uniformly to keep the video's aspect ratio.
            Size refDesiredSize = new Size(refConstraintSize.Width, refConstraintSize.Height);
            double dDefaultWidth = 0;
            double dDefaultHeight = 0;

            // The loaded stream's natural size wins over the domain component's stored size.
            if (m_refPARTVideo != null && m_refPARTVideo.IsSourceLoaded)
            {
                dDefaultWidth = m_refPARTVideo.NaturalVideoWidth;
                dDefaultHeight = m_refPARTVideo.NaturalVideoHeight;
            }
            else if (this.DomainComponent != null)
            {
                dDefaultWidth = this.DomainComponent.VideoWidth;
                dDefaultHeight = this.DomainComponent.VideoHeight;
            }

            if (IFWMathHelper.IsPositiveNumeric(dDefaultWidth) && IFWMathHelper.IsPositiveNumeric(dDefaultHeight))
            {
                // A default size exists, use it to uniformly stretch our visualization
                Size refComputedUniformRatio = IFWVisualHelper.ComputeUniformRatio(
                    new Size(dDefaultWidth, dDefaultHeight), refDesiredSize);

                refDesiredSize = new Size(dDefaultWidth * refComputedUniformRatio.Width,
                                       dDefaultHeight * refComputedUniformRatio.Height);
            }

            // A dimension that is not valid, such as an unbounded constraint with no known size,
            // falls back to the known video size.
            if (!IFWMathHelper.IsValidNumeric(refDesiredSize.Height))
                refDesiredSize.Height = dDefaultHeight;

            if (!IFWMathHelper.IsValidNumeric(refDesiredSize.Width))
                refDesiredSize.Width = dDefaultWidth;

            if (this.VisualChildrenCount > 0)
            {
                UIElement refVisualChild = this.GetVisualChild(0) as UIElement;
                if (refVisualChild != null)
                {
                    // Only the first visual child is measured. Its desired size becomes the
                    // control's size.
                    refVisualChild.Measure(refDesiredSize);

                    return refVisualChild.DesiredSize;
                }
            }

            return refDesiredSize;
        }

        /// <summary>
        /// Arranges the content of a IFWDefaultVideoViewControl element.
        /// </summary>
        /// <param name="arrangeBounds">The size this element uses to arrange its child element.</param>
        /// <returns>
        /// The size IFWDefaultVideoViewControl actually uses.
        /// </returns>
        protected override Size ArrangeOverride(System.Windows.Size arrangeBounds)
        {
            if (this.VisualChildrenCount > 0)
            {
                UIElement refVisualChild = this.GetVisualChild(0) as UIElement;
                if (refVisualChild != null)
                {
                    // The child is arranged at the origin with its desired size, not the full
                    // arrange bounds.
                    refVisualChild.Arrange(new Rect(
                        0, 0, refVisualChild.DesiredSize.Width, refVisualChild.DesiredSize.Height));

                    return refVisualChild.DesiredSize;
                }
            }

            return arrangeBounds;
        }

        /// <summary>
        /// Method to call to react to a source change of the data component.
        /// </summary>
        /// <param name="refSource">The tree view model source.</param>
        /// <param name="refArgs">The tree event args.</param>
        protected void OnSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateSource(this.DomainComponent);
            UpdatePoster(this.TypedInterface);
        }

        /// <summary>
        /// Method to call to react on play button click
        /// </summary>
        /// <param name="sender">The sayder.</param>
        /// <param name="e">The event args.</param>
        protected void OnPlayRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideo != null && this.DomainComponent != null)
            {
                // Clamping the video position if there is no loading after a Load() call, so to avoid the Play() to restart the video from 0
                bool bLoadingIsStarting = false;
                // LoadSource is read before it is forced to true. This tells whether the source
                // was already allowed to load before this request.
                bool bLoadSourceValue = m_refPARTVideo.LoadSource;
                m_refPARTVideo.LoadSource = true;
                // When the video element's source differs from the domain source, the source is
                // reassigned and Play is not called here. Playback then depends on OnMediaOpened,
                // which plays once the media opens if the control is visible or PauseWhenHidden is
                // off.
                if (m_refPARTVideo.Source != this.DomainComponent.Source)
                    UpdateSource(this.DomainComponent);
                else
                    bLoadingIsStarting = bLoadSourceValue;

                // Play is called directly only when the same source was already loading, or when
                // the file is distant. In the other cases an explicit Play here could start the
                // video from 0 before the pending load is done.
                if (bLoadingIsStarting || m_bIsDistantFile)
                    m_refPARTVideo.Play();
            }

            // Feedback fires only when the request came from one of this control's buttons, which
            // set m_bUserActionEnabled around the call. Requests from elsewhere play silently.
            if (m_bUserActionEnabled && m_refPARTPlayFeedback != null)
                m_refPARTPlayFeedback.DoFeedback(this.ServicesLocator);
        }

        /// <summary>
        /// Method to call to react on pause button click
        /// </summary>
        /// <param name="sender">The sayder.</param>
        /// <param name="e">The event args.</param>
        protected void OnPauseRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideo != null)
                m_refPARTVideo.Pause();

            if (m_bUserActionEnabled && m_refPARTPauseFeedback != null)
                m_refPARTPauseFeedback.DoFeedback(this.ServicesLocator);
        }

        /// <summary>
        /// Method to call to react on stop button click
        /// </summary>
        /// <param name="sender">The sayder.</param>
        /// <param name="e">The event args.</param>
        protected void OnStopRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideo != null)
            {
                // The flag is set before Stop so the Stopped sync sees it and unloads the source.
                m_bUnloadSourceRequestedWhenStopped = true;
                m_refPARTVideo.Stop();
            }

            if (m_bUserActionEnabled && m_refPARTStopFeedback != null)
                m_refPARTStopFeedback.DoFeedback(this.ServicesLocator);
        }

        /// <summary>
        /// Method to call to react on rewind button click
        /// </summary>
        /// <param name="sender">The sayder.</param>
        /// <param name="e">The event args.</param>
        protected void OnRewindRequested(object sender, EventArgs e)
        {
            if (m_refPARTVideo != null)
            {
                // With autoplay on rewind, the source is loaded and, if needed, replaced before
                // rewinding. Otherwise the rewind also asks for the source to be unloaded at the
                // next stop.
                if (this.TypedInterface.AutoplayOnRewind)
                {
                    m_refPARTVideo.LoadSource = true;
                    if (m_refPARTVideo.Source != this.DomainComponent.Source)
                        UpdateSource(this.DomainComponent);
                }
                else
                {
                    m_bUnloadSourceRequestedWhenStopped = true;
                }

                m_refPARTVideo.Rewind();

                if (m_bUserActionEnabled)
                {
                    // The rewind button gives its own feedback when it is a feedback provider, in
                    // addition to the separate rewind feedback part.
                    if (m_refPARTRewindButton is IIFWFeedbackProvider)
                    {
                        ((IIFWFeedbackProvider)m_refPARTRewindButton).DoFeedback(this.ServicesLocator);
                    }

                    if (m_refPARTRewindFeedback != null)
                        m_refPARTRewindFeedback.DoFeedback(this.ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Method to call to react to a speed changed event.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The event args.</param>
        protected void OnSpeedChanged(object sender, IFWPropertyChangedEventArgs<double> e)
        {
            // Speed is copied to the video part's SpeedRatio.
            UpdateSpeed(this.TypedInterface);
        }

        /// <summary>
        /// Method to call to react to a volume changed event.
        /// </summary>
        /// <param name="refSource">The IFW tree view model source.</param>
        /// <param name="refArgs">The IFW volume changed tree event args.</param>
        protected void OnVolumeChanged(IFWTreeViewModel refSource, IFWVolumeChangedTreeEventArgs refArgs)
        {
            UpdateVolume(this.TypedInterface);
        }

        /// <summary>
        /// Method to call to react to a volume popup display change event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The IFW property changed event args.</param>
        protected void OnVolumePopupDisplayTimeChanged(object sender, IFWPropertyChangedEventArgs<double> e)
        {
            UpdateVolumePopupDisplayTime(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the position tracker value changed.
        /// </summary>
        /// <param name="sender">The object which generate the call.</param>
        /// <param name="args">The change argument.</param>
        protected void OnAssetViewVMPositionChanged(object sender,
            IFWPropertyChangedEventArgs<TimeSpan> args)
        {
            // While stopped, position changes that come from the video are ignored. The slider and
            // captions keep showing 0 (see UpdateVideoPositionSlider).
            if (this.TypedInterface.CurrentState == IFWMediaState.Stopped && m_bSettingTypedInterfacePositionFromVideoPosition)
                return;

            // While the thumb is being dragged, the slider is not driven from the view model. This
            // stops the thumb jumping under the finger.
            if (!this.IsManipulatingPositionThumb)
                UpdateVideoPositionSlider(this.TypedInterface);

            // Only positions set from outside, such as a slider drag or the view model, are
            // written back to the video. Positions that came from the video itself are not sent
            // back.
            if (!m_bSettingTypedInterfacePositionFromVideoPosition)
            {
                // Setting a position on a stopped video moves the view model to Paused, so the
                // seek shows a frame instead of staying stopped.
                if (this.TypedInterface != null && this.TypedInterface.CurrentState == IFWMediaState.Stopped)
                    this.TypedInterface.SetCurrentState(IFWMediaState.Paused);

                if (m_refPARTVideo != null && this.TypedInterface != null)
                    m_refPARTVideo.Position = this.TypedInterface.Position;
            }

            UpdateVideoPositionCaptions(this.TypedInterface);
        }

        /// <summary>
        /// Method to call to react on pause when hidden property changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        protected void OnPauseWhenHiddenChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdatePauseWhenHidden(this.TypedInterface);
        }

        /// <summary>
        /// Method to call to react on current state changed.
        /// </summary>
        /// <param name="sender">The object which send the event.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnCurrentStateChanged(object sender, IFWPropertyChangedEventArgs<IFWMediaState> e)
        {
            UpdateCurrentVideoState(this.TypedInterface);
            UpdateVisualStates(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the autoplay property value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnAutoplayChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateAutoplay(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the auto play after rewind value changed.
        /// </summary>
        /// <param name="sender">The object sending the value (the typed interface).</param>
        /// <param name="e">Arguments of the change.</param>
        protected void OnAutoplayOnRewindChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateAutoplayOnRewind(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the play loop value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnPlayLoopChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdatePlayLoop(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the sound device value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnSoundDeviceChanged(object sender, IFWPropertyChangedEventArgs<int> e)
        {
            UpdateSoundDevice(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the startupVideoPosition value changed.
        /// </summary>
        /// <param name="sender">The object which necessitate the update.</param>
        /// <param name="e">The change value.</param>
        protected void OnStartupVideoPositionChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> e)
        {
            UpdatePoster(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the loadSource value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnLoadSourceChanged(object sender, IFWPropertyChangedEventArgs<bool> e)
        {
            UpdateLoadSource(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the useDefaultImage value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnIdleImageTypeChanged(object sender, IFWPropertyChangedEventArgs<IFWVideoIdleImageType> args)
        {
            UpdatePoster(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the initial image value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnInitialViewChanged(object sender, IFWPropertyChangedEventArgs<Uri> e)
        {
            UpdatePoster(this.TypedInterface);
        }

        /// <summary>
        /// Method which is called when the container content relation value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        private void OnContainerContentRelationChanged(object sender,
            IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            // Over a desktop the bar is shown for 5 s. On a map or desktop the timer is stopped
            // and the bar follows the media state. The volume popup always closes.
            if (args.NewValue == ContainerContentRelations.OverDesktop)
                RestartTemporaryToolbarTimer();
            else if (args.NewValue == ContainerContentRelations.OnMap ||
                args.NewValue == ContainerContentRelations.OnDesktop)
                StopTemporaryToolbarTimer();

            UpdateManipulation(this.TypedInterface);
            UpdateVisualStates(this.TypedInterface);

            CloseVolumePopupMenu();
        }

        /// <summary>
        /// Method which is called when the flatEdges value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsFlat(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the radius value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateControlsRadius(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the border color value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        private void OnAssetViewVMControlsOutlineColorChanged(
            object sender,
            IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsOutlineColor(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the background color value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        private void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsFillColor(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the enableTracker value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnAssetViewVMShowPositionTrackingBarChanged(
            object sender,
            IFWPropertyChangedEventArgs<bool> args)
        {
            UpdatePositionTrackerVisibility(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the enableVolumeController value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnAssetViewVMShowVolumeControllerChanged(
            object sender,
            IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateVolumeControllerVisibility(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the showControls value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        protected void OnAssetViewVMShowControlsChanged(
            object sender,
            IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateShowControlsBar(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the shadow value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsShadow(args.NewValue);
        }

        /// <summary>
        /// Method which is called when the replay when ended value changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The IFW property changed event arguments.</param>
        private void OnAssetViewVMBehaviorWhenEndedChanged(
            object sender,
            IFWPropertyChangedEventArgs<IFWVideoBehaviorWhenEnded> args)
        {
            UpdateBehaviorWhenEnded(this.TypedInterface);
        }

        /// <summary>
        /// Method to be called when a volume icon changed.
        /// </summary>
        /// <param name="sender">The object which fire the event.</param>
        /// <param name="args">The event value associated.</param>
        private void OnVolumeIconsChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            UpdateVolumeControllerIcons();
        }

        /// <summary>
        /// Method which is called when the control's visibility changed.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The event arguments.</param>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The video part is told about visibility so it can apply its own PauseWhenHidden.
            if (m_refPARTVideo != null)
                m_refPARTVideo.IsUIVisible = (bool)e.NewValue;

            // When the control becomes visible again, an autoplay video that pauses when hidden is
            // played again. This is skipped in design mode.
            if (this.ServicesLocator.HasService<IIFWRuntimeService>() 
                && !this.ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode
                && this.TypedInterface != null && this.TypedInterface.Autoplay && this.TypedInterface.PauseWhenHidden && (bool)e.NewValue)
                this.TypedInterface.Play();
        }

        /// <summary>
        /// Reacts to the MediaEnded event.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            if (this.TypedInterface != null)
            {
                // A looping video reports Looped and then Rewound instead of Ended. Subscribers to
                // Ended never hear about a looped video finishing.
                if (this.TypedInterface.PlayLoop)
                {
                    this.TypedInterface.RaiseLooped();
                    this.TypedInterface.RaiseRewound();
                }
                else
                {
                    // Without looping, both MediaEnded and Ended are raised, in that order.
                    this.TypedInterface.RaiseMediaEnded();
                    this.TypedInterface.RaiseEnded();

                    // After the video ends without looping, BehaviorWhenEnded Stop unloads the
                    // source. This uses the same distant-file and generated-poster exception as
                    // the stop path in UpdateCurrentVideoState.
                    if (m_refPARTVideo != null &&
                        this.TypedInterface.BehaviorWhenEnded == IFWVideoBehaviorWhenEnded.ShowStartupImage &&
                        (!m_bIsDistantFile || this.TypedInterface.IdleImageType != IFWVideoIdleImageType.VideoFrame))
                        m_refPARTVideo.LoadSource = false;
                }
            }
        }

        /// <summary>
        /// Reacts to MediaOpened event. This is the first stable sign that a video stream has been opened
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            if(this.DomainComponent != null && this.TypedInterface != null)
            {
                TimeSpan refDuration = new TimeSpan();
                // When the media gives no TimeSpan duration, zero is passed as the duration. Zero
                // duration makes the slider maximum 0 and turns off the last-image check.
                if (m_refPARTVideo.NaturalDuration.HasTimeSpan)
                    refDuration = m_refPARTVideo.NaturalDuration.TimeSpan;

                // The domain component's duration and size are set from the opened stream. This is
                // why measure and the slider maximum are right after opening.
                this.DomainComponent.InitializeVideoAttributes(refDuration, m_refPARTVideo.NaturalVideoWidth, m_refPARTVideo.NaturalVideoHeight);
                this.TypedInterface.SetCurrentState(m_refPARTVideo.CurrentState);

                // Update layout immediately
                this.InvalidateMeasure();

                SwitchToNominal();
                UpdateVideoPositionSlider(this.TypedInterface);
                UpdateVideoPositionCaptions(this.TypedInterface);

                // When a continuous play is pending, the position and playing state captured in
                // UpdateSource just before the source swap are restored. This makes the new source
                // resume where the old one stood.
                if (this.DomainComponent.IsContineousPlayPending)
                {
                    // this setting playing and resuming to last position will be done only one first opening
                    // otherwise it will resume from current position by default.
                    if (m_refSourceChangeIsPlaying)
                    {
                        m_refPARTVideo.Play();
                    }

                    // Navigate runs after Play, so a resumed video starts from the saved position
                    // and not from 0.
                    m_refPARTVideo.Navigate(m_refSourceChangePosition);
                }
                else if(this.ServicesLocator.HasService<IIFWRuntimeService>() && !this.ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode
                    && !(m_bIsDistantFile && this.TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame))
                {
                    // Autoplay on open needs the control to be visible, unless PauseWhenHidden is
                    // off.
                    if (this.IsVisible || !this.TypedInterface.PauseWhenHidden)
                        m_refPARTVideo.Play();
                }
            }
        }

        /// <summary>
        /// Reacts to any Videos position's changed event.
        /// </summary>
        /// <param name="sender">Where the event handler is attached.</param>
        /// <param name="args">Event data.</param>
        protected void OnMediaPositionChanged(object sender, IFWGenericRoutedEventArgs<TimeSpan,TimeSpan> args)
        {
            if(this.TypedInterface!= null && m_refPARTVideo != null)
            {
                UpdateTypedInterfacePosition();

                TimeSpan refPosition = m_refPARTVideo.Position;

                // Raising position event with a whole second precision
                int iPositionChanged = (int)Math.Truncate(refPosition.TotalSeconds);
                int iLastSavedPosition = (int)Math.Truncate(m_refLastSavedPosition.TotalSeconds);
                if (Math.Abs(iPositionChanged - iLastSavedPosition) >= PRECISION_IN_SECONDS_FOR_RAISING_REACHED_TIME_EVENT)
                {
                    // The stored value is the truncated second, not the raw position. Sub-second
                    // movement inside the same second therefore never fires the event again.
                    m_refLastSavedPosition = TimeSpan.FromSeconds(iPositionChanged);

                    // The reached-time event is raised only while the video is playing or the
                    // position thumb is being dragged. Changes caused by a paused seek or a stop
                    // still update the saved second, but stay silent.
                    if (m_refPARTVideo.CurrentState == IFWMediaState.Playing
                        || (m_refPARTVideoPositionSlider != null && m_refPARTVideoPositionSlider.IsThumbDragging))
                    {
                        this.TypedInterface.RaiseReachedTime(m_refLastSavedPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to the click event of the pause button.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnPauseButtonClick(object sender, RoutedEventArgs e)
        {
            // Pause from the button needs a loaded source. Play and Rewind only need the video
            // part.
            if (m_refPARTVideo != null && m_refPARTVideo.IsSourceLoaded)
            {
                // m_bUserActionEnabled is true only around the view model call. The request
                // handlers give button feedback only while it is set.
                m_bUserActionEnabled = true;

                this.TypedInterface.Pause();

                m_bUserActionEnabled = false;
            }
        }

        /// <summary>
        /// Reacts to the click event of the play button.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            if (m_refPARTVideo != null)
            {
                m_bUserActionEnabled = true;

                this.TypedInterface.Play();

                m_bUserActionEnabled = false;
            }
        }

        /// <summary>
        /// Reacts to the click event of the rewind button.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnRewindButtonClick(object sender, RoutedEventArgs e)
        {
            if (m_refPARTVideo != null)
            {
                m_bUserActionEnabled = true;

                this.TypedInterface.Rewind();

                m_bUserActionEnabled = false;
            }
        }

        /// <summary>
        /// Reacts to the property changed event of the video position slider.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnVideoPositionSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.TypedInterface != null && m_refPARTVideoPositionSlider.IsThumbDragging)
            {
                // Slider values are in ticks, for example 10 s = 100,000,000 ticks. The value is
                // converted back into a TimeSpan. Only user drags are committed; programmatic
                // slider updates are ignored because IsThumbDragging is false then.
                this.TypedInterface.Position = TimeSpan.FromTicks((long)e.NewValue);
            }
        }

        /// <summary>
        /// Reacts to property changed event of the IsThumbDragging of the video position slider.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnVideoPositionSliderIsThumbDraggingChanged(object sender, RoutedEventArgs e)
        {
            if (this.TypedInterface != null)
            {
                // Starting a drag sets IsManipulatingPositionThumb. Its change handler forces the
                // video to pause so every dragged frame can be seen.
                if (m_refPARTVideoPositionSlider.IsThumbDragging)
                {
                    SetIsManipulatingPositionThumb(true);
                }
                else
                {
                    // When the drag ends, the last position chosen by the drag is committed to the
                    // video. The flag is cleared after that, so the state sync in the change
                    // handler works on the new position.
                    TimeSpan refPosition = this.TypedInterface.Position;

                    if (m_refPARTVideo != null)
                        m_refPARTVideo.Position = refPosition;

                    SetIsManipulatingPositionThumb(false);
                    // TimelineMoved is raised once per completed drag, not for each intermediate
                    // value.
                    this.TypedInterface.RaiseTimelineMoved();
                }
            }
        }

        /// <summary>
        /// Reacts to the property changed event of the video volume value.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnVideoVolumeValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.TypedInterface != null)
            {
                this.TypedInterface.Volume = e.NewValue;
            }
        }

        /// <summary>
        /// Reacts to the current state changed event of the video.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnMediaCurrentStateChanged(object sender, IFWMediaStateChangedRoutedEventArgs e)
        {
            // Video state changes are not copied to the view model during a thumb drag. This keeps
            // the forced pause from overwriting the state the user had before dragging.
            if (this.TypedInterface != null && this.TypedInterface.CurrentState != e.NewState && !this.IsManipulatingPositionThumb)
            {
                this.TypedInterface.SetCurrentState(e.NewState);
            }
        }

        /// <summary>
        /// Reacts to rewind event of the video.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        protected void OnMediaRewound(object sender, RoutedEventArgs e)
        {
            if (this.TypedInterface != null)
            {
                this.TypedInterface.RaiseRewound();
            }
        }

        /// <summary>
        /// Reacts to is source loaded changed event of the video.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        protected void OnMediaIsSourceLoadedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Visual states are refreshed when the source loads or unloads.
            UpdateVisualStates(this.TypedInterface);
        }

        /// <summary>
        /// Reacts to any thumb dragging on slider.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        protected void OnAnyThumbDraggingChanged(object sender, RoutedEventArgs e)
        {
            IFWSlider refBarSlider = e.OriginalSource as IFWSlider;
            if (refBarSlider != null)
            {
                // The list holds each dragging slider at most once. A slider is removed when its
                // drag ends, and at that point the toolbar timer restarts so the bar stays visible
                // 5 s after the drag.
                if (refBarSlider.IsThumbDragging && !m_lstSlidersWithThumbDragging.Contains(refBarSlider))
                {
                    m_lstSlidersWithThumbDragging.Add(refBarSlider);
                }
                else if (!refBarSlider.IsThumbDragging && m_lstSlidersWithThumbDragging.Contains(refBarSlider))
                {
                    m_lstSlidersWithThumbDragging.Remove(refBarSlider);
                    RestartTemporaryToolbarTimer();
                }
                UpdateVisualStates(this.TypedInterface);
            }
        }

        /// <summary>
        /// Reacts to the Loaded event of the PART_Video.
        /// </summary>
        /// <param name="sender">
        /// The object where the event handler is attached.
        /// </param>
        /// <param name="e">
        /// The event data.
        /// </param>
        protected void OnPARTVideo_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself, so the video handlers are attached only once per load.
            m_refPARTVideo.Loaded -= new RoutedEventHandler(OnPARTVideo_Loaded);
            AddVideoHandlers();
        }

        /// <summary>
        /// Method which is called when the timer is finished to hide the seek bar.
        /// </summary>
        /// <param name="sender">The object source.</param>
        /// <param name="e">The event arguments.</param>
        protected void OnToolbarTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread. Hiding the toolbar
            // touches visual state, so the work is marshalled to the dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(StopTemporaryToolbarTimer));
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.PreviewInputDown" /> event, as a preview, which is raised when a control button is pressed.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnPreviewInputDown(InputEventArgs e)
        {
            base.OnPreviewInputDown(e);

            // If tap behavior is installed and active, it has priority over content interactions.
            if (this.TypedInterface != null && !this.TypedInterface.IsTapBehaviorActive)
            {
                ManageRestartTimerOnTap();
            }

            if(m_refPARTVolumeController != null)
            {
                // Input landing outside the volume controller closes its popup. Non-visual sources
                // are ignored because IsAncestorOf needs a Visual or Visual3D.
                if ((e.OriginalSource is Visual || e.OriginalSource is Visual3D) && !m_refPARTVolumeController.IsAncestorOf(e.OriginalSource as DependencyObject))
                    CloseVolumePopupMenu();
            }
        }

        /// <summary>
        /// Generates all necessary events when a surface tap happened (for example SurfaceTapped event),
        /// using the captured surface element, local position and screen position.
        /// </summary>
        /// <param name="refCapturedElement">The captured surface element.</param>
        /// <param name="localPosition">The local position.</param>
        /// <param name="screenPosition">The screen position.</param>
        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            // A tap either reveals the controls or is passed to the base class to raise tap
            // events, never both.
            bool bTimerRestarted = ManageRestartTimerOnTap();
            if (!bTimerRestarted)
            {
                // Tap is used to create events on which external behaviors can subscribe 
                base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
            }
        }

        protected bool ManageRestartTimerOnTap()
        {
            // If controls must not be shown, nothing can be done
            if(!this.TypedInterface.ShowControls)
                return false;

            // If the control is inside a map or a desktop, nothing can be done
            if (this.TypedInterface.ContainerContentRelation == ContainerContentRelations.InMap ||
                this.TypedInterface.ContainerContentRelation == ContainerContentRelations.InDesktop)
                return false;

            // sliders are dragging
            if (m_timTemporaryToolbarTimer.Enabled || m_lstSlidersWithThumbDragging.Count != 0)
                return false;

            // If the video is not played or the control is over a desktop
            if(this.TypedInterface.CurrentState != IFWMediaState.Playing
                && this.TypedInterface.ContainerContentRelation != ContainerContentRelations.OverDesktop)
                return false;

            // Returning true tells the caller that the tap was used to show the controls.
            RestartTemporaryToolbarTimer();

            return true;
        }

        /// <summary>
        /// Switches the current controller to loading state if available, does nothing otherwhise.
        /// </summary>
        protected void SwitchToLoading()
        {
            if (this.TypedInterface != null)
            {
                this.TypedInterface.SwitchStateToLoading();
            }
        }

        /// <summary>
        /// Switches the current controller to nominal state if available, does nothing otherwhise.
        /// </summary>
        protected void SwitchToNominal()
        {
            if (this.TypedInterface != null)
            {
                this.TypedInterface.SwitchStateToNominal();
            }
        }

        /// <summary>
        /// Switches the current controller to error state if available, does nothing otherwhise.
        /// </summary>
        /// <param name="strError">The error to display.</param>
        protected void SwitchToError(string strError)
        {
            if (this.TypedInterface != null)
            {
                this.TypedInterface.SwitchStateToError(strError);
            }
        }

        /// <summary>
        /// Method to call to initialize template parts from the asset view vm.
        /// </summary>
        /// <param name="refAssetViewVM">The asset view vm.</param>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultVideoViewVM refAssetViewVM)
        {
            // Playback settings are pushed to the video part before its source is set.
            UpdateAutoplay(refAssetViewVM);
            UpdateAutoplayOnRewind(refAssetViewVM);
            UpdatePlayLoop(refAssetViewVM);
            UpdateSoundDevice(refAssetViewVM);
            UpdateLoadSource(refAssetViewVM);
            UpdatePauseWhenHidden(refAssetViewVM);
            UpdateVolume(refAssetViewVM);
            UpdateVolumePopupDisplayTime(refAssetViewVM);
            UpdateSpeed(refAssetViewVM);
            UpdateVideoPositionSlider(refAssetViewVM);
            UpdateVideoPositionCaptions(refAssetViewVM);
            UpdateCurrentVideoState(refAssetViewVM);
            UpdateBehaviorWhenEnded(refAssetViewVM);

            // The source update must be done last, since the video element's source can not be set if autoplay is never set.
            if (refAssetViewVM != null && refAssetViewVM.DomainComponent != null)
                UpdateSource(refAssetViewVM.DomainComponent);
            else
                this.SwitchToError("Incomplete media element !");

            UpdateVisualStates(refAssetViewVM);
            UpdateManipulation(refAssetViewVM);

            // The poster is computed after the source, because the generated poster needs the
            // domain source.
            UpdatePoster(refAssetViewVM);

            if (refAssetViewVM != null)
            {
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
        /// Gets the template parts.
        /// </summary>
        protected override void GetTemplateParts()
        {
            // Sliders from a previous template are dropped so a stale drag cannot keep the bar
            // visible.
            m_lstSlidersWithThumbDragging.Clear();

            m_refPARTPauseButton = (IFWButton)GetTemplateChild("PART_btnPause");
            m_refPARTPlayButton = (IFWButton)GetTemplateChild("PART_btnPlay");
            m_refPARTRewindButton = (IFWButton)GetTemplateChild("PART_btnRewind");
            m_refPARTRewindContainer = (Panel)GetTemplateChild("PART_RewindContainer");
            m_refPARTVideo = (IFWMedia)GetTemplateChild("PART_Video");
            m_refPARTDefaultImage = (IFWImageControl)GetTemplateChild("PART_DefaultImage");
            m_refPARTPlayFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_PlayFeedback");
            m_refPARTPauseFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_PauseFeedback");
            m_refPARTRewindFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_RewindFeedback");
            m_refPARTStopFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_StopFeedback");
            m_refPARTManipulationFeedbackWhenPlaying = (IIFWFeedbackProvider)GetTemplateChild("PART_ManipulationFeedbackWhenPlaying");
            m_refPARTManipulationFeedbackWhenPaused = (IIFWFeedbackProvider)GetTemplateChild("PART_ManipulationFeedbackWhenPaused");
            m_refPARTControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_ControlsBar");
            m_refPARTPositionTracker = (Grid)GetTemplateChild("PART_PositionTracker");
            m_refPARTVideoPositionSlider = (IFWSlider)GetTemplateChild("PART_VideoPositionSlider");
            m_refPARTVolumeController = (IFWPopupVolumeController)GetTemplateChild("PART_VolumeController");
            m_refPARTCurrentTime = (TextBlock)GetTemplateChild("PART_CurrentTime");
            m_refPARTTotalTime = (TextBlock)GetTemplateChild("PART_TotalTime");

            if (m_refPARTVideo != null)
                m_refPARTVideo.IsUIVisible = this.IsVisible;
        }

        /// <summary>
        /// Unbinds from template parts.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTVideo != null)
            {
                RemoveVideoHandlers();
            }

            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Click -= new RoutedEventHandler(OnPlayButtonClick);
            }

            if (m_refPARTPauseButton != null)
            {
                m_refPARTPauseButton.Click -= new RoutedEventHandler(OnPauseButtonClick);
            }

            if (m_refPARTRewindButton != null)
            {
                m_refPARTRewindButton.Click -= new RoutedEventHandler(OnRewindButtonClick);
            }

            if (m_refPARTVideoPositionSlider != null)
            {
                m_refPARTVideoPositionSlider.IsThumbDraggingChanged -= new RoutedEventHandler(OnVideoPositionSliderIsThumbDraggingChanged);
                m_refPARTVideoPositionSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(OnVideoPositionSliderValueChanged);
            }

            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.CurrentValueChanged -= new RoutedPropertyChangedEventHandler<double>(OnVideoVolumeValueChanged);
            }
        }

        /// <summary>
        /// Binds the typed interface to template parts.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPARTVideo != null)
            {
                // Video handlers attach immediately if the part is already loaded. Otherwise they
                // are deferred until its Loaded event.
                if (m_refPARTVideo.IsLoaded)
                {
                    AddVideoHandlers();
                }
                else
                {
                    m_refPARTVideo.Loaded += new RoutedEventHandler(OnPARTVideo_Loaded);
                }
            }

            if (m_refPARTPlayButton != null)
            {
                m_refPARTPlayButton.Click += new RoutedEventHandler(OnPlayButtonClick);
            }

            if (m_refPARTPauseButton != null)
            {
                m_refPARTPauseButton.Click += new RoutedEventHandler(OnPauseButtonClick);
            }

            if (m_refPARTRewindButton != null)
            {
                m_refPARTRewindButton.Click += new RoutedEventHandler(OnRewindButtonClick);
            }

            if (m_refPARTVideoPositionSlider != null)
            {
                m_refPARTVideoPositionSlider.IsThumbDraggingChanged += new RoutedEventHandler(OnVideoPositionSliderIsThumbDraggingChanged);
                m_refPARTVideoPositionSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(OnVideoPositionSliderValueChanged);
            }

            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.CurrentValueChanged += new RoutedPropertyChangedEventHandler<double>(OnVideoVolumeValueChanged);
            }

            // The view model's position is seeded from the video part after binding. The flag
            // keeps this from seeking the video.
            UpdateTypedInterfacePosition();
        }

        /// <summary>
        /// Adds the video handlers.
        /// </summary>
        protected void AddVideoHandlers()
        {
            m_refPARTVideo.MediaOpened += new RoutedEventHandler(OnMediaOpened);
            m_refPARTVideo.MediaEnded += new RoutedEventHandler(OnMediaEnded);
            m_refPARTVideo.CurrentStateChanged += new IFWMediaStateChangedRoutedEventHandler(OnMediaCurrentStateChanged);
            m_refPARTVideo.PositionChanged += new IFWGenericRoutedEventHandler<TimeSpan, TimeSpan>(OnMediaPositionChanged);
            m_refPARTVideo.Rewound += new RoutedEventHandler(OnMediaRewound);
            m_refPARTVideo.IsSourceLoadedChanged += new IFWPropertyChangedEventHandler<bool>(OnMediaIsSourceLoadedChanged);
        }

        /// <summary>
        /// Removes the video handlers.
        /// </summary>
        protected void RemoveVideoHandlers()
        {
            m_refPARTVideo.MediaOpened -= new RoutedEventHandler(OnMediaOpened);
            m_refPARTVideo.MediaEnded -= new RoutedEventHandler(OnMediaEnded);
            m_refPARTVideo.CurrentStateChanged -= new IFWMediaStateChangedRoutedEventHandler(OnMediaCurrentStateChanged);
            m_refPARTVideo.PositionChanged -= new IFWGenericRoutedEventHandler<TimeSpan, TimeSpan>(OnMediaPositionChanged);
            m_refPARTVideo.Rewound -= new RoutedEventHandler(OnMediaRewound);
            m_refPARTVideo.IsSourceLoadedChanged -= new IFWPropertyChangedEventHandler<bool>(OnMediaIsSourceLoadedChanged);
        }

        /// <summary>
        /// Clears the template parts.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            // The video part is disposed here, not only detached, so a new template starts with a
            // new media element.
            if (m_refPARTVideo != null)
            {
                m_refPARTVideo.Dispose();
                m_refPARTVideo = null;
            }

            if (m_refPARTDefaultImage != null)
            {
                // The image source is cleared before disposing the image.
                m_refPARTDefaultImage.SourceUri = null;
                m_refPARTDefaultImage.Dispose();
                m_refPARTDefaultImage = null;
            }

            m_refPARTRewindContainer = null;
            m_refPARTRewindButton = null;
            m_refPARTPauseButton = null;
            m_refPARTPlayButton = null;
            m_refPARTManipulationFeedbackWhenPlaying = null;
            m_refPARTManipulationFeedbackWhenPaused = null;
            m_refPARTControlsBar = null;
            m_refPARTVolumeController = null;
        }

        /// <summary>
        /// Method to call when the domain component is changed.
        /// </summary>
        /// <param name="refOldValue">The old domain component value.</param>
        /// <param name="refNewValue">The new domain component value.</param>
        protected override void OnDomainComponentChanged(IIFWVideoContract refOldValue, IIFWVideoContract refNewValue)
        {
            // Handlers are moved from the old component to the new one around the base call. Parts
            // are rebuilt only when a new component exists.
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= new IFWTreeEventHandler(OnSourceChanged);
                refOldValue.CanSeekChanged -= OnCanSeekChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.SourceChanged += new IFWTreeEventHandler(OnSourceChanged);
                refNewValue.CanSeekChanged += OnCanSeekChanged;
                // The template parts are initialized again so the new component's source and
                // settings take effect.
                this.InitializeTemplatePartsFromAssetViewVM(this.TypedInterface);
            }
        }

        private void OnCanSeekChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (this.TypedInterface == null)
                return;

            // A change in seekability re-evaluates both seek-dependent controls.
            UpdatePositionTrackerVisibility(this.TypedInterface.ShowPositionTrackingBar);
            UpdateRewindButtonVisibility(this.TypedInterface.ShowRewindButton);
        }

        /// <summary>
        /// Method to call when the typed interface is changed.
        /// </summary>
        /// <param name="refOldValue">The old typed interface.</param>
        /// <param name="refNewValue">The new typed interface.</param>
        protected override void OnTypedInterfaceChanged(IFWDefaultVideoViewVM refOldValue, IFWDefaultVideoViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.AutoplayChanged -= new IFWPropertyChangedEventHandler<bool>(OnAutoplayChanged);
                refOldValue.AutoplayOnRewindChanged -= new IFWPropertyChangedEventHandler<bool>(OnAutoplayOnRewindChanged);
                refOldValue.PlayLoopChanged -= new IFWPropertyChangedEventHandler<bool>(OnPlayLoopChanged);
                refOldValue.SoundDeviceChanged -= new IFWPropertyChangedEventHandler<int>(OnSoundDeviceChanged);
                refOldValue.StartupVideoPositionChanged -= new IFWPropertyChangedEventHandler<TimeSpan>(OnStartupVideoPositionChanged);
                refOldValue.LoadSourceChanged -= new IFWPropertyChangedEventHandler<bool>(OnLoadSourceChanged);
                refOldValue.IdleImageTypeChanged -= new IFWPropertyChangedEventHandler<IFWVideoIdleImageType>(OnIdleImageTypeChanged);
                refOldValue.InitialViewChanged -= new IFWPropertyChangedEventHandler<Uri>(OnInitialViewChanged);
                refOldValue.CurrentStateChanged -= new IFWPropertyChangedEventHandler<IFWMediaState>(OnCurrentStateChanged);
                refOldValue.PauseWhenHiddenChanged -= new IFWPropertyChangedEventHandler<bool>(OnPauseWhenHiddenChanged);
                refOldValue.VolumeChanged -= new IFWVolumeChangedTreeEventHandler(OnVolumeChanged);
                refOldValue.VolumePopupDisplayTimeChanged -= new IFWPropertyChangedEventHandler<double>(OnVolumePopupDisplayTimeChanged);
                refOldValue.SpeedChanged -= new IFWPropertyChangedEventHandler<double>(OnSpeedChanged);
                refOldValue.PositionChanged -= new IFWPropertyChangedEventHandler<TimeSpan>(OnAssetViewVMPositionChanged);
                refOldValue.PlayRequested -= new EventHandler(OnPlayRequested);
                refOldValue.PauseRequested -= new EventHandler(OnPauseRequested);
                refOldValue.StopRequested -= new EventHandler(OnStopRequested);
                refOldValue.RewindRequested -= new EventHandler(OnRewindRequested);
                refOldValue.ContainerContentRelationChanged -= new IFWPropertyChangedEventHandler<ContainerContentRelations>(OnContainerContentRelationChanged);
                refOldValue.ShowVolumeControllerChanged -= new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMShowVolumeControllerChanged);              
                refOldValue.ShowPositionTrackingBarChanged -= new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMShowPositionTrackingBarChanged);
                refOldValue.ShowControlsChanged -= new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMShowControlsChanged);
                refOldValue.ControlsFillColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnAssetViewVMControlsFillColorChanged);
                refOldValue.ControlsOutlineColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnAssetViewVMControlsOutlineColorChanged);
                refOldValue.ControlsRadiusChanged -= new IFWPropertyChangedEventHandler<double>(OnAssetViewVMControlsRadiusChanged);
                refOldValue.ControlsFlatChanged -= new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMControlsFlatChanged);
                refOldValue.ControlsShadowChanged -= new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMControlsShadowChanged);
                refOldValue.BehaviorWhenEndedChanged -= new IFWPropertyChangedEventHandler<IFWVideoBehaviorWhenEnded>(OnAssetViewVMBehaviorWhenEndedChanged);
                refOldValue.MuteIconChanged -= new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
                refOldValue.VolumeLevel1IconChanged -= new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
                refOldValue.VolumeLevel2IconChanged -= new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
                refOldValue.VolumeLevel3IconChanged -= new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
            }

            if (refNewValue != null)
            {
                refNewValue.AutoplayChanged += new IFWPropertyChangedEventHandler<bool>(OnAutoplayChanged);
                refNewValue.AutoplayOnRewindChanged += new IFWPropertyChangedEventHandler<bool>(OnAutoplayOnRewindChanged);
                refNewValue.PlayLoopChanged += new IFWPropertyChangedEventHandler<bool>(OnPlayLoopChanged);
                refNewValue.SoundDeviceChanged += new IFWPropertyChangedEventHandler<int>(OnSoundDeviceChanged);
                refNewValue.StartupVideoPositionChanged += new IFWPropertyChangedEventHandler<TimeSpan>(OnStartupVideoPositionChanged);
                refNewValue.LoadSourceChanged += new IFWPropertyChangedEventHandler<bool>(OnLoadSourceChanged);
                refNewValue.IdleImageTypeChanged += new IFWPropertyChangedEventHandler<IFWVideoIdleImageType>(OnIdleImageTypeChanged);
                refNewValue.InitialViewChanged += new IFWPropertyChangedEventHandler<Uri>(OnInitialViewChanged);
                refNewValue.CurrentStateChanged += new IFWPropertyChangedEventHandler<IFWMediaState>(OnCurrentStateChanged);
                refNewValue.PauseWhenHiddenChanged += new IFWPropertyChangedEventHandler<bool>(OnPauseWhenHiddenChanged);
                refNewValue.VolumeChanged += new IFWVolumeChangedTreeEventHandler(OnVolumeChanged);
                refNewValue.VolumePopupDisplayTimeChanged += new IFWPropertyChangedEventHandler<double>(OnVolumePopupDisplayTimeChanged);
                refNewValue.SpeedChanged += new IFWPropertyChangedEventHandler<double>(OnSpeedChanged);
                refNewValue.PositionChanged += new IFWPropertyChangedEventHandler<TimeSpan>(OnAssetViewVMPositionChanged);
                refNewValue.PlayRequested += new EventHandler(OnPlayRequested);
                refNewValue.PauseRequested += new EventHandler(OnPauseRequested);
                refNewValue.StopRequested += new EventHandler(OnStopRequested);
                refNewValue.RewindRequested += new EventHandler(OnRewindRequested);
                refNewValue.ContainerContentRelationChanged += new IFWPropertyChangedEventHandler<ContainerContentRelations>(OnContainerContentRelationChanged);
                refNewValue.ShowPositionTrackingBarChanged += new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMShowPositionTrackingBarChanged);
                refNewValue.ShowVolumeControllerChanged += new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMShowVolumeControllerChanged);                
                refNewValue.ShowControlsChanged += new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMShowControlsChanged);
                refNewValue.ControlsFillColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnAssetViewVMControlsFillColorChanged);
                refNewValue.ControlsOutlineColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnAssetViewVMControlsOutlineColorChanged);
                refNewValue.ControlsRadiusChanged += new IFWPropertyChangedEventHandler<double>(OnAssetViewVMControlsRadiusChanged);
                refNewValue.ControlsFlatChanged += new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMControlsFlatChanged);
                refNewValue.ControlsShadowChanged += new IFWPropertyChangedEventHandler<bool>(OnAssetViewVMControlsShadowChanged);
                refNewValue.BehaviorWhenEndedChanged += new IFWPropertyChangedEventHandler<IFWVideoBehaviorWhenEnded>(OnAssetViewVMBehaviorWhenEndedChanged);
                refNewValue.MuteIconChanged += new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
                refNewValue.VolumeLevel1IconChanged += new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
                refNewValue.VolumeLevel2IconChanged += new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
                refNewValue.VolumeLevel3IconChanged += new IFWPropertyChangedEventHandler<Uri>(OnVolumeIconsChanged);
            }

            // Initialization also runs with a null view model. UpdateSource is then skipped and
            // the control switches to the error state.
            this.InitializeTemplatePartsFromAssetViewVM(refNewValue);
        }

        /// <summary>
        /// Updates the visual states.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateVisualStates(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                IFWMediaState refState = refAssetViewVM.CurrentState;
                // The visual state name is the enum member's name. IFWMediaState names must match
                // the Stopped, Paused and Playing states declared on the class.
                VisualStateManager.GoToState(this, Enum.GetName(typeof(IFWMediaState), refState), false);

                // While the 5000 ms timer runs, or any slider is being dragged, the controls bar
                // stays visible whatever the media state.
                if(m_timTemporaryToolbarTimer.Enabled || m_lstSlidersWithThumbDragging.Count != 0)
                {
                    VisualStateManager.GoToState(this, "NavigationBarVisible", true);
                    return;
                }

                // Outside the timer window, the bar stays shown only for a non-playing video on a
                // map or desktop. In every other case it is hidden.
                if (refAssetViewVM.CurrentState != IFWMediaState.Playing)
                {
                    if (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.OnMap ||
                        refAssetViewVM.ContainerContentRelation == ContainerContentRelations.OnDesktop)
                    {
                        VisualStateManager.GoToState(this, "NavigationBarVisible", true);
                        return;
                    }
                }

                VisualStateManager.GoToState(this, "NavigationBarHidden", true);
            }
        }

        /// <summary>
        /// Updates the interactivity manipulation.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        private void UpdateManipulation(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                // Interactivity is enabled only on a map or desktop. Every other relation disables
                // it.
                if(refAssetViewVM.ContainerContentRelation == ContainerContentRelations.OnMap
                    || refAssetViewVM.ContainerContentRelation == ContainerContentRelations.OnDesktop)
                    SetIsInteractivityEnabled(true);
                else
                    SetIsInteractivityEnabled(false);

            }
        }

        /// <summary>
        /// Updates the poster.
        /// </summary>
        /// <param name="refAssetViewVM">The asset view vm.</param>
        protected void UpdatePoster(IFWDefaultVideoViewVM refAssetViewVM)
        {
            // By default no poster image
            SetPosterUri(null);

            if (refAssetViewVM == null)
                return;

            switch (refAssetViewVM.IdleImageType)
            {
                case IFWVideoIdleImageType.VideoFrame:
                    {
                        // Test if no source was define, if it is the case no thumbnail can be generate.
                        if (this.DomainComponent == null || this.DomainComponent.Source == null)
                            return;
                        
                        // The task key includes this instance's hash code, so each control
                        // schedules its own poster task. For the same control, a newer request
                        // uses the same key.
                        string strTaskKey = "DefaultViedoControl_GetImageFromVideo_" + this.GetHashCode();
                        int iStartupTime = 150;

                        // Poster generation runs on the UI thread. It checks the source and view
                        // model again because they may change before the task runs.
                        Action refTask = () => this.InvokeOnUIThread(
                            () =>
                            {
                                if (this.DomainComponent != null && this.DomainComponent.Source != null && refAssetViewVM != null)
                                    IFWMediaHelper.GetImageFromVideo(this.DomainComponent.Source, refAssetViewVM.StartupVideoPosition, OnImagePosterRendered, true);
                            }, DispatcherPriority.Normal);

                        IFWNamedTask.AddNamedTask(strTaskKey, iStartupTime, refTask);

                        // The video's default image position follows StartupVideoPosition, the
                        // same position the generated poster is taken from.
                        if (m_refPARTVideo != null)
                            m_refPARTVideo.DefaultImagePosition = refAssetViewVM.StartupVideoPosition;
                    }
                    break;

                case IFWVideoIdleImageType.Image:
                    {
                        // If an initial image is defined
                        if (refAssetViewVM.InitialView != null)
                            SetPosterUri(refAssetViewVM.InitialView);
                    }
                    break;
                default:
                    // Any idle image type other than the two handled ones throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnImagePosterRendered(IFWAsyncVideoBitmapRenderResult result)
        {
            // On a failed thumbnail the control still leaves the loading state, so it does not
            // stay in loading forever.
            if (!result.Succeed)
            {
                IFWLoggerHelper.WriteErrorEntry(
                    ServicesLocator,
                    "Failed generate video thumbnail for '" + result.VideoSource + "'.",
                    result.Exception,
                    IFWLogPriority.Medium);

                if (this.TypedInterface != null && this.TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame)
                    SwitchToNominal();
            }
            else if (this.TypedInterface != null && this.TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame)
                SetPosterUri(result.RenderedImage);
        }

        /// <summary>
        /// Updates the type of the source.
        /// </summary>
        /// <param name="refDomainComponent">The domain component.</param>
        protected void UpdateSource(IIFWVideoContract refDomainComponent)
        {
            // The loading state is entered first. OnMediaOpened or OnPosterUriChanged switches
            // back to nominal.
            SwitchToLoading();

            if (refDomainComponent != null && refDomainComponent.Source != null)
            {
                // A relative URI is always treated as local. For an absolute URI, a non-file
                // scheme counts as distant.
                if (refDomainComponent.Source.IsAbsoluteUri)
                {
                    try
                    { m_bIsDistantFile = !refDomainComponent.Source.IsFile; }
                    catch (Exception)
                    { m_bIsDistantFile = false; }
                }
                else
                    m_bIsDistantFile = false;
            }

            if (m_refPARTVideo != null && refDomainComponent != null)
            {
                // A distant file with a stream-generated poster always has its source loaded,
                // whatever LoadSource said before.
                if (m_bIsDistantFile
                    && this.TypedInterface != null && (
                        this.TypedInterface.IdleImageType == IFWVideoIdleImageType.VideoFrame))
                    m_refPARTVideo.LoadSource = true;

                // The current position and playing state are saved before the source is replaced.
                // OnMediaOpened uses them when a continuous play is pending.
                m_refSourceChangePosition = m_refPARTVideo.Position;
                m_refSourceChangeIsPlaying = m_refPARTVideo.CurrentState == IFWMediaState.Playing;

                try
                {
                    // The source is assigned only when loading is allowed. Otherwise the idle
                    // poster remains the only visual.
                    if (m_refPARTVideo.LoadSource)
                        m_refPARTVideo.Source = refDomainComponent.Source;
                }
                catch (Exception)
                {
                    // If setting the source throws, the source is cleared and not left
                    // half-assigned.
                    m_refPARTVideo.Source = null;
                }

                if (this.TypedInterface != null)
                {
                    // Tracker and rewind visibility depend on CanSeek, which can differ for a new
                    // source, so both are re-evaluated here.
                    UpdatePositionTrackerVisibility(this.TypedInterface.ShowPositionTrackingBar);
                    UpdateRewindButtonVisibility(this.TypedInterface.ShowRewindButton);
                }
            }
        }

        /// <summary>
        /// Update rewind button visibility
        /// </summary>
        /// <param name="bShowRewindButton">Indicate if the rewind button must be shown</param>
        protected void UpdateRewindButtonVisibility(bool bShowRewindButton)
        {
            // The rewind button shows only when it is requested and the source can seek.
            if (m_refPARTRewindContainer != null && this.DomainComponent != null)
                m_refPARTRewindContainer.Visibility = bShowRewindButton && DomainComponent.CanSeek ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Updates the speed.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateSpeed(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideo != null)
                m_refPARTVideo.SpeedRatio = refAssetViewVM.Speed;
        }

        /// <summary>
        /// Updates the volume.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateVolume(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (m_refPARTVideo != null)
                    m_refPARTVideo.Volume = refAssetViewVM.Volume;

                if (m_refPARTVolumeController != null)
                    m_refPARTVolumeController.CurrentValue = refAssetViewVM.Volume;
            }
        }

        /// <summary>
        /// Updates the volume popup display time.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateVolumePopupDisplayTime(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVolumeController != null)
                m_refPARTVolumeController.VolumePopupDisplayTime = refAssetViewVM.VolumePopupDisplayTime;
        }

        /// <summary>
        /// Updates the video position slider.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateVideoPositionSlider(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideoPositionSlider != null)
            {
                if(refAssetViewVM.DomainComponent != null)
                    m_refPARTVideoPositionSlider.Maximum = refAssetViewVM.DomainComponent.Duration.Ticks;

                // A stopped video shows the slider at 0, whatever position the view model holds.
                if (m_refPARTVideo == null || m_refPARTVideo.CurrentState != IFWMediaState.Stopped)
                    m_refPARTVideoPositionSlider.Value = refAssetViewVM.Position.Ticks;
                else
                    m_refPARTVideoPositionSlider.Value = 0;
            }
        }

        /// <summary>
        /// Updates the video position captions.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateVideoPositionCaptions(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (m_refPARTCurrentTime != null)
                {
                    // The current-time caption shows zero when stopped, consistent with the
                    // slider.
                    if (m_refPARTVideo == null || m_refPARTVideo.CurrentState != IFWMediaState.Stopped)
                        m_refPARTCurrentTime.Text = m_refTicksToDurationConverter.Convert((double)refAssetViewVM.Position.Ticks, null, null, null) as String;
                    else
                        m_refPARTCurrentTime.Text = m_refTicksToDurationConverter.Convert(0d, null, null, null) as String;
                }

                if (m_refPARTTotalTime != null)
                {
                    if (refAssetViewVM.DomainComponent != null)
                        m_refPARTTotalTime.Text = m_refTicksToDurationConverter.Convert((double)refAssetViewVM.DomainComponent.Duration.Ticks, null, null, null) as String;
                    else
                        m_refPARTTotalTime.Text = m_refTicksToDurationConverter.Convert(null, null, null, null) as String;
                }
            }
        }

        /// <summary>
        /// Updates the pause when hidden.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdatePauseWhenHidden(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideo != null)
                m_refPARTVideo.PauseWhenHidden = refAssetViewVM.PauseWhenHidden;
        }

        /// <summary>
        /// Updates the current video state.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateCurrentVideoState(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                // During a thumb drag the video is always paused, and the method returns before
                // any state sync. The view model's state is applied again once the drag flag is
                // cleared.
                if (this.IsManipulatingPositionThumb)
                {
                    // If the user is forced to control the tine, he must be able to visualize every instant of the working
                    // Therefore we are forcing the paused state.
                    m_refPARTVideo.Pause();
                    return;
                }

                if (m_refPARTVideo != null)
                {
                    switch (refAssetViewVM.CurrentState)
                    {
                        case IFWMediaState.Playing:
                            {
                                // Each command is sent only when the video's state differs from
                                // the view model's state. This avoids restarting or re-pausing a
                                // video that is already in that state.
                                if (m_refPARTVideo.CurrentState != refAssetViewVM.CurrentState)
                                    m_refPARTVideo.Play();
                            }
                            break;

                        case IFWMediaState.Paused:
                            {
                                if (m_refPARTVideo.CurrentState != refAssetViewVM.CurrentState)
                                    m_refPARTVideo.Pause();
                            }
                            break;

                        case IFWMediaState.Stopped:
                            {
                                if (m_refPARTVideo.CurrentState != refAssetViewVM.CurrentState)
                                    m_refPARTVideo.Stop();

                                if (refAssetViewVM.BehaviorWhenEnded == IFWVideoBehaviorWhenEnded.ShowLastImage)
                                {
                                    // The PART_Video's Position property clamps the video position to 0.5 second before the end, at least fir Windows XP, 
                                    // so for Windows Xp not detecting the end of the video, we set a "pseudo-end duration" of 0.5 second for poster image.
                                    if (this.DomainComponent.Duration > TimeSpan.Zero
                                        && m_refPARTVideo.Position > this.DomainComponent.Duration.Subtract(TimeSpan.FromSeconds(0.5)))
                                    {
                                        // The poster is cleared so the video's last frame stays
                                        // visible instead of the idle image. The flag records this
                                        // so the poster can be restored later.
                                        SetPosterUri(null);

                                        m_bPosterIsLastImage = true;
                                    }
                                    else if (m_bPosterIsLastImage)
                                    {
                                        UpdatePoster(refAssetViewVM);
                                        m_bPosterIsLastImage = false;
                                    }
                                }

                                // The source is unloaded only when Stop or a non-autoplay Rewind
                                // asked for it. A distant file that also generates its poster from
                                // the stream keeps its source loaded.
                                if (m_bUnloadSourceRequestedWhenStopped &&
                                    (!m_bIsDistantFile || this.TypedInterface.IdleImageType != IFWVideoIdleImageType.VideoFrame))
                                    m_refPARTVideo.LoadSource = false;

                                // The unload request is a one-shot flag. It is always cleared
                                // after a Stopped sync, whether or not the source was unloaded.
                                m_bUnloadSourceRequestedWhenStopped = false;
                            }
                            break;

                        case IFWMediaState.Failed:
                            {
                                if (this.TypedInterface != null && this.DomainComponent != null)
                                {
                                    // The error handler writes both the error state and a log
                                    // entry. It needs both the view model and the domain component
                                    // to build the message.
                                    string strMessage = "The video '" + this.DomainComponent.Source + "' can't be loaded, check if its format is well supported.";
                                    this.TypedInterface.SwitchStateToError(strMessage);

                                    // informing BI that the error can't be handled by the runtime, but must be validated.
                                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, strMessage, IFWLogPriority.Medium);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the autoplay.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateAutoplay(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                IIFWRuntimeService refRuntime = null;
                if ((this.ServicesLocator != null) && this.ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                    refRuntime = this.ServicesLocator.Resolve<IIFWRuntimeService>();

                // In design mode autoplay is always off.
                if (refRuntime != null && refRuntime.IsInDesignMode)
                {
                    // video element can not be shown without playing it
                    if (m_refPARTVideo != null)
                        m_refPARTVideo.PlayAtLoad = false;
                }
                else if (m_refPARTVideo != null)
                    m_refPARTVideo.PlayAtLoad = refAssetViewVM.Autoplay;
            }
        }

        /// <summary>
        /// Updates the autoplay when rewined.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateAutoplayOnRewind(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideo != null)
                m_refPARTVideo.PlayAfterRewind = refAssetViewVM.AutoplayOnRewind;
        }

        /// <summary>
        /// Updates the play loop.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdatePlayLoop(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideo != null)
                m_refPARTVideo.Loop = refAssetViewVM.PlayLoop;
        }

        /// <summary>
        /// Updates the sound device.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateSoundDevice(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideo != null)
                m_refPARTVideo.SoundDevice = refAssetViewVM.SoundDevice;
        }

        /// <summary>
        /// Updates the load source.
        /// </summary>
        /// <param name="refAssetViewVM">The typed interface.</param>
        protected void UpdateLoadSource(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideo != null)
            {
                // Stopped counts as not playing. Paused and the other non-stopped states count as
                // playing for this decision.
                bool bVideoPlaying = refAssetViewVM.CurrentState != IFWMediaState.Stopped;
                bool bAutoPlayingWithoutPauseWhenHidden = refAssetViewVM.Autoplay && (this.IsVisible || !refAssetViewVM.PauseWhenHidden);
                // The source loads only when the view model allows it and either the video is not
                // stopped, or autoplay is set and the control is visible (or PauseWhenHidden is
                // off). For example, a stopped, non-autoplay video never loads even when
                // LoadSource is true.
                m_refPARTVideo.LoadSource = (refAssetViewVM.LoadSource && (bVideoPlaying || bAutoPlayingWithoutPauseWhenHidden));
            }
        }

        /// <summary>
        /// Updates the replay when ended.
        /// </summary>
        /// <param name="refAssetViewVM">The adapter.</param>
        protected void UpdateBehaviorWhenEnded(IFWDefaultVideoViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && m_refPARTVideo != null)
                m_refPARTVideo.BehaviorWhenEnded = refAssetViewVM.BehaviorWhenEnded;
        }

        /// <summary>
        /// Updates the background color.
        /// </summary>
        /// <param name="color">The color.</param>
        protected void UpdateControlsFillColor(IFWColor color)
        {
            // A null colour leaves the current colours unchanged.
            if (m_refPARTControlsBar != null && color != null)
                m_refPARTControlsBar.BackgroundColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

            if (m_refPARTVolumeController != null && color != null)
                m_refPARTVolumeController.BackgroundColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Updates the border color.
        /// </summary>
        /// <param name="color">The color.</param>
        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            if (m_refPARTControlsBar != null && color != null)
                m_refPARTControlsBar.BorderColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

            if (m_refPARTVolumeController != null && color != null)
                m_refPARTVolumeController.BorderColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Updates the radius.
        /// </summary>
        /// <param name="radius">The radius.</param>
        protected void UpdateControlsRadius(double radius)
        {
            if (m_refPARTControlsBar != null)
                m_refPARTControlsBar.CornerRadius = radius;

            if (m_refPARTVolumeController != null)
                m_refPARTVolumeController.CornerRadius = radius;
        }

        /// <summary>
        /// Updates the flat edges.
        /// </summary>
        /// <param name="bControlsFlat">The true value makes the controls flat.</param>
        protected void UpdateControlsFlat(bool bControlsFlat)
        {
            if (m_refPARTControlsBar != null)
            {
                // Flat controls hide both volume layers, on the bar and on the popup.
                m_refPARTControlsBar.IsVolume1Visible = !bControlsFlat;
                m_refPARTControlsBar.IsVolume2Visible = !bControlsFlat;
            }

            if (m_refPARTVolumeController != null)
            {
                m_refPARTVolumeController.IsVolume1Visible = !bControlsFlat;
                m_refPARTVolumeController.IsVolume2Visible = !bControlsFlat;
            }
        }

        /// <summary>
        /// Updates the position tracker visibility.
        /// </summary>
        /// <param name="bShowPositionTracker">The true value show the position tracker.</param>
        protected void UpdatePositionTrackerVisibility(bool bShowPositionTracker)
        {
            // The tracker needs both the setting and a seekable source. Without a domain
            // component, visibility is left unchanged.
            if (m_refPARTPositionTracker != null && this.DomainComponent!= null)
                m_refPARTPositionTracker.Visibility = bShowPositionTracker && this.DomainComponent.CanSeek ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Updates the volume controller visibility.
        /// </summary>
        /// <param name="bShowVolumeController">The true value show the volume control.</param>
        protected void UpdateVolumeControllerVisibility(bool bShowVolumeController)
        {
            if (m_refPARTVolumeController != null)
                m_refPARTVolumeController.Visibility = bShowVolumeController ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Method to be called to update the volume controller icons.
        /// </summary>
        protected void UpdateVolumeControllerIcons()
        {
            if(m_refPARTVolumeController == null)
                return;

            if(this.TypedInterface == null)
                return;

            IFWObservableCollection<IFWVolumeLevelDefinition> volumeLevelDefinitions =
                new IFWObservableCollection<IFWVolumeLevelDefinition>();

            // Volume icon bands, with all four icons set: mute [0, 0.0001], level 1 [0.0001,
            // 0.333333], level 2 [0.333333, 0.666666], level 3 [0.666666, 1]. Each band starts
            // where the previous one ended.
            double minimumVolume = 0;
            if(this.TypedInterface.MuteIcon != null)
            {
                volumeLevelDefinitions.Add(new IFWVolumeLevelDefinition {ImageUri = this.TypedInterface.MuteIcon, MinVolume = 0, MaxVolume = 0.0001});
                // The mute band is kept tiny, so only a volume near 0 shows the mute icon.
                minimumVolume = 0.0001;
            }

            if(this.TypedInterface.VolumeLevel1Icon != null)
            {
                // Without a mute icon, level 1 starts at 0.
                volumeLevelDefinitions.Add(new IFWVolumeLevelDefinition { ImageUri = this.TypedInterface.VolumeLevel1Icon, MinVolume = minimumVolume, MaxVolume = 0.333333 });
                minimumVolume = 0.333333;
            }

            if(this.TypedInterface.VolumeLevel2Icon != null)
            {
                volumeLevelDefinitions.Add(new IFWVolumeLevelDefinition { ImageUri = this.TypedInterface.VolumeLevel2Icon, MinVolume = minimumVolume, MaxVolume = 0.666666 });
                minimumVolume = 0.666666;
            }
            else
            {
                // When the level 2 icon is missing, the previous band is stretched to cover its
                // range.
                IFWVolumeLevelDefinition volumeLevelDefinition = volumeLevelDefinitions.LastOrDefault();
                if(volumeLevelDefinition != null)
                {
                    volumeLevelDefinition.MaxVolume = 0.66666;
                    minimumVolume = 0.66666;
                }
            }

            if (this.TypedInterface.VolumeLevel3Icon != null)
                volumeLevelDefinitions.Add(new IFWVolumeLevelDefinition { ImageUri = this.TypedInterface.VolumeLevel3Icon, MinVolume = minimumVolume, MaxVolume = 1 });
            else
            {
                // When the level 3 icon is missing, the last band present is stretched to 1. For
                // example, with only the mute icon set, mute covers the whole range 0 to 1.
                IFWVolumeLevelDefinition volumeLevelDefinition = volumeLevelDefinitions.LastOrDefault();
                if (volumeLevelDefinition != null)
                    volumeLevelDefinition.MaxVolume = 1;
            }

            // A new collection is assigned each time and not edited in place. The controller
            // therefore sees one whole change.
            m_refPARTVolumeController.VolumeLevelDefinitions = volumeLevelDefinitions;
        }

        /// <summary>
        /// Updates the show controls.
        /// </summary>
        /// <param name="showControls">The true value shows the controls bar.</param>
        private void UpdateShowControlsBar(bool showControls)
        {
            if (m_refPARTControlsBar != null)
                m_refPARTControlsBar.Visibility = showControls ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Updates the controls shadow.
        /// </summary>
        /// <param name="bControlsShadow">The true value shows the controls shadow.</param>
        protected void UpdateControlsShadow(bool bControlsShadow)
        {
            if (m_refPARTControlsBar != null)
                m_refPARTControlsBar.IsShadowVisible = bControlsShadow;

            if (m_refPARTVolumeController != null)
                m_refPARTVolumeController.IsShadowVisible = bControlsShadow;
        }

        /// <summary>
        /// Updates the typed interface position.
        /// </summary>
        protected void UpdateTypedInterfacePosition()
        {
            if(this.TypedInterface != null && m_refPARTVideo != null)
            {
                // This flag marks the write as coming from the video. OnAssetViewVMPositionChanged
                // then skips pushing the same position back into the video. Without it, every
                // position tick would seek the video to where it already is.
                m_bSettingTypedInterfacePositionFromVideoPosition = true;
                this.TypedInterface.Position = m_refPARTVideo.Position;
                // The flag is cleared right after the assignment, so later position changes made
                // by the view model are pushed to the video again.
                m_bSettingTypedInterfacePositionFromVideoPosition = false;
            }
        }

        /// <summary>
        /// Stops the temporary toolbar timer.
        /// </summary>
        protected void StopTemporaryToolbarTimer()
        {
            if (m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Stop();
            }

            UpdateVisualStates(this.TypedInterface);
        }

        /// <summary>
        /// Restarts the temporary toolbar timer.
        /// </summary>
        protected void RestartTemporaryToolbarTimer()
        {
            if (m_timTemporaryToolbarTimer != null)
            {
                // Stop then Start resets the countdown to the full 5 s instead of keeping the
                // remaining time.
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Start();
            }

            // Visual states are refreshed immediately so the bar appears without waiting for the
            // timer.
            UpdateVisualStates(this.TypedInterface);
        }

        /// <summary>
        /// Method to be called to close the volume popup menu.
        /// </summary>
        protected void CloseVolumePopupMenu()
        {
            if(m_refPARTVolumeController != null)
                m_refPARTVolumeController.ClosePopup();
        }

        /// <summary>
        /// Releases all resources used by the view control.
        /// </summary>
        public override void Dispose()
        {
            // The base is disposed first. The timer is then stopped and unhooked so a pending
            // Elapsed cannot run on a disposed control.
            base.Dispose();

            if (m_timTemporaryToolbarTimer != null)
            {
                m_timTemporaryToolbarTimer.Stop();
                m_timTemporaryToolbarTimer.Elapsed -= OnToolbarTimerElapsed;
                // Nulling the timer turns off the later Stop and Restart calls, which check for
                // null.
                m_timTemporaryToolbarTimer = null;
            }

            // The class-wide drag handler added in the constructor is removed here.
            this.RemoveHandler(IFWSlider.IsThumbDraggingChangedEvent, new RoutedEventHandler(this.OnAnyThumbDraggingChanged));
        }

        #endregion Methods
    }
}
