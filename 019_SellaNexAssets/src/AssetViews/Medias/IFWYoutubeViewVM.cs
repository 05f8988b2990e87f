using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using System.Windows;

using SellaNex.Base;
using SellaNex.Maths;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.DomainComponents.Medias;
using SellaNex.Assets.Medias.Common;
using SellaNex.Attributes;
using SellaNex.Helpers;
using SellaNex.Animations;
using SellaNex.Animations.Tasks;
using SellaNex.Animations.Tweening;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.AssetViews.Medias
{
	/// <summary>
	/// View model for an embedded YouTube player asset. Commands are turned into request events or
	/// property changes, and playback notifications are exposed as direct-routed tree events for
	/// designers.
	/// </summary>
	[IFWAssetViewDefinition(ContractType = typeof(IIFWYoutubeContract), Name = "YouTube")]
	[IFWComposer(DisplayedName="YouTube", IsBrowsable = true)]
    public class IFWYoutubeViewVM : IFWAssetViewVM<IIFWYoutubeContract>
    {
        #region Constants

        #region Volume constants

        private const double c_dVOLUME_MINIMUM = 0.0;
        private const double c_dVOLUME_MAXIMUM = 1.0;

        #endregion // Volume constants

        #region Video speed constants

        private const double c_dSPEED_MINIMUM = 0.25;
        private const double c_dSPEED_MAXIMUM = 2.0;

        #endregion // Video speed constants

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Default passed to ChangeContent by name through the method argument attribute, so the
        /// field name must match DefaultValueResourceName.
        /// </summary>
        private static string DEFAULT_YOUTUBE_URL_OR_ID = "https://www.youtube.com/watch?v=woL_u1uMgcU";

        /// <summary>
        /// Name of the browser engine hosting the player. It is not shown in the composer, because
        /// the WebEngine property is marked non-browsable.
        /// </summary>
        protected string m_refWebEngine = "CefSharp";

        protected bool m_refAutoplay;

        protected bool m_refPlayLoop;

        /// <summary>
        /// Starts at full volume. The value must stay within [c_dVOLUME_MINIMUM, c_dVOLUME_MAXIMUM]
        /// so that ValidateVolumeChange accepts later writes from this state.
        /// </summary>
        protected double m_refVolume = 1d;

        /// <summary>
        /// Starts at normal speed, which is one of the entries in speedList.
        /// </summary>
        protected double m_refSpeed = 1d;

        protected bool m_refPauseWhenHidden;

        protected bool m_refAutoplayOnRewind;

        /// <summary>
        /// Current playback position, starting at zero.
        /// </summary>
        protected TimeSpan m_refTime = TimeSpan.Zero;

        #endregion

        #region Events

        #region Tree events

        #region Ended

        /// <summary>
        /// Direct-routed tree event key. The add and remove accessors and RaiseEnded must all use
        /// this same instance.
        /// </summary>
        public static IFWTreeEvent EndedTreeEvent = new IFWTreeEvent("Ended", IFWRoutingMode.Direct);

        [IFWViewModelInterfaceEvent(Description="Raised when end of the video has been reached.")]
		[IFWComposer(Category="YouTube", SubCategory=" ", Family=" ", DisplayedName = "Ends", Description = "Raised when end of the video has been reached.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode=IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler Ended
        {
            add
            {
                AddTreeEventHandler(EndedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(EndedTreeEvent, value);
            }
        }

        public void RaiseEnded()
        {
            RaiseEvent(new IFWTreeEventArgs(EndedTreeEvent, this));
        }

        #endregion // Ended raising method

        #region Paused

        public static IFWTreeEvent PausedTreeEvent = new IFWTreeEvent("Paused", IFWRoutingMode.Direct);

		[IFWViewModelInterfaceEvent(Description="Raised when the video has been paused.")]
		[IFWComposer(Category="YouTube", DisplayedName="Is paused", Description = "Raised when the video has been paused.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode=IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler Paused
        {
            add
            {
                AddTreeEventHandler(PausedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(PausedTreeEvent, value);
            }
        }

        public void RaisePaused()
        {
            RaiseEvent(new IFWTreeEventArgs(PausedTreeEvent, this));
        }

        #endregion // Paused raising method

        #region Playing

        public static IFWTreeEvent PlayingTreeEvent = new IFWTreeEvent("Playing", IFWRoutingMode.Direct);

		[IFWViewModelInterfaceEvent(Description="Raised when the video begins to play.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode=IFWRoutingMode.Direct)]
		[IFWComposer(Category="YouTube", DisplayedName = "Starts to play", Description = "Raised when the video begins to play.", IsBrowsable = true)]
        public event IFWTreeEventHandler Playing
        {
            add
            {
                AddTreeEventHandler(PlayingTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(PlayingTreeEvent, value);
            }
        }

        public void RaisePlaying()
        {
            RaiseEvent(new IFWTreeEventArgs(PlayingTreeEvent, this));
        }

        #endregion // Playing raising method

        #region Looped

        public static IFWTreeEvent LoopedTreeEvent = new IFWTreeEvent("Looped", IFWRoutingMode.Direct);

		[IFWViewModelInterfaceEvent(Description="Raised when the video has looped.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode=IFWRoutingMode.Direct)]
		[IFWComposer(Category="YouTube", DisplayedName = "Loops", Description = "Raised when the video has looped.", IsBrowsable = true)]
        public event IFWTreeEventHandler Looped
        {
            add
            {
                AddTreeEventHandler(LoopedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(LoopedTreeEvent, value);
            }
        }

        public void RaiseLooped()
        {
            RaiseEvent(new IFWTreeEventArgs(LoopedTreeEvent, this));
        }

        #endregion // Looped raising method

        #region Rewound

        public static IFWTreeEvent RewoundTreeEvent = new IFWTreeEvent("Rewound", IFWRoutingMode.Direct);

		[IFWViewModelInterfaceEvent(Description="Raised when the video has been rewound.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode=IFWRoutingMode.Direct)]
		[IFWComposer(Category="YouTube", DisplayedName = "Is rewound", Description = "Raised when the video has been rewound.", IsBrowsable = true)]
        public event IFWTreeEventHandler Rewound
        {
            add
            {
                AddTreeEventHandler(RewoundTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(RewoundTreeEvent, value);
            }
        }

        public void RaiseRewound()
        {
            RaiseEvent(new IFWTreeEventArgs(RewoundTreeEvent, this));
        }

        #endregion // Rewound raising method

        #region VolumeChanged

		[IFWViewModelInterfaceEvent(Description = "Raised when the volume has been changed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode=IFWRoutingMode.Direct)]
                   [IFWComposer(Category = "YouTube", SubCategory = " ", Family = " ", DisplayedName = "Volume is changed", Description = "Raised when the volume has been changed.", IsBrowsable = true)]
        public event IFWVolumeChangedTreeEventHandler VolumeChanged
        {
            add
            {
                AddTreeEventHandler(IFWVolumeChangedTreeEventArgs.VOLUME_CHANGED, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWVolumeChangedTreeEventArgs.VOLUME_CHANGED, value);
            }
        }

        /// <summary>
        /// Unlike the other properties, Volume has no plain CLR changed event. Its change is
        /// published only as a routed tree event that carries the old and new volume.
        /// </summary>
        protected void RaiseVolumeChanged(double dOldVolume, double dNewVolume)
        {
            RaiseEvent(new IFWVolumeChangedTreeEventArgs(this, dOldVolume, dNewVolume));
        }

        #endregion // VolumeChanged raising method

        #region TimelineMoved

		[IFWComposer(Category = "YouTube", SubCategory = " ", Family = " ", DisplayedName = "Timeline is moved", Description = "Raised when the timeline has been moved by the user.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the timeline has been moved by the user.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler TimelineMoved
        {
            add
            {
                AddTreeEventHandler(TimelineMovedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(TimelineMovedTreeEvent, value);
            }
        }

        public void RaiseTimelineMoved()
        {
            RaiseEvent(new IFWTreeEventArgs(TimelineMovedTreeEvent, this));
        }

        #endregion // TimelineMoved raising method

        #region ReachedTime

		/// <summary>
		/// The composer label says "reaches time", but the event carries the position that was
		/// passed to RaiseReachedTime.
		/// </summary>
		[IFWComposer(Category="YouTube", SubCategory = " ", Family = " ", DisplayedName = "Reaches time", Description = "Raised when the time has been changed.", IsBrowsable = true)]
		[IFWViewModelInterfaceEvent(Description="Raised when the time has been changed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode=IFWRoutingMode.Direct)]
        public event IFWReachedTimeTreeEventHandler ReachedTime
        {
            add
            {
                AddTreeEventHandler(IFWReachedTimeTreeEventArgs.REACHED_TIME, value);
            }
            remove
            {
                RemoveTreeEventHandler(IFWReachedTimeTreeEventArgs.REACHED_TIME, value);
            }
        }

        public void RaiseReachedTime(TimeSpan refTime)
        {
            RaiseEvent(new IFWReachedTimeTreeEventArgs(this, refTime));
        }

        #endregion // ReachedTime raising methods

        #region TimelineMoved raising methods

        /// <summary>
        /// Declared after the TimelineMoved event that uses it. That is fine because static fields
        /// are initialized before any instance can subscribe.
        /// </summary>
        public static IFWTreeEvent TimelineMovedTreeEvent = new IFWTreeEvent("TimelineMoved", IFWRoutingMode.Direct);

		#endregion // TimelineMoved raising methods

		#endregion // Tree events

		#endregion // Events

        #region Properties

        #region Browser implementation property

        #region WebEngine property

        /// <summary>
        /// Property : web engine (<see cref="string"/>)
        /// </summary>
        [IFWComposer(DisplayedName = "Web Engine", IsBrowsable = false, Category = "Web Browser")]
        [IFWViewModelInterfaceProperty]
        public string WebEngine
        {
            /// <summary>
            /// "WebEngine"'s get accessor.
            /// </summary>
            get
            {
                return m_refWebEngine;
            }


            /// <summary>
            /// "WebEngine"'s set accessor.
            /// </summary>
            /// <param name="value">
            /// The new value.
            /// </param>
            set
            {
                string refOldValue = m_refWebEngine;

                if (m_refWebEngine != value)
                {
                    m_refWebEngine = value;

                    // The old value was captured before the assignment, so the changed event below
                    // reports the real previous engine.
                    NotifyPropertyChanged("WebEngine");

                    // Raises events corresponding to the property changed.
                    RaiseWebEngineChangedChanged(refOldValue, m_refWebEngine);
                }
            }
        }

        #region WebEngine changed management methods

        /// <summary>
        /// DP changed event, raised when the web engine has changed.
        /// Subscribe this event to listen to the DP changed events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> WebEngineChanged;


        /// <summary>
        /// Raise the WebEngineChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected void RaiseWebEngineChangedChanged(string refOldValue, string refNewValue)
        {
            if (WebEngineChanged != null)
            {
                WebEngineChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion // WebEngine changed management methods

        #endregion // WebEngine property

        #endregion // Browser implementation property

        #region Autoplay property

        [IFWComposer(DisplayedName = "Autoplay", IsBrowsable = true, Category = "YouTube")]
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
                // Writes of an unchanged value are ignored, so no events are raised.
                if (m_refAutoplay != value)
                {
                    m_refAutoplay = value;

                    // The virtual hook runs before the binding notification, so overrides can
                    // react before the UI and other listeners see the change.
                    HandleAutoplayChanged(refOldValue, m_refAutoplay);

                    NotifyPropertyChanged("Autoplay");

                    // Raises events corresponding to the property changed.
                    RaiseAutoplayChanged(refOldValue, m_refAutoplay);
                }
            }
        }

        #region Autoplay changed management methods

        /// <summary>
        /// DP changed event, raised when the autoplay has changed.
        /// Subscribe this event to listen to the DP changed events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AutoplayChanged;


        /// <summary>
        /// Raise the AutoplayChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected void RaiseAutoplayChanged(bool refOldValue, bool refNewValue)
        {
            if (AutoplayChanged != null)
            {
                AutoplayChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the "Autoplay" changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected virtual void HandleAutoplayChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion //  Autoplay changed management methods

        #endregion // Autoplay property

        #region Play loop property

		[IFWComposer(DisplayedName = "Play loop", IsBrowsable = true, Category = "YouTube")]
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
                if (m_refPlayLoop != value)
                {
                    m_refPlayLoop = value;

                    HandlePlayLoopChanged(refOldValue, m_refPlayLoop);

                    NotifyPropertyChanged("PlayLoop");

                    // Raises events corresponding to the property changed.
                    RaisePlayLoopChanged(refOldValue, m_refPlayLoop);
                }
            }
        }

        #region PlayLoop changed management methods

        /// <summary>
        /// DP changed event, raised when the play loop has changed.
        /// Subscribe this event to listen to the DP changed events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> PlayLoopChanged;


        /// <summary>
        /// Raise the PlayLoopChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected void RaisePlayLoopChanged(bool refOldValue, bool refNewValue)
        {
            if (PlayLoopChanged != null)
            {
                PlayLoopChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle the "PlayLoop" changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected virtual void HandlePlayLoopChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion //  PlayLoop changed management methods

        #endregion // PlayLoop property

        #region Volume property

		[IFWComposer(DisplayedName = "Volume", IsBrowsable = true, Category = "YouTube")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = c_dVOLUME_MINIMUM, Max = c_dVOLUME_MAXIMUM, Precision = 0.1)]
        public double Volume
        {
            get
            {
                return m_refVolume;
            }
            set
            {
                double dOldValue = this.m_refVolume;
                // Unlike the boolean properties, this equality test goes through
                // IFWMathHelper.Equal, so repeated writes of nearly the same value, such as the
                // steps of a volume animation, can be skipped.
                if (ValidateVolumeChange(dOldValue, value))
                {
                    // Order of steps: store first, then the virtual hook, then data-binding
                    // notification, then the VolumeChanged tree event. The hook therefore sees the
                    // new field value before any listener does.
                    m_refVolume = value;

                    HandleVolumeChanged(dOldValue, m_refVolume);

                    NotifyPropertyChanged("Volume");

                    // Raises events corresponding to the property changed.
                    RaiseVolumeChanged(dOldValue, m_refVolume);
                }
            }
        }

        /// <summary>
        /// Indicates if the volume can change.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the volume.
        /// </param>
        /// <param name="refRequestedValue">
        /// Requested value of the volume.
        /// </param>
        /// <returns>
        /// true if the volume is valid, false if not.
        /// </returns>
        protected virtual bool ValidateVolumeChange(double refOldValue, double refRequestedValue)
        {
            // if the new value of volume is equal to the old one.
            if (IFWMathHelper.Equal(refOldValue, refRequestedValue) == true)
            {
                // nothing to do.
                return false;
            }

            // Out-of-range values are logged here and then rejected by the return below. A
            // rejected volume leaves m_refVolume as it is and raises neither PropertyChanged nor
            // VolumeChanged.
            if (refRequestedValue < c_dVOLUME_MINIMUM
                || refRequestedValue > c_dVOLUME_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Volume is not within the interval [" + c_dVOLUME_MINIMUM + "," + c_dVOLUME_MAXIMUM + "]",
                    IFWLogPriority.High);
            }

            // Both bounds are inclusive, so 0.0 and 1.0 are accepted. A value at a bound is still
            // refused when it equals the current volume within IFWMathHelper.Equal, because of the
            // first check.
            return (refRequestedValue >= c_dVOLUME_MINIMUM && refRequestedValue <= c_dVOLUME_MAXIMUM);
        }

        /// <summary>
        /// Handle the "Volume" changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected virtual void HandleVolumeChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion // Volume property

        #region Speed property

        /// <summary>
        /// Allowed playback speeds, in ascending order. The order matters: when a requested speed
        /// is equally close to two entries, the earlier one is chosen. The bounds c_dSPEED_MINIMUM
        /// and c_dSPEED_MAXIMUM match the first and last entries.
        /// </summary>
        private List<double> speedList = new List<double>() { 0.25, 0.50, 1.0, 1.5, 2.0 };

        [IFWComposerRangeConstraint(Min = c_dSPEED_MINIMUM, Max = c_dSPEED_MAXIMUM, Precision = 0.25)]
        [IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Speed", Category = "YouTube", IsBrowsable = true)]
        public double Speed
        {
            get
            {
                return m_refSpeed;
            }
            set
            {
                double refOldValue = m_refSpeed;

                // Validation runs on the raw requested value, not the snapped one. A request of
                // 0.3 while the speed is 0.25 passes the check but snaps back to 0.25, so the
                // change events are still raised with equal old and new values.
                if (ValidateSpeedChange(refOldValue, value))
                {
                    // Snaps the requested value to the nearest entry of speedList, so the stored
                    // speed is always one of 0.25, 0.5, 1.0, 1.5 or 2.0. For example, a request of
                    // 0.8 is 0.55 from 0.25, 0.3 from 0.5 and 0.2 from 1.0, so 1.0 is stored; a
                    // request of 1.25 ties between 1.0 and 1.5, and OrderBy is a stable sort, so
                    // the earlier entry in the list, 1.0, wins.
                    m_refSpeed = speedList
                        .OrderBy(item => Math.Abs((double)value - item))
                        .First();

                    HandleSpeedChanged(refOldValue, m_refSpeed);

                    NotifyPropertyChanged("Speed");

                    // Raises events corresponding to the property changed.
                    RaiseSpeedChanged(refOldValue, m_refSpeed);
                }
            }
        }

        #region Speed changed management methods

        /// <summary>
        /// DP changed event, raised when the speed has changed.
        /// Subscribe this event to listen to the DP changed events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> SpeedChanged;


        /// <summary>
        /// Raise the SpeedChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected void RaiseSpeedChanged(double refOldValue, double refNewValue)
        {
            if (SpeedChanged != null)
            {
                SpeedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #region Speed change management methods

        /// <summary>
        /// Indicates if the speed can change.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the speed.
        /// </param>
        /// <param name="refRequestedValue">
        /// Requested value of the speed.
        /// </param>
        /// <returns>
        /// true if the speed is valid, false if not.
        /// </returns>
        protected virtual bool ValidateSpeedChange(double refOldValue, double refRequestedValue)
        {
            // if the new value of speed is equal to the old one.
            if (IFWMathHelper.Equal(refOldValue, refRequestedValue) == true)
            {
                // == nothing to do.
                return false;
            }

            // Out-of-range values are only logged here. The return below rejects them, so an
            // invalid speed leaves m_refSpeed unchanged and raises no events.
            if (refRequestedValue < c_dSPEED_MINIMUM
                || refRequestedValue > c_dSPEED_MAXIMUM)
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Speed is not within the interval [" + c_dSPEED_MINIMUM + "," + c_dSPEED_MAXIMUM + "]",
                    IFWLogPriority.High);
            }

            return (refRequestedValue >= c_dSPEED_MINIMUM && refRequestedValue <= c_dSPEED_MAXIMUM);
        }

        /// <summary>
        /// Handle the "Speed" changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected virtual void HandleSpeedChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion // Speed change management methods

        #endregion // Speed changed management methods

        #endregion // Speed property

        #region PauseWhenHidden property

        /// <summary>
        /// Property : pause when hidden mode.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Pause when hidden", Category = "YouTube", IsBrowsable = true)]
        public bool PauseWhenHidden
        {
            get
            {
                return m_refPauseWhenHidden;
            }
            set
            {
                bool refOldValue = this.m_refPauseWhenHidden;
                // For boolean properties the validator only rejects no-change writes. Overrides
                // can add further conditions.
                if (ValidatePauseWhenHiddenChange(refOldValue, value))
                {
                    m_refPauseWhenHidden = value;

                    HandlePauseWhenHiddenChanged(refOldValue, m_refPauseWhenHidden);

                    NotifyPropertyChanged("PauseWhenHidden");

                    // Raises events corresponding to the property changed.
                    RaisePauseWhenHiddenChanged(refOldValue, m_refPauseWhenHidden);
                }
            }
        }

        #region PauseWhenHidden changed management methods

        /// <summary>
        /// DP changed event, raised when the pause when hidden has changed.
        /// Subscribe this event to listen to the DP changed events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> PauseWhenHiddenChanged;


        /// <summary>
        /// Raise the PauseWhenHiddenChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected void RaisePauseWhenHiddenChanged(bool refOldValue, bool refNewValue)
        {
            if (PauseWhenHiddenChanged != null)
            {
                PauseWhenHiddenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #region PauseWhenHidden change management methods

        /// <summary>
        /// Indicates if the pause when hidden can change.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the pause when hidden.
        /// </param>
        /// <param name="refRequestedValue">
        /// Requested value of the pause when hidden.
        /// </param>
        /// <returns>
        /// true if the pause when hidden is valid, false if not.
        /// </returns>
        protected virtual bool ValidatePauseWhenHiddenChange(bool refOldValue, bool refRequestedValue)
        {
            // if the new value of pause when hidden is equal to the old one.
            if (refOldValue == refRequestedValue)
            {
                // == nothing to do.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handle the "PauseWhenHidden" changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected virtual void HandlePauseWhenHiddenChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion // PauseWhenHidden change management methods

        #endregion // PauseWhenHidden changed management methods

        #endregion // PauseWhenHidden property

        #region AutoplayOnRewind property

        /// <summary>
        /// Property : autoplay on rewind mode.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Autoplay on rewind", Category = "YouTube", IsBrowsable = true)]
        public bool AutoplayOnRewind
        {
            get
            {
                return m_refAutoplayOnRewind;
            }
            set
            {
                bool refOldValue = this.m_refAutoplayOnRewind;
                if (ValidateAutoplayOnRewindChange(refOldValue, value))
                {
                    m_refAutoplayOnRewind = value;

                    HandleAutoplayOnRewindChanged(refOldValue, m_refAutoplayOnRewind);

                    NotifyPropertyChanged("AutoplayOnRewind");

                    // Raises events corresponding to the property changed.
                    RaiseAutoplayOnRewindChanged(refOldValue, m_refAutoplayOnRewind);
                }
            }
        }

        #region AutoplayOnRewind changed management methods

        /// <summary>
        /// DP changed event, raised when the autoplay on rewind has changed.
        /// Subscribe this event to listen to the DP changed events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AutoplayOnRewindChanged;


        /// <summary>
        /// Raise the AutoplayOnRewindChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected void RaiseAutoplayOnRewindChanged(bool refOldValue, bool refNewValue)
        {
            if (AutoplayOnRewindChanged != null)
            {
                AutoplayOnRewindChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #region AutoplayOnRewind change management methods

        /// <summary>
        /// Indicates if the autoplay on rewind can change.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the autoplay on rewind.
        /// </param>
        /// <param name="refRequestedValue">
        /// Requested value of the autoplay on rewind.
        /// </param>
        /// <returns>
        /// true if the autoplay on rewind is valid, false if not.
        /// </returns>
        protected virtual bool ValidateAutoplayOnRewindChange(bool refOldValue, bool refRequestedValue)
        {
            // if the new value of autoplay on rewind is equal to the old one.
            if (refOldValue == refRequestedValue)
            {
                // == nothing to do.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handle the "AutoplayOnRewind" changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected virtual void HandleAutoplayOnRewindChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion // AutoplayOnRewind change management methods

        #endregion // AutoplayOnRewind changed management methods

        #endregion // AutoplayOnRewind property

        #region Time property

		[IFWComposer(DisplayedName = "Time", Category = "YouTube", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public TimeSpan Time
        {
            get
            {
                return m_refTime;
            }
            set
            {
                TimeSpan refOldValue = m_refTime;

                if (ValidateTimeChange(refOldValue, value))
                {
                    // Same order as the other properties: store, virtual hook, binding
                    // notification, then TimeChanged.
                    m_refTime = value;

                    HandleTimeChanged(refOldValue, m_refTime);

                    NotifyPropertyChanged("Time");

                    RaiseTimeChanged(refOldValue, this.m_refTime);
                }
            }
        }

        #region Time changed management methods

        /// <summary>
        /// DP changed event, raised when the time has changed.
        /// Subscribe this event to listen to the DP changed events.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> TimeChanged;

        /// <summary>
        /// Raise the time changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected void RaiseTimeChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (this.TimeChanged != null)
            {
                TimeChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Indicates if the time can change.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the time.
        /// </param>
        /// <param name="refRequestedValue">
        /// Requested value of the time.
        /// </param>
        /// <returns>
        /// true if the time is valid, false if not.
        /// </returns>
        protected virtual bool ValidateTimeChange(TimeSpan refOldValue, TimeSpan refRequestedValue)
        {
            // Any position different from the current one is accepted. No lower or upper bound is
            // checked here, so negative spans pass.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handle the "Time" changed event.
        /// </summary>
        /// <param name="refOldValue">
        /// Old value of the property.
        /// </param>
        /// <param name="refNewValue">
        /// New value of the property.
        /// </param>
        protected virtual void HandleTimeChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
        }

        #endregion // Time changed management methods

        #endregion // Time property

        #endregion // Properties

        #region Event launching management methods

        #region PlayRequested management methods

        /// <summary>
        /// Occurs when playing method has been called.
        /// </summary>
        public event EventHandler PlayRequested;

        /// <summary>
        /// Raises the PlayRequested event.
        /// </summary>
        protected void RaisePlayRequested()
        {
            if (PlayRequested != null)
            {
                // Raised with null event arguments, so handlers must not dereference the args.
                PlayRequested(this, null);
            }
        }

        #endregion // PlayRequested management methods

        #region PauseRequested management methods

        /// <summary>
        /// Occurs when pausing method has been called.
        /// </summary>
        public event EventHandler PauseRequested;

        /// <summary>
        /// Raises the PauseRequested event.
        /// </summary>
        protected void RaisePauseRequested()
        {
            if (PauseRequested != null)
            {
                PauseRequested(this, null);
            }
        }

        #endregion // PauseRequested management methods

        #region StopRequested management methods

        /// <summary>
        /// Occurs when stopping method has been called.
        /// </summary>
        public event EventHandler StopRequested;

        /// <summary>
        /// Raises the StopRequested event.
        /// </summary>
        protected void RaiseStopRequested()
        {
            if (StopRequested != null)
            {
                StopRequested(this, null);
            }
        }

        #endregion // StopRequested management methods

        #region RewindRequested management methods

        /// <summary>
        /// Occurs when rewinding method has been called.
        /// </summary>
        public event EventHandler RewindRequested;

        /// <summary>
        /// Raises the RewindRequested event.
        /// </summary>
        protected void RaiseRewindRequested()
        {
            if (RewindRequested != null)
            {
                RewindRequested(this, null);
            }
        }

        #endregion // RewindRequested management methods

        #endregion // Event launching management methods

        #region Methods

		#region Play

		[IFWViewModelInterfaceMethod(Description="Play the video.")]
		[IFWComposer(Category="YouTube", SubCategory=" ", Family=" ", DisplayedName = "Play", Description = "Play the video.", IsBrowsable = true)]
		public void Play()
        {
            // The view model holds no playback state of its own. Play, Pause, Stop and Rewind only
            // raise request events for the view to carry out. With no subscriber, each call does
            // nothing.
            RaisePlayRequested();
        }

        #endregion // Play

        #region Pause

		[IFWViewModelInterfaceMethod(Description="Pause the video.")]
		[IFWComposer(Category="YouTube", SubCategory=" ", Family=" ", DisplayedName = "Pause", Description = "Pause the video.", IsBrowsable = true)]
        public void Pause()
        {
            RaisePauseRequested();
        }

        #endregion // Pause

		#region Stop

		[IFWViewModelInterfaceMethod(Description="Stop the video.")]
		[IFWComposer(Category="YouTube", SubCategory=" ", Family=" ", DisplayedName = "Stop", Description = "Stop the video.", IsBrowsable = true)]
        public void Stop()
        {
            RaiseStopRequested();
        }

        #endregion // Stop

        #region Rewind

        [IFWComposer(Category = "YouTube", SubCategory = " ", Family = " ", DisplayedName = "Rewind", Description = "Rewind the video to the beginning.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Rewind the video to the beginning.")]
        public void Rewind()
        {
            RaiseRewindRequested();
        }

        #endregion // Rewind

        #region TurnLoopModeOn

        [IFWComposer(Category = "YouTube", SubCategory = "Loop", Family = " ", DisplayedName = "Turn Loop mode on", Description = "Turn Loop mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Loop mode on.")]
        public void TurnLoopModeOn()
        {
            // Goes through the PlayLoop setter, so calling this while loop mode is already on
            // raises no events.
            PlayLoop = true;
        }

        #endregion // TurnLoopModeOn

        #region TurnLoopModeOff

        [IFWComposer(Category = "YouTube", SubCategory = "Loop", Family = " ", DisplayedName = "Turn Loop mode off", Description = "Turn Loop mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Loop mode off.")]
        public void TurnLoopModeOff()
        {
            // Same as TurnLoopModeOn: no events are raised if loop mode is already off.
            PlayLoop = false;
        }

        #endregion // TurnLoopModeOff

        #region SetTimeline

        [IFWViewModelInterfaceMethod(Description = "Set a playback position on the timeline.")]
		[IFWComposer(Category="YouTube", SubCategory=" ", Family=" ", DisplayedName = "Set timeline", Description = "Set a playback position on the timeline.", IsBrowsable = true)]
        public void SetTimeline(
			[IFWComposer(DisplayedName = "Position")]
			[IFWViewModelInterfaceMethodArgument(Description="Desired position of the video", DefaultValueResourceType=typeof(IFWMediaParametersDefaultValues), DefaultValueResourceName="DEFAULT_TIMESPAN")]
			TimeSpan refPosition)
        {
            // Goes through the Time setter, so setting the position it already holds is ignored
            // and raises neither TimeChanged nor any notification.
            Time = refPosition;
        }

        #endregion // SetTimeline

        #region SetVolume

		[IFWViewModelInterfaceMethod(Description="Set volume of the video.")]
		[IFWComposerAnimatedAction(ImpactedProperties=new string[]{"Volume"})]
		[IFWComposer(Category="YouTube", SubCategory=" ", Family=" ", DisplayedName = "Set volume", Description = "Set volume of the video.", IsBrowsable = true)]
		public void SetVolume(
			[IFWComposerRangeConstraint(Min = c_dVOLUME_MINIMUM, Max = c_dVOLUME_MAXIMUM, Precision = 0.1)]
			[IFWComposer(DisplayedName = "Volume")]
			[IFWViewModelInterfaceMethodArgument(Description="Volume of the video", DefaultValue=0d)]
			double dVolume,

			[IFWViewModelInterfaceMethodArgument(Description="Duration", DefaultValue=0.5d)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
			[IFWComposer(DisplayedName = "Duration (in seconds)")]
			double dDuration,

			[IFWViewModelInterfaceMethodArgument(Description="Tweening type", DefaultValue=IFWTweeningTypes.eLinear)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
			[IFWComposer(DisplayedName = "Tweening type")]
			IFWTweeningTypes eTweeningTypes,

			[IFWViewModelInterfaceMethodArgument(Description="Running count", DefaultValue=1)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
			[IFWComposer(DisplayedName = "Running count")]
			long nRunningCount,

			[IFWViewModelInterfaceMethodArgument(Description="Repeat behavior", DefaultValue=IFWAnimationRepeatBehaviors.Count)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
			[IFWComposer(DisplayedName = "Repeat behavior")]
			IFWAnimationRepeatBehaviors eRepeatBehavior,

			[IFWViewModelInterfaceMethodArgument(Description="Delay before repeat", DefaultValue=0)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
			[IFWComposer(DisplayedName = "Delay before repeat")]
			double dDelayBeforeRepeat,

			[IFWViewModelInterfaceMethodArgument(Description="Reset at end", DefaultValue=false)]
			[IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
			[IFWComposer(DisplayedName = "Reset at end")]
			bool bResetAtEnd
		)
		{
			// Builds an animation task that tweens the "Volume" property by name to dVolume, so
			// every intermediate value passes through the Volume setter and its range check.
			// Durations in seconds are converted to ticks; for example, 0.5 s is 5,000,000 ticks.
			// Renaming Volume would break this string.
			IFWDoubleAnimationTask refTask = new IFWDoubleAnimationTask(
				0L,
				this,
				"Volume",
				dVolume,
				TimeSpan.FromSeconds(dDuration).Ticks,
				eTweeningTypes,
				nRunningCount,
				eRepeatBehavior,
				null,
				TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
				bResetAtEnd);

			// The task is only queued with the scheduler, so SetVolume returns before the volume
			// has changed.
			ServicesLocator.Resolve<IIFWTasksSchedulerService>()
				.AddTask(refTask);
		}

        #endregion // SetVolume

        #region Change video

        /// <summary>
        /// Change the video of the youtube player.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Change the video of the youtube player.")]
        [IFWComposer(Category = "YouTube", SubCategory = " ", Family = " ", DisplayedName = "Change video", Description = "Change the video of the youtube player.", IsBrowsable = true)]
        public void ChangeContent([IFWViewModelInterfaceMethodArgument(Description = "New youtube URL or ID", DefaultValueResourceName = "DEFAULT_YOUTUBE_URL_OR_ID", DefaultValueResourceType = typeof(string))]
            [IFWComposer(DisplayedName = "YouTube URL")]
            string refYoutubeURLOrID)
        {
            ((IFWYoutubeDCVM)(object)(DomainComponent)).YoutubeURLOrID = refYoutubeURLOrID;
        }

        #endregion // ChangeContent

        #endregion // Methods
    }
}
