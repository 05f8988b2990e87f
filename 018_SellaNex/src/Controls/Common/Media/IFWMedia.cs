/*
 * Extends the WPF MediaElement with its own read-only state and source-loaded properties, bubbling
 * Playing, Paused, Stopped, Rewound, state and position routed events, and media command bindings
 * that run only while a source is open. Play, Pause and Stop wrap the base calls. They also drive
 * an optional NAudio WaveOut on a chosen sound device, start or stop a 100 ms timer that copies
 * the element's real position into Position, and set CurrentState. The m_bPositionUpdatedByMedia
 * flag lets OnPositionChanged tell timer updates from seeks. Media handlers are attached on the
 * first Loaded, and m_bFirstTimeLoaded keeps CurrentState unchanged during that first load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using SellaNex.Common;
using SellaNex.Controls.Common.Media.Events;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using NAudio.Wave;
using MediaElement = System.Windows.Controls.MediaElement;
using System.Linq;

namespace SellaNex.Controls.Common.Media
{
    /// <summary>
    /// IFW Media player based on WPF MediaElement.
    /// </summary>
    /// <remarks>
    /// Do not use this control in a list because it implement two-way and dependence with media in it.
    /// </remarks>
    public class IFWMedia : MediaElement, IDisposable
    {
        #region Static

        /// <summary>
        /// Compared after upper-casing Path.GetExtension in InitSoundOutput. A source with one of
        /// these extensions has its audio track written to a temporary .wav before NAudio reads it,
        /// while any other source is opened directly by AudioFileReader.
        /// </summary>
        private static readonly List<string> VIDEO_EXTENSIONS = new List<string>()
                                                                    {
                                                                        ".AVI", ".MP4", ".DIVX", ".WMV"
                                                                    };

        #endregion

        #region Public commands

        /// <summary>
        /// Command to navigate media at the specified position.
        /// </summary>
        public static RoutedUICommand ChangePosition = new RoutedUICommand("Navigate to the specified position",
                                                                           "ChangePosition", typeof(IFWMedia));

        #endregion

        #region Dependency properties and events

        #region Current state

        #region Data

        /// <summary>
        /// Registered read-only, so only this class and subclasses can change the state, through
        /// SetCurrentState. Setting the same state twice raises no event, because the change
        /// callback runs only when the stored value actually differs.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentStatePropertyKey =
            DependencyProperty.RegisterReadOnly("CurrentState", typeof(IFWMediaState), typeof(IFWMedia),
                                                new FrameworkPropertyMetadata(IFWMediaState.Stopped, OnCurrentStateChanged));

        /// <summary>
        /// Public identifier for reading and binding; writing needs the private key above.
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty = CurrentStatePropertyKey.DependencyProperty;

        #endregion

        #region Wrapper

        /// <summary>
        /// Gets the current state of the media.
        /// </summary>   
        public IFWMediaState CurrentState
        {
            get { return (IFWMediaState)GetValue(CurrentStateProperty); }
        }

        #endregion

        #region Setter

        /// <summary>
        /// Sets the value of the Current state property.
        /// </summary>
        /// <param name="value">Value to set.</param>
        protected void SetCurrentState(IFWMediaState value)
        {
            SetValue(CurrentStatePropertyKey, value);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Forwards to the instance overload, which subclasses can override; the cast relies on the
        /// property being registered with this type as owner.
        /// </summary>
        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWMedia).OnCurrentStateChanged(e);
        }

        /// <summary>
        /// Method called when the current state property has been changed.
        /// </summary>
        /// <param name="e">The RoutedPropertyChangedEventArgs instance containing the event data.</param>
        protected virtual void OnCurrentStateChanged(DependencyPropertyChangedEventArgs e)
        {
            IFWMediaState eOldValue = ((IFWMediaState)e.OldValue);
            IFWMediaState eNewValue = ((IFWMediaState)e.NewValue);

            // Playing, Paused and Stopped each raise their own routed event; any other state, such
            // as Failed, raises only the general CurrentStateChanged event below.
            if (eNewValue == IFWMediaState.Playing)
            {
                RaisePlayingEvent();
            }
            else if (eNewValue == IFWMediaState.Paused)
            {
                RaisePausedEvent();
            }
            else if (eNewValue == IFWMediaState.Stopped)
            {
                RaiseStoppedEvent();
            }

            // Always raised, after any specific event, carrying both the old and the new state.
            RaiseCurrentStateChangedEvent(eOldValue, eNewValue);
        }

        #endregion

        #endregion

        #region IsSourceLoaded property

        #region Data

        /// <summary>
        /// Set true in OnMediaOpened and false in OnMediaFailed and Close; it is what
        /// CanExecuteCommands returns for every bound command, so its change callback asks WPF to
        /// requery command state.
        /// </summary>
        private static readonly DependencyPropertyKey IsSourceLoadedPropertyKey =
            DependencyProperty.RegisterReadOnly(
                                                "IsSourceLoaded", typeof(bool), typeof(IFWMedia),
                                                new FrameworkPropertyMetadata(false, OnIsSourceLoadedChanged));

        public static readonly DependencyProperty IsSourceLoadedProperty = IsSourceLoadedPropertyKey.DependencyProperty;

        #endregion

        #region Wrapper

        /// <summary>
        /// Gets a value indicating whether the media source is loaded.
        /// </summary>   
        public bool IsSourceLoaded
        {
            get { return (bool)GetValue(IsSourceLoadedProperty); }
        }

        #endregion

        #region Setter

        /// <summary>
        /// Sets the value of the IsSourceLoaded property.
        /// </summary>
        /// <param name="value">Value to set.</param>
        protected void SetIsSourceLoaded(bool value)
        {
            SetValue(IsSourceLoadedPropertyKey, value);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Reads the new value through the wrapper rather than e.NewValue and passes both values to
        /// the overridable instance method.
        /// </summary>
        private static void OnIsSourceLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMedia media = d as IFWMedia;
            bool oldIsSourceLoaded = (bool)e.OldValue;
            bool newIsSourceLoaded = media.IsSourceLoaded;

            media.OnIsSourceLoadedChanged(oldIsSourceLoaded, newIsSourceLoaded);
        }

        /// <summary>
        /// Method called when the IsSourceLoaded property has been changed.
        /// </summary>
        /// <param name="oldIsSourceLoaded">Old IsSourceLoaded value</param>
        /// <param name="newIsSourceLoaded">New IsSourceLoaded value</param>
        protected virtual void OnIsSourceLoadedChanged(bool oldIsSourceLoaded, bool newIsSourceLoaded)
        {
            // invalidate command
            CommandManager.InvalidateRequerySuggested();

            // event
            RaiseIsSourceLoadedChanged(oldIsSourceLoaded, newIsSourceLoaded);
        }

        #endregion

        #endregion

        #region NaturalDuration property

        /// <summary>
        /// NaturalDuration, NaturalVideoWidth and NaturalVideoHeight are registered again on this
        /// type and filled from the base element's values in OnMediaOpened, giving bindable copies
        /// that are written at no other time.
        /// </summary>
        public static readonly DependencyProperty NaturalDurationProperty =
            DependencyProperty.Register("NaturalDuration", typeof(Duration), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(Duration.Automatic) /* No callbacks */);

        #endregion

        #region NaturalVideoWidth property

        public static readonly DependencyProperty NaturalVideoWidthProperty =
            DependencyProperty.Register("NaturalVideoWidth", typeof(int), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(0) /* No callbacks */);

        #endregion

        #region NaturalVideoHeight property

        public static readonly DependencyProperty NaturalVideoHeightProperty =
            DependencyProperty.Register("NaturalVideoHeight", typeof(int), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(0) /* No callbacks */);

        #endregion

        #region Position property

        /// <summary>
        /// Bindable mirror of the element position, written both by the timer through
        /// UpdatePosition and by callers through the setter or a binding.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(TimeSpan), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(TimeSpan.Zero, OnPositionChanged));

        /// <summary>
        /// Hides MediaElement.Position. The setter seeks the base element before storing the value,
        /// and OnPositionChanged then seeks again only if the base position still differs. A
        /// binding or animation that writes PositionProperty directly skips this setter, so in that
        /// case the seek is done by the callback.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }

            set
            {
                // Update base Position value for the media element (prevent animation issue)
                base.Position = value;

                // Update Position value of Infowall (prevent animation issue)
                SetValue(PositionProperty, value);
            }
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWMedia).OnPositionChanged(e);
        }

        protected virtual void OnPositionChanged(DependencyPropertyChangedEventArgs e)
        {
            TimeSpan oldPosition = (TimeSpan)e.OldValue;
            TimeSpan newPosition = ((TimeSpan)e.NewValue);

            // Since Source changes, property Position recovers its old value. If Position
            // updated at load, move the media to old Position
            if (!m_bPositionUpdatedByMedia && (newPosition != base.Position))
            {
                // Seeking away from zero while stopped switches the state to Paused, so a later
                // Play keeps this position, since Play resets to zero only when the state is
                // Stopped.
                if (CurrentState == IFWMediaState.Stopped && newPosition != TimeSpan.Zero)
                {
                    SetCurrentState(IFWMediaState.Paused);
                }
                // Skipped for timer updates, so that reading the element's position back into the
                // property does not turn into a seek every tick.
                base.Position = newPosition;
            }

            // Update Position for sound media
            if (!m_bPositionUpdatedByMedia && m_refSoundReader != null)
            {
                // Seeks are copied to the NAudio reader so the separate sound output follows the
                // picture; timer ticks skip this so the playing audio is not moved every 100 ms.
                m_refSoundReader.CurrentTime = newPosition;
            }

            // Raise position changed event
            RaisePositionChangedEvent(oldPosition, newPosition);
            // Cleared after each handled change, so one UpdatePosition call marks exactly one
            // callback as coming from the timer.
            m_bPositionUpdatedByMedia = false;
        }

        #endregion

        #region SpeedRatio property

        /// <summary>
        /// Hides the base SpeedRatio so the value can be bound; OnSpeedRatioChanged pushes every
        /// change to the element, and OnMediaOpened reapplies the stored value once the opened
        /// media can pause.
        /// </summary>
        [Category("Media")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Gets or sets the SpeedRatio property. This dependency property " + "indicates the speed ration of the media.")]
        public new double SpeedRatio
        {
            get
            {
                return (double)GetValue(SpeedRatioProperty);
            }
            set
            {
                SetValue(SpeedRatioProperty, value);
            }
        }

        public static readonly DependencyProperty SpeedRatioProperty =
            DependencyProperty.Register(
                                        "SpeedRatio", typeof(double), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(1.0, OnSpeedRatioChanged));

        private static void OnSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMedia media = d as IFWMedia;
            double oldSpeedRatio = (double)e.OldValue;
            double newSpeedRatio = media.SpeedRatio;

            media.OnSpeedRatioChanged(oldSpeedRatio, newSpeedRatio);
        }

        protected virtual void OnSpeedRatioChanged(double oldSpeedRatio, double newSpeedRatio)
        {
            // Updates speed ratio for the media element
            base.SpeedRatio = newSpeedRatio;
        }

        #endregion

        #region Volume property

        /// <summary>
        /// Hides the base Volume. When a WaveOut output exists the value goes to it instead, while
        /// Play keeps the element itself at zero, so the sound comes only from the chosen device.
        /// </summary>
        [Category("Media")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Gets or sets the Volume property. This dependency property indicates the sound volume of the media.")]
        public new double Volume
        {
            get
            {
                return (double)GetValue(VolumeProperty);
            }
            set
            {
                SetValue(VolumeProperty, value);
            }
        }

        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register(
                                        "Volume", typeof(double), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(1.0, OnVolumeChanged));

        private static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMedia media = d as IFWMedia;
            double oldVolume = (double)e.OldValue;
            double newVolume = media.Volume;

            media.OnVolumeChanged(oldVolume, newVolume);
        }

        protected virtual void OnVolumeChanged(double oldVolume, double newVolume)
        {
            if (m_refSoundOutput != null)
            {
                // WaveOut takes a float, so the double is cast; the element's own volume is left
                // untouched in this branch.
                m_refSoundOutput.Volume = (float)newVolume;
            }
            else
            {
                base.Volume = newVolume;
            }
        }

        #endregion

        #region PlayAtLoad property

        /// <summary>
        /// Read by OnLoaded, OnMediaOpened and OnLoadSourceChanged to decide between playing at
        /// once and stopping on the default image.
        /// </summary>
        [Category("Media")]
        [Description("Gets or sets the PlayAtLoad property. This dependency property indicates if the media starts playing when loaded.")]
        public bool PlayAtLoad
        {
            get
            {
                return (bool)GetValue(PlayAtLoadProperty);
            }
            set
            {
                SetValue(PlayAtLoadProperty, value);
            }
        }

        public static readonly DependencyProperty PlayAtLoadProperty =
            DependencyProperty.Register("PlayAtLoad", typeof(bool), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(false) /* No callbacks */);

        #endregion

        #region PlayAfterRewind property

        /// <summary>
        /// Read only by Rewind: true plays again from zero, false stops on the default image.
        /// </summary>
        [Category("Media")]
        [Description("Gets or sets the PlayAfterRewind property. This dependency property indicates if the media restarts after rewind.")]
        public bool PlayAfterRewind
        {
            get
            {
                return (bool)GetValue(PlayAfterRewindProperty);
            }
            set
            {
                SetValue(PlayAfterRewindProperty, value);
            }
        }

        public static readonly DependencyProperty PlayAfterRewindProperty =
            DependencyProperty.Register("PlayAfterRewind", typeof(bool), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(false) /* No callbacks */);

        #endregion

        #region Loop property

        /// <summary>
        /// Read only by OnMediaEnded; when true, BehaviorWhenEnded is ignored.
        /// </summary>
        [Category("Media")]
        [Description("Gets or sets the Loop property. This dependency property indicates if the media is playing in loop.")]
        public bool Loop
        {
            get
            {
                return (bool)GetValue(LoopProperty);
            }
            set
            {
                SetValue(LoopProperty, value);
            }
        }

        public static readonly DependencyProperty LoopProperty =
            DependencyProperty.Register("Loop", typeof(bool), typeof(IFWMedia), new FrameworkPropertyMetadata(false));

        #endregion

        #region DefaultImagePositon property

        /// <summary>
        /// The frame shown while stopped; Stop and this property's change callback seek to it
        /// through GetValidDefaultImagePosition.
        /// </summary>
        [Category("Media")]
        [Description("Gets or sets the DefaultImagePosition property. This dependency property " + "indicates the position of default image of the media, used when the media is stopped.")]
        public TimeSpan DefaultImagePosition
        {
            get
            {
                return (TimeSpan)GetValue(DefaultImagePositionProperty);
            }
            set
            {
                SetValue(DefaultImagePositionProperty, value);
            }
        }

        /// <summary>
        /// Defaults to 5 s. The coercion keeps the candidate when the duration is still unknown,
        /// whereas Stop and the change callback fall back to zero then; with a known 6 s media, 5 s
        /// is over 6 s minus 2 s, so it becomes zero.
        /// </summary>
        public static readonly DependencyProperty DefaultImagePositionProperty =
            DependencyProperty.Register("DefaultImagePosition", typeof(TimeSpan), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(TimeSpan.FromSeconds(5),
                                                                      OnDefaultImagePositionChanged,
                                                                      CoerceDefaultImagePositionValue));

        private static void OnDefaultImagePositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWMedia).OnDefaultImagePositionChanged(e);
        }

        protected virtual void OnDefaultImagePositionChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only a stopped media moves to the new still frame; while playing or paused, the
            // value takes effect at the next Stop.
            if (CurrentState == IFWMediaState.Stopped)
            {
                Position = GetValidDefaultImagePosition(DefaultImagePosition, false);
            }
        }

        /// <summary>
        /// When the object is not an IFWMedia, the value passes through unchanged.
        /// </summary>
        private static object CoerceDefaultImagePositionValue(DependencyObject d, object value)
        {
            IFWMedia media = d as IFWMedia;

            if (media != null)
            {
                TimeSpan candidatePosition = (TimeSpan)value;
                // Force candidate to Zero if it's over media natural duration
                return media.GetValidDefaultImagePosition(candidatePosition, true);
            }

            return value;
        }

        #endregion

        #region PauseWhenHidden property

        /// <summary>
        /// Used by OnIsUIVisibleChanged to pause on hide and resume on show, and by OnLoaded and
        /// OnMediaOpened to hold back PlayAtLoad while the control is hidden.
        /// </summary>
        [Category("Media")]
        [Description("Gets or sets the PauseWhenHidden property. This dependency property indicates"
             + " if the media has to be paused when it's not visible.")]
        public bool PauseWhenHidden
        {
            get
            {
                return (bool)GetValue(PauseWhenHiddenProperty);
            }
            set
            {
                SetValue(PauseWhenHiddenProperty, value);
            }
        }

        public static readonly DependencyProperty PauseWhenHiddenProperty =
            DependencyProperty.Register("PauseWhenHidden", typeof(bool), typeof(IFWMedia), new FrameworkPropertyMetadata(false));

        #endregion

        #region LoadSource property

        /// <summary>
        /// True by default. Each change resets the Loaded and Unloaded behaviors and opens or
        /// closes the source through OnLoadSourceChanged.
        /// </summary>
        [Category("Media")]
        [Description("Gets or sets the LoadSource property. This dependency property indicates"
            + " if this media player load is content or unload it.")]
        public bool LoadSource
        {
            get
            {
                return (bool)GetValue(LoadSourceProperty);
            }
            set
            {
                SetValue(LoadSourceProperty, value);
            }
        }

        public static readonly DependencyProperty LoadSourceProperty =
            DependencyProperty.Register("LoadSource", typeof(bool), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(true, OnLoadSourceChanged));

        private static void OnLoadSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMedia media = d as IFWMedia;
            bool oldLoadSource = (bool)e.OldValue;
            bool newLoadSource = media.LoadSource;

            media.OnLoadSourceChanged(oldLoadSource, newLoadSource);
        }

        protected virtual void OnLoadSourceChanged(bool oldLoadSource, bool newLoadSource)
        {
            // Loading acts only when nothing is open yet: Manual behavior lets the following Play
            // or Stop open the source, and Close on unload releases it later.
            if (newLoadSource)
            {
                if (!IsSourceLoaded)
                {
                    LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                    if (PlayAtLoad)
                    {
                        Play();
                    }
                    else
                    {
                        Stop();
                    }
                    UnloadedBehavior = System.Windows.Controls.MediaState.Close;

                }
            }
            else
            {
                // Unloading closes an open source, which also stops it and clears IsSourceLoaded,
                // then sets LoadedBehavior to Close so the element does not reopen it when the
                // control loads again.
                if (IsSourceLoaded)
                {
                    Close();
                    UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
                }
                LoadedBehavior = System.Windows.Controls.MediaState.Close;
            }
        }

        #endregion

        #region BehaviorWhenEnded property

        /// <summary>
        /// Read by OnMediaEnded when Loop is false. ShowStartupImage stops and seeks to the default
        /// image, and ShowLastImage only stops the timer and marks the state Stopped, leaving the
        /// last frame on screen. Its change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty BehaviorWhenEndedProperty =
            DependencyProperty.Register("BehaviorWhenEnded", typeof(IFWVideoBehaviorWhenEnded), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(IFWVideoBehaviorWhenEnded.ShowStartupImage,
                                                                      OnBehaviorWhenEndedChanged));

        /// <summary>
        /// Gets or sets the behavior of the media player after reaching the end of the media.
        /// </summary>
        public IFWVideoBehaviorWhenEnded BehaviorWhenEnded
        {
            get
            {
                return (IFWVideoBehaviorWhenEnded)GetValue(BehaviorWhenEndedProperty);
            }
            set
            {
                SetValue(BehaviorWhenEndedProperty, value);
            }
        }

        private static void OnBehaviorWhenEndedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMedia media = d as IFWMedia;
            IFWVideoBehaviorWhenEnded oldBehaviorWhenEnded = (IFWVideoBehaviorWhenEnded)e.OldValue;
            IFWVideoBehaviorWhenEnded newBehaviorWhenEnded = media.BehaviorWhenEnded;

            media.OnBehaviorWhenEndedChanged(oldBehaviorWhenEnded, newBehaviorWhenEnded);
        }

        protected virtual void OnBehaviorWhenEndedChanged(IFWVideoBehaviorWhenEnded oldBehaviorWhenEnded, IFWVideoBehaviorWhenEnded newBehaviorWhenEnded)
        {
        }

        #endregion

        #region IsUIVisible property

        /// <summary>
        /// Fed from IsVisibleChanged and also settable through the public wrapper; each change runs
        /// the PauseWhenHidden logic in OnIsUIVisibleChanged.
        /// </summary>
        private static readonly DependencyProperty IsUIVisibleProperty =
            DependencyProperty.Register("IsUIVisible", typeof(bool), typeof(IFWMedia),
                                        new FrameworkPropertyMetadata(true, OnIsUIVisibleChanged));

        public bool IsUIVisible
        {
            get { return (bool)GetValue(IsUIVisibleProperty); }
            set { SetValue(IsUIVisibleProperty, value); }
        }

        private static void OnIsUIVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMedia media = d as IFWMedia;
            bool oldIsUIVisible = (bool)e.OldValue;
            bool newIsUIVisible = media.IsUIVisible;

            media.OnIsUIVisibleChanged(oldIsUIVisible, newIsUIVisible);
        }

        #endregion

        #region SoundDevice property

        /// <summary>
        /// Index of the WaveOut device. The default -1, or any index not below WaveOut.DeviceCount,
        /// leaves the sound to the element itself. The setter rebuilds the NAudio output, so a
        /// value set by a binding or style, which bypasses the setter, takes effect only at the
        /// next Source change.
        /// </summary>
        [Category("Media")]
        [Description("Gets or sets the Sound device property. This dependency property indicates"
            + " if the number of the sound device to output the video.")]
        public int SoundDevice
        {
            get
            {
                return (int)GetValue(SoundDeviceProperty);
            }
            set
            {
                SetValue(SoundDeviceProperty, value);
                InitSoundOutput();
            }
        }

        public static readonly DependencyProperty SoundDeviceProperty =
            DependencyProperty.Register("SoundDevince", typeof(int), typeof(IFWMedia), new FrameworkPropertyMetadata(-1));

        #endregion

        #region Events

        #region Playing event

        /// <summary>
        /// Playing, Paused, Stopped and Rewound follow one pattern: the instance Raise method
        /// forwards to a static one that builds the args and hands them to
        /// IFWRoutedEventHelper.RaiseEvent, returning null and raising nothing when the target is
        /// null.
        /// </summary>
        public event RoutedEventHandler Playing
        {
            add { AddHandler(PlayingEvent, value); }
            remove { RemoveHandler(PlayingEvent, value); }
        }

        public static readonly RoutedEvent PlayingEvent =
            EventManager.RegisterRoutedEvent("Playing", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(IFWMedia));

        protected RoutedEventArgs RaisePlayingEvent()
        {
            return RaisePlayingEvent(this);
        }

        /// <summary>
        /// Internal so other code in the assembly can raise this event on any element, not only on
        /// a media.
        /// </summary>
        internal static RoutedEventArgs RaisePlayingEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs { RoutedEvent = PlayingEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region Paused event

        public event RoutedEventHandler Paused
        {
            add { AddHandler(PausedEvent, value); }
            remove { RemoveHandler(PausedEvent, value); }
        }

        public static readonly RoutedEvent PausedEvent =
            EventManager.RegisterRoutedEvent("Paused", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(IFWMedia));

        protected RoutedEventArgs RaisePausedEvent()
        {
            return RaisePausedEvent(this);
        }

        internal static RoutedEventArgs RaisePausedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs { RoutedEvent = PausedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region Stopped event

        public event RoutedEventHandler Stopped
        {
            add { AddHandler(StoppedEvent, value); }
            remove { RemoveHandler(StoppedEvent, value); }
        }

        public static readonly RoutedEvent StoppedEvent =
            EventManager.RegisterRoutedEvent("Stopped", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(IFWMedia));

        protected RoutedEventArgs RaiseStoppedEvent()
        {
            return RaiseStoppedEvent(this);
        }

        internal static RoutedEventArgs RaiseStoppedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs { RoutedEvent = StoppedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region Rewound event

        /// <summary>
        /// Raised only by Rewind, after the position and state have been updated.
        /// </summary>
        public event RoutedEventHandler Rewound
        {
            add { AddHandler(RewoundEvent, value); }
            remove { RemoveHandler(RewoundEvent, value); }
        }

        public static readonly RoutedEvent RewoundEvent =
            EventManager.RegisterRoutedEvent("Rewound", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(IFWMedia));

        protected RoutedEventArgs RaiseRewoundEvent()
        {
            return RaiseRewoundEvent(this);
        }

        internal static RoutedEventArgs RaiseRewoundEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs { RoutedEvent = RewoundEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region MediaStateChanged event

        /// <summary>
        /// Carries the old and new state and is raised for every state change, including Failed,
        /// which has no specific event.
        /// </summary>
        public event IFWMediaStateChangedRoutedEventHandler CurrentStateChanged
        {
            add { this.AddHandler(CurrentStateChangedEvent, value); }
            remove { this.RemoveHandler(CurrentStateChangedEvent, value); }
        }

        public static readonly RoutedEvent CurrentStateChangedEvent =
            EventManager.RegisterRoutedEvent("CurrentStateChanged", RoutingStrategy.Bubble,
                                             typeof(IFWMediaStateChangedRoutedEventHandler), typeof(IFWMedia));

        /// <summary>
        /// Add or remove a CurrentStateChanged handler on any element through IFWRoutedEventHelper,
        /// so an ancestor can listen for the bubbling event.
        /// </summary>
        public static void AddStateChangedHandler(DependencyObject element, IFWMediaStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, CurrentStateChangedEvent, handler);
        }

        public static void RemoveStateChangedHandler(DependencyObject element, IFWMediaStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, CurrentStateChangedEvent, handler);
        }

        protected IFWMediaStateChangedRoutedEventArgs RaiseCurrentStateChangedEvent(IFWMediaState eOldCurrentState, IFWMediaState eNewCurrentState)
        {
            return RaiseCurrentStateChangedEvent(this, eOldCurrentState, eNewCurrentState);
        }

        internal static IFWMediaStateChangedRoutedEventArgs RaiseCurrentStateChangedEvent(DependencyObject target, IFWMediaState eOldCurrentState, IFWMediaState eNewCurrentState)
        {
            if (target == null)
                return null;

            IFWMediaStateChangedRoutedEventArgs args = new IFWMediaStateChangedRoutedEventArgs(eOldCurrentState, eNewCurrentState) { RoutedEvent = CurrentStateChangedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region PositionChanged event

        /// <summary>
        /// Raised on every Position change, for seeks and for the 100 ms timer updates alike, so
        /// handlers run about ten times a second while playing.
        /// </summary>
        public event IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> PositionChanged
        {
            add { this.AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }

        public static readonly RoutedEvent PositionChangedEvent =
            EventManager.RegisterRoutedEvent("PositionChanged", RoutingStrategy.Bubble,
                                             typeof(IFWGenericRoutedEventHandler<TimeSpan, TimeSpan>),
                                             typeof(IFWMedia));

        /// <summary>
        /// These share the state-changed helpers' names, but by their handler type they add or
        /// remove PositionChanged handlers; the compiler picks the overload from the handler's
        /// delegate type.
        /// </summary>
        public static void AddStateChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> handler)
        {
            IFWRoutedEventHelper.AddHandler(element, PositionChangedEvent, handler);
        }

        public static void RemoveStateChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, PositionChangedEvent, handler);
        }

        protected IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> RaisePositionChangedEvent(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            return RaisePositionChangedEvent(this, refOldValue, refNewValue);
        }

        internal static IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> RaisePositionChangedEvent(DependencyObject target, TimeSpan refOldValue,
                                                                                              TimeSpan refNewValue)
        {
            if (target == null)
                return null;

            IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> args =
                new IFWGenericRoutedEventArgs<TimeSpan, TimeSpan>(refOldValue, refNewValue)
                    {
                        RoutedEvent = PositionChangedEvent
                    };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region IsMediaSourceLoadedChanged event

        /// <summary>
        /// Plain CLR event, unlike the routed ones, so only handlers attached to this instance
        /// receive it.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSourceLoadedChanged;

        /// <summary>
        /// Raises the IsSourceLoadedChanged event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseIsSourceLoadedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSourceLoadedChanged != null)
            {
                IsSourceLoadedChanged(this,
                    new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #endregion

        #region Implementation

        #region Data

        /// <summary>
        /// True until the first Loaded handler finishes and again after each Unloaded; while true,
        /// Play, Pause and Stop do their work but leave CurrentState unchanged.
        /// </summary>
        protected bool m_bFirstTimeLoaded = true;
        protected bool m_bMustRaiseEventsOnLoadedAndVisible = true;

        /// <summary>
        /// Set by UpdatePosition just before the timer writes Position and cleared in
        /// OnPositionChanged; it tells the callback not to seek the element or the sound reader.
        /// </summary>
        protected bool m_bPositionUpdatedByMedia = false;
        /// <summary>
        /// Remembers that playback should resume when the control is shown again; set when hiding a
        /// playing media, or when PlayAtLoad is held back because the control starts hidden.
        /// </summary>
        protected bool m_bWasPlayingWhenHidden = false;

        // Timer for updating media position
        protected DispatcherTimer m_refUpdatePositionTimer;

        // Sound element
        protected AudioFileReader m_refSoundReader;
        /// <summary>
        /// The NAudio reader and output are created together by InitSoundOutput only for a valid
        /// SoundDevice and Source, rebuilt on each Source or SoundDevice change, and released by
        /// Dispose.
        /// </summary>
        protected WaveOut m_refSoundOutput;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with Manual behaviors so nothing opens before OnLoaded decides, binds the
        /// standard Play, Pause, Stop and Rewind media commands plus ChangePosition, and starts
        /// muted until OnMediaOpened unmutes.
        /// </summary>
        public IFWMedia()
        {
            // Initialize behavior
            LoadedBehavior = System.Windows.Controls.MediaState.Manual;
            UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
            // Scrubbing makes a paused or stopped element render the frame at each seek, which is
            // how the default image appears after Stop.
            ScrubbingEnabled = true;

            // Commands for media
            CommandBindings.Add(new CommandBinding(
                                        MediaCommands.Play,
                                        ExecutePlay,
                                        CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(
                                        MediaCommands.Pause,
                                        ExecutePause,
                                        CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(
                                        MediaCommands.Stop,
                                        ExecuteStop,
                                        CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(
                                        MediaCommands.Rewind,
                                        ExecuteRewind,
                                        CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(
                                        ChangePosition,
                                        ExecuteChangePosition,
                                        CanExecuteCommands));

            // Events
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;

            // Default behavior
            IsMuted = true;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Runs its body only on the first Loaded after construction or after an Unloaded, so media
        /// handlers are never attached twice.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_bFirstTimeLoaded)
            {
                // Add handlers to media
                AddHandlersOnMedia();

                // Initialize media (when using default behavior, loaded state is overriden in designer)
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // Matches the behaviors to LoadSource outside design mode, since the designer
                    // may have overwritten the values set in the constructor.
                    if (LoadSource)
                    {
                        LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                        UnloadedBehavior = System.Windows.Controls.MediaState.Close;
                    }
                    else
                    {
                        LoadedBehavior = System.Windows.Controls.MediaState.Close;
                        UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
                    }
                }

                // Play/Pause media at load
                // According to IsUIVisible to allow play for first time when media contain in not visible container (BillboardCarousel)
                if (PlayAtLoad)
                {
                    // Plays at once when visible or when hiding does not matter. Otherwise it
                    // plays and stops at once to open the source without motion, and records that
                    // playback should start once the control is shown.
                    if (IsUIVisible || !PauseWhenHidden)
                    {
                        Play();
                    }
                    else if (!IsUIVisible)
                    {
                        m_bWasPlayingWhenHidden = true;
                        Play();
                        Stop();
                    }
                }
                else
                {
                    // Play then Stop opens the source and leaves it on the default image; with
                    // m_bFirstTimeLoaded still true, neither call changes CurrentState.
                    Play();
                    Stop();
                }

                m_bFirstTimeLoaded = false;
            }
        }

        /// <summary>
        /// Detaches media handlers and rearms the first-load path, so the next Loaded reattaches
        /// them and reruns the load logic.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Remove handlers to media
            RemoveHandlersOnMedia();

            // Update flat
            m_bFirstTimeLoaded = true;
        }

        /// <summary>
        /// Only acts when PauseWhenHidden is true: hiding pauses a playing media and remembers it,
        /// and showing resumes only when that was remembered.
        /// </summary>
        protected virtual void OnIsUIVisibleChanged(bool oldIsUIVisible, bool newIsUIVisible)
        {
            // Post process
            if (newIsUIVisible)
            {
                if (PauseWhenHidden && m_bWasPlayingWhenHidden)
                {
                    // The flag is not cleared here; the next hide sets it again from the state at
                    // that moment.
                    Play();
                }
            }
            else if (PauseWhenHidden)
            {
                IFWMediaState currentState = CurrentState;

                if (currentState == IFWMediaState.Playing)
                {
                    // Pause also sets the Paused state and stops the position timer; the next show
                    // undoes it through Play.
                    m_bWasPlayingWhenHidden = true;
                    Pause();
                }
                else
                {
                    // Hiding a paused or stopped media clears the flag, so showing it again does
                    // not start it.
                    m_bWasPlayingWhenHidden = false;
                }
            }
        }

        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsUIVisible = (bool)e.NewValue;
        }

        /// <summary>
        /// Runs each time a source opens. It copies the natural duration and size into the bindable
        /// copies, then remeasures so MeasureOverride can use the video ratio.
        /// </summary>
        protected virtual void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            SetValue(NaturalDurationProperty, NaturalDuration);
            SetValue(NaturalVideoHeightProperty, NaturalVideoHeight);
            SetValue(NaturalVideoWidthProperty, NaturalVideoWidth);

            InvalidateMeasure();

            // Set after the copies, so IsSourceLoadedChanged handlers and the command requery
            // already see the natural duration and size.
            SetIsSourceLoaded(true);

            // Reapplies the stored SpeedRatio only when the opened media can pause; a stream keeps
            // the 1 set by the Source setter.
            if (CanPause)
            {
                base.SpeedRatio = SpeedRatio;
            }

            // To perform only at UI loaded
            if (IsLoaded)
            {
                #region 1) Play at load

                // Visible, or not tied to visibility, with PlayAtLoad: play, unmute, and skip the
                // rest of the setup.
                if (PlayAtLoad)
                {
                    if (IsUIVisible || !PauseWhenHidden)
                    {
                        Play();
                        IsMuted = false;
                        return;
                    }
                }

                #endregion

                #region 2) Play/Pause/Manage first frame image (when not playing immediately)

                // Hidden with PlayAtLoad: remember to start when the control is shown.
                if (!IsUIVisible && PlayAtLoad)
                {
                    m_bWasPlayingWhenHidden = true;
                }

                if(GetIsStream(Source))
                {
                    Play();
                }

                // Re-enables scrubbing for every non-audio source so the stopped frame can be
                // drawn.
                if (!GetIsAudio(Source)) { ScrubbingEnabled = true; }

                if(PlayAtLoad && !PauseWhenHidden)
                {
                    IsMuted = false; 
                    Play();
                }
                else
                {
                    // Stop media and show the default image
                    Stop(); 

                    // to unmute music after 1 second
                    ThreadPool.QueueUserWorkItem((param) =>
                                                     {
                                                         // Sleeps on a thread-pool thread rather than
                                                         // blocking the UI thread, then sets IsMuted through
                                                         // Dispatcher.BeginInvoke because the control belongs
                                                         // to the UI thread.
                                                         Thread.Sleep(1000);

                                                         Dispatcher.BeginInvoke(new Action(() => IsMuted = false));
                                                     }); 
                }

                #endregion
            }
        }

        /// <summary>
        /// On end, Loop restarts the media; otherwise BehaviorWhenEnded decides what stays on
        /// screen.
        /// </summary>
        protected virtual void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            if (Loop)
            {
                // Seeking to zero first is needed because an ended media is still in the Playing
                // state, and Play resets to zero only from Stopped.
                Position = TimeSpan.Zero;
                Play();
            }
            else
            {
                if (BehaviorWhenEnded == IFWVideoBehaviorWhenEnded.ShowStartupImage)
                {
                    // Stop seeks to the default image and sets Stopped, which raises the Stopped
                    // event.
                    Stop();
                }
                else if (BehaviorWhenEnded == IFWVideoBehaviorWhenEnded.ShowLastImage)
                {
                    // Clean timer since no more required
                    StopAndRemoveHandlersOnTimer();

                    // On force manuellement l'état Stop.
                    SetCurrentState(IFWMediaState.Stopped);
                }
            }
        }

        /// <summary>
        /// Logs the error, clears IsSourceLoaded, which disables every bound command, and sets
        /// Failed, which raises only CurrentStateChanged.
        /// </summary>
        protected virtual void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            IFWLoggerHelper.WriteErrorEntry(null, "Fail to load media", e.ErrorException);

            SetIsSourceLoaded(false);

            SetCurrentState(IFWMediaState.Failed);
        }

        /// <summary>
        /// Every 100 ms while playing, copies the element's real position into Position through
        /// UpdatePosition, without seeking.
        /// </summary>
        protected virtual void OnTimerTick(Object sender, EventArgs e)
        {
            UpdatePosition(base.Position);
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Shared by all five bound commands, so none can run until a source has opened.
        /// </summary>
        private void CanExecuteCommands(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsSourceLoaded;
        }

        private void ExecutePlay(object sender, ExecutedRoutedEventArgs e)
        {
            Play();
        }

        private void ExecutePause(object sender, ExecutedRoutedEventArgs e)
        {
            Pause();
        }

        private void ExecuteStop(object sender, ExecutedRoutedEventArgs e)
        {
            Stop();
        }

        private void ExecuteRewind(object sender, ExecutedRoutedEventArgs e)
        {
            Rewind();
        }

        private void ExecuteChangePosition(object sender, ExecutedRoutedEventArgs e)
        {
            // A TimeSpan parameter is used as is and a string is parsed, so "00:01:30" seeks to 90
            // s; any other parameter, or a string that fails to parse, is ignored.
            if (e.Parameter is TimeSpan)
            {
                Navigate((TimeSpan)e.Parameter);
            }
            else
            {
                TimeSpan ePosition;
                if (((e.Parameter is String) && (TimeSpan.TryParse((String)e.Parameter, out ePosition))))
                {
                    Navigate(ePosition);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a value indicating whether the current source is a stream.
        /// </summary>
        public bool IsStreaming
        {
            get { return GetIsStream(Source); }
        }

        /// <summary>
        /// Hides the base Source so stream, audio and NAudio setup run on every change; a binding
        /// that targets the base SourceProperty bypasses this setter.
        /// </summary>
        public new Uri Source
        {
            get
            {
                return base.Source;
            }
            set
            {
                // An https URI is dropped: the setter returns and the previous source stays.
                if (value != null && value.Scheme.Equals("https")) { return; }

                var bIsStream = GetIsStream(value);

                // For live media (stream), need to set SpeedRatio to 1
                if (bIsStream)
                {
                    base.SpeedRatio = 1;
                }

                // Play previous media if any
                if (base.Source != null)
                {
                    Play();
                }

                // Scrubbing stays off for streams and audio files and is on for every other
                // source.
                ScrubbingEnabled = (!bIsStream);

                if (GetIsAudio(value))
                {
                    ScrubbingEnabled = false;
                }

                // Assigned before InitSoundOutput, which reads Source to find the file to decode.
                base.Source = value;

                // Init the sound element
                InitSoundOutput();
            }
        }

        /// <summary>
        /// Wraps base.Play. It resets a stopped media to zero, silences the element and starts
        /// WaveOut when an NAudio output exists, starts the position timer, and sets Playing unless
        /// still in the first load. Exceptions are logged, not thrown.
        /// </summary>
        public new void Play()
        {
            try
            {
                // Put back position at zero when playing something that was stopped before
                if (CurrentState == IFWMediaState.Stopped)
                {
                    // Goes through the Position setter so the element and the bound Position both
                    // move to the start.
                    Position = TimeSpan.Zero;
                }

                base.Play();

                if (m_refSoundOutput != null)
                {
                    // The element is silenced by volume while NAudio plays the sound on the
                    // selected device; later Volume changes go to WaveOut.
                    base.Volume = 0;
                    m_refSoundOutput.Play();
                }

                // Creates the timer only when none exists, so repeated Play calls do not stack
                // timers.
                StartAndAddHandlersOnTimer();

                if (!m_bFirstTimeLoaded)
                {
                    SetCurrentState(IFWMediaState.Playing);
                }
            }
            catch (Exception e)
            {
                string strSource = Source == null ? string.Empty : Source.OriginalString;
                IFWLoggerHelper.WriteErrorEntry(null, "Fail to play media '" + strSource + "'.", e);
            }
        }

        /// <summary>
        /// Pauses the element and WaveOut and stops the timer, so Position keeps the last sampled
        /// value, up to 100 ms behind the real one.
        /// </summary>
        public new void Pause()
        {
            base.Pause();

            if (m_refSoundOutput != null)
            {
                m_refSoundOutput.Pause();
            }

            StopAndRemoveHandlersOnTimer();

            if (!m_bFirstTimeLoaded)
            {
                SetCurrentState(IFWMediaState.Paused);
            }
        }

        /// <summary>
        /// After stopping, seeks to the default image, for example 5 s into a 60 s clip; with an
        /// unknown duration, or a position past the duration minus 2 s, it seeks to zero.
        /// </summary>
        public new void Stop()
        {
            base.Stop();

            if (m_refSoundOutput != null)
            {
                m_refSoundOutput.Stop();
            }

            StopAndRemoveHandlersOnTimer();

            if (!m_bFirstTimeLoaded)
            {
                SetCurrentState(IFWMediaState.Stopped);
            }

            // Set image position for still frame
            Position = GetValidDefaultImagePosition(DefaultImagePosition, false);
        }

        /// <summary>
        /// Stopping first resets WaveOut, the timer and the state; then the element is closed and
        /// IsSourceLoaded cleared, which disables the commands.
        /// </summary>
        public new void Close()
        {
            // Stop media before closing it
            Stop();

            base.Close();

            SetIsSourceLoaded(false);
        }

        /// <summary>
        /// With PlayAfterRewind, seeks to zero and plays; otherwise it calls Stop, which lands on
        /// the default image rather than zero.
        /// </summary>
        public void Rewind()
        {
            if (PlayAfterRewind)
            {
                Position = TimeSpan.Zero;
                Play();
            }
            else
            {
                Stop();
            }

            // Raise event after all to get correct new Position
            RaiseRewoundEvent();
        }

        /// <summary>
        /// Marks a stopped media as Paused before seeking, so a following Play keeps the new
        /// position instead of resetting to zero.
        /// </summary>
        public void Navigate(TimeSpan position)
        {
            if (CurrentState == IFWMediaState.Stopped)
            {
                SetCurrentState(IFWMediaState.Paused);
            }
            Position = position;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Outside design mode, scales the natural video size by the ratio from
        /// IFWVisualHelper.ComputeUniformRatio, measures the first visual child at that size, and
        /// returns it. Before a video opens, or for audio, the natural size is 0 and the constraint
        /// is used as is.
        /// </summary>
        protected override Size MeasureOverride(Size refConstraintSize)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Size refCalculatingSize = new Size(refConstraintSize.Width, refConstraintSize.Height);

                #region Compute ratio to keep image ratio

                if (!double.IsNaN(NaturalVideoWidth) && NaturalVideoWidth != 0 &&
                    !double.IsNaN(NaturalVideoHeight) && NaturalVideoHeight != 0)
                {
                    Size refRatio = IFWVisualHelper.ComputeUniformRatio(new Size(NaturalVideoWidth, NaturalVideoHeight),
                                                                        refConstraintSize);
                    refCalculatingSize = new Size(NaturalVideoWidth * refRatio.Width, NaturalVideoHeight * refRatio.Height);
                }

                #endregion

                #region Launch measure in visual children

                if (VisualChildrenCount > 0)
                {
                    UIElement refContent = GetVisualChild(0) as UIElement;

                    if (refContent != null)
                    {
                        refContent.Measure(refCalculatingSize);
                    }
                }

                #endregion

                #region Validate size (no infinity)

                // An unbounded constraint with no video size would stay infinite; it is reported
                // as 0 because a measure pass must return a finite size.
                if (Double.IsNaN(refCalculatingSize.Width) || Double.IsInfinity(refCalculatingSize.Width))
                {
                    refCalculatingSize.Width = 0;
                }
                if (Double.IsNaN(refCalculatingSize.Height) || Double.IsInfinity(refCalculatingSize.Height))
                {
                    refCalculatingSize.Height = 0;
                }

                #endregion

                return refCalculatingSize;
            }

            return base.MeasureOverride(refConstraintSize);
        }

        /// <summary>
        /// Outside design mode, gives the first visual child the whole arrange rectangle and
        /// returns the bounds unchanged; with no child, or in design mode, the base arrange runs.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                #region Arrange children

                if (VisualChildrenCount > 0)
                {
                    UIElement refContent = GetVisualChild(0) as UIElement;

                    if (refContent != null)
                    {
                        refContent.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));

                        return arrangeBounds;
                    }
                }

                #endregion
            }

            return base.ArrangeOverride(arrangeBounds);
        }

        #endregion

        #region Helpers

        /// <summary>
        ///     Gets an indication if the given uri point to a sound source (wave,wma,mp3, etc...)
        /// </summary>
        /// <param name="uri">The uri to test</param>
        /// <returns>True if the uri point to a sound</returns>
        protected bool GetIsAudio(Uri uri)
        {
            // Checks only the end of the lowercased original string, without a dot, so "song.MP3"
            // matches, while a URI with a query after the extension does not.
            if (uri == null)
            {
                return false;
            }

            string strFileName = uri.OriginalString.ToLowerInvariant();

            return strFileName.EndsWith("mp3") || strFileName.EndsWith("wav") || strFileName.EndsWith("cda") ||
                   strFileName.EndsWith("aif") || strFileName.EndsWith("aifc") || strFileName.EndsWith("wma") ||
                   strFileName.EndsWith("mid") || strFileName.EndsWith("aiff");
        }

        /// <summary>
        ///     Gets an indication if the given uri point to a stream (mms, rtsp, http)
        /// </summary>
        /// <param name="uri">THe uri to test</param>
        /// <returns>True if the uri point to a stream</returns>
        protected bool GetIsStream(Uri uri)
        {
            // Relative URIs, and so plain relative file paths, are never streams. The scheme is
            // matched by prefix, so http and https both count.
            if (uri == null || !uri.IsAbsoluteUri)
            {
                return false;
            }

            string schemeOfUri = uri.Scheme;

            return schemeOfUri.StartsWith("mms") || schemeOfUri.StartsWith("rtsp") || schemeOfUri.StartsWith("rtp") ||
                   schemeOfUri.StartsWith("udp") || schemeOfUri.StartsWith("http") || schemeOfUri.StartsWith("tcp");
        }

        /// <summary>
        /// Gets a valid default image position. Position can not be greater than <see cref="MediaElement.NaturalDuration"/> minus 2s.
        /// </summary>
        /// <param name="timCandidateImagePosition">candidate image position</param>
        /// <param name="bUseCandidateForFallback">Indicates if candidate value should be return when NaturalDuration is not defined</param>
        /// <returns>Valid image position</returns>
        protected TimeSpan GetValidDefaultImagePosition(TimeSpan timCandidateImagePosition, bool bUseCandidateForFallback)
        {
            // With a known 10 s duration, 7 s is kept and 9 s gives zero, since 9000 is over 8000.
            // With an unknown duration the candidate is returned only when
            // bUseCandidateForFallback is true, and zero otherwise.
            TimeSpan timValidPosition = timCandidateImagePosition;
            if (timValidPosition != TimeSpan.Zero)
            {
                if (NaturalDuration.HasTimeSpan)
                {
                    if (timValidPosition.TotalMilliseconds > NaturalDuration.TimeSpan.TotalMilliseconds - 2000)
                    {
                        return TimeSpan.Zero;
                    }

                    return timCandidateImagePosition;
                }
            }

            return bUseCandidateForFallback ? timCandidateImagePosition : TimeSpan.Zero;
        }

        protected virtual void StartAndAddHandlersOnTimer()
        {
            // At most one timer exists; a non-null field also means the timer is running.
            if (m_refUpdatePositionTimer == null)
            {
                m_refUpdatePositionTimer = new DispatcherTimer();
                m_refUpdatePositionTimer.Interval = new TimeSpan(0, 0, 0, 0, 100); // 0.1 seconds
                m_refUpdatePositionTimer.Tick += OnTimerTick;
                m_refUpdatePositionTimer.Start();
            }
        }

        /// <summary>
        /// Unhooks and drops the timer so the next Play creates a fresh one.
        /// </summary>
        protected virtual void StopAndRemoveHandlersOnTimer()
        {
            if (m_refUpdatePositionTimer != null)
            {
                m_refUpdatePositionTimer.Tick -= OnTimerTick;
                m_refUpdatePositionTimer.Stop();
                m_refUpdatePositionTimer = null;
            }
        }

        /// <summary>
        /// Attached on the first Loaded and detached on Unloaded and Dispose, so OnMediaOpened does
        /// not run for a source that opens while the control is unloaded.
        /// </summary>
        protected virtual void AddHandlersOnMedia()
        {
            MediaEnded += OnMediaEnded;
            MediaFailed += OnMediaFailed;
            MediaOpened += OnMediaOpened;
        }

        protected virtual void RemoveHandlersOnMedia()
        {
            MediaEnded -= OnMediaEnded;
            MediaFailed -= OnMediaFailed;
            MediaOpened -= OnMediaOpened;
        }

        /// <summary>
        /// Updates position without update position of the media
        /// </summary>
        /// <param name="newPosition"></param>
        protected virtual void UpdatePosition(TimeSpan newPosition)
        {
            // The flag must be set before SetValue, because the property callback that reads and
            // clears it runs synchronously inside that call.
            m_bPositionUpdatedByMedia = true;

            SetValue(PositionProperty, newPosition);
        }

        /// <summary>
        /// Init the sound output element (NAudio).
        /// </summary>
        /// <remarks>
        /// This method must be called each time the source or the volume change to actualize output of WaveOut.
        /// </remarks>
        protected void InitSoundOutput()
        {
            // Before disposal, the old WaveOut volume is copied back into the element's own volume
            // so the new output starts with it.
            if (m_refSoundOutput != null)
            {
                // Store current volume
                base.Volume = m_refSoundOutput.Volume;

                m_refSoundOutput.Dispose();
                m_refSoundOutput = null;
            }

            if (m_refSoundReader != null)
            {
                m_refSoundReader.Dispose();
                m_refSoundReader = null;
            }

            // No NAudio output is built without a source or with a device index outside 0 to
            // DeviceCount minus 1; the element then plays its own sound.
            if (Source == null || SoundDevice < 0 || SoundDevice >= WaveOut.DeviceCount)
            {
                return;
            }

            try
            {
                // File URIs use their local path; others use the full URI string.
                string strLocalPath = Source.IsFile ? Source.LocalPath : Source.ToString();

                // For a video extension, the audio is decoded once with MediaFoundationReader into
                // a .wav named after the video in the session temp folder and reused while that
                // file exists, so clip.mp4 becomes clip.wav.
                if (VIDEO_EXTENSIONS.Contains(Path.GetExtension(strLocalPath).ToUpper())) // Check media content
                {
                    string strFileName = Path.GetFileNameWithoutExtension(strLocalPath) + ".wav";
                    strLocalPath = Path.Combine(IFWFileHelper.GetSessionTempDirectory("Media"), strFileName);

                    if (!File.Exists(strLocalPath))
                    {
                        using (var reader = new MediaFoundationReader(Source.ToString()))
                        {
                            WaveFileWriter.CreateWaveFile(strLocalPath, reader);
                        }
                    }
                }

                // Starts the reader at the current Position so sound and picture begin together.
                m_refSoundReader = new AudioFileReader(strLocalPath);

                // Update position
                m_refSoundReader.CurrentTime = Position;

                // Create wave out
                m_refSoundOutput = new WaveOut();
                m_refSoundOutput.Volume = (float)base.Volume;
                m_refSoundOutput.DeviceNumber = SoundDevice;
                // The device number is set before Init, which opens that device for the reader.
                m_refSoundOutput.Init(m_refSoundReader);
            }
            catch (Exception e)
            {
                // Failures are logged and turn the state to Failed instead of throwing out of the
                // Source or SoundDevice setter.
                IFWLoggerHelper.WriteErrorEntry(null, "Error reading media", e);
                SetCurrentState(IFWMediaState.Failed);
            }
        }

        /// <summary>
        /// Linear search by product name, ignoring case; returns the first matching index, or -1,
        /// which SoundDevice treats as no NAudio output.
        /// </summary>
        protected int GetSoundDeviceId(string soundDeviceName)
        {
            // Get right id of device
            for (int i = 0; i < WaveOut.DeviceCount; i++)
            {
                WaveOutCapabilities oCapacity = WaveOut.GetCapabilities(i);
                if (soundDeviceName.Equals(oCapacity.ProductName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Id found
                    return i;
                }
            }
            // No id found
            return -1;
        }

        /// <summary>
        /// Names in device-index order, so a name's position in the list is the value to give
        /// SoundDevice.
        /// </summary>
        protected List<string> GetSoundDeviceNames()
        {
            List<string> list = new List<string>();

            for (int i = 0; i < WaveOut.DeviceCount; i++)
            {
                WaveOutCapabilities oCapacity = WaveOut.GetCapabilities(i);

                list.Add(oCapacity.ProductName);
            }

            return list;
        }

        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// Detaches the media, timer and local handlers, then releases WaveOut before the reader it
        /// plays from, and ends with DisposeGeneric.
        /// </summary>
        public virtual void Dispose()
        {
            // Remove handlers on media
            RemoveHandlersOnMedia();

            // Remove handlers on timer
            StopAndRemoveHandlersOnTimer();

            // Remove local handlers
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            IsVisibleChanged -= OnIsVisibleChanged;

            if (m_refSoundOutput != null)
            {
                m_refSoundOutput.Dispose();
                m_refSoundOutput = null;
            }

            if (m_refSoundReader != null)
            {
                m_refSoundReader.Dispose();
                m_refSoundReader = null;
            }

            this.DisposeGeneric();
        }

        #endregion
    }
}
