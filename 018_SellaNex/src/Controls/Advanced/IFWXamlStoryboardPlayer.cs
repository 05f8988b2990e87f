/*
 * Plays a named Storyboard taken from the resources of a compiled XAML element, which is loaded
 * from an external assembly and shown inside a templated Frame. Setting Source, SourceXaml or
 * SourceStoryboard, or applying the template, runs RefreshContent. It loads the assembly, finds
 * the element's BAML resource, loads it, finds the storyboard, begins it paused at zero and
 * publishes NaturalDuration. Play, Pause, Stop, Rewind and Navigate drive the storyboard against
 * the loaded root element and set the read-only CurrentState, whose change callback raises the
 * routed state events. The m_bPositionUpdatedByStoryboard flag decides whether a Position change
 * is a clock tick to report or a user seek that pauses and moves the storyboard. The media
 * commands bound in the constructor are enabled only once IsSourceLoaded turns true, after the
 * loaded content raises Loaded.
 */
namespace SellaNex.Controls.Advanced
{
    #region Using Directives

    using SellaNex.Common;
    using SellaNex.Controls.Advanced.Events;
    using SellaNex.Events;
    using SellaNex.MVVM.ViewModel;
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    #endregion

    #region Template Parts

    // The template should supply a Frame named PART_Frame, which hosts the loaded element, and a
    // Viewbox named PART_Viewbox, which receives Stretch. If either is missing, the matching field
    // stays null and the code that uses it is skipped.
    [TemplatePart(Name = "PART_Frame", Type = typeof(Frame))]
    [TemplatePart(Name = "PART_Viewbox", Type = typeof(Viewbox))]
    #endregion
    public class IFWXamlStoryboardPlayer : Control, IDisposable
    {
        #region Constructor and Destructor

        /// <summary>
        /// Points the default style key at this type, so the theme style keyed by this type
        /// provides the template whose named parts OnApplyTemplate looks up.
        /// </summary>
        static IFWXamlStoryboardPlayer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(typeof(IFWXamlStoryboardPlayer)));
        }

        /// <summary>
        /// Binds the four media commands and ChangePosition to this instance. They all share
        /// CanExecuteCommands, so they stay disabled until IsSourceLoaded is true. Loaded, Unloaded
        /// and IsVisibleChanged are hooked for autoplay, dispatcher cleanup and pause-when-hidden.
        /// </summary>
        public IFWXamlStoryboardPlayer()
        {
            CommandBindings.Add(new CommandBinding(MediaCommands.Play, ExecutePlay, CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(MediaCommands.Pause, ExecutePause, CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(MediaCommands.Stop, ExecuteStop, CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(MediaCommands.Rewind, ExecuteRewind, CanExecuteCommands));
            CommandBindings.Add(new CommandBinding(ChangePosition, ExecuteChangePosition, CanExecuteCommands));

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Passes true, so Dispose stops the storyboard and unhooks the root's Loaded handler but
        /// leaves the storyboard event subscriptions in place.
        /// </summary>
        ~IFWXamlStoryboardPlayer()
        {
            Dispose(true);
        }
        #endregion

        #region Public Events

        /// <summary>
        /// Routed command for seeking; ExecuteChangePosition accepts a TimeSpan or a parseable
        /// string as its parameter.
        /// </summary>
        public static RoutedUICommand ChangePosition = new RoutedUICommand("Navigate to the specified position of our storyboard", "ChangePosition", typeof(IFWXamlStoryboardPlayer));

        /// <summary>
        /// Every routed event here bubbles, so a parent element can handle them for any player
        /// inside it. The state events come from OnCurrentStateChanged; opened, ended and failed
        /// come from the loading and completion paths.
        /// </summary>
        public static readonly RoutedEvent PlayingEvent = EventManager.RegisterRoutedEvent("Playing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWXamlStoryboardPlayer));
        public static readonly RoutedEvent PausedEvent = EventManager.RegisterRoutedEvent("Paused", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWXamlStoryboardPlayer));
        public static readonly RoutedEvent StoppedEvent = EventManager.RegisterRoutedEvent("Stopped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWXamlStoryboardPlayer));
        public static readonly RoutedEvent StoryboardOpenedEvent = EventManager.RegisterRoutedEvent("StoryboardOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWXamlStoryboardPlayer));
        public static readonly RoutedEvent StoryboardEndedEvent = EventManager.RegisterRoutedEvent("StoryboardEnded", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWXamlStoryboardPlayer));
        public static readonly RoutedEvent StoryboardFailedEvent = EventManager.RegisterRoutedEvent("StoryboardFailed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWXamlStoryboardPlayer));
        public static readonly RoutedEvent CurrentStateChangedEvent = EventManager.RegisterRoutedEvent("CurrentStateChanged", RoutingStrategy.Bubble, typeof(IFWXamlStoryboardPlayerStateChangedRoutedEventHandler), typeof(IFWXamlStoryboardPlayer));
        public static readonly RoutedEvent PositionChangedEvent = EventManager.RegisterRoutedEvent("PositionChanged", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<TimeSpan, TimeSpan>), typeof(IFWXamlStoryboardPlayer));
        #endregion

        #region Protected Events

        /// <summary>
        /// This event is raised when content is currently playing.
        /// </summary>
        public event RoutedEventHandler Playing
        {
            add { AddHandler(PlayingEvent, value); }
            remove { RemoveHandler(PlayingEvent, value); }
        }
        /// <summary>
        /// Each event has a pair of raise methods. The protected overload targets this control. The
        /// internal static overload can raise on any element, returns null for a null target, and
        /// otherwise returns the args so callers can read Handled after routing.
        /// </summary>
        protected RoutedEventArgs RaisePlayingEvent()
        {
            return RaisePlayingEvent(this);
        }
        internal static RoutedEventArgs RaisePlayingEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs e = new RoutedEventArgs();
            e.RoutedEvent = PlayingEvent;
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// This event is raised when content is currently paused.
        /// </summary>
        public event RoutedEventHandler Paused
        {
            add { AddHandler(PausedEvent, value); }
            remove { RemoveHandler(PausedEvent, value); }
        }
        protected RoutedEventArgs RaisePausedEvent()
        {
            return RaisePausedEvent(this);
        }
        internal static RoutedEventArgs RaisePausedEvent(DependencyObject target)
        {
            if (target == null) return null;
            var e = new RoutedEventArgs();
            e.RoutedEvent = PausedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// This event is raised when content is currently stopped.
        /// </summary>
        public event RoutedEventHandler Stopped
        {
            add { AddHandler(StoppedEvent, value); }
            remove { RemoveHandler(StoppedEvent, value); }
        }
        protected RoutedEventArgs RaiseStoppedEvent()
        {
            return RaiseStoppedEvent(this);
        }
        internal static RoutedEventArgs RaiseStoppedEvent(DependencyObject target)
        {
            if (target == null) return null;
            var e = new RoutedEventArgs();
            e.RoutedEvent = StoppedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// This event is raised when the IFWStoryboard has opened.
        /// </summary>
        public event RoutedEventHandler StoryboardOpened
        {
            add { AddHandler(StoryboardOpenedEvent, value); }
            remove { RemoveHandler(StoryboardOpenedEvent, value); }
        }
        protected RoutedEventArgs RaiseStoryboardOpenedEvent()
        {
            return RaiseStoryboardOpenedEvent(this);
        }
        internal static RoutedEventArgs RaiseStoryboardOpenedEvent(DependencyObject target)
        {
            if (target == null) return null;
            var e = new RoutedEventArgs();
            e.RoutedEvent = StoryboardOpenedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// This event is raised when the IFWStoryboard has ended.
        /// </summary>
        public event RoutedEventHandler StoryboardEnded
        {
            add { AddHandler(StoryboardEndedEvent, value); }
            remove { RemoveHandler(StoryboardEndedEvent, value); }
        }
        protected RoutedEventArgs RaiseStoryboardEndedEvent()
        {
            return RaiseStoryboardEndedEvent(this);
        }
        internal static RoutedEventArgs RaiseStoryboardEndedEvent(DependencyObject target)
        {
            if (target == null) return null;
            var e = new RoutedEventArgs();
            e.RoutedEvent = StoryboardEndedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// This event is raised when the IFWStoryboard has failed.
        /// </summary>
        public event RoutedEventHandler StoryboardFailed
        {
            add { AddHandler(StoryboardFailedEvent, value); }
            remove { RemoveHandler(StoryboardFailedEvent, value); }
        }
        protected RoutedEventArgs RaiseStoryboardFailedEvent()
        {
            return RaiseStoryboardFailedEvent(this);
        }
        internal static RoutedEventArgs RaiseStoryboardFailedEvent(DependencyObject target)
        {
            if (target == null) return null;
            var e = new RoutedEventArgs { RoutedEvent = StoryboardFailedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// This event is raised when the current state of this StoryboardPlayer has changed.
        /// </summary>
        public event IFWXamlStoryboardPlayerStateChangedRoutedEventHandler CurrentStateChanged
        {
            add { AddHandler(CurrentStateChangedEvent, value); }
            remove { RemoveHandler(CurrentStateChangedEvent, value); }
        }
        /// <summary>
        /// Adds a handler for the CurrentStateChanged attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this event.</param>
        /// <param name="handler">Event handler to be added.</param>
        public static void AddStateChangedHandler(DependencyObject element, IFWXamlStoryboardPlayerStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.AddHandler(element, CurrentStateChangedEvent, handler);
        }
        /// <summary>
        /// Removes a handler for the CurrentStateChanged attached event..
        /// </summary>
        /// <param name="element">DependencyObject that listens to this event.</param>
        /// <param name="handler">Event handler to be removed.</param>
        public static void RemoveStateChangedHandler(DependencyObject element, IFWXamlStoryboardPlayerStateChangedRoutedEventHandler handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, CurrentStateChangedEvent, handler);
        }
        protected IFWXamlStoryboardPlayerStateChangedRoutedEventArgs RaiseCurrentStateChangedEvent(IFWXamlStoryboardPlayerState eOldCurrentState, IFWXamlStoryboardPlayerState eNewCurrentState)
        {
            return RaiseCurrentStateChangedEvent(this, eOldCurrentState, eNewCurrentState);
        }
        internal static IFWXamlStoryboardPlayerStateChangedRoutedEventArgs RaiseCurrentStateChangedEvent(DependencyObject target, IFWXamlStoryboardPlayerState eOldCurrentState, IFWXamlStoryboardPlayerState eNewCurrentState)
        {
            if (target == null) return null;
            var e = new IFWXamlStoryboardPlayerStateChangedRoutedEventArgs(eOldCurrentState, eNewCurrentState);
            e.RoutedEvent = CurrentStateChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        /// <summary>
        /// This event is raised when the current position of this StoryboardPlayer has changed.
        /// </summary>
        public event IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> PositionChanged
        {
            add { AddHandler(PositionChangedEvent, value); }
            remove { RemoveHandler(PositionChangedEvent, value); }
        }
        /// <summary>
        /// Adds a handler for the PositionChanged attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this event.</param>
        /// <param name="handler">Event handler to be added.</param>
        public static void AddStateChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> handler)
        {
            IFWRoutedEventHelper.AddHandler(element, PositionChangedEvent, handler);
        }
        /// <summary>
        /// Removes a handler for the PositionChanged attached event.
        /// </summary>
        /// <param name="element">DependencyObject that listens to this event.</param>
        /// <param name="handler">Event handler to be removed.</param>
        public static void RemoveStateChangedHandler(DependencyObject element, IFWGenericRoutedEventHandler<TimeSpan, TimeSpan> handler)
        {
            IFWRoutedEventHelper.RemoveHandler(element, PositionChangedEvent, handler);
        }
        protected IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> RaisePositionChangedEvent(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            return RaisePositionChangedEvent(this, refOldValue, refNewValue);
        }
        internal static IFWGenericRoutedEventArgs<TimeSpan, TimeSpan> RaisePositionChangedEvent(DependencyObject target, TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (target == null) return null;
            var e = new IFWGenericRoutedEventArgs<TimeSpan, TimeSpan>(refOldValue, refNewValue) { RoutedEvent = PositionChangedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, e);
            return e;
        }

        #endregion

        #region Events

        /// <summary>
        /// A plain CLR delegate, not a routed event: only direct subscribers on this instance are
        /// notified, and only from OnIsSourceLoadedChanged.
        /// </summary>
        private IFWPropertyChangedEventHandler<bool> m_refIsSourceLoadedChangedEventHandler;
        public event IFWPropertyChangedEventHandler<bool> IsSourceLoadedChanged
        {
            add { m_refIsSourceLoadedChangedEventHandler += value; }
            remove { m_refIsSourceLoadedChangedEventHandler -= value; }
        }
        protected void RaiseIsSourceLoadedChanged(bool refOldValue, bool refNewValue)
        {
            // Runs synchronously on the calling thread with the old and new flag values.
            if (m_refIsSourceLoadedChangedEventHandler != null) m_refIsSourceLoadedChangedEventHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region Protected Fields

        /// <summary>
        /// Holds the template Frame. Its Content is replaced with each loaded root element, and its
        /// Dispatcher's ShutdownStarted is hooked to drop the storyboard subscriptions.
        /// </summary>
        protected Frame m_refPART_ContentPresenter;
        protected Viewbox m_refPART_Viewbox;

        /// <summary>
        /// Root element loaded from the external assembly. The storyboard is begun, paused, sought
        /// and stopped with this element as its controlling object, so both references must be
        /// non-null for any playback call to act.
        /// </summary>
        protected FrameworkElement m_refCurrentXamlRootObject;
        protected Storyboard m_refCurrentStoryboard;
        /// <summary>
        /// Length computed by GetStoryboardTimeSpan and mirrored into NaturalDuration.
        /// </summary>
        protected TimeSpan m_refCurrentStoryboardTimeSpan = TimeSpan.Zero;
        /// <summary>
        /// Guards SubscribeToStoryboardEvents and UnsubscribeToStoryboardEvents against adding or
        /// removing the handlers twice.
        /// </summary>
        protected bool m_bHasSubscribedToStoryboardEvents;

        /// <summary>
        /// True while the storyboard clock is the source of Position writes, which Play sets. False
        /// after Pause, Stop or loading, when a Position write is handled as a seek.
        /// </summary>
        protected bool m_bPositionUpdatedByStoryboard;
        /// <summary>
        /// Makes OnLoaded apply PlayAtLoad once each time the control enters the tree; OnUnloaded
        /// sets it back.
        /// </summary>
        protected bool m_bFirstTimeLoaded = true;

        /// <summary>
        /// Records whether playback was running when the control was hidden, so OnIsVisibleChanged
        /// resumes only in that case.
        /// </summary>
        protected bool m_bWasPlayingWhenHidden;

        #endregion

        #region Public Dependency Properties

        #region IsSourceLoaded

        /// <summary>
        /// Read-only to callers. OnXamlContentLoaded sets it true; RefreshContent clears it when
        /// replacing a loaded storyboard, and Failed clears it.
        /// </summary>
        public bool IsSourceLoaded
        {
            get
            {
                return (bool)GetValue(IsSourceLoadedProperty);
            }
            private set
            {
                SetValue(IsSourceLoadedPropertyKey, value);
            }
        }
        private static readonly DependencyPropertyKey IsSourceLoadedPropertyKey = DependencyProperty.RegisterReadOnly("IsSourceLoaded", typeof(bool), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(false, OnIsSourceLoadedChanged));
        public static readonly DependencyProperty IsSourceLoadedProperty = IsSourceLoadedPropertyKey.DependencyProperty;
        private static void OnIsSourceLoadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWXamlStoryboardPlayer)
            {
                IFWXamlStoryboardPlayer refInstance = (IFWXamlStoryboardPlayer)d;
                refInstance.OnIsSourceLoadedChanged((e.OldValue != null ? (bool)e.OldValue : false), refInstance.IsSourceLoaded);
            }
        }
        /// <summary>
        /// CanExecuteCommands depends on this value, so requerying makes command sources such as
        /// buttons re-evaluate their enabled state at once.
        /// </summary>
        protected virtual void OnIsSourceLoadedChanged(bool oldIsSourceLoaded, bool newIsSourceLoaded)
        {
            CommandManager.InvalidateRequerySuggested();
            RaiseIsSourceLoadedChanged(oldIsSourceLoaded, newIsSourceLoaded);
        }

        #endregion

        #region CurrentState

        /// <summary>
        /// Starts as Stopped and is changed only by the playback methods, loading and Failed. The
        /// change callback fires only on a real change, so assigning the same state twice raises no
        /// second event.
        /// </summary>
        public IFWXamlStoryboardPlayerState CurrentState
        {
            get
            {
                return (IFWXamlStoryboardPlayerState)GetValue(CurrentStateProperty);
            }
            private set
            {
                SetValue(CurrentStatePropertyKey, value);
            }
        }
        private static readonly DependencyPropertyKey CurrentStatePropertyKey = DependencyProperty.RegisterReadOnly("CurrentState", typeof(IFWXamlStoryboardPlayerState), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(IFWXamlStoryboardPlayerState.Stopped, OnCurrentStateChanged));
        public static readonly DependencyProperty CurrentStateProperty = CurrentStatePropertyKey.DependencyProperty;
        private static void OnCurrentStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnCurrentStateChanged(e);
        }
        /// <summary>
        /// Raises the matching specific event first and then the general CurrentStateChanged event.
        /// A Failed state has no specific event here and gets only the general one; Failed raises
        /// StoryboardFailed separately.
        /// </summary>
        protected virtual void OnCurrentStateChanged(DependencyPropertyChangedEventArgs e)
        {
            IFWXamlStoryboardPlayerState oldState = (IFWXamlStoryboardPlayerState)e.OldValue;
            IFWXamlStoryboardPlayerState newState = (IFWXamlStoryboardPlayerState)e.NewValue;

            if (newState == IFWXamlStoryboardPlayerState.Playing)
            {
                RaisePlayingEvent();
            }
            else if (newState == IFWXamlStoryboardPlayerState.Paused)
            {
                RaisePausedEvent();
            }
            else if (newState == IFWXamlStoryboardPlayerState.Stopped)
            {
                RaiseStoppedEvent();
            }

            RaiseCurrentStateChangedEvent(oldState, newState);
        }

        #endregion

        #region NaturalDuration

        /// <summary>
        /// Automatic until a storyboard is found, then its computed length; RefreshContent resets
        /// it to Automatic when it replaces a loaded storyboard.
        /// </summary>
        public Duration NaturalDuration
        {
            get
            {
                return (Duration)GetValue(NaturalDurationProperty);
            }
            private set
            {
                SetValue(NaturalDurationPropertyKey, value);
            }
        }
        private static readonly DependencyPropertyKey NaturalDurationPropertyKey = DependencyProperty.RegisterReadOnly("NaturalDuration", typeof(Duration), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(Duration.Automatic, OnNaturalDurationChanged));
        public static readonly DependencyProperty NaturalDurationProperty = NaturalDurationPropertyKey.DependencyProperty;
        private static void OnNaturalDurationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnNaturalDurationChanged(e);
        }
        protected virtual void OnNaturalDurationChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region Source

        /// <summary>
        /// The path to the Xaml source that this player should use.
        /// </summary>
        public Uri Source
        {
            get
            {
                return (Uri)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSourceChanged));
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnSourceChanged(e);
        }
        /// <summary>
        /// Any change to Source, SourceXaml or SourceStoryboard reloads everything, once per
        /// setter. While SourceXaml is still empty, LoadContent returns null, so with the template
        /// applied the player enters Failed until a later setter loads successfully.
        /// </summary>
        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                RefreshContent();
            }
        }

        #endregion

        #region SourceXaml

        public string SourceXaml
        {
            get
            {
                return (string)GetValue(SourceXamlProperty);
            }
            set
            {
                SetValue(SourceXamlProperty, value);
            }
        }
        public static readonly DependencyProperty SourceXamlProperty = DependencyProperty.Register("SourceXaml", typeof(string), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSourceXamlChanged));
        private static void OnSourceXamlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnSourceXamlChanged(e);
        }
        protected virtual void OnSourceXamlChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                RefreshContent();
            }
        }

        #endregion

        #region SourceStoryboard

        public string SourceStoryboard
        {
            get
            {
                return (string)GetValue(SourceStoryboardProperty);
            }
            set
            {
                SetValue(SourceStoryboardProperty, value);
            }
        }
        public static readonly DependencyProperty SourceStoryboardProperty = DependencyProperty.Register("SourceStoryboard", typeof(string), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSourceStoryboardChanged));
        private static void OnSourceStoryboardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnSourceStoryboardChanged(e);
        }
        /// <summary>
        /// FindStoryboard matches this key, ignoring case, against the loaded root element's own
        /// resources.
        /// </summary>
        protected virtual void OnSourceStoryboardChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                RefreshContent();
            }
        }

        #endregion

        #region Stretch

        public Stretch Stretch
        {
            get
            {
                return (Stretch)GetValue(StretchProperty);
            }
            set
            {
                SetValue(StretchProperty, value);
            }
        }
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender, OnStretchChanged));
        private static void OnStretchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnStretchChanged(e);
        }
        protected virtual void OnStretchChanged(DependencyPropertyChangedEventArgs e)
        {
            if (m_refPART_Viewbox != null)
            {
                m_refPART_Viewbox.Stretch = Stretch;
            }
        }

        #endregion

        #region Position

        /// <summary>
        /// Both an output and an input: the storyboard clock writes it while playing, and any other
        /// write pauses playback and seeks.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                return (TimeSpan)GetValue(PositionProperty);
            }
            set
            {
                SetValue(PositionProperty, value);
            }
        }
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(TimeSpan), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsRender, OnPositionChanged));
        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnPositionChanged(e);
        }
        /// <summary>
        /// A write that did not come from the clock pauses playback and then seeks from the
        /// storyboard's begin time; for example, setting Position to 00:00:05 while playing pauses
        /// on the frame at 5 s. PositionChanged is raised for clock ticks and seeks alike.
        /// </summary>
        protected virtual void OnPositionChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                TimeSpan refNewValue = e.NewValue != null ? (TimeSpan)e.NewValue : TimeSpan.Zero;

                if (!m_bPositionUpdatedByStoryboard)
                {
                    // Pause begins a storyboard whose clock is not active, so the seek below has
                    // an active clock to move.
                    Pause();

                    if (m_refCurrentXamlRootObject != null && m_refCurrentStoryboard != null)
                    {
                        m_refCurrentStoryboard.Seek(m_refCurrentXamlRootObject, refNewValue, TimeSeekOrigin.BeginTime);
                    }
                }

                TimeSpan refOldValue = e.OldValue != null ? (TimeSpan)e.OldValue : TimeSpan.Zero;
                RaisePositionChangedEvent(refOldValue, refNewValue);
            }
        }

        #endregion

        #region PlayAtLoad

        /// <summary>
        /// Read in OnLoaded on the first Loaded after entering the tree: true plays, false stops.
        /// </summary>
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
        public static readonly DependencyProperty PlayAtLoadProperty = DependencyProperty.Register("PlayAtLoad", typeof(bool), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(true));

        #endregion

        #region PlayAfterRewind

        /// <summary>
        /// Read only by Rewind.
        /// </summary>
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
        public static readonly DependencyProperty PlayAfterRewindProperty = DependencyProperty.Register("PlayAfterRewind", typeof(bool), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(false));

        #endregion

        #region PauseWhenHidden

        /// <summary>
        /// Read by OnIsVisibleChanged both when the control is hidden and when it is shown again.
        /// </summary>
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
        public static readonly DependencyProperty PauseWhenHiddenProperty = DependencyProperty.Register("PauseWhenHidden", typeof(bool), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(false));

        #endregion

        #region SpeedRatio

        public double SpeedRatio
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
        public static readonly DependencyProperty SpeedRatioProperty = DependencyProperty.Register("SpeedRatio", typeof(double), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(1D, OnSpeedRatioChanged, CoerceSpeedRatioValue));
        /// <summary>
        /// Keeps the ratio above zero: 0 or -2 becomes 0.01, while 0.5 or 3 passes through
        /// unchanged.
        /// </summary>
        private static object CoerceSpeedRatioValue(DependencyObject d, object value)
        {
            double dValue = value != null ? (double)value : 1D;

            if (dValue <= 0D)
            {
                dValue = 0.01D;
            }

            return dValue;
        }
        private static void OnSpeedRatioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWXamlStoryboardPlayer refInstance = (IFWXamlStoryboardPlayer)d;
            refInstance.OnSpeedRatioChanged(e.OldValue != null ? (double)e.OldValue : 1D, e.NewValue != null ? (double)e.NewValue : 1D);
        }
        /// <summary>
        /// Applies the ratio to the current storyboard's running clock. RefreshContent also applies
        /// the current value after each load, so a value set before loading still takes effect.
        /// </summary>
        protected virtual void OnSpeedRatioChanged(double dOldValue, double dNewValue)
        {
            if (m_refCurrentStoryboard != null && m_refCurrentXamlRootObject != null)
            {
                m_refCurrentStoryboard.SetSpeedRatio(m_refCurrentXamlRootObject, dNewValue);
            }
        }

        #endregion

        #region Loop

        /// <summary>
        /// Read in OnCurrentStoryboardCompleted; when true, each completion is followed by a queued
        /// Stop and Play.
        /// </summary>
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
        public static readonly DependencyProperty LoopProperty = DependencyProperty.Register("Loop", typeof(bool), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(false));

        #endregion

        #region LoadSource

        /// <summary>
        /// Specifies if the player will load the model at first Source change. Useful to get width/height aspect.
        /// </summary>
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
        public static readonly DependencyProperty LoadSourceProperty = DependencyProperty.Register("LoadSource", typeof(bool), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnLoadSourceChanged)));
        private static void OnLoadSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWXamlStoryboardPlayer refInstance = (IFWXamlStoryboardPlayer)d;
            refInstance.OnLoadSourceChanged((bool)e.OldValue, refInstance.LoadSource);
        }
        protected virtual void OnLoadSourceChanged(bool oldLoadSource, bool newLoadSource) { }

        #endregion

        #region NaturalXamlStoryboardWidth

        /// <summary>
        /// Written once the root raises Loaded, from its Width or, when Width is unset, its
        /// ActualWidth; it stays 0 until then.
        /// </summary>
        public int NaturalXamlStoryboardWidth
        {
            get
            {
                return (int)GetValue(NaturalXamlStoryboardWidthProperty);
            }
            set
            {
                SetValue(NaturalXamlStoryboardWidthProperty, value);
            }
        }
        public static readonly DependencyProperty NaturalXamlStoryboardWidthProperty = DependencyProperty.Register("NaturalXamlStoryboardWidth", typeof(int), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnNaturalXamlStoryboardWidthChanged));
        private static void OnNaturalXamlStoryboardWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnNaturalXamlStoryboardWidthChanged(e);
        }
        protected virtual void OnNaturalXamlStoryboardWidthChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region NaturalXamlStoryboardHeight

        public int NaturalXamlStoryboardHeight
        {
            get
            {
                return (int)GetValue(NaturalXamlStoryboardHeightProperty);
            }
            set
            {
                SetValue(NaturalXamlStoryboardHeightProperty, value);
            }
        }
        public static readonly DependencyProperty NaturalXamlStoryboardHeightProperty = DependencyProperty.Register("NaturalXamlStoryboardHeight", typeof(int), typeof(IFWXamlStoryboardPlayer), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None, OnNaturalXamlStoryboardHeightChanged));
        private static void OnNaturalXamlStoryboardHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWXamlStoryboardPlayer)d).OnNaturalXamlStoryboardHeightChanged(e);
        }
        protected virtual void OnNaturalXamlStoryboardHeightChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// If the clock is not active (never begun, stopped, or filling after completion), Begin
        /// restarts it from the start as a controllable storyboard. If it is active and paused,
        /// Resume continues from the current position; an active running clock is left as is. The
        /// flag is set first so clock ticks update Position without being read as seeks.
        /// </summary>
        public void Play()
        {
            if (m_refCurrentStoryboard != null && m_refCurrentXamlRootObject != null)
            {
                m_bPositionUpdatedByStoryboard = true;

                ClockState currentState = ClockState.Stopped;
                currentState = m_refCurrentStoryboard.GetCurrentState(m_refCurrentXamlRootObject);

                if (currentState != ClockState.Active)
                {
                    m_refCurrentStoryboard.Begin(m_refCurrentXamlRootObject, true);
                }
                else if (m_refCurrentStoryboard.GetIsPaused(m_refCurrentXamlRootObject))
                {
                    m_refCurrentStoryboard.Resume(m_refCurrentXamlRootObject);
                }

                CurrentState = IFWXamlStoryboardPlayerState.Playing;
            }
        }

        /// <summary>
        /// A clock that is not active is begun first so there is something to pause; pausing a
        /// stopped storyboard therefore begins it and holds it at time zero. Clearing the flag
        /// afterwards makes later Position writes act as seeks.
        /// </summary>
        public void Pause()
        {
            if (m_refCurrentStoryboard != null && m_refCurrentXamlRootObject != null)
            {
                ClockState currentState = ClockState.Stopped;
                currentState = m_refCurrentStoryboard.GetCurrentState(m_refCurrentXamlRootObject);

                if (currentState != System.Windows.Media.Animation.ClockState.Active)
                {
                    m_refCurrentStoryboard.Begin(m_refCurrentXamlRootObject, true);
                }

                if (!m_refCurrentStoryboard.GetIsPaused(m_refCurrentXamlRootObject))
                {
                    m_refCurrentStoryboard.Pause(m_refCurrentXamlRootObject);
                }

                m_bPositionUpdatedByStoryboard = false;

                CurrentState = IFWXamlStoryboardPlayerState.Paused;
            }
        }

        /// <summary>
        /// Position is reset before the flag is cleared. When paused, the flag is already false, so
        /// the reset takes OnPositionChanged's seek path, which begins and pauses the storyboard at
        /// zero before the state becomes Stopped. When Position is already zero, no change callback
        /// runs.
        /// </summary>
        public void Stop()
        {
            if (m_refCurrentStoryboard != null && m_refCurrentXamlRootObject != null)
            {
                m_refCurrentStoryboard.Stop(m_refCurrentXamlRootObject);

                Position = TimeSpan.Zero;

                CurrentState = IFWXamlStoryboardPlayerState.Stopped;
                m_bPositionUpdatedByStoryboard = false;
            }
        }

        /// <summary>
        /// Always stops and resets to zero; PlayAfterRewind decides whether playback then starts
        /// again from the beginning.
        /// </summary>
        public void Rewind()
        {
            Stop();

            if (PlayAfterRewind)
            {
                Play();
            }
        }

        public void Navigate(TimeSpan refNewCurrentPosition)
        {
            // A stopped player is marked Paused first, so navigating from Stopped raises Paused
            // and leaves the player positioned but not playing.
            if (CurrentState == IFWXamlStoryboardPlayerState.Stopped)
            {
                CurrentState = IFWXamlStoryboardPlayerState.Paused;
            }

            // The flag is forced false so the Position write is always handled as a seek, even
            // while playing. Afterwards it is true only if the player is still playing, so later
            // external Position writes while paused are handled as seeks.
            m_bPositionUpdatedByStoryboard = false;
            Position = refNewCurrentPosition;
            // After a seek made while playing this is false, because the seek path called Pause
            // and the state is now Paused. It stays true only when the target equalled the current
            // Position, so that no change callback ran.
            m_bPositionUpdatedByStoryboard = CurrentState == IFWXamlStoryboardPlayerState.Playing;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Passes false, meaning not called from the finalizer, so the storyboard event handlers
        /// are removed too; SuppressFinalize then keeps the finalizer from running later.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// Detaches from any previous Frame, unhooking its dispatcher shutdown handler and clearing
        /// its content, before looking up the new parts, so re-templating does not leave the old
        /// element hosted. The closing RefreshContent loads content that was configured before a
        /// Frame existed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refPART_Viewbox = null;

            if (m_refPART_ContentPresenter != null)
            {
                if (m_refPART_ContentPresenter.Dispatcher != null) m_refPART_ContentPresenter.Dispatcher.ShutdownStarted -= OnContentPresenterShutdownStarted;

                m_refPART_ContentPresenter.Content = null;
                m_refPART_ContentPresenter = null;
            }

            m_refPART_Viewbox = GetTemplateChild("PART_Viewbox") as Viewbox;
            m_refPART_ContentPresenter = GetTemplateChild("PART_Frame") as Frame;

            if (m_refPART_ContentPresenter != null)
            {
                if (m_refPART_ContentPresenter.Dispatcher != null) m_refPART_ContentPresenter.Dispatcher.ShutdownStarted += OnContentPresenterShutdownStarted;
            }

            RefreshContent();
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// The remove-then-add pair keeps a single ShutdownStarted subscription however many times
        /// the control is loaded.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (m_refPART_ContentPresenter != null && m_refPART_ContentPresenter.Dispatcher != null)
            {
                m_refPART_ContentPresenter.Dispatcher.ShutdownStarted -= OnContentPresenterShutdownStarted;
                m_refPART_ContentPresenter.Dispatcher.ShutdownStarted += OnContentPresenterShutdownStarted;
            }

            // On the first Loaded after entering the tree, PlayAtLoad picks Play or Stop; both do
            // nothing while no storyboard has been found.
            if (m_bFirstTimeLoaded)
            {
                if (PlayAtLoad)
                {
                    Play();
                }
                else
                {
                    Stop();
                }

                m_bFirstTimeLoaded = false;
            }
        }

        /// <summary>
        /// Resetting the first-load flag makes PlayAtLoad apply again when the control is added
        /// back to the tree.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_refPART_ContentPresenter != null && m_refPART_ContentPresenter.Dispatcher != null)
            {
                m_refPART_ContentPresenter.Dispatcher.ShutdownStarted -= OnContentPresenterShutdownStarted;
            }

            m_bFirstTimeLoaded = true;
        }

        /// <summary>
        /// Hiding while Playing pauses and records that fact; hiding from any other state, Failed
        /// included, clears it. Showing again therefore resumes only a player this handler paused,
        /// and nothing happens when PauseWhenHidden is false.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                bool bIsVisible = (bool)e.NewValue;

                if (bIsVisible)
                {
                    if (PauseWhenHidden && m_bWasPlayingWhenHidden)
                    {
                        Play();
                    }
                }
                else
                {
                    if (PauseWhenHidden)
                    {
                        switch (CurrentState)
                        {
                            case IFWXamlStoryboardPlayerState.Playing:
                                m_bWasPlayingWhenHidden = true;
                                Pause();
                                break;

                            case IFWXamlStoryboardPlayerState.Paused:
                            case IFWXamlStoryboardPlayerState.Stopped:
                            default:
                                m_bWasPlayingWhenHidden = false;
                                break;
                        }
                    }
                }
            }
        }

        #endregion

        #region Private/Internal Methods

        /// <summary>
        /// On dispatcher shutdown, the storyboard handlers are removed so the storyboard no longer
        /// reaches this control through them.
        /// </summary>
        private void OnContentPresenterShutdownStarted(object sender, EventArgs e)
        {
            if (sender is ContentPresenter)
            {
                ContentPresenter refContentPresenter = sender as ContentPresenter;

                if (refContentPresenter != null)
                {
                    refContentPresenter.Dispatcher.ShutdownStarted -= OnContentPresenterShutdownStarted;
                }
            }

            UnsubscribeToStoryboardEvents();
        }

        /// <summary>
        /// Stops playback and drops the root element only when both it and the storyboard exist.
        /// The storyboard reference, IsSourceLoaded and the state are left unchanged, and
        /// SuppressFinalize runs on both paths.
        /// </summary>
        private void Dispose(bool bCallByDestructor)
        {
            if (m_refCurrentStoryboard != null && m_refCurrentXamlRootObject != null)
            {
                m_refCurrentStoryboard.Stop(m_refCurrentXamlRootObject);

                if (!bCallByDestructor)
                {
                    UnsubscribeToStoryboardEvents();
                }

                m_refCurrentXamlRootObject.Loaded -= OnXamlContentLoaded;
                m_refCurrentXamlRootObject = null;
            }

            GC.SuppressFinalize(this);
        }

        #region StoryboardEvents

        private void SubscribeToStoryboardEvents()
        {
            if (m_refCurrentStoryboard != null && !m_bHasSubscribedToStoryboardEvents)
            {
                m_refCurrentStoryboard.CurrentTimeInvalidated += OnCurrentStoryboardCurrentTimeInvalidated;
                m_refCurrentStoryboard.Completed += OnCurrentStoryboardCompleted;

                m_bHasSubscribedToStoryboardEvents = true;
            }
        }

        private void UnsubscribeToStoryboardEvents()
        {
            if (m_refCurrentStoryboard != null && m_bHasSubscribedToStoryboardEvents)
            {
                m_refCurrentStoryboard.CurrentTimeInvalidated -= OnCurrentStoryboardCurrentTimeInvalidated;
                m_refCurrentStoryboard.Completed -= OnCurrentStoryboardCompleted;

                m_bHasSubscribedToStoryboardEvents = false;
            }
        }

        #endregion

        /// <summary>
        /// Tears down the old storyboard and root, then loads fresh content into the Frame. After a
        /// successful load the storyboard is begun and paused at once, so it sits at time zero with
        /// a controllable clock in state Paused, ready for Play, seeks and speed changes. An
        /// exception anywhere in loading or setup, or a null element, ends in Failed.
        /// </summary>
        private void RefreshContent()
        {
            if (m_refCurrentStoryboard != null && m_refCurrentXamlRootObject != null)
            {
                UnsubscribeToStoryboardEvents();
                m_refCurrentStoryboard.Stop(m_refCurrentXamlRootObject);
                m_refCurrentStoryboard = null;

                // OnXamlContentLoaded removes its own handler once the root has loaded, so removal
                // here matters only for a root that never finished loading.
                if (!m_refCurrentXamlRootObject.IsLoaded)
                {
                    m_refCurrentXamlRootObject.Loaded -= OnXamlContentLoaded;
                }

                m_refCurrentXamlRootObject = null;

                // With IsSourceLoaded false, the commands are disabled while the new content
                // loads.
                IsSourceLoaded = false;
                NaturalDuration = Duration.Automatic;
            }
            else if (m_refCurrentXamlRootObject != null)
            {
                m_refCurrentXamlRootObject = null;
            }

            // Without a template Frame nothing is loaded; OnApplyTemplate calls this method again
            // once the Frame exists.
            if (m_refPART_ContentPresenter != null)
            {
                try
                {
                    m_refCurrentXamlRootObject = LoadContent();

                    // The Frame receives the result even when it is null, so a failed load also
                    // clears the element shown before.
                    m_refPART_ContentPresenter.Content = m_refCurrentXamlRootObject;

                    if (m_refCurrentXamlRootObject != null)
                    {
                        if (!string.IsNullOrEmpty(SourceStoryboard))
                        {
                            m_refCurrentStoryboard = FindStoryboard(m_refCurrentXamlRootObject, SourceStoryboard);

                            if (m_refCurrentStoryboard != null)
                            {
                                SubscribeToStoryboardEvents();

                                // Beginning with isControllable true is what allows the later
                                // Pause, Resume, Seek and SetSpeedRatio calls against the same
                                // root element.
                                m_refCurrentStoryboard.Begin(m_refCurrentXamlRootObject, true);
                                m_refCurrentStoryboard.Pause(m_refCurrentXamlRootObject);
                                // The flag is cleared so the Position reset below is handled as a
                                // seek to zero; when Position is already zero, no callback runs.
                                m_bPositionUpdatedByStoryboard = false;
                                Position = TimeSpan.Zero;
                                CurrentState = IFWXamlStoryboardPlayerState.Paused;

                                m_refCurrentStoryboard.SetSpeedRatio(m_refCurrentXamlRootObject, SpeedRatio);

                                // A storyboard whose own Duration is 3 s gives a NaturalDuration
                                // of 3 s; when no source yields a time span, it becomes zero.
                                m_refCurrentStoryboardTimeSpan = GetStoryboardTimeSpan(m_refCurrentStoryboard);
                                NaturalDuration = new Duration(m_refCurrentStoryboardTimeSpan);

                                RaiseStoryboardOpenedEvent();
                            }
                            else
                            {
                                // A missing storyboard is logged but not treated as failure. The
                                // content is still shown and still sets IsSourceLoaded, while the
                                // playback calls do nothing.
                                Console.WriteLine(GetType() + " storyboard '" + SourceStoryboard + "' does not exist");
                            }
                        }

                        // IsSourceLoaded is set only when the Frame shows the element and the
                        // element raises Loaded, so the commands stay disabled until then.
                        m_refCurrentXamlRootObject.Loaded += OnXamlContentLoaded;
                    }
                    else
                    {
                        Failed();
                    }
                }
                catch (Exception refEx)
                {
                    Console.WriteLine(GetType() + " could not refresh content. Error: " + refEx);
                    Failed();
                }
            }
        }

        /// <summary>
        /// Runs once per root: it removes itself, then records the natural size. An explicit Width
        /// and Height are used; when they are NaN (Auto), the laid-out ActualWidth and ActualHeight
        /// are used, truncated to int, so an ActualWidth of 320.7 gives 320. IsSourceLoaded is set
        /// even when no root remains.
        /// </summary>
        private void OnXamlContentLoaded(object sender, RoutedEventArgs e)
        {
            if (m_refCurrentXamlRootObject != null)
            {
                m_refCurrentXamlRootObject.Loaded -= OnXamlContentLoaded;

                NaturalXamlStoryboardWidth = (int)(double.IsNaN(m_refCurrentXamlRootObject.Width) ? m_refCurrentXamlRootObject.ActualWidth : m_refCurrentXamlRootObject.Width);
                NaturalXamlStoryboardHeight = (int)(double.IsNaN(m_refCurrentXamlRootObject.Height) ? m_refCurrentXamlRootObject.ActualHeight : m_refCurrentXamlRootObject.Height);
            }

            IsSourceLoaded = true;
        }

        /// <summary>
        /// Needs both SourceXaml, the resource path inside the assembly, and Source, the assembly
        /// file. It returns null if either is missing, if the assembly cannot be found or loaded,
        /// or if no resource matches.
        /// </summary>
        private FrameworkElement LoadContent()
        {
            FrameworkElement refElement = null;

            if (!string.IsNullOrEmpty(SourceXaml))
            {
                // Assembly loading

                Assembly refAssembly = null;

                if (Source != null)
                {
                    string strAssemblySourceLocalPath = null;

                    // An absolute URI is used only when it is a file URI. A relative one is
                    // resolved by FileInfo against the process's current directory, so
                    // Anims\Intro.dll becomes a full path under that directory.
                    if (Source.IsAbsoluteUri)
                    {
                        if (Source.IsFile)
                        {
                            strAssemblySourceLocalPath = Source.LocalPath;
                        }
                    }
                    else
                    {
                        FileInfo refAssemblySourceInfo = new FileInfo(Source.OriginalString);
                        strAssemblySourceLocalPath = refAssemblySourceInfo.FullName;
                    }

                    if (!string.IsNullOrEmpty(strAssemblySourceLocalPath) && File.Exists(strAssemblySourceLocalPath))
                    {
                        try
                        {
                            // The assembly is loaded through LoadFrom with a file URI built from
                            // the local path; a load error is logged and leaves the result null.
                            refAssembly = Assembly.LoadFrom("file://" + strAssemblySourceLocalPath);
                        }
                        catch (Exception refEx)
                        {
                            Console.WriteLine(GetType() + " could not load assembly " + strAssemblySourceLocalPath + ". Error=" + refEx);
                        }
                    }
                    else
                    {
                        Console.WriteLine(GetType() + " could not find assembly " + strAssemblySourceLocalPath);
                    }
                }

                // Content loading

                if (refAssembly != null)
                {
                    // ToString gives the full assembly name. The simple name before the first
                    // comma, plus .g, names the container of compiled XAML resources: a full name
                    // starting with Demo.Anim, Version= yields Demo.Anim.g.
                    string strAssemblySourceName = refAssembly.ToString();

                    string strResourceName = strAssemblySourceName.Substring(0, strAssemblySourceName.IndexOf(",")) + ".g";
                    ResourceManager refResourceManager = new ResourceManager(strResourceName, refAssembly);
                    ResourceSet refResourceSet = refResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);

                    IDictionaryEnumerator refResourceEnumerator = refResourceSet.GetEnumerator();
                    // Compiled XAML is stored as BAML, so the requested name is turned into its
                    // BAML name; Intro.xaml becomes Intro.baml.
                    string strTotalSourceXaml = SourceXaml.Replace(".xaml", ".baml");
                    bool bSourceXamlFound = false;

                    Uri refUri = null;

                    // The first key that ends with that name, ignoring case, wins. A key
                    // views/intro.baml yields the relative URI
                    // /Demo.Anim;component/views/intro.xaml, and since this is a suffix test,
                    // views/myintro.baml would match as well.
                    while (refResourceEnumerator.MoveNext() && !bSourceXamlFound)
                    {
                        string strCurrentResourceKey = refResourceEnumerator.Key.ToString();

                        if (strCurrentResourceKey.EndsWith(strTotalSourceXaml, true, CultureInfo.InvariantCulture))
                        {
                            refUri = new Uri("/" + strAssemblySourceName.Substring(0, strAssemblySourceName.IndexOf(",")) + ";component/" + strCurrentResourceKey.Replace(".baml", ".xaml"), UriKind.Relative);
                            bSourceXamlFound = true;
                        }
                    }

                    refResourceSet.Close();

                    if (refUri != null)
                    {
                        try
                        {
                            // A loaded object that is not a FrameworkElement is ignored, which
                            // leaves the result null so RefreshContent enters Failed.
                            object refTempObject = Application.LoadComponent(refUri);

                            if (refTempObject is FrameworkElement)
                            {
                                refElement = refTempObject as FrameworkElement;
                            }
                        }
                        catch (Exception refEx)
                        {
                            Console.WriteLine(GetType() + " could not load XAML content " + SourceXaml + ". Error=" + refEx);
                        }
                    }
                }
            }

            return refElement;
        }

        /// <summary>
        /// Searches only the root element's own Resources. It compares each key's string form with
        /// the requested key, ignoring case, and returns the first matching entry that is a
        /// Storyboard; a matching key on another type is skipped. Null or empty input returns null.
        /// </summary>
        private Storyboard FindStoryboard(FrameworkElement refRootElement, string strStoryboardKey)
        {
            Storyboard refStoryboard = null;

            if (refRootElement != null && !string.IsNullOrEmpty(strStoryboardKey))
            {
                ResourceDictionary refResourceDictionary = refRootElement.Resources;

                if (refResourceDictionary != null)
                {
                    bool bStoryboardFound = false;
                    IDictionaryEnumerator refEnumerator = refResourceDictionary.GetEnumerator();

                    while (refEnumerator.MoveNext() && !bStoryboardFound)
                    {
                        string strCurrentEnumeratorKey = refEnumerator.Key != null ? refEnumerator.Key.ToString() : null;

                        if (strCurrentEnumeratorKey != null && string.Compare(strStoryboardKey, strCurrentEnumeratorKey, true) == 0 && refEnumerator.Value is Storyboard)
                        {
                            refStoryboard = refEnumerator.Value as Storyboard;
                            bStoryboardFound = true;
                        }
                    }
                }
            }

            return refStoryboard;
        }

        /// <summary>
        /// Uses the storyboard's own Duration when it is a time span. Otherwise it keeps the
        /// longest child Duration. For a child that does not raise that maximum, it reads the
        /// TimeSpan KeyTime of the last item in a KeyFrames property, found by reflection so any
        /// key-frame animation type works. Children of 2 s and 1 s, where the second is a key-frame
        /// animation whose last KeyTime is 4 s, give 4 s.
        /// </summary>
        private TimeSpan GetStoryboardTimeSpan(Storyboard refStoryboard)
        {
            TimeSpan refTimeSpan = TimeSpan.Zero;

            if (refStoryboard != null)
            {
                if (refStoryboard.Duration.HasTimeSpan)
                {
                    refTimeSpan = refStoryboard.Duration.TimeSpan;
                }
                else
                {
                    foreach (var refTimeline in refStoryboard.Children)
                    {
                        if (refTimeline.Duration.HasTimeSpan && refTimeline.Duration.TimeSpan > refTimeSpan)
                            refTimeSpan = refTimeline.Duration.TimeSpan;
                        else
                        {
                            PropertyInfo refKeyFramesProperty = refTimeline.GetType().GetProperty("KeyFrames");

                            if (refKeyFramesProperty != null)
                            {
                                IList refKeyFramesObject = refKeyFramesProperty.GetValue(refTimeline, null) as IList;

                                if (refKeyFramesObject != null && refKeyFramesObject.Count > 0)
                                {
                                    // Only the last key frame in the list is inspected, on the
                                    // assumption that frames are listed in time order. Only a
                                    // TimeSpan KeyTime has a time span; a Percent, Paced or
                                    // Uniform one adds nothing.
                                    object refLastKeyFrame = refKeyFramesObject[refKeyFramesObject.Count - 1];
                                    PropertyInfo refLastKeyTimeProperty = refLastKeyFrame.GetType().GetProperty("KeyTime");

                                    if (refLastKeyTimeProperty != null && refLastKeyTimeProperty.PropertyType == typeof(KeyTime))
                                    {
                                        var refLastKeyTime = (KeyTime)refLastKeyTimeProperty.GetValue(refLastKeyFrame, null);

                                        if ((refLastKeyTime.Type == KeyTimeType.TimeSpan) && (refLastKeyTime.TimeSpan > refTimeSpan))
                                        {
                                            refTimeSpan = refLastKeyTime.TimeSpan;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return refTimeSpan;
        }

        /// <summary>
        /// Marks the source as not loaded, which disables the commands, moves to the Failed state,
        /// and raises StoryboardFailed after CurrentStateChanged.
        /// </summary>
        private void Failed()
        {
            IsSourceLoaded = false;
            CurrentState = IFWXamlStoryboardPlayerState.Failed;

            RaiseStoryboardFailedEvent();
        }

        /// <summary>
        /// Clock ticks reach Position only while the flag is set, and the same flag keeps
        /// OnPositionChanged from treating these writes as seeks. A tick with no current time is
        /// ignored.
        /// </summary>
        private void OnCurrentStoryboardCurrentTimeInvalidated(object sender, EventArgs e)
        {
            if (m_refCurrentStoryboard != null && m_refCurrentXamlRootObject != null && m_bPositionUpdatedByStoryboard)
            {
                TimeSpan? refCurrentTime = m_refCurrentStoryboard.GetCurrentTime(m_refCurrentXamlRootObject);

                if (refCurrentTime != null)
                {
                    Position = (TimeSpan)refCurrentTime;
                }
            }
        }

        /// <summary>
        /// Completion fires at the end of each pass. With Loop set, the restart is queued on the
        /// dispatcher instead of running inside this callback, so StoryboardEnded is raised before
        /// it. The queued Stop and Play reset Position to zero and begin a new pass.
        /// </summary>
        private void OnCurrentStoryboardCompleted(object sender, EventArgs e)
        {
            if (Loop)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    Stop(); Play();
                }));
            }

            RaiseStoryboardEndedEvent();
        }

        #region CommandsMethods

        /// <summary>
        /// Every bound command, ChangePosition included, is enabled exactly when IsSourceLoaded is
        /// true.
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

        /// <summary>
        /// Accepts a TimeSpan or a string that TimeSpan.TryParse accepts, so 00:01:30 navigates to
        /// 90 s. Any other parameter, or a string that does not parse, is ignored.
        /// </summary>
        private void ExecuteChangePosition(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is TimeSpan)
            {
                Navigate((TimeSpan)e.Parameter);
            }
            else if (e.Parameter is string)
            {
                TimeSpan refNewPosition = default(TimeSpan);
                if (TimeSpan.TryParse((string)e.Parameter, out refNewPosition)) Navigate(refNewPosition);
            }
        }

        #endregion

        #endregion

    }
}
