/*
 * View model for one audio asset. It holds the playback settings, the styling of the control bar
 * and tool buttons, and the routing of commands and playback notifications. Play, Pause, Stop and
 * Rewind drive no player themselves: they raise plain request events for a subscriber to act on.
 * That side reports back through SetCurrentState, the Position setter and the public Raise methods
 * such as RaiseEnded or RaiseLooped. Most properties share one setter sequence (compare or
 * validate, store, optional Handle hook, NotifyPropertyChanged by name, typed changed event with
 * old and new values). Bubbling tree events carry playback milestones up the tree, and SetVolume
 * passes a timed change of Volume to the task scheduler.
 */
using System;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Medias.AssetViews
{
    /// <summary>
    /// Provides a default view for an audio
    /// </summary>
    [IFWAssetViewDefinition(Name = "DefaultAudio", ContractType = typeof(IIFWAudioContract))]
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWDefaultAudioViewVM : IFWAssetViewVM<IIFWAudioContract>, IIFWColorConfigurableAssetView, IIFWExportConfigurableAssetView, IIFWToolAssetView, IIFWControlsBarAssetView
    {
        #region CurrentState

        /// <summary>
        /// Backing field for CurrentState. It has no initializer, so it starts at the enum's zero
        /// value until SetCurrentState or a derived class assigns a state.
        /// </summary>
        protected IFWMediaState m_refCurrentState;

        /// <summary>
        /// The current state of the media.
        /// </summary>
        [IFWComposer(DisplayedName = "Current state", IsBrowsable = false)]
        [IFWComposerRangeConstraint(Max = 1, Min = 0, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        public IFWMediaState CurrentState
        {
            get
            {
                return this.m_refCurrentState;
            }
            // The setter is protected, so code outside the class hierarchy changes the state only
            // through SetCurrentState. That call still runs the full comparison, hook and event
            // sequence below.
            protected set
            {
                IFWMediaState refOldValue = this.m_refCurrentState;
                // An equal value leaves without running the hook, the notification or the event.
                // Reporting Playing twice in a row therefore raises the Playing tree event only
                // once, on the first transition.
                if (this.m_refCurrentState != value)
                {
                    this.m_refCurrentState = value;
                    // The hook runs after the field is stored and before NotifyPropertyChanged.
                    // Paused and Playing tree handlers already read the new CurrentState, and they
                    // run before PropertyChanged listeners and CurrentStateChanged subscribers
                    // hear of the change.
                    this.HandleCurrentStateChanged(refOldValue, this.m_refCurrentState);
                    this.NotifyPropertyChanged("CurrentState");
                    this.RaiseCurrentStateChanged(refOldValue, this.m_refCurrentState);
                }
            }
        }

        /// <summary>
        /// Plain typed .NET event delivered only to direct subscribers of this instance. It is not
        /// routed through the view-model tree the way the Paused and Playing tree events raised
        /// from the hook are.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWMediaState> CurrentStateChanged;
        /// <summary>
        /// This is the raise pattern shared by every typed changed event in the class. With no
        /// subscriber the delegate is null and nothing happens. Otherwise each subscriber receives
        /// this instance as sender and an args object holding the old and the new value.
        /// </summary>
        protected void RaiseCurrentStateChanged(IFWMediaState refOldValue, IFWMediaState refNewValue)
        {
            if (this.CurrentStateChanged != null)
            {
                this.CurrentStateChanged(this, new IFWPropertyChangedEventArgs<IFWMediaState>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Only two states are translated into tree events: Paused raises Paused and Playing raises
        /// Playing. Any other IFWMediaState value falls through the switch with no routed event.
        /// For example, Playing to Paused raises Paused, while Paused to Paused never reaches this
        /// method because the setter filters equal values. An override that skips the base call
        /// stops both tree events.
        /// </summary>
        protected virtual void HandleCurrentStateChanged(IFWMediaState refOldValue, IFWMediaState refNewValue)
        {
            switch (refNewValue)
            {
                case IFWMediaState.Paused:
                {
                    this.RaisePaused();
                    break;
                }
                case IFWMediaState.Playing:
                {
                    this.RaisePlaying();
                    break;
                }
            }
        }

        #endregion CurrentState

        #region Position

        /// <summary>
        /// Playback position kept by the view model. It starts at zero and is moved either by
        /// SetTimeline or by whatever assigns Position directly.
        /// </summary>
        protected TimeSpan m_refPosition = TimeSpan.Zero;

        /// <summary>
        /// The position time of the media element.
        /// </summary>
        [IFWComposer(Category = "Audio", DisplayedName = "Current time", IsBrowsable = true, IsReadOnly = true)]
        [IFWViewModelInterfaceProperty]
        public TimeSpan Position
        {
            get
            {
                return this.m_refPosition;
            }
            // The public setter checks no bounds against the media duration; only SetTimeline does
            // that. A direct assignment also raises no ReachedTime, only the notification and
            // PositionChanged.
            set
            {
                TimeSpan refOldValue = this.m_refPosition;
                // TimeSpan equality compares exact tick counts, so positions that differ by a
                // single tick count as a change and raise the events.
                if (this.m_refPosition != value)
                {
                    this.m_refPosition = value;
                    this.HandlePositionChanged(refOldValue, this.m_refPosition);
                    this.NotifyPropertyChanged("Position");
                    this.RaisePositionChanged(refOldValue, this.m_refPosition);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<TimeSpan> PositionChanged;
        protected void RaisePositionChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (this.PositionChanged != null)
            {
                this.PositionChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty virtual hook, called after the new position is stored and before PropertyChanged
        /// is sent, for subclasses that need to react first.
        /// </summary>
        protected virtual void HandlePositionChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }

        #endregion Position

        #region Autoplay

        /// <summary>
        /// Autoplay starts off (false). TurnAutoPlayModeOn and TurnAutoPlayModeOff write it through
        /// the setter, so their calls notify like any other assignment.
        /// </summary>
        protected bool m_refAutoplay;

        /// <summary>
        /// Indicates whether the audio will play as it is being loaded.
        /// </summary>
        [IFWComposer(DisplayedName = "Autoplay", IsBrowsable = true, Category = "Audio")]
        [IFWViewModelInterfaceProperty]
        public bool Autoplay
        {
            get
            {
                return m_refAutoplay;
            }
            set
            {
                bool refOldValue = this.m_refAutoplay;
                // Same guard as the other boolean properties: assigning the current value does
                // nothing, so the hook and AutoplayChanged fire only on a real toggle.
                if (this.m_refAutoplay != value)
                {
                    this.m_refAutoplay = value;
                    // The hook sees the value already stored in the field, and runs before
                    // PropertyChanged listeners are notified.
                    this.HandleAutoplayChanged(refOldValue, this.m_refAutoplay);
                    this.NotifyPropertyChanged("Autoplay");
                    this.RaiseAutoplayChanged(refOldValue, this.m_refAutoplay);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AutoplayChanged;
        protected void RaiseAutoplayChanged(bool refOldValue, bool refNewValue)
        {
            if (this.AutoplayChanged != null)
            {
                this.AutoplayChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleAutoplayChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion Autoplay

        #region AutoplayOnRewind

        /// <summary>
        /// Unlike Autoplay, this flag starts as true. A freshly built view model therefore has
        /// AutoplayOnRewind set until it is turned off.
        /// </summary>
        protected bool m_refAutoplayOnRewind = true;

        /// <summary>
        /// Indicates whether playback will resume after a rewind.
        /// </summary>
        [IFWComposer(DisplayedName = "Autoplay on rewind", IsBrowsable = true, Category = "Audio")]
        [IFWViewModelInterfaceProperty]
        public bool AutoplayOnRewind
        {
            get
            {
                return m_refAutoplayOnRewind;
            }
            set
            {
                bool refOldValue = this.m_refAutoplayOnRewind;
                if (this.m_refAutoplayOnRewind != value)
                {
                    this.m_refAutoplayOnRewind = value;
                    // Empty virtual hook called between storing the value and notifying, the same
                    // position as the hooks of the other settings.
                    this.HandleAutoplayOnRewindChanged(refOldValue, this.m_refAutoplayOnRewind);
                    this.NotifyPropertyChanged("AutoplayOnRewind");
                    this.RaiseAutoplayOnRewindChanged(refOldValue, this.m_refAutoplayOnRewind);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AutoplayOnRewindChanged;
        protected void RaiseAutoplayOnRewindChanged(bool refOldValue, bool refNewValue)
        {
            if (this.AutoplayOnRewindChanged != null)
            {
                this.AutoplayOnRewindChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleAutoplayOnRewindChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion AutoplayOnRewind

        #region PlayLoop

        /// <summary>
        /// Loop flag, false by default. TurnLoopModeOn and TurnLoopModeOff write it through the
        /// property so that the hook, notification and PlayLoopChanged run.
        /// </summary>
        protected bool m_refPlayLoop;

        /// <summary>
        /// Indicates whether the media will start over again every time it is finished.
        /// </summary>
        [IFWComposer(DisplayedName = "Play loop", IsBrowsable = true, Category = "Audio")]
        [IFWViewModelInterfaceProperty]
        public bool PlayLoop
        {
            get
            {
                return m_refPlayLoop;
            }
            set
            {
                bool refOldValue = this.m_refPlayLoop;
                if (this.m_refPlayLoop != value)
                {
                    // When the field is stored, no playback action follows here. Whatever listens
                    // to PlayLoopChanged or PropertyChanged has to apply the new looping mode.
                    this.m_refPlayLoop = value;
                    this.HandlePlayLoopChanged(refOldValue, this.m_refPlayLoop);
                    this.NotifyPropertyChanged("PlayLoop");
                    this.RaisePlayLoopChanged(refOldValue, this.m_refPlayLoop);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> PlayLoopChanged;
        protected void RaisePlayLoopChanged(bool refOldValue, bool refNewValue)
        {
            if (this.PlayLoopChanged != null)
            {
                this.PlayLoopChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandlePlayLoopChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion PlayLoop

        #region SoundDevice

        /// <summary>
        /// Starts at -1. The setter applies no range check, so any int, negative or beyond the
        /// device count, is stored and announced as given.
        /// </summary>
        protected int m_nSoundDevice = -1;

        /// <summary>
        /// Index of the sound device for the selected source.
        /// </summary>
        [IFWComposer(DisplayedName = "Output sound device", IsBrowsable = false, Category = "Sound")]
        [IFWViewModelInterfaceProperty]
        public int SoundDevice
        {
            get
            {
                return m_nSoundDevice;
            }
            set
            {
                int refOldValue = this.m_nSoundDevice;
                if (this.m_nSoundDevice != value)
                {
                    this.m_nSoundDevice = value;
                    // Empty virtual hook on a device change, run before the notification. It is
                    // the place for a subclass to react before PropertyChanged is raised.
                    this.HandleSoundDeviceChanged(refOldValue, this.m_nSoundDevice);
                    this.NotifyPropertyChanged("SoundDevice");
                    this.RaiseSoundDeviceChanged(refOldValue, this.m_nSoundDevice);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<int> SoundDeviceChanged;
        protected void RaiseSoundDeviceChanged(int refOldValue, int refNewValue)
        {
            if (this.SoundDeviceChanged != null)
            {
                this.SoundDeviceChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleSoundDeviceChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion SoundDevice

        #region LoadSource

        /// <summary>
        /// True by default, so the source is flagged for loading unless set false. This class only
        /// stores and announces the flag; it never reads it.
        /// </summary>
        protected bool m_refLoadSource = true;

        /// <summary>
        /// Indicates if the source of the media should be loaded.
        /// </summary>
        [IFWComposer(DisplayedName = "Load source", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public bool LoadSource
        {
            get
            {
                return m_refLoadSource;
            }
            set
            {
                bool refOldValue = this.m_refLoadSource;
                if (this.m_refLoadSource != value)
                {
                    this.m_refLoadSource = value;
                    this.HandleLoadSourceChanged(refOldValue, this.m_refLoadSource);
                    this.NotifyPropertyChanged("LoadSource");
                    this.RaiseLoadSourceChanged(refOldValue, this.m_refLoadSource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> LoadSourceChanged;
        protected void RaiseLoadSourceChanged(bool refOldValue, bool refNewValue)
        {
            if (this.LoadSourceChanged != null)
            {
                this.LoadSourceChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleLoadSourceChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion LoadSource

        #region PauseWhenHidden

        /// <summary>
        /// False by default. The property is virtual, so a subclass can override it, unlike most
        /// settings here.
        /// </summary>
        protected bool m_refPauseWhenHidden;

        /// <summary>
        /// Indicates if the media is paused when the current display is not the media.
        /// </summary>
        [IFWComposer(DisplayedName = "Pause when hidden", IsBrowsable = true, Category = "Audio")]
        [IFWViewModelInterfaceProperty]
        public virtual bool PauseWhenHidden
        {
            get
            {
                return m_refPauseWhenHidden;
            }
            set
            {
                bool refOldValue = this.m_refPauseWhenHidden;
                // This setter compares with the saved old value instead of the field, which gives
                // the same result. It has no Handle hook, so reacting means overriding the
                // property or subscribing to PauseWhenHiddenChanged.
                if (refOldValue != value)
                {
                    this.m_refPauseWhenHidden = value;
                    this.NotifyPropertyChanged("PauseWhenHidden");
                    this.RaisePauseWhenHiddenChanged(refOldValue, this.m_refPauseWhenHidden);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> PauseWhenHiddenChanged;
        protected void RaisePauseWhenHiddenChanged(bool refOldValue, bool refNewValue)
        {
            if (this.PauseWhenHiddenChanged != null)
            {
                this.PauseWhenHiddenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion PauseWhenHidden

        #region Volume

        /// <summary>
        /// Lower and upper bounds of the volume range. They are shared by ValidateVolumeChange, the
        /// range attribute on Volume and the range attribute on the SetVolume argument, so changing
        /// them moves all three together.
        /// </summary>
        private const Double c_dVOLUME_MINIMUM = 0.0;
        private const Double c_dVOLUME_MAXIMUM = 1.0;

        /// <summary>
        /// Volume starts at the upper bound, 1.0.
        /// </summary>
        protected double m_refVolume = 1.0;

        [IFWComposer(DisplayedName = "Volume", IsBrowsable = true, Category = "Audio")]
        [IFWComposerRangeConstraint(Max = c_dVOLUME_MAXIMUM, Min = c_dVOLUME_MINIMUM, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        public virtual double Volume
        {
            get
            {
                return m_refVolume;
            }
            // Volume has no Handle hook. ValidateVolumeChange alone decides whether a value is
            // stored, and the change is announced through the VolumeChanged tree event instead of
            // a plain typed event.
            set
            {
                Double dOldVolume = this.m_refVolume;
                // When validation fails, the field keeps its old value and neither the
                // notification nor VolumeChanged is raised. A caller that assigns an out-of-range
                // value gets no exception and sees the old Volume.
                if (this.ValidateVolumeChange(dOldVolume, value))
                {
                    this.m_refVolume = value;
                    this.NotifyPropertyChanged("Volume");
                    this.RaiseVolumeChanged(dOldVolume, this.m_refVolume);
                }
            }
        }

        /// <summary>
        /// Returns true only for a value that differs from the current one by IFWMathHelper.Equal
        /// and lies inside the range. From 0.5, a request of 0.5 is refused silently, 0.8 is
        /// accepted and 1.2 is logged and refused. The method is virtual, so a subclass can widen
        /// or narrow the accepted values.
        /// </summary>
        protected virtual Boolean ValidateVolumeChange(Double refOldValue, Double refRequestedValue)
        {
            // Same value
            if (IFWMathHelper.Equal(refOldValue, refRequestedValue))
            {
                // No change
                return false;
            }

            // The out-of-range branch only writes a debug log entry. The actual refusal comes from
            // the return statement below, so removing the log does not change which values are
            // accepted.
            if (refRequestedValue < c_dVOLUME_MINIMUM || refRequestedValue > c_dVOLUME_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(
                    this.ServicesLocator,
                    "Volume is not within the interval [" + c_dVOLUME_MINIMUM + "," + c_dVOLUME_MAXIMUM + "]",
                    IFWLogPriority.Medium);
            }

            // Both bounds are inclusive, so 0.0 and 1.0 pass. NaN fails both comparisons, so it is
            // neither logged nor accepted.
            return refRequestedValue >= c_dVOLUME_MINIMUM && refRequestedValue <= c_dVOLUME_MAXIMUM;
        }

        #endregion Volume

        #region Speed

        /// <summary>
        /// Bounds used only by ValidateSpeedChange. The range attribute on Speed sets its own
        /// literal maximum of 2, so the editor range and the setter range are defined separately
        /// and changing one does not change the other.
        /// </summary>
        private const Double c_dSPEED_MINIMUM = 0.5;
        private const Double c_dSPEED_MAXIMUM = 4.0;

        /// <summary>
        /// Normal speed, 1.0, is the starting value.
        /// </summary>
        protected double m_refSpeed = 1.0;

        [IFWComposer(DisplayedName = "Speed", IsBrowsable = true, Category = "Audio")]
        [IFWComposerRangeConstraint(Max = 2, Min = c_dSPEED_MINIMUM, Precision = 0.2)]
        [IFWViewModelInterfaceProperty]
        public virtual double Speed
        {
            get
            {
                return m_refSpeed;
            }
            // Like Volume, Speed has no Handle hook. Unlike Volume, its change is announced
            // through the plain SpeedChanged event, not a routed tree event.
            set
            {
                Double dOldSpeed = this.m_refSpeed;
                if (this.ValidateSpeedChange(dOldSpeed, value))
                {
                    this.m_refSpeed = value;
                    this.NotifyPropertyChanged("Speed");
                    this.RaiseSpeedChanged(dOldSpeed, this.m_refSpeed);
                }
            }
        }

        /// <summary>
        /// Typed event for direct subscribers, raised only after ValidateSpeedChange accepted the
        /// value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Double> SpeedChanged;

        protected void RaiseSpeedChanged(Double refOldValue, Double refNewValue)
        {
            if (this.SpeedChanged != null)
            {
                this.SpeedChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Accepts a value that differs from the current speed and lies in the closed interval 0.5
        /// to 4.0. From 1.0, a request of 3.0 is accepted, 0.4 and 5.0 are logged and refused, and
        /// 1.0 is refused silently as no change.
        /// </summary>
        protected virtual Boolean ValidateSpeedChange(Double refOldValue, Double refRequestedValue)
        {
            // Same value
            if (IFWMathHelper.Equal(refOldValue, refRequestedValue))
            {
                // No change
                return false;
            }

            // Logging only, as with volume; the return below makes the decision.
            if (refRequestedValue < c_dSPEED_MINIMUM || refRequestedValue > c_dSPEED_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(
                    this.ServicesLocator,
                    "Speed is not within the interval [" + c_dSPEED_MINIMUM + "," + c_dSPEED_MAXIMUM + "]",
                    IFWLogPriority.Medium);
            }

            // Inclusive bounds, so exactly 0.5 and exactly 4.0 are accepted.
            return refRequestedValue >= c_dSPEED_MINIMUM && refRequestedValue <= c_dSPEED_MAXIMUM;
        }

        #endregion Speed

        /// <summary>
        /// Initializes a new instance of the IFWDefaultAudioViewVM class.
        /// </summary>
        public IFWDefaultAudioViewVM()
        {
            // Snapshots are switched off at construction, through the base class flag
            // IsSnapshotEnabled.
            this.IsSnapshotEnabled = false;
        }

        #region Events

        /// <summary>
        /// Static, so one IFWTreeEvent instance is shared by all audio view models and serves as
        /// the key under which the base class registers MediaEnded handlers. It is declared with
        /// bubbling routing, which the tree event attribute on the event repeats.
        /// </summary>
        public static readonly IFWTreeEvent MediaEndedTreeEvent = new IFWTreeEvent("MediaEnded", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Raised when end of the audio has been reached.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent]
        [Obsolete("'MediaEnded' event (=trigger) is deprecated, use 'Ended' instead")]
        public event IFWTreeEventHandler MediaEnded
        {
            // The handler is not kept in a delegate field here; it is registered with the base
            // tree-event machinery under the static key, and remove must pass the same key to
            // unregister it.
            add
            {
                base.AddTreeEventHandler(IFWDefaultAudioViewVM.MediaEndedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWDefaultAudioViewVM.MediaEndedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises only the MediaEnded tree event, with this instance as source. Ended is a separate
        /// tree event, so whatever signals the end of playback must call both methods for
        /// subscribers of each to be reached.
        /// </summary>
        public void RaiseMediaEnded()
        {
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultAudioViewVM.MediaEndedTreeEvent, this));
        }

        /// <summary>
        /// Static key for the Ended tree event, the replacement named by the obsolete attribute on
        /// MediaEnded. It also uses bubbling routing.
        /// </summary>
        public static readonly IFWTreeEvent EndedTreeEvent = new IFWTreeEvent("Ended", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Raised when end of the audio has been reached.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when end of the audio has been reached.")]
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Ends", Description = "Raised when end of the audio has been reached.", IsBrowsable = true)]
        public event IFWTreeEventHandler Ended
        {
            add
            {
                // Handlers are kept by the base class under EndedTreeEvent, the same key that
                // RaiseEnded passes in its args.
                base.AddTreeEventHandler(IFWDefaultAudioViewVM.EndedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWDefaultAudioViewVM.EndedTreeEvent, value);
            }
        }

        public void RaiseEnded()
        {
            // Public, so the side that plays the media can report the end. Nothing in this class
            // calls it on its own.
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultAudioViewVM.EndedTreeEvent, this));
        }

        /// <summary>
        /// Static key for the Paused tree event. In this class it is raised only from
        /// HandleCurrentStateChanged, when CurrentState becomes Paused.
        /// </summary>
        public static readonly IFWTreeEvent PausedTreeEvent = new IFWTreeEvent("Paused", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Raised when the audio has been paused.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the audio has been paused.")]
        [IFWComposer(Category = "Audio", DisplayedName = "Is paused", Description = "Raised when the audio has been paused.", IsBrowsable = true)]
        public event IFWTreeEventHandler Paused
        {
            add
            {
                // Registration goes through the base class under PausedTreeEvent. Removal needs
                // the same handler instance to match.
                base.AddTreeEventHandler(IFWDefaultAudioViewVM.PausedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWDefaultAudioViewVM.PausedTreeEvent, value);
            }
        }
        protected void RaisePaused()
        {
            // Protected, unlike RaiseEnded: Paused comes from a state transition reported through
            // SetCurrentState, not from calling Pause(), which only raises PauseRequested.
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultAudioViewVM.PausedTreeEvent, this));
        }

        /// <summary>
        /// Static key for the Playing tree event, raised from the state hook when CurrentState
        /// becomes Playing.
        /// </summary>
        public static readonly IFWTreeEvent PlayingTreeEvent = new IFWTreeEvent("Playing", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Raised when the audio begins to play.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the audio begins to play.")]
        [IFWComposer(Category = "Audio", DisplayedName = "Starts to play", Description = "Raised when the audio begins to play.", IsBrowsable = true)]
        public event IFWTreeEventHandler Playing
        {
            add
            {
                base.AddTreeEventHandler(IFWDefaultAudioViewVM.PlayingTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWDefaultAudioViewVM.PlayingTreeEvent, value);
            }
        }
        protected void RaisePlaying()
        {
            // Like RaisePaused, it is reached only through a CurrentState change to Playing, so a
            // Play() call that no subscriber acts on never raises it.
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultAudioViewVM.PlayingTreeEvent, this));
        }

        /// <summary>
        /// Static key for the Looped tree event. Setting PlayLoop does not raise it; it exists for
        /// reporting each completed loop.
        /// </summary>
        public static readonly IFWTreeEvent LoopedTreeEvent = new IFWTreeEvent("Looped", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Raised when the audio has looped.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the audio has looped.")]
        [IFWComposer(Category = "Audio", DisplayedName = "Loops", Description = "Raised when the audio has looped.", IsBrowsable = true)]
        public event IFWTreeEventHandler Looped
        {
            add
            {
                base.AddTreeEventHandler(IFWDefaultAudioViewVM.LoopedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWDefaultAudioViewVM.LoopedTreeEvent, value);
            }
        }

        public void RaiseLooped()
        {
            // Public, so the side that loops the media reports every loop here. This class never
            // calls it itself.
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultAudioViewVM.LoopedTreeEvent, this));
        }

        /// <summary>
        /// Static key for the Rewound tree event, which reports a completed rewind. It is distinct
        /// from RewindRequested, which only asks for one.
        /// </summary>
        public static readonly IFWTreeEvent RewoundTreeEvent = new IFWTreeEvent("Rewound", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Raised when the audio has been rewound.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the audio has been rewound.")]
        [IFWComposer(Category = "Audio", DisplayedName = "Is rewound", Description = "Raised when the audio has been rewound.", IsBrowsable = true)]
        public event IFWTreeEventHandler Rewound
        {
            add
            {
                base.AddTreeEventHandler(IFWDefaultAudioViewVM.RewoundTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWDefaultAudioViewVM.RewoundTreeEvent, value);
            }
        }

        public void RaiseRewound()
        {
            // Public report method. Rewind() raises RewindRequested and not this, so Rewound
            // subscribers hear nothing until the rewind has been carried out and reported.
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultAudioViewVM.RewoundTreeEvent, this));
        }

        /// <summary>
        /// Raised when the volume has been changed.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the volume has been changed.")]
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Volume is changed", Description = "Raised when the volume has been changed.", IsBrowsable = true)]
        public event IFWVolumeChangedTreeEventHandler VolumeChanged
        {
            // The routing key for volume changes is defined on IFWVolumeChangedTreeEventArgs
            // rather than in a static field of this class, so the args type and the registration
            // share it.
            add
            {
                base.AddTreeEventHandler(IFWVolumeChangedTreeEventArgs.VOLUME_CHANGED, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWVolumeChangedTreeEventArgs.VOLUME_CHANGED, value);
            }
        }
        protected void RaiseVolumeChanged(Double dOldVolume, Double dNewVolume)
        {
            // Within this class only the Volume setter calls this, after validation has passed.
            // Subscribers therefore receive only accepted values inside the volume range, together
            // with the previous volume.
            this.RaiseEvent(new IFWVolumeChangedTreeEventArgs(this, dOldVolume, dNewVolume));
        }

        /// <summary>
        /// Static key for the TimelineMoved tree event, which is meant for moves made by the user.
        /// SetTimeline does not raise it; it raises ReachedTime instead.
        /// </summary>
        public static readonly IFWTreeEvent TimelineMovedTreeEvent = new IFWTreeEvent("TimelineMoved", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Raised when the timeline has been moved by the user.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the timeline has been moved by the user.")]
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Timeline is moved", Description = "Raised when the timeline has been moved by the user.", IsBrowsable = true)]
        public event IFWTreeEventHandler TimelineMoved
        {
            add
            {
                base.AddTreeEventHandler(IFWDefaultAudioViewVM.TimelineMovedTreeEvent, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWDefaultAudioViewVM.TimelineMovedTreeEvent, value);
            }
        }

        public void RaiseTimelineMoved()
        {
            // Public, so the control bar side can report a user drag of the timeline. Position
            // itself is not changed here.
            this.RaiseEvent(new IFWTreeEventArgs(IFWDefaultAudioViewVM.TimelineMovedTreeEvent, this));
        }

        /// <summary>
        /// Raised when the time has been changed.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the time has been changed.")]
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Reaches time", Description = "Raised when the time has been changed.", IsBrowsable = true)]
        public event IFWReachedTimeTreeEventHandler ReachedTime
        {
            add
            {
                // The key lives on IFWReachedTimeTreeEventArgs, like the volume key, so handlers
                // and raised args agree on one event.
                base.AddTreeEventHandler(IFWReachedTimeTreeEventArgs.REACHED_TIME, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWReachedTimeTreeEventArgs.REACHED_TIME, value);
            }
        }

        /// <summary>
        /// Routes the given time in the args, with this instance as source. SetTimeline passes the
        /// new Position; any other caller may pass an arbitrary time, since nothing here compares
        /// it to Position.
        /// </summary>
        public void RaiseReachedTime(TimeSpan refTime)
        {
            this.RaiseEvent(new IFWReachedTimeTreeEventArgs(this, refTime));
        }

        /// <summary>
        /// Raised when a snapshot is taken
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "a snapshot is taken")]
        [IFWComposer(Category = "Snapshot", DisplayedName = "Snapshot is taken", Description = "Raised when a snapshot is taken", IsBrowsable = false)]
        public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            // Override of the base snapshot event, keyed by
            // IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN. Subscriptions are accepted even though
            // the constructor turns snapshots off.
            add
            {
                base.AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
            remove
            {
                base.RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value);
            }
        }

        #endregion Events

        #region EventHandlers

        #region PlayRequested

        /// <summary>
        /// Plain request event for the component that owns the actual player. The view model plays
        /// nothing itself, so Play() has no effect unless something subscribes here.
        /// </summary>
        public event EventHandler PlayRequested;
        protected void RaisePlayRequested()
        {
            if (this.PlayRequested != null)
            {
                // The args argument is null, not EventArgs.Empty, so handlers must not read
                // anything from the args they receive.
                this.PlayRequested(this, null);
            }
        }

        #endregion PlayRequested

        #region PauseRequested

        /// <summary>
        /// Request to pause, raised by Pause(). Paused as a tree event follows only once the new
        /// state is reported through SetCurrentState.
        /// </summary>
        public event EventHandler PauseRequested;
        protected void RaisePauseRequested()
        {
            if (this.PauseRequested != null)
            {
                // Same null args as the other request events.
                this.PauseRequested(this, null);
            }
        }
        #endregion PauseRequested

        #region StopRequested

        /// <summary>
        /// Request to stop. No Stopped tree event exists in this class, so confirming a stop is
        /// left to state or position reports from the subscriber.
        /// </summary>
        public event EventHandler StopRequested;
        protected void RaiseStopRequested()
        {
            if (this.StopRequested != null)
            {
                this.StopRequested(this, null);
            }
        }

        #endregion StopRequested

        #region RewindRequested

        /// <summary>
        /// Request to rewind, raised by Rewind(). Completion is reported back through RaiseRewound.
        /// </summary>
        public event EventHandler RewindRequested;
        protected void RaiseRewindRequested()
        {
            if (this.RewindRequested != null)
            {
                // Null args, as for the other three request events.
                this.RewindRequested(this, null);
            }
        }
        #endregion RewindRequested

        #endregion EventHandlers

        #region Method

        /// <summary>
        /// Play the audio.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Play", Description = "Play the audio.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Play the audio.")]
        public void Play()
        {
            // Does not change CurrentState. With no PlayRequested subscriber the call is a no-op,
            // and the Playing tree event fires only after SetCurrentState reports Playing.
            this.RaisePlayRequested();
        }

        /// <summary>
        /// Pause the audio.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Pause", Description = "Pause the audio.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Pause the audio.")]
        public void Pause()
        {
            // Only raises PauseRequested; CurrentState stays as it is until the subscriber reports
            // the new state.
            this.RaisePauseRequested();
        }

        /// <summary>
        /// Stop the audio.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Stop", Description = "Stop the audio.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Stop the audio.")]
        public void Stop()
        {
            // Only raises StopRequested. Position and CurrentState remain unchanged until reported
            // back.
            this.RaiseStopRequested();
        }

        /// <summary>
        /// Rewind the audio to the beginning.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Rewind", Description = "Rewind the audio to the beginning.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Rewind the audio to the beginning.")]
        public void Rewind()
        {
            // Only raises RewindRequested. Position is not reset to zero here; that is left to the
            // subscriber and to later reports such as RaiseRewound.
            this.RaiseRewindRequested();
        }

        /// <summary>
        /// Turn Loop mode on.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = "Loop", Family = " ", DisplayedName = "Turn Loop mode on", Description = "Turn Loop mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Loop mode on.")]
        public void TurnLoopModeOn()
        {
            // Goes through the property, so a call when looping is already on changes nothing and
            // raises no events.
            this.PlayLoop = true;
        }

        /// <summary>
        /// Turn Loop mode off.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = "Loop", Family = " ", DisplayedName = "Turn Loop mode off", Description = "Turn Loop mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Loop mode off.")]
        public void TurnLoopModeOff()
        {
            // Same path as TurnLoopModeOn: a second call with loop already off is filtered by the
            // setter.
            this.PlayLoop = false;
        }

        /// <summary>
        /// Turn Autoplay mode on.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = "Autoplay", Family = " ", DisplayedName = "Turn Autoplay mode on", Description = "Turn Autoplay mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Autoplay mode on.")]
        public void TurnAutoPlayModeOn()
        {
            // Written through the property so that listeners are notified. A repeated call is
            // ignored by the setter comparison.
            this.Autoplay = true;
        }

        /// <summary>
        /// Turn Autoplay mode off.
        /// </summary>
        [IFWComposer(Category = "Audio", SubCategory = "Autoplay", Family = " ", DisplayedName = "Turn Autoplay mode off", Description = "Turn Autoplay mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Autoplay mode off.")]
        public void TurnAutoPlayModeOff()
        {
            // Repeated calls with Autoplay already off do nothing, as the setter filters equal
            // values.
            this.Autoplay = false;
        }

        /// <summary>
        /// Set a playback position on the timeline.
        /// </summary>
        /// <param name="refPosition">Desired position of the audio.</param>
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Set timeline", Description = "Set a playback position on the timeline.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set a playback position on the timeline.")]
        public void SetTimeline([IFWViewModelInterfaceMethodArgument(Description = "Desired position of the audio", DefaultValueResourceName = "DEFAULT_TIMESPAN", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))]
        [IFWComposer(DisplayedName = "Position")] TimeSpan refPosition)
        {
            // Without a domain component there is no duration to check against, so the request is
            // dropped silently, with no log entry and no event.
            if (this.DomainComponent == null)
            {
                return;
            }

            // The comparison is inclusive, so exactly the duration is accepted. With a duration of
            // 00:03:00, a request of 00:02:30 moves Position to 00:02:30 and routes ReachedTime
            // with that time.
            if (refPosition <= this.DomainComponent.Duration)
            {
                this.Position = refPosition;
                // Raised even when Position already held this value and the setter therefore sent
                // no notification, so ReachedTime fires on every accepted call.
                this.RaiseReachedTime(this.Position);
            }
            else
            {
                // A request past the duration, for example 00:03:10 against 00:03:00, leaves
                // Position unchanged and only writes an error log entry with both values.
                IFWLoggerHelper.WriteErrorEntry(
                 this.ServicesLocator,
                 "SetTimeline (Audio): you can't set the position at '" + refPosition +
                 "' because the duration of the audio is only '" + this.DomainComponent.Duration + "'",
                 IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Set volume of the audio.
        /// </summary>
        /// <param name="dVolume">Volume of the audio.</param>
        /// <param name="dDuration">Duration.</param>
        /// <param name="eTweeningTypes">Tweening type.</param>
        /// <param name="nRunningCount">Running count.</param>
        /// <param name="eRepeatBehavior">Repeat behavior.</param>
        /// <param name="dDelayBeforeRepeat">Delay before repeat.</param>
        /// <param name="bResetAtEnd">Reset at end.</param>
        [IFWComposerAnimatedAction(ImpactedProperties = new string[] { "Volume" })]
        [IFWComposer(Category = "Audio", SubCategory = " ", Family = " ", DisplayedName = "Set volume", Description = "Set volume of the audio.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set volume of the audio.")]
        public void SetVolume([IFWViewModelInterfaceMethodArgument(Description = "Volume of the audio", DefaultValue = 0.0)]
        [IFWComposerRangeConstraint(Max = c_dVOLUME_MAXIMUM, Min = c_dVOLUME_MINIMUM, Precision = 0.1)]
        [IFWComposer(DisplayedName = "Volume")] double dVolume,
        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
        [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]
        [IFWComposer(DisplayedName = "Duration (in seconds)")] double dDuration,
        [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)]
        [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
        [IFWComposer(DisplayedName = "Tweening type")] IFWTweeningTypes eTweeningTypes,
        [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)] [IFWComposer(DisplayedName = "Running count")][IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)] long nRunningCount,
        [IFWComposer(DisplayedName = "Repeat behavior")]
        [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)] IFWAnimationRepeatBehaviors eRepeatBehavior,
        [IFWComposer(DisplayedName = "Delay before repeat")]
        [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
        [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)] double dDelayBeforeRepeat,
        [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
        [IFWComposer(DisplayedName = "Reset at end")]
        [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)] bool bResetAtEnd)
        {
            // Builds an animation of the property named by the string "Volume", the same name
            // listed in ImpactedProperties. Renaming Volume breaks both silently. Seconds are
            // turned into ticks of 100 ns: a duration of 0.5 s becomes 5,000,000 ticks, and a
            // delay of 0 becomes 0 ticks.
            IFWDoubleAnimationTask animationTask = new IFWDoubleAnimationTask(0, this, "Volume", dVolume, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            // The scheduler is resolved from ServicesLocator on every call and only receives the
            // task. SetVolume returns at once, and the volume changes later as the scheduler runs
            // the task, not before this method returns.
            this.ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(animationTask);
        }

        /// <summary>
        /// Take a snapshot.
        /// </summary>
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the asset for export.", IsBrowsable = false)]
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        public override void TakeSnapshot()
        {
            // Forwards to the base implementation, with the snapshot flag left false by the
            // constructor unless something sets it again.
            base.TakeSnapshot();
        }

        #endregion Method

        #region Helper

        /// <summary>
        /// Public entry point for reporting the media state, needed because the CurrentState setter
        /// is protected. It goes through the full setter sequence, including the Paused and Playing
        /// tree events.
        /// </summary>
        public void SetCurrentState(IFWMediaState refState)
        {
            this.CurrentState = refState;
        }

        #endregion Helper

        #region Tools

        #region IsToolActivated

        /// <summary>
        /// Starts false. It is stored behind a virtual validation and a hook, unlike the simpler
        /// display flags of this class.
        /// </summary>
        protected Boolean m_refIsToolActivated;

        public bool IsToolActivated
        {
            get
            {
                return this.m_refIsToolActivated;
            }
            set
            {
                bool refOldValue = this.m_refIsToolActivated;
                // Validation runs before anything else, so an override of
                // ValidateIsToolActivatedChange can refuse a toggle and leave the field, the hook
                // and both events untouched.
                if (this.ValidateIsToolActivatedChange(refOldValue, value))
                {
                    this.m_refIsToolActivated = value;
                    this.HandleIsToolActivatedChanged(refOldValue, this.m_refIsToolActivated);
                    this.NotifyPropertyChanged("IsToolActivated");
                    this.RaiseIsToolActivatedChanged(refOldValue, this.m_refIsToolActivated);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> IsToolActivatedChanged;

        protected void RaiseIsToolActivatedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.IsToolActivatedChanged != null)
            {
                this.IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Default rule: accept any value that differs from the current one. For a bool this
        /// accepts only a real toggle.
        /// </summary>
        protected virtual Boolean ValidateIsToolActivatedChange(Boolean refOldValue, Boolean refRequestedValue)
        {
            return !refOldValue.Equals(refRequestedValue);
        }

        /// <summary>
        /// Empty virtual hook run after storing the flag and before notifying listeners.
        /// </summary>
        protected virtual void HandleIsToolActivatedChanged(Boolean refOldValue, Boolean refNewValue)
        {
        }

        #endregion IsToolActivated

        #region Color

        /// <summary>
        /// No initializer here, unlike TextColor and the button colors, so Color starts at the
        /// type's default until something assigns it.
        /// </summary>
        protected IFWColor m_refColor;

        /// <summary>
        /// Color of the tool.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Color", IsBrowsable = false, Category = "Appearance")]
        public virtual IFWColor Color
        {
            get
            {
                return this.m_refColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refColor;
                // The assigned value is stored only when ValidateColorChange accepts it. A refused
                // value is logged there and the field keeps the previous color.
                if (this.ValidateColorChange(refOldValue, value))
                {
                    this.m_refColor = value;
                    this.NotifyPropertyChanged("Color");
                    this.RaiseColorChanged(refOldValue, this.m_refColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;
        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ColorChanged != null)
            {
                this.ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Checks only the format: the requested value's ToString must match IFWColor.ColorRegex.
        /// There is no comparison with the old value, so assigning an equal color still passes, and
        /// the setter notifies and raises ColorChanged again.
        /// </summary>
        protected virtual Boolean ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            Boolean bIsValid;
            // The regex is applied to the string form of the color, so the check depends on what
            // IFWColor.ToString produces.
            bIsValid = IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString());
            if (!bIsValid)
            {
                IFWLoggerHelper.WriteDebugEntry(
                    this.ServicesLocator,
                    "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Medium);
            }
            // The result alone decides acceptance. A mismatch has already been logged at debug
            // level above.
            return bIsValid;
        }

        #endregion Color

        #endregion Tools

        #region Controls

        #region ShowControls

        /// <summary>
        /// Shown by default (true). The setter only stores and announces the flag; the control bar
        /// itself reacts to the notification.
        /// </summary>
        protected Boolean m_refShowControls = true;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show controls", IsBrowsable = false, Category = "Controls")]
        public Boolean ShowControls
        {
            get
            {
                return this.m_refShowControls;
            }
            set
            {
                Boolean refOldValue = this.m_refShowControls;

                // Equal assignments are ignored, so ShowControlsChanged fires only on a real
                // toggle.
                if (this.m_refShowControls != value)
                {
                    this.m_refShowControls = value;
                    this.NotifyPropertyChanged("ShowControls");
                    this.RaiseShowControlsChanged(refOldValue, this.m_refShowControls);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ShowControlsChanged;
        protected void RaiseShowControlsChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ShowControlsChanged != null)
            {
                this.ShowControlsChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ShowControls

        #region ShowRewindButton

        /// <summary>
        /// Rewind button visible by default (true).
        /// </summary>
        protected Boolean m_refShowRewindButton = true;

        /// <summary>
        /// Indicates whether the rewind button is visible on the controls bar.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show rewind button", IsBrowsable = false, Category = "Controls")]
        public Boolean ShowRewindButton
        {
            get
            {
                return this.m_refShowRewindButton;
            }
            set
            {
                Boolean refOldValue = this.m_refShowRewindButton;
                // Same equality guard as ShowControls: no event unless the value flips.
                if (this.m_refShowRewindButton != value)
                {
                    this.m_refShowRewindButton = value;
                    this.NotifyPropertyChanged("ShowRewindButton");
                    this.RaiseShowRewindButtonChanged(refOldValue, this.m_refShowRewindButton);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Boolean> ShowRewindButtonChanged;
        protected void RaiseShowRewindButtonChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ShowRewindButtonChanged != null)
            {
                this.ShowRewindButtonChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ShowRewindButton

        #region ShowPositionTrackingBar

        /// <summary>
        /// Timeline hidden by default (false). Setting it true only raises the notification and
        /// ShowPositionTrackingBarChanged; nothing else in this class depends on it.
        /// </summary>
        protected Boolean m_refShowPositionTrackingBar;

        /// <summary>
        /// Indicates whether the timeline is visible on the controls bar.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show timeline", IsBrowsable = true, Category = "Controls")]
        public Boolean ShowPositionTrackingBar
        {
            get
            {
                return this.m_refShowPositionTrackingBar;
            }
            set
            {
                Boolean refOldValue = this.m_refShowPositionTrackingBar;
                if (this.m_refShowPositionTrackingBar != value)
                {
                    this.m_refShowPositionTrackingBar = value;
                    this.NotifyPropertyChanged("ShowPositionTrackingBar");
                    this.RaiseShowPositionTrackingBarChanged(refOldValue, this.m_refShowPositionTrackingBar);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ShowPositionTrackingBarChanged;
        protected void RaiseShowPositionTrackingBarChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ShowPositionTrackingBarChanged != null)
            {
                this.ShowPositionTrackingBarChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ShowPositionTrackingBar

        #region ShowVolumeController

        /// <summary>
        /// Volume control hidden by default (false). It is independent of the Volume value, which
        /// keeps its own validation.
        /// </summary>
        protected Boolean m_refShowVolumeController;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show sound control", IsBrowsable = true, Category = "Controls")]
        public Boolean ShowVolumeController
        {
            get
            {
                return this.m_refShowVolumeController;
            }
            set
            {
                Boolean refOldValue = this.m_refShowVolumeController;
                // No hook and no validation, only the equality guard before storing and
                // announcing.
                if (this.m_refShowVolumeController != value)
                {
                    this.m_refShowVolumeController = value;
                    this.NotifyPropertyChanged("ShowVolumeController");
                    this.RaiseShowVolumeControllerChanged(refOldValue, this.m_refShowVolumeController);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ShowVolumeControllerChanged;
        protected void RaiseShowVolumeControllerChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ShowVolumeControllerChanged != null)
            {
                this.ShowVolumeControllerChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ShowVolumeController

        #region TextColor

        /// <summary>
        /// Starts from the color string given here, so TextColor has a value at construction,
        /// unlike Color.
        /// </summary>
        protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Text color", IsBrowsable = false, Category = "Title")]
        public virtual IFWColor TextColor
        {
            get
            {
                return this.m_refTextColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTextColor;
                // The value is stored only if ValidateTextColorChange returns true. That method is
                // private and non-virtual, so a subclass cannot change this rule the way it can
                // for Color.
                if (this.ValidateTextColorChange(refOldValue, value))
                {
                    this.m_refTextColor = value;
                    this.NotifyPropertyChanged("TextColor");
                    this.RaiseTextColorChanged(refOldValue, this.m_refTextColor);
                }
            }
        }

        /// <summary>
        /// Two checks in order: format first, then equality. A badly formatted value is logged and
        /// refused, and a value equal to the current one by the == operator is refused without a
        /// log entry. Only a well-formed, different color is stored.
        /// </summary>
        private Boolean ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            Boolean bIsValid;
            bIsValid = IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString());
            if (!bIsValid)
            {
                IFWLoggerHelper.WriteDebugEntry(
                    this.ServicesLocator,
                    "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Medium);
                return false;
            }
            // This comparison uses IFWColor's == operator, so what counts as the same color
            // depends on how that type defines the operator.
            if (refOldValue == refRequestedValue)
            {
                return false;
            }
            return true;
        }

        public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;
        protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TextColorChanged != null)
            {
                this.TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion TextColor

        #region ToolButtonsFlat

        /// <summary>
        /// Flat tool-button style, off by default.
        /// </summary>
        protected Boolean m_refToolButtonsFlat;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public Boolean ToolButtonsFlat
        {
            get
            {
                return this.m_refToolButtonsFlat;
            }
            set
            {
                Boolean refOldValue = this.m_refToolButtonsFlat;

                // Equality guard only; the value has no validation.
                if (this.m_refToolButtonsFlat != value)
                {
                    this.m_refToolButtonsFlat = value;
                    this.NotifyPropertyChanged("ToolButtonsFlat");
                    this.RaiseToolButtonsFlatChanged(refOldValue, this.m_refToolButtonsFlat);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ToolButtonsFlatChanged;
        protected void RaiseToolButtonsFlatChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ToolButtonsFlatChanged != null)
            {
                this.ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ToolButtonsFlat

        #region ToolButtonsShadow

        /// <summary>
        /// Tool-button shadow flag, off by default.
        /// </summary>
        protected Boolean m_refToolButtonsShadow;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public Boolean ToolButtonsShadow
        {
            get
            {
                return this.m_refToolButtonsShadow;
            }
            set
            {
                Boolean refOldValue = this.m_refToolButtonsShadow;
                if (this.m_refToolButtonsShadow != value)
                {
                    this.m_refToolButtonsShadow = value;
                    this.NotifyPropertyChanged("ToolButtonsShadow");
                    this.RaiseToolButtonsShadowChanged(refOldValue, this.m_refToolButtonsShadow);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ToolButtonsShadowChanged;
        protected void RaiseToolButtonsShadowChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ToolButtonsShadowChanged != null)
            {
                this.ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ToolButtonsShadow

        #region ToolButtonsRadius

        /// <summary>
        /// Default tool-button radius 5.0.
        /// </summary>
        protected Double m_refToolButtonsRadius = 5.0;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
        public Double ToolButtonsRadius
        {
            get
            {
                return this.m_refToolButtonsRadius;
            }
            set
            {
                Double refOldValue = this.m_refToolButtonsRadius;
                // The comparison goes through IFWMathHelper.Equal instead of ==, so a value the
                // helper treats as equal to the current radius is ignored. The setter applies no
                // range check itself; the range attribute on the property is its only limit.
                if (!IFWMathHelper.Equal(this.m_refToolButtonsRadius, value))
                {
                    this.m_refToolButtonsRadius = value;
                    this.NotifyPropertyChanged("ToolButtonsRadius");
                    this.RaiseToolButtonsRadiusChanged(refOldValue, this.m_refToolButtonsRadius);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Double> ToolButtonsRadiusChanged;
        protected void RaiseToolButtonsRadiusChanged(Double refOldValue, Double refNewValue)
        {
            if (this.ToolButtonsRadiusChanged != null)
            {
                this.ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }

        #endregion ToolButtonsRadius

        #region ToolButtonsFillColor

        /// <summary>
        /// Default fill color string for tool buttons. The same string is used for the outline and
        /// pressed colors below.
        /// </summary>
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsFillColor
        {
            get
            {
                return this.m_refToolButtonsFillColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refToolButtonsFillColor;
                // Unlike Color and TextColor, no regex check applies here. Any value that differs
                // by the != operator is stored and announced.
                if (this.m_refToolButtonsFillColor != value)
                {
                    this.m_refToolButtonsFillColor = value;
                    this.NotifyPropertyChanged("ToolButtonsFillColor");
                    this.RaiseToolButtonsFillColorChanged(refOldValue, this.m_refToolButtonsFillColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;
        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsFillColorChanged != null)
            {
                this.ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion ToolButtonsFillColor

        #region ToolButtonsOutlineColor

        /// <summary>
        /// Tool-button outline color, initialised from the same string as the fill color.
        /// </summary>
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsOutlineColor
        {
            get
            {
                return this.m_refToolButtonsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refToolButtonsOutlineColor;
                // The same != comparison as the fill color, with no format validation.
                if (this.m_refToolButtonsOutlineColor != value)
                {
                    this.m_refToolButtonsOutlineColor = value;
                    this.NotifyPropertyChanged("ToolButtonsOutlineColor");
                    this.RaiseToolButtonsOutlineColorChanged(refOldValue, this.m_refToolButtonsOutlineColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;
        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsOutlineColorChanged != null)
            {
                this.ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion ToolButtonsOutlineColor

        #region ToolButtonsActivatedColor

        /// <summary>
        /// Color for the checked state of tool buttons, with its own default string.
        /// </summary>
        protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Checked color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsActivatedColor
        {
            get
            {
                return this.m_refToolButtonsActivatedColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refToolButtonsActivatedColor;
                // Stored on any != difference, without validation.
                if (this.m_refToolButtonsActivatedColor != value)
                {
                    this.m_refToolButtonsActivatedColor = value;
                    this.NotifyPropertyChanged("ToolButtonsActivatedColor");
                    this.RaiseToolButtonsActivatedColorChanged(refOldValue, this.m_refToolButtonsActivatedColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;
        protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsActivatedColorChanged != null)
            {
                this.ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion ToolButtonsActivatedColor

        #region ToolButtonsPressedColor

        /// <summary>
        /// Pressed-state color, sharing the fill color's default string.
        /// </summary>
        protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsPressedColor
        {
            get
            {
                return this.m_refToolButtonsPressedColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refToolButtonsPressedColor;
                // Same unvalidated != guard as the other tool-button colors.
                if (this.m_refToolButtonsPressedColor != value)
                {
                    this.m_refToolButtonsPressedColor = value;
                    this.NotifyPropertyChanged("ToolButtonsPressedColor");
                    this.RaiseToolButtonsPressedColorChanged(refOldValue, this.m_refToolButtonsPressedColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged;
        protected void RaiseToolButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsPressedColorChanged != null)
            {
                this.ToolButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion ToolButtonsPressedColor

        #region VolumePopupDisplayTime

        /// <summary>
        /// Default of 3 for the volume popup display time.
        /// </summary>
        protected Double m_refVolumePopupDisplayTime = 3;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "VolumePopupDisplayTime", IsBrowsable = false, Category = "Controls")]
        [IFWComposerRangeConstraint(Min = 1, Max = 10, Precision = 0.1)]
        public virtual Double VolumePopupDisplayTime
        {
            get
            {
                return this.m_refVolumePopupDisplayTime;
            }
            set
            {
                Double refOldValue = this.m_refVolumePopupDisplayTime;
                // Passes through a virtual validation, so subclasses can tighten the accepted
                // values.
                if (this.ValidateVolumePopupDisplayTimeChange(refOldValue, value))
                {
                    this.m_refVolumePopupDisplayTime = value;
                    this.NotifyPropertyChanged("VolumePopupDisplayTime");
                    this.RaiseVolumePopupDisplayTimeChanged(refOldValue, this.m_refVolumePopupDisplayTime);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Double> VolumePopupDisplayTimeChanged;
        protected void RaiseVolumePopupDisplayTimeChanged(Double refOldValue, Double refNewValue)
        {
            if (this.VolumePopupDisplayTimeChanged != null)
            {
                this.VolumePopupDisplayTimeChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Refuses a value equal to the current one and any value below 1, without logging either
        /// case. There is no upper bound: from 3, a request of 0.5 is refused, 1 is accepted and 12
        /// is accepted even though the range attribute on the property stops at 10.
        /// </summary>
        protected virtual Boolean ValidateVolumePopupDisplayTimeChange(Double refOldValue, Double refRequestedValue)
        {
            if (IFWMathHelper.Equal(refOldValue, refRequestedValue))
            {
                return false;
            }

            return refRequestedValue >= 1;
        }

        #endregion VolumePopupDisplayTime

        #region ControlsFlat

        /// <summary>
        /// Flat control style, off by default.
        /// </summary>
        protected Boolean m_refControlsFlat;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public Boolean ControlsFlat
        {
            get
            {
                return this.m_refControlsFlat;
            }
            set
            {
                Boolean refOldValue = this.m_refControlsFlat;

                // Equality guard only, as for the tool-button flat flag.
                if (this.m_refControlsFlat != value)
                {
                    this.m_refControlsFlat = value;
                    this.NotifyPropertyChanged("ControlsFlat");
                    this.RaiseControlsFlatChanged(refOldValue, this.m_refControlsFlat);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ControlsFlatChanged;
        protected void RaiseControlsFlatChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ControlsFlatChanged != null)
            {
                this.ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ControlsFlat

        #region ControlsShadow

        /// <summary>
        /// Shadow on the controls, off by default.
        /// </summary>
        protected Boolean m_refControlsShadow;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public Boolean ControlsShadow
        {
            get
            {
                return this.m_refControlsShadow;
            }
            set
            {
                Boolean refOldValue = this.m_refControlsShadow;
                if (this.m_refControlsShadow != value)
                {
                    this.m_refControlsShadow = value;
                    this.NotifyPropertyChanged("ControlsShadow");
                    this.RaiseControlsShadowChanged(refOldValue, this.m_refControlsShadow);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ControlsShadowChanged;
        protected void RaiseControlsShadowChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ControlsShadowChanged != null)
            {
                this.ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ControlsShadow

        #region ControlsRadius

        /// <summary>
        /// Default controls radius 10, twice the tool-button default.
        /// </summary>
        protected Double m_refControlsRadius = 10;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWComposerRangeConstraint(Min = 0, Max = 60, Precision = 1)]
        public Double ControlsRadius
        {
            get
            {
                return this.m_refControlsRadius;
            }
            set
            {
                Double refOldValue = this.m_refControlsRadius;
                // Same near-equality test as ToolButtonsRadius, with no range check in the setter;
                // only the attribute states 0 to 60.
                if (!IFWMathHelper.Equal(this.m_refControlsRadius, value))
                {
                    this.m_refControlsRadius = value;
                    this.NotifyPropertyChanged("ControlsRadius");
                    this.RaiseControlsRadiusChanged(refOldValue, this.m_refControlsRadius);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Double> ControlsRadiusChanged;
        protected void RaiseControlsRadiusChanged(Double refOldValue, Double refNewValue)
        {
            if (this.ControlsRadiusChanged != null)
            {
                this.ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<Double>(refOldValue, refNewValue));
            }
        }

        #endregion ControlsRadius

        #region ControlsFillColor

        /// <summary>
        /// Default fill color string for the controls.
        /// </summary>
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public IFWColor ControlsFillColor
        {
            get
            {
                return this.m_refControlsFillColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refControlsFillColor;
                // Any != difference is stored; no regex check applies.
                if (this.m_refControlsFillColor != value)
                {
                    this.m_refControlsFillColor = value;
                    this.NotifyPropertyChanged("ControlsFillColor");
                    this.RaiseControlsFillColorChanged(refOldValue, this.m_refControlsFillColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ControlsFillColorChanged != null)
            {
                this.ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion ControlsFillColor

        #region ControlsOutlineColor

        /// <summary>
        /// Outline color of the controls, with its own default string.
        /// </summary>
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public IFWColor ControlsOutlineColor
        {
            get
            {
                return this.m_refControlsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refControlsOutlineColor;
                // Unvalidated != guard.
                if (this.m_refControlsOutlineColor != value)
                {
                    this.m_refControlsOutlineColor = value;
                    this.NotifyPropertyChanged("ControlsOutlineColor");
                    this.RaiseControlsOutlineColorChanged(refOldValue, this.m_refControlsOutlineColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ControlsOutlineColorChanged != null)
            {
                this.ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion ControlsOutlineColor

        #region TrackingBarFontColor

        /// <summary>
        /// Font color of the timeline, initialised from the same string as TextColor.
        /// </summary>
        protected IFWColor m_refTrackingBarFontColor = new IFWColor("#FFFFFFFF");

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates tracking bar font color", DisplayedName = "Timeline font color", Category = "Appearance", SubCategory = "Controls style", IsBrowsable = true)]
        public IFWColor TrackingBarFontColor
        {
            get
            {
                return this.m_refTrackingBarFontColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTrackingBarFontColor;
                // The check here is identity, not format. Any different object is accepted, even a
                // badly formatted color.
                if (this.ValidateTrackingBarFontColorChange(refOldValue, value))
                {
                    this.m_refTrackingBarFontColor = value;
                    // Empty virtual hook below, called after storing and before notifying, as for
                    // the other hooked properties.
                    this.HandleTrackingBarFontColorChanged(refOldValue, this.m_refTrackingBarFontColor);
                    this.NotifyPropertyChanged("TrackingBarFontColor");
                    this.RaiseTrackingBarFontColorChanged(refOldValue, this.m_refTrackingBarFontColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> TrackingBarFontColorChanged;
        protected void RaiseTrackingBarFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TrackingBarFontColorChanged != null)
            {
                this.TrackingBarFontColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// ReferenceEquals means that a new IFWColor object with the same content counts as a
        /// change and raises the events again; only assigning the very same instance is ignored.
        /// </summary>
        protected virtual Boolean ValidateTrackingBarFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return !object.ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected virtual void HandleTrackingBarFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        #endregion TrackingBarFontColor

        #region PlayButtonIcon

        /// <summary>
        /// Icon address for the Play button. It has no initializer, so it is null until a value is
        /// assigned.
        /// </summary>
        protected Uri m_refPlayButtonIcon;

        /// <summary>
        /// Navigation icon of the 'Play' button of the control bar.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates play button icon", DisplayedName = "Play", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri PlayButtonIcon
        {
            get
            {
                return this.m_refPlayButtonIcon;
            }
            set
            {
                Uri refOldValue = this.m_refPlayButtonIcon;
                // Validation and hook are virtual, so subclasses can filter or react to icon
                // changes without overriding the property.
                if (this.ValidatePlayButtonIconChange(refOldValue, value))
                {
                    this.m_refPlayButtonIcon = value;
                    this.HandlePlayButtonIconChanged(refOldValue, this.m_refPlayButtonIcon);
                    this.NotifyPropertyChanged("PlayButtonIcon");
                    this.RaisePlayButtonIconChanged(refOldValue, this.m_refPlayButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> PlayButtonIconChanged;
        protected void RaisePlayButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.PlayButtonIconChanged != null)
            {
                this.PlayButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// System.Uri overloads != to compare by value, so a new Uri object for the same address is
        /// not a change. Null to null is also no change, while null to an address is.
        /// </summary>
        protected virtual Boolean ValidatePlayButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandlePlayButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion PlayButtonIcon

        #region PauseButtonIcon

        /// <summary>
        /// Pause icon, null until assigned.
        /// </summary>
        protected Uri m_refPauseButtonIcon;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates pause button icon", DisplayedName = "Pause", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri PauseButtonIcon
        {
            get
            {
                return this.m_refPauseButtonIcon;
            }
            set
            {
                Uri refOldValue = this.m_refPauseButtonIcon;
                if (this.ValidatePauseButtonIconChange(refOldValue, value))
                {
                    this.m_refPauseButtonIcon = value;
                    this.HandlePauseButtonIconChanged(refOldValue, this.m_refPauseButtonIcon);
                    this.NotifyPropertyChanged("PauseButtonIcon");
                    this.RaisePauseButtonIconChanged(refOldValue, this.m_refPauseButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> PauseButtonIconChanged;
        protected void RaisePauseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.PauseButtonIconChanged != null)
            {
                this.PauseButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidatePauseButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Same value comparison of Uri as for the Play icon.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandlePauseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion PauseButtonIcon

        #region RewindButtonIcon

        /// <summary>
        /// Rewind icon, null until assigned.
        /// </summary>
        protected Uri m_refRewindButtonIcon;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates rewind button icon", DisplayedName = "Rewind", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri RewindButtonIcon
        {
            get
            {
                return this.m_refRewindButtonIcon;
            }
            set
            {
                Uri refOldValue = this.m_refRewindButtonIcon;
                if (this.ValidateRewindButtonIconChange(refOldValue, value))
                {
                    this.m_refRewindButtonIcon = value;
                    this.HandleRewindButtonIconChanged(refOldValue, this.m_refRewindButtonIcon);
                    this.NotifyPropertyChanged("RewindButtonIcon");
                    this.RaiseRewindButtonIconChanged(refOldValue, this.m_refRewindButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> RewindButtonIconChanged;
        protected void RaiseRewindButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.RewindButtonIconChanged != null)
            {
                this.RewindButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateRewindButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // A value comparison, so repeated assignment of an equal address raises nothing.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleRewindButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion RewindButtonIcon

        #region MuteIcon

        /// <summary>
        /// Mute icon, null until assigned. Nothing in this class links it to Volume; choosing which
        /// icon to show is left to the view.
        /// </summary>
        protected Uri m_refMuteIcon;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates mute icon", DisplayedName = "Mute", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri MuteIcon
        {
            get
            {
                return this.m_refMuteIcon;
            }
            set
            {
                Uri refOldValue = this.m_refMuteIcon;
                if (this.ValidateMuteIconChange(refOldValue, value))
                {
                    this.m_refMuteIcon = value;
                    this.HandleMuteIconChanged(refOldValue, this.m_refMuteIcon);
                    this.NotifyPropertyChanged("MuteIcon");
                    this.RaiseMuteIconChanged(refOldValue, this.m_refMuteIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> MuteIconChanged;
        protected void RaiseMuteIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.MuteIconChanged != null)
            {
                this.MuteIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateMuteIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Same Uri value comparison.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleMuteIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion MuteIcon

        #region VolumeLevel1Icon

        /// <summary>
        /// Icon for the lowest of the three volume bands named in the attribute. The property only
        /// stores the address; which band applies to the current Volume is not computed here.
        /// </summary>
        protected Uri m_refVolumeLevel1Icon;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 0%-33%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri VolumeLevel1Icon
        {
            get
            {
                return this.m_refVolumeLevel1Icon;
            }
            set
            {
                Uri refOldValue = this.m_refVolumeLevel1Icon;
                if (this.ValidateVolumeLevel1IconChange(refOldValue, value))
                {
                    this.m_refVolumeLevel1Icon = value;
                    this.HandleVolumeLevel1IconChanged(refOldValue, this.m_refVolumeLevel1Icon);
                    this.NotifyPropertyChanged("VolumeLevel1Icon");
                    this.RaiseVolumeLevel1IconChanged(refOldValue, this.m_refVolumeLevel1Icon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> VolumeLevel1IconChanged;
        protected void RaiseVolumeLevel1IconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.VolumeLevel1IconChanged != null)
            {
                this.VolumeLevel1IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateVolumeLevel1IconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri value comparison, as for the other icons.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleVolumeLevel1IconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion VolumeLevel1Icon

        #region VolumeLevel2Icon

        /// <summary>
        /// Icon for the middle volume band, null until assigned.
        /// </summary>
        protected Uri m_refVolumeLevel2Icon;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 33%-66%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri VolumeLevel2Icon
        {
            get
            {
                return this.m_refVolumeLevel2Icon;
            }
            set
            {
                Uri refOldValue = this.m_refVolumeLevel2Icon;
                if (this.ValidateVolumeLevel2IconChange(refOldValue, value))
                {
                    this.m_refVolumeLevel2Icon = value;
                    this.HandleVolumeLevel2IconChanged(refOldValue, this.m_refVolumeLevel2Icon);
                    this.NotifyPropertyChanged("VolumeLevel2Icon");
                    this.RaiseVolumeLevel2IconChanged(refOldValue, this.m_refVolumeLevel2Icon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> VolumeLevel2IconChanged;
        protected void RaiseVolumeLevel2IconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.VolumeLevel2IconChanged != null)
            {
                this.VolumeLevel2IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateVolumeLevel2IconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Same Uri value comparison.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleVolumeLevel2IconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion VolumeLevel2Icon

        #region VolumeLevel3Icon

        /// <summary>
        /// Icon for the highest volume band, null until assigned.
        /// </summary>
        protected Uri m_refVolumeLevel3Icon;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 66%-100%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri VolumeLevel3Icon
        {
            get
            {
                return this.m_refVolumeLevel3Icon;
            }
            set
            {
                Uri refOldValue = this.m_refVolumeLevel3Icon;
                if (this.ValidateVolumeLevel3IconChange(refOldValue, value))
                {
                    this.m_refVolumeLevel3Icon = value;
                    this.HandleVolumeLevel3IconChanged(refOldValue, this.m_refVolumeLevel3Icon);
                    this.NotifyPropertyChanged("VolumeLevel3Icon");
                    this.RaiseVolumeLevel3IconChanged(refOldValue, this.m_refVolumeLevel3Icon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> VolumeLevel3IconChanged;
        protected void RaiseVolumeLevel3IconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.VolumeLevel3IconChanged != null)
            {
                this.VolumeLevel3IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateVolumeLevel3IconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Same Uri value comparison.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleVolumeLevel3IconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion VolumeLevel3Icon

        #endregion Controls

        #region Export

        #region ShowExportButton

        /// <summary>
        /// Export button hidden by default (false). The property is virtual.
        /// </summary>
        protected Boolean m_refShowExportButton;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show sharing button", IsBrowsable = true, Category = "Tools", SubCategory = "Sharing tool")]
        public virtual Boolean ShowExportButton
        {
            get
            {
                return this.m_refShowExportButton;
            }
            // Unlike most setters here, there is no equality check. Every assignment, even of the
            // current value, stores it, sends the notification and raises ShowExportButtonChanged
            // with equal old and new values.
            set
            {
                Boolean refOldValue = this.m_refShowExportButton;
                this.m_refShowExportButton = value;
                this.NotifyPropertyChanged("ShowExportButton");
                this.RaiseShowExportButtonChanged(refOldValue, this.m_refShowExportButton);
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ShowExportButtonChanged;
        protected void RaiseShowExportButtonChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ShowExportButtonChanged != null)
            {
                this.ShowExportButtonChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ShowExportButton

        #region ExportButtonIcon

        /// <summary>
        /// Export button icon, null until assigned.
        /// </summary>
        protected Uri m_refExportButtonIcon;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Sharing icon", DisplayedName = "Sharing", Category = "Tools", SubCategory = "Sharing tool", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri ExportButtonIcon
        {
            get
            {
                return this.m_refExportButtonIcon;
            }
            set
            {
                Uri refOldValue = this.m_refExportButtonIcon;
                if (this.ValidateExportButtonIconChange(refOldValue, value))
                {
                    this.m_refExportButtonIcon = value;
                    this.HandleExportButtonIconChanged(refOldValue, this.m_refExportButtonIcon);
                    this.NotifyPropertyChanged("ExportButtonIcon");
                    this.RaiseExportButtonIconChanged(refOldValue, this.m_refExportButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> ExportButtonIconChanged;
        protected void RaiseExportButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.ExportButtonIconChanged != null)
            {
                this.ExportButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateExportButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri value comparison, so only a different address is stored.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleExportButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion ExportButtonIcon

        #region ExportButtonIconSelected

        /// <summary>
        /// Icon for the export button's selected state, kept apart from the normal icon.
        /// </summary>
        protected Uri m_refExportButtonIconSelected;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Selected for sharing icon", DisplayedName = "Selected sharing", Category = "Tools", SubCategory = "Sharing tool", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri ExportButtonIconSelected
        {
            get
            {
                return this.m_refExportButtonIconSelected;
            }
            set
            {
                Uri refOldValue = this.m_refExportButtonIconSelected;
                if (this.ValidateExportButtonIconSelectedChange(refOldValue, value))
                {
                    this.m_refExportButtonIconSelected = value;
                    this.HandleExportButtonIconSelectedChanged(refOldValue, this.m_refExportButtonIconSelected);
                    this.NotifyPropertyChanged("ExportButtonIconSelected");
                    this.RaiseExportButtonIconSelectedChanged(refOldValue, this.m_refExportButtonIconSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> ExportButtonIconSelectedChanged;
        protected void RaiseExportButtonIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.ExportButtonIconSelectedChanged != null)
            {
                this.ExportButtonIconSelectedChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateExportButtonIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Same Uri value comparison.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleExportButtonIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion ExportButtonIconSelected

        #endregion Export

        #region Title

        #region ShowTitle

        /// <summary>
        /// Title hidden by default (false). The property is virtual.
        /// </summary>
        protected Boolean m_refShowTitle;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Show title", IsBrowsable = false, Category = "Title")]
        public virtual Boolean ShowTitle
        {
            get
            {
                return this.m_refShowTitle;
            }
            // Same pattern as ShowExportButton: no comparison, so listeners receive a notification
            // and ShowTitleChanged on every assignment, including repeats of the current value.
            set
            {
                Boolean refOldValue = this.m_refShowTitle;
                this.m_refShowTitle = value;
                this.NotifyPropertyChanged("ShowTitle");
                this.RaiseShowTitleChanged(refOldValue, this.m_refShowTitle);
            }
        }
        public event IFWPropertyChangedEventHandler<Boolean> ShowTitleChanged;
        protected void RaiseShowTitleChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (this.ShowTitleChanged != null)
            {
                this.ShowTitleChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }

        #endregion ShowTitle

        #endregion Title
    }
}
