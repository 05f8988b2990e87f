using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Taygeta.Controls;

namespace SellaNex.Controls.Common.Media
{
    /// <summary>
    /// Adapter handed to the VLC wrapper; Debug, Info and Warning messages are dropped and only
    /// Error reaches the application log.
    /// </summary>
    class VlcLogger : Declarations.ILogger
    {
        /// <summary>
        /// Prepended with no separator, so an error text "x" is logged as "[VLC]x".
        /// </summary>
        private const string LogPrefix = "[VLC]";

        public VlcLogger() {}

        public void Debug(string debug)
        {
        }

        public void Info(string info)
        {
        }

        public void Warning(string warn)
        {
        }

        public void Error(string error)
        {
            IFWLoggerHelper.WriteErrorEntry(null, LogPrefix + error, IFWLogPriority.Medium);
        }
    }

    public class IFWVlcWebcamPlayer : IFWVlcVideoPlayer
    {
        #region Constants

        /// <summary>
        /// Passed to VLC as a media option so the capture opens video without any audio device.
        /// </summary>
        private const string NoAudioFlag = "dshow-adev=none";
        /// <summary>
        /// Filled with "640x480" in GetMediaFlags, which matches the 640x480 size used by layout
        /// and the fallback renderer.
        /// </summary>
        private const string SizeFlag = "dshow-size={0}";
        /// <summary>
        /// Filled with the coerced Delay value, so Delay 100 gives "live-caching=100".
        /// </summary>
        private const string CacheFlag = "live-caching={0}";
        private const string VideoDeviceFlag = "dshow-vdev={0}";

        /// <summary>
        /// Milliseconds that one wait on WebcamWaiter lasts before Play logs a retry.
        /// </summary>
        private const int WebcamWaiterTimeout = 1000;
        /// <summary>
        /// Number of waits Play makes; with the 1000 ms timeout a blocked player gives up after
        /// about three seconds.
        /// </summary>
        private const int MaxRetryPlay = 3; 
        #endregion

        #region Attributes

        /// <summary>
        /// Shared by every instance of this class and created signaled, so the first Play gets it
        /// at once; a successful wait resets it, blocking other players until
        /// FinalizeStopAndDispose calls Set.
        /// </summary>
        private static readonly AutoResetEvent WebcamWaiter = new AutoResetEvent(true);
        /// <summary>
        /// Set on the UI thread by Play and cleared by the worker task once it acquires or gives
        /// up, so repeated Play calls during that window return at once.
        /// </summary>
        protected bool m_bIsStarting = false;
        /// <summary>
        /// Volatile because the worker task writes it and FinalizeStopAndDispose reads it; it
        /// ensures only the player that took the event signals it back.
        /// </summary>
        private volatile bool m_bHoldsWebcam = false;

        protected Image m_refDesignTimeFeedback = null;

        #endregion

        #region Properties

        #region Mirrored

        /// <summary>
        /// The <see cref="DependencyProperty"/> for property Mirrored. 
        /// </summary>
        public static readonly DependencyProperty MirroredProperty = DependencyProperty.Register("Mirrored", typeof(bool), typeof(IFWVlcWebcamPlayer),
            new FrameworkPropertyMetadata(false, OnMirroredChanged));

        /// <summary>
        /// Property indicating whether or not the video should be flipped.
        /// </summary>
        public bool Mirrored
        {
            get { return (bool)this.GetValue(MirroredProperty); }
            set { this.SetValue(MirroredProperty, value); }
        }

        /// <summary>
        /// Mirrored property changed handler.
        /// </summary>
        /// <param name="d">VlcVideoPlayer that changed its Mirrored.</param>
        /// <param name="e">Event arguments.</param>
        private static void OnMirroredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVlcWebcamPlayer)d;
            bool oldMirrored = (bool)e.OldValue;
            bool newMirrored = source.Mirrored;
            source.OnMirroredChanged(oldMirrored, newMirrored);
        }

        /// <summary>
        /// Mirrored property handler.
        /// </summary>
        /// <param name="oldMirrored">Old value.</param>
        /// <param name="newMirrored">New value.</param>
        protected virtual void OnMirroredChanged(bool oldMirrored, bool newMirrored)
        {
            // Only a renderer that is a FrameworkElement can be transformed; otherwise the change
            // has no visible effect until InitializeVideoRenderer runs again.
            var frameworkElementRenderer = m_refVideoRenderer as FrameworkElement;

            if (frameworkElementRenderer != null)
            {
                if (newMirrored)
                {
                    // Centering the origin makes the horizontal flip happen about the middle, so
                    // the image stays in its own bounds instead of moving one width to the left.
                    frameworkElementRenderer.RenderTransformOrigin = new Point(0.5, 0.5);
                    frameworkElementRenderer.RenderTransform = new ScaleTransform(-1, 1);
                }
                else
                {
                    frameworkElementRenderer.RenderTransform = Transform.Identity;
                }
            }
        }
        #endregion

        #region Delay

        public static readonly DependencyProperty DelayProperty = DependencyProperty.Register("Delay", typeof(int), typeof(IFWVlcWebcamPlayer),
            new FrameworkPropertyMetadata(100, OnDelayChanged, CoerceDelay));

        public int Delay
        {
            get { return (int)this.GetValue(DelayProperty); }
            set { this.SetValue(DelayProperty, value); }
        }

        private static void OnDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVlcWebcamPlayer)d;
            int oldDelay = (int)e.OldValue;
            int newDelay = source.Delay;
            source.OnDelayChanged(oldDelay, newDelay);
        }

        protected virtual void OnDelayChanged(int oldDelay, int newDelay)
        {
            // Reload does nothing unless the player is Playing, so a new Delay set while stopped
            // is only read at the next OpenMedia.
            Reload();
        }

        private static object CoerceDelay(DependencyObject d, object value)
        {
            int delay = (int)value;
            // Clamps to 0..30000; for example -5 becomes 0 and 45000 becomes 30000 before it
            // reaches the live-caching option.
            delay = Math.Max(delay, 0);
            delay = Math.Min(delay, 30000);

            return delay;
        }

        #endregion

        #region VideoDevice

        public static readonly DependencyProperty VideoDeviceProperty = DependencyProperty.Register("VideoDevice", typeof(string), typeof(IFWVlcWebcamPlayer),
            new FrameworkPropertyMetadata(null, OnVideoDeviceChanged));

        public string VideoDevice
        {
            get { return (string)this.GetValue(VideoDeviceProperty); }
            set { this.SetValue(VideoDeviceProperty, value); }
        }

        private static void OnVideoDeviceChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var source = ((IFWVlcWebcamPlayer)d);
            string oldVideoDevice = (string)e.OldValue;
            string newVideoDevice = source.VideoDevice;
            source.OnVideoDeviceChanged(oldVideoDevice, newVideoDevice);
        }

        protected virtual void OnVideoDeviceChanged(string oldVideoDevice, string newVideoDevice)
        {
            // A device name change while playing restarts capture so the new dshow-vdev option
            // takes effect.
            Reload();
        }
        #endregion

        #region DisplayDesignTimeFeedback

        public static readonly DependencyProperty DisplayDesignTimeFeedbackProperty = DependencyProperty.Register("DisplayDesignTimeFeedback", typeof(bool), typeof(IFWVlcWebcamPlayer),
            new FrameworkPropertyMetadata(false, OnDisplayDesignTimeFeedbackChanged));

        public bool DisplayDesignTimeFeedback
        {
            get { return (bool)this.GetValue(DisplayDesignTimeFeedbackProperty); }
            set { this.SetValue(DisplayDesignTimeFeedbackProperty, value); }
        }

        private static void OnDisplayDesignTimeFeedbackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWVlcWebcamPlayer)d;
            bool oldDisplayDesignTimeFeedback = (bool)e.OldValue;
            bool newDisplayDesignTimeFeedback = source.DisplayDesignTimeFeedback;
            source.OnDisplayDesignTimeFeedbackChanged(oldDisplayDesignTimeFeedback, newDisplayDesignTimeFeedback);
        }

        protected virtual void OnDisplayDesignTimeFeedbackChanged(bool oldDisplayDesignTimeFeedback, bool newDisplayDesignTimeFeedback)
        {
            if (newDisplayDesignTimeFeedback)
            {
                // Creates the image only if none exists, so after a false-to-true change a new
                // image is loaded.
                InitializeDesignTimeFeedback();

                AddVisualChild(m_refDesignTimeFeedback);
                AddLogicalChild(m_refDesignTimeFeedback);

                UpdateLayout();
            }
            else if (m_refDesignTimeFeedback != null)
            {
                Image stub = m_refDesignTimeFeedback;
                // The field is cleared before removal so VisualChildrenCount and GetVisualChild no
                // longer report the image while it is being detached.
                m_refDesignTimeFeedback = null;

                RemoveVisualChild(stub);
                RemoveLogicalChild(stub);

                UpdateLayout();
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Override and virtual

        /// <summary>
        /// MeasureOverride.
        /// </summary>
        /// <param name="refConstraintSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(System.Windows.Size refConstraintSize)
        {
            //! Default value :
            Size refFinalRenderSize = new Size(refConstraintSize.Width, refConstraintSize.Height);

            // Fixed reference size of the webcam feed; the children are measured with it scaled by
            // the ratio the helper returns, e.g. a 0.5 by 0.5 ratio gives 320x240.
            double dWidth = 640;
            double dHeight = 480;

            // To preserve video ratio
            Size refRatioScale = IFWVisualHelper.ComputeUniformRatio(new Size(dWidth, dHeight), refFinalRenderSize);
            refFinalRenderSize = new Size(dWidth * refRatioScale.Width, dHeight * refRatioScale.Height);

            // If the helper's ratio yields a value the numeric check rejects, the dimension falls
            // back to the unscaled 480 or 640.
            if (!IFWMathHelper.IsValidNumeric(refFinalRenderSize.Height))
                refFinalRenderSize.Height = dHeight;

            if (!IFWMathHelper.IsValidNumeric(refFinalRenderSize.Width))
                refFinalRenderSize.Width = dWidth;

            for (int i = 0; i < VisualChildrenCount; ++i)
            {
                var reVisual = GetVisualChild(i) as UIElement;

                if (reVisual != null)
                    reVisual.Measure(refFinalRenderSize);
            }

            return refFinalRenderSize;
        }

        /// <summary>
        /// ArrangeOverride.
        /// </summary>
        /// <param name="arrangeBounds"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            //! Default value :
            Size refFinalRenderSize = new Size(arrangeBounds.Width, arrangeBounds.Height);

            double dWidth = 640;
            double dHeight = 480;

            // To preserve video ratio
            Size refRatioScale = IFWVisualHelper.ComputeUniformRatio(new Size(dWidth, dHeight), refFinalRenderSize);
            refFinalRenderSize = new Size(dWidth * refRatioScale.Width, dHeight * refRatioScale.Height);

            if (!IFWMathHelper.IsValidNumeric(refFinalRenderSize.Height))
                refFinalRenderSize.Height = dHeight;

            if (!IFWMathHelper.IsValidNumeric(refFinalRenderSize.Width))
                refFinalRenderSize.Width = dWidth;

            for (int i = 0; i < VisualChildrenCount; ++i)
            {
                var refVisual = GetVisualChild(i) as UIElement;

                if (refVisual != null)
                {
                    var refRenderSize = refFinalRenderSize;

                    // The feedback image and the video swap places: the image gets the full size
                    // only when Stopped, and every other child is collapsed to 0x0 when Stopped.
                    if (refVisual == m_refDesignTimeFeedback)
                    {
                        if (base.CurrentState != IFWMediaState.Stopped)
                            refRenderSize = new Size(0, 0);
                    }
                    else
                    {
                        if (base.CurrentState == IFWMediaState.Stopped)
                            refRenderSize = new Size(0, 0);
                    }

                    refVisual.Arrange(new Rect(0, 0, refRenderSize.Width, refRenderSize.Height));
                }
            }

            return refFinalRenderSize;
        }

        /// <summary>
        /// Source property changed handler.
        /// </summary>
        /// <param name="oldSource">Old value.</param>
        /// <param name="newSource">New value.</param>
        protected override void OnSourceChanged(System.Uri oldSource, System.Uri newSource)
        {
            throw new InvalidOperationException("Don't use Source property for webcam.");
        }

        /// <summary>
        /// State property changed handler.
        /// </summary>
        /// <param name="oldCurrentState">Old value.</param>
        /// <param name="newCurrentState">New value.</param>
        protected override void OnCurrentStateChanged(IFWMediaState oldCurrentState, IFWMediaState newCurrentState)
        {
            base.OnCurrentStateChanged(oldCurrentState, newCurrentState);
            if (DisplayDesignTimeFeedback)
            {
                // State changes decide which child ArrangeOverride collapses, so layout is redone
                // when the feedback image is in use.
                InvalidateMeasure();
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                int iCount = 0;

                    // The feedback image counts as one extra child on top of the base children.
                    if (m_refDesignTimeFeedback != null)
                        ++iCount;

                iCount += base.VisualChildrenCount;

                return iCount;
            }
        }

        /// <summary>
        /// Returns a child at the specified index from a collection of child elements.
        /// </summary>
        /// <param name="index">The zero-based index of the requested child element in the collection.</param>
        /// <returns>The requested child element.</returns>
        protected override Visual GetVisualChild(int index)
        {
            Visual reVisual = null;

            // Index 0 goes to the base; any other index, or a null child from the base, yields the
            // feedback image, which may itself be null.
            if (index == 0)
            {
                reVisual = base.GetVisualChild(index);
            }

            if (reVisual == null)
            {
                reVisual = m_refDesignTimeFeedback;
            }

            return reVisual;
        }
       
        /// <summary>
        /// Open media.
        /// </summary>
        protected override void OpenMedia()
        {
            // Without a VLC player there is nothing to open the media on, so no media is created.
            if (m_refVideoPlayer == null)
            {
                return;
            }

            m_refCurrentMedia = Factory.CreateMedia<Declarations.Media.IMedia>("dshow://", GetMediaFlags());
            m_refCurrentMedia.Events.StateChanged += OnMediaStateChanged;
            m_refCurrentMedia.Events.DurationChanged += OnMediaDurationChanged;
            m_refCurrentMedia.Events.ParsedChanged += OnMediaParsedChanged;
            // Handlers are attached before Parse and Open so state, duration and parsed
            // notifications from the new media are not missed.
            m_refCurrentMedia.Parse(true);
            m_refVideoPlayer.Open(m_refCurrentMedia);
        }

        /// <summary>
        /// Initialize video renderer.
        /// </summary>
        /// <param name="force"></param>
        public override void InitializeVideoRenderer(bool force = false)
        {
            // The base may create a new renderer, so the Mirrored transform is applied again here;
            // OnMirroredChanged only updates the renderer present at that time.
            base.InitializeVideoRenderer(force);

            FrameworkElement fe = m_refVideoRenderer as FrameworkElement;

            if(fe != null)
            {
                if (Mirrored)
                {
                    fe.RenderTransformOrigin = new Point(0.5, 0.5);
                    fe.RenderTransform = new ScaleTransform(-1, 1);
                }
                else
                {
                    fe.RenderTransform = Transform.Identity;
                }
            }
        }

        /// <summary>
        /// Create a fallback renderer.
        /// </summary>
        /// <returns>New fallback renderer.</returns>
        protected override IVideoImageRenderer CreateFallbackRenderer()
        {
            IVideoImageRenderer refRenderer = base.CreateFallbackRenderer();
            IFWVlcFallbackRenderer refVlcRenderer = refRenderer as IFWVlcFallbackRenderer;

            if (refVlcRenderer != null)
            {
                // Gives the fallback renderer the same 640x480 size requested through the
                // dshow-size option.
                refVlcRenderer.SetMediaOriginalSize(new Size(640, 480));
            }

            return refRenderer;
        }

        protected override void GoToStartUpPosition()
        {
            // A live feed has no start position, so returning to it stops and releases the webcam.
            StopAndDispose();
        }

        public override void Play()
        {
            // While hidden with PauseWhenHidden set, the request is only recorded in
            // m_bWasPlayingWhenHidden instead of starting capture.
            if (PauseWhenHidden && !IsVisible)
            {
                m_bWasPlayingWhenHidden = true;
                return;
            }

            if (!IsLoaded)
            {
                // Before the control is loaded the request is stored in m_bShouldPlayAtLoad and no
                // webcam wait is started.
                m_bShouldPlayAtLoad = true;
                return;
            }

            if (m_bIsStarting)
                return;

            m_bIsStarting = true; 

            Task.Factory.StartNew(() =>
            {
                int i = 0;
                // The post-increment tests the old value, so i is 1, 2 and 3 inside the loop and
                // those numbers appear in the retry warnings.
                while(i++ < MaxRetryPlay)
                {
                    if (WebcamWaiter.WaitOne(WebcamWaiterTimeout))
                    {
                        // Set before starting playback so that a later FinalizeStopAndDispose on
                        // this player releases the event.
                        m_bHoldsWebcam = true;
                        // The wait runs on a thread-pool thread, so base.Play is marshalled to the
                        // UI thread of the control.
                        this.InvokeOnUIThread(() => base.Play(), System.Windows.Threading.DispatcherPriority.Normal);
                        break;
                    }
                    else
                    {
                        IFWLoggerHelper.WriteWarningEntry(null, "Webcam is already in use. Retry connecting... (" + i +").", IFWLogPriority.Medium);
                    }
                }

                // Reached on success and after all retries fail; when all fail, the player stays
                // unstarted and logs nothing beyond the warnings.
                m_bIsStarting = false;
            });
        }
       
        public override void Pause()
        {
            // A live webcam feed is not paused; Pause stops it through Stop.
            Stop();
        }
        #endregion

        protected void InitializeDesignTimeFeedback()
        {
            if (m_refDesignTimeFeedback == null)
            {
                BitmapImage refBitmapImage = null;
                // Loads the bitmap from a pack URI into the IFWControls assembly resources; if no
                // stream comes back the Image is created with a null Source.
                var stResInfo = Application.GetResourceStream(new Uri("pack://application:,,,/IFWControls;Component/Resources/Bitmaps/feedback_webcam.png"));
                if (stResInfo != null && stResInfo.Stream != null)
                {
                    refBitmapImage = new BitmapImage();
                    refBitmapImage.BeginInit();
                    refBitmapImage.StreamSource = stResInfo.Stream;
                    // OnLoad makes EndInit read the whole stream, so the image does not depend on
                    // the resource stream afterwards.
                    refBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    refBitmapImage.EndInit();
                }

                m_refDesignTimeFeedback = new Image()
                {
                    Source = refBitmapImage
                };

            }
        }

        /// <summary>
        /// Finalize process on stop and dispose.
        /// </summary>
        protected override void FinalizeStopAndDispose()
        {
            base.FinalizeStopAndDispose();

            if (m_refCurrentMedia != null)
            {
                DisposeMedia(m_refCurrentMedia);
            }
            // Released after the media is disposed so the next waiting player opens the device
            // only once this one has let it go; this runs only when this player took the handle.
            if (m_bHoldsWebcam)
            {
                m_bHoldsWebcam = false;
                WebcamWaiter.Set();
            }
            // Cleared after disposal so the next OpenMedia always builds fresh media with current
            // flags.
            m_refCurrentMedia = null;
        }

        /// <summary>
        /// Reload media.
        /// </summary>
        protected void Reload()
        {
            // Only a playing feed is restarted; in other states the changed properties are read at
            // the next OpenMedia.
            if (base.CurrentState != IFWMediaState.Playing)
                return;

            // StopAndDispose comes first so this player signals WebcamWaiter before Play waits on
            // it again.
            StopAndDispose();
            Play();
        }
       
        /// <summary>
        /// Get underlying media VLC options.
        /// </summary>
        /// <returns>The options.</returns>
        private string[] GetMediaFlags()
        {
            // With Delay 100 and no VideoDevice the result is "dshow-adev=none",
            // "dshow-size=640x480", "live-caching=100".
            List<string> refOptions = new List<string>();

            // Disable audio
            refOptions.Add(NoAudioFlag);

            // Size definition
            refOptions.Add(String.Format(SizeFlag, "640x480"));

            // Delay
            refOptions.Add(String.Format(CacheFlag, Delay));

            // VideoDevice
            if (!String.IsNullOrEmpty(VideoDevice))
            {
                // Added only for a non-empty name; a null or empty VideoDevice adds no dshow-vdev
                // option, leaving device choice to VLC.
                refOptions.Add(String.Format(VideoDeviceFlag, VideoDevice));
            }

            // Convert to array
            return refOptions.ToArray();
        }

        #endregion
    }
}
