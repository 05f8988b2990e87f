#region Namespaces

using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore.Reflection;
using System;

#endregion

namespace SellaNex.Assets.Medias.AssetViews
{
	/// <summary>
	/// View model for the default video asset view, bound to the video contract. Playback itself
	/// happens elsewhere: this class holds the settings, turns designer actions into request
	/// events, and raises tree events when told about playback changes.
	/// </summary>
	[IFWAssetViewDefinition(Name = "DefaultVideo", ContractType = typeof(IIFWVideoContract), Priority = 1)]
	[IFWComposer(DisplayedName = "Optimized for WMV", IsBrowsable = true)]
	public class IFWDefaultVideoViewVM :
        IFWAssetViewVM<IIFWVideoContract>, IIFWTitleConfigurableAssetView, IIFWColorConfigurableAssetView, IIFWExportConfigurableAssetView, IIFWToolAssetView, IIFWControlsBarAssetView
	{
		#region Constants

		/// <summary>
		/// Closed range that ValidateVolumeChange accepts. The SetVolume argument constraint also
		/// uses it, so the designer range and the setter agree.
		/// </summary>
		private const double c_dVOLUME_MINIMUM = 0.0;
		private const double c_dVOLUME_MAXIMUM = 1.0;

		/// <summary>
		/// Closed range that ValidateSpeedChange accepts. Values outside it are logged and dropped,
		/// not clamped.
		/// </summary>
		private const double c_dSPEED_MINIMUM = 0.5;
		private const double c_dSPEED_MAXIMUM = 4.0;

		#endregion

		#region TreeEvents

		/// <summary>
		/// Each tree event is a single shared static instance. The add/remove accessors and the
		/// Raise methods below must use the same instance, or handlers never fire.
		/// </summary>
		public static IFWTreeEvent MediaEndedTreeEvent = new IFWTreeEvent("MediaEnded", IFWRoutingMode.Direct);
		public static IFWTreeEvent EndedTreeEvent = new IFWTreeEvent("Ended", IFWRoutingMode.Direct);
		public static IFWTreeEvent PausedTreeEvent = new IFWTreeEvent("Paused", IFWRoutingMode.Direct);
		public static IFWTreeEvent PlayingTreeEvent = new IFWTreeEvent("Playing", IFWRoutingMode.Direct);
		public static IFWTreeEvent LoopedTreeEvent = new IFWTreeEvent("Looped", IFWRoutingMode.Direct);
		public static IFWTreeEvent RewoundTreeEvent = new IFWTreeEvent("Rewound", IFWRoutingMode.Direct);
		public static IFWTreeEvent TimelineMovedTreeEvent = new IFWTreeEvent("TimelineMoved", IFWRoutingMode.Direct);

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the current playback state.
		/// </summary>
		/// <value>
		/// The current playback state.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposerRangeConstraint(Max = 1.0, Min = 0.0, Precision = 0.1)]
		[IFWComposer(DisplayedName = "Current state", IsBrowsable = false)]
		public IFWMediaState CurrentState
		{
			get { return m_refCurrentState; }
			protected set
			{
				// The old value is captured before the field is written so the hook and the event
				// both get the true previous state.
				var old = m_refCurrentState;
				if (m_refCurrentState != value)
				{
					m_refCurrentState = value;
					// The hook runs before NotifyPropertyChanged. The Playing and Paused tree
					// events therefore reach handlers before bindings see the new state.
					HandleCurrentStateChanged(old, m_refCurrentState);
					NotifyPropertyChanged("CurrentState");
					RaiseCurrentStateChanged(old, m_refCurrentState);
				}
			}
		}

		/// <summary>
		/// Occurs when [current state changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWMediaState> CurrentStateChanged;

		/// <summary>
		/// Raises the current state changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseCurrentStateChanged(IFWMediaState refOldValue, IFWMediaState refNewValue)
		{
			if (CurrentStateChanged != null)
				CurrentStateChanged(this, new IFWPropertyChangedEventArgs<IFWMediaState>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Handles the current state changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleCurrentStateChanged(IFWMediaState refOldValue, IFWMediaState refNewValue)
        {
            // Only Playing and Paused raise a tree event here. Moving to Stopped or any other
            // state raises nothing. Ended, Looped and Rewound have to be raised explicitly by
            // whoever observes them.
            switch (refNewValue)
            {
                case IFWMediaState.Playing: RaisePlaying(); break;
                case IFWMediaState.Paused: RaisePaused(); break;
            }
        }

		/// <summary>
		/// Gets or sets current position.
		/// </summary>
		/// <value>
		/// The current position.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Current time", Category = "Video", IsBrowsable = true, IsReadOnly = true)]
		public TimeSpan Position
		{
			get { return m_refPosition; }
			set
			{
				var old = m_refPosition;
				// TimeSpan compares by ticks, so assigning the same position raises nothing.
				if (m_refPosition != value)
				{
					m_refPosition = value;
					HandlePositionChanged(old, m_refPosition);
					NotifyPropertyChanged("Position");
					RaisePositionChanged(old, m_refPosition);
				}
			}
		}

		/// <summary>
		/// Occurs when [position changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<TimeSpan> PositionChanged;

		/// <summary>
		/// Raises the position changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaisePositionChanged(TimeSpan refOldValue, TimeSpan refNewValue)
		{
			if (PositionChanged != null)
				PositionChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Handles the position changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandlePositionChanged(TimeSpan refOldValue, TimeSpan refNewValue) { }

		/// <summary>
		/// Gets or sets a boolean indicating whether media should be played automatically or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if play will start automatically; otherwise, <c>false</c>.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Autoplay", IsBrowsable = true)]
		public bool Autoplay
		{
			get { return m_refAutoplay; }
			set
			{
				var old = m_refAutoplay;
				if (m_refAutoplay != value)
				{
					m_refAutoplay = value;
					HandleAutoplayChanged(old, m_refAutoplay);
					NotifyPropertyChanged("Autoplay");
					RaiseAutoplayChanged(old, m_refAutoplay);
				}
			}
		}

		/// <summary>
		/// Occurs when [autoplay changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> AutoplayChanged;

		/// <summary>
		/// Raises the autoplay changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseAutoplayChanged(bool refOldValue, bool refNewValue)
		{
			if (AutoplayChanged != null)
				AutoplayChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Handles the autoplay changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleAutoplayChanged(bool refOldValue, bool refNewValue) { }

		/// <summary>
		/// Gets or sets a boolean indicating whether media should be played automatically or not when we rewind.
		/// </summary>
		/// <value>
		///   <c>true</c> if play will start automatically; otherwise, <c>false</c>.
		/// </value>
		[IFWComposer(DisplayedName = "Autoplay on rewind", IsBrowsable = true, Category = "Video")]
		[IFWViewModelInterfaceProperty]
		public bool AutoplayOnRewind
		{
			get { return m_refAutoplayOnRewind; }
			set
			{
				var old = m_refAutoplayOnRewind;
				if (m_refAutoplayOnRewind != value)
				{
					m_refAutoplayOnRewind = value;
					HandleAutoplayOnRewindChanged(old, m_refAutoplayOnRewind);
					NotifyPropertyChanged("AutoplayOnRewind");
					RaiseAutoplayOnRewindChanged(old, m_refAutoplayOnRewind);
				}
			}
		}

		/// <summary>
		/// Occurs when [autoplay on rewind changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> AutoplayOnRewindChanged;

		/// <summary>
		/// Raises the autoplay on rewind changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseAutoplayOnRewindChanged(bool refOldValue, bool refNewValue)
		{
			if (AutoplayOnRewindChanged != null)
				AutoplayOnRewindChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Handles the autoplay on rewind changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleAutoplayOnRewindChanged(bool refOldValue, bool refNewValue) { }

		/// <summary>
		/// Gets or sets a boolean indicating whether the video is played in loop or not.
		/// </summary>
		/// <value>
		///   <c>true</c> if the video is played in loop; otherwise, <c>false</c>.
		/// </value>
		[IFWComposer(DisplayedName = "Play loop", IsBrowsable = true, Category = "Video")]
		[IFWViewModelInterfaceProperty]
		public bool PlayLoop
		{
			get { return m_refPlayLoop; }
			set
			{
				var old = m_refPlayLoop;
				if (m_refPlayLoop != value)
				{
					m_refPlayLoop = value;
					HandlePlayLoopChanged(old, m_refPlayLoop);
					NotifyPropertyChanged("PlayLoop");
					RaisePlayLoopChanged(old, m_refPlayLoop);
				}
			}
		}

		/// <summary>
		/// Occurs when [play loop changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> PlayLoopChanged;

		/// <summary>
		/// Raises the play loop changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaisePlayLoopChanged(bool refOldValue, bool refNewValue)
		{
			if (PlayLoopChanged != null)
				PlayLoopChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Handles the play loop changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandlePlayLoopChanged(bool refOldValue, bool refNewValue) { }

        /// <summary>
        /// Gets or sets the index from which the sound will be transmitted.
        /// </summary>
        /// <value>The index from which the sound will be transmitted.</value>
        [IFWComposer(DisplayedName = "Output sound device", IsBrowsable = false, Category = "Sound")]
        [IFWViewModelInterfaceProperty]
        public int SoundDevice
        {
            get { return m_nSoundDevice; }
            set
            {
                var old = m_nSoundDevice;
                // A negative index is allowed. The field starts at -1.
                if (m_nSoundDevice != value)
                {
                    m_nSoundDevice = value;
                    HandleSoundDeviceChanged(old, m_nSoundDevice);
                    NotifyPropertyChanged("SoundDevice");
                    RaiseSoundDeviceChanged(old, m_nSoundDevice);
                }
            }
        }

        /// <summary>
        /// Occurs when [sound device changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> SoundDeviceChanged;

        /// <summary>
        /// Raises the sound device changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseSoundDeviceChanged(int refOldValue, int refNewValue)
        {
            if (SoundDeviceChanged != null)
                SoundDeviceChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Handles the sound device changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleSoundDeviceChanged(int refOldValue, int refNewValue) { }

        /// <summary>
        /// Gets or sets a boolean indicating whether the view has to load the source or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the view has to load the source; otherwise, <c>false</c>.
        /// </value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Load source", IsBrowsable = false)]
        public bool LoadSource
        {
            get { return m_refLoadSource; }
            set
            {
                var old = m_refLoadSource;
                if (m_refLoadSource != value)
                {
                    m_refLoadSource = value;
                    HandleLoadSourceChanged(old, m_refLoadSource);
                    NotifyPropertyChanged("LoadSource");
                    RaiseLoadSourceChanged(old, m_refLoadSource);
                }
            }
        }

        /// <summary>
        /// Occurs when [load source changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> LoadSourceChanged;

        /// <summary>
        /// Raises the load source changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseLoadSourceChanged(bool refOldValue, bool refNewValue)
        {
            if (LoadSourceChanged != null)
                LoadSourceChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Handles the load source changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleLoadSourceChanged(bool refOldValue, bool refNewValue) { }

        /// <summary>
        /// Display the video with its thumbnail or its initial view.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates idle image type", DisplayedName = "Poster", Category = "Appearance", SubCategory = "When stopped", IsBrowsable = true)]
        public IFWVideoIdleImageType IdleImageType
        {
            get { return m_refIdleImageType; }
            set
            {
                var old = m_refIdleImageType;
                // Unlike most setters, the equality check lives in an overridable validator, so a
                // subclass can accept or refuse a repeated value.
                if (ValidateIdleImageTypeChange(old, value))
                {
                    m_refIdleImageType = value;
                    HandleIdleImageTypeChanged(old, m_refIdleImageType);
                    NotifyPropertyChanged("IdleImageType");
                    RaiseIdleImageTypeChanged(old, m_refIdleImageType);
                }
            }
        }

        /// <summary>
        /// Occurs when [idle image type changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVideoIdleImageType> IdleImageTypeChanged;

        /// <summary>
        /// Raises the idle image type changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseIdleImageTypeChanged(IFWVideoIdleImageType refOldValue, IFWVideoIdleImageType refNewValue)
        {
            if (IdleImageTypeChanged != null)
                IdleImageTypeChanged(this, new IFWPropertyChangedEventArgs<IFWVideoIdleImageType>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the idle image type change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateIdleImageTypeChange(IFWVideoIdleImageType refOldValue, IFWVideoIdleImageType refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the idle image type changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleIdleImageTypeChanged(IFWVideoIdleImageType refOldValue, IFWVideoIdleImageType refNewValue)
        {
            switch (refNewValue)
            {
                // Clearing the override first lets the frame at StartupVideoPosition show instead
                // of a previously set image. The cast throws if DomainComponent is not an
                // IFWVideoDCVM.
                case IFWVideoIdleImageType.VideoFrame: ((IFWVideoDCVM)DomainComponent).OverrideThumbnail(null); DomainComponent.ThumbPosition = StartupVideoPosition; break;
                case IFWVideoIdleImageType.Image:
                    // With no InitialView the current thumbnail is left as it is. Switching to
                    // Image without an image does not clear a frame thumbnail.
                    if (InitialView != null)
                        ((IFWVideoDCVM)DomainComponent).OverrideThumbnail(InitialView);
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the startup position of the video. 
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Time", Category = "Appearance", SubCategory = "When stopped", IsBrowsable = true)]
        public TimeSpan StartupVideoPosition
        {
            get { return m_refStartupVideoPosition; }
            set
            {
                var old = m_refStartupVideoPosition;
                if (m_refStartupVideoPosition != value)
                {
                    m_refStartupVideoPosition = value;
                    HandleStartupVideoPositionChanged(old, m_refStartupVideoPosition);
                    NotifyPropertyChanged("StartupVideoPosition");
                    RaiseStartupVideoPositionChanged(old, m_refStartupVideoPosition);
                }
            }
        }

        /// <summary>
        /// Occurs when [startup video position changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<TimeSpan> StartupVideoPositionChanged;

        /// <summary>
        /// Raises the startup video position changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseStartupVideoPositionChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            if (StartupVideoPositionChanged != null)
                StartupVideoPositionChanged(this, new IFWPropertyChangedEventArgs<TimeSpan>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Handles the startup video position changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleStartupVideoPositionChanged(TimeSpan refOldValue, TimeSpan refNewValue)
        {
            // The thumbnail is only touched in VideoFrame mode. In Image mode the new time is
            // stored and is applied later when the mode switches back, through
            // HandleIdleImageTypeChanged.
            if (IdleImageType == IFWVideoIdleImageType.VideoFrame)
            {
                ((IFWVideoDCVM)DomainComponent).OverrideThumbnail(null);
                DomainComponent.ThumbPosition = refNewValue;
            }
        }

        /// <summary>
        /// Gets or sets the behavior applied when the playback ends.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the behavior when the video will be ended", DisplayedName = "Behavior when ended", Category = "Video", IsBrowsable = true)]
        public IFWVideoBehaviorWhenEnded BehaviorWhenEnded
        {
            get { return m_refBehaviorWhenEnded; }
            set
            {
                var old = m_refBehaviorWhenEnded;
                if (ValidateBehaviorWhenEndedChange(old, value))
                {
                    m_refBehaviorWhenEnded = value;
                    HandleBehaviorWhenEndedChanged(old, m_refBehaviorWhenEnded);
                    NotifyPropertyChanged("BehaviorWhenEnded");
                    RaiseBehaviorWhenEndedChanged(old, m_refBehaviorWhenEnded);
                }
            }
        }

        /// <summary>
        /// Occurs when [behavior when ended changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWVideoBehaviorWhenEnded> BehaviorWhenEndedChanged;

        /// <summary>
        /// Raises the behavior when ended changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseBehaviorWhenEndedChanged(IFWVideoBehaviorWhenEnded refOldValue, IFWVideoBehaviorWhenEnded refNewValue)
        {
            if (BehaviorWhenEndedChanged != null)
                BehaviorWhenEndedChanged(this, new IFWPropertyChangedEventArgs<IFWVideoBehaviorWhenEnded>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the behavior when ended change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateBehaviorWhenEndedChange(IFWVideoBehaviorWhenEnded refOldValue, IFWVideoBehaviorWhenEnded refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the behavior when ended changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleBehaviorWhenEndedChanged(IFWVideoBehaviorWhenEnded refOldValue, IFWVideoBehaviorWhenEnded refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the image to display when the video is not playing. 
        /// </summary>
        /// <value>The image to display when the video is not playing.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Image", IsBrowsable = true, Category = "Appearance", Role = IFWComposerResourceRole.Image, SubCategory = "When stopped")]
        public Uri InitialView
        {
			get { return m_refInitialView; }
			set
			{
				var old = m_refInitialView;
				if (m_refInitialView != value)
				{
					m_refInitialView = value;
					HandleInitialViewChanged(old, m_refInitialView);
					NotifyPropertyChanged("InitialView");
					RaiseInitialViewChanged(old, m_refInitialView);
				}
			}
        }

        /// <summary>
        /// Occurs when [initial view changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> InitialViewChanged;

        /// <summary>
        /// Raises the initial view changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseInitialViewChanged(Uri refOldValue, Uri refNewValue)
        {
            if (InitialViewChanged != null)
                InitialViewChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Handles the initial view changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleInitialViewChanged(Uri refOldValue, Uri refNewValue)
        {
            // A null URI never clears the override. Removing the image keeps the last one shown
            // until the idle image type changes.
            if (IdleImageType == IFWVideoIdleImageType.Image && refNewValue != null)
            {
                ((IFWVideoDCVM)DomainComponent).OverrideThumbnail(refNewValue);
            }
        }

        /// <summary>
        /// Gets or sets the behavior when out of hierachy.
        /// </summary>
        /// <value>The behavior when out of hierachy.</value>
        [IFWComposer(DisplayedName = "Pause when hidden", IsBrowsable = true, Category = "Video")]
        [IFWViewModelInterfaceProperty]
        public virtual bool PauseWhenHidden
        {
            get { return m_refPauseWhenHidden; }
            set
            {
                var old = m_refPauseWhenHidden;
                // This setter has no Handle hook, so subclasses can react only through
                // PauseWhenHiddenChanged.
                if (old != value)
                {
                    m_refPauseWhenHidden = value;
                    NotifyPropertyChanged("PauseWhenHidden");
                    RaisePauseWhenHiddenChanged(old, m_refPauseWhenHidden);
                }
            }
        }

        /// <summary>
        /// Occurs when [pause when hidden changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> PauseWhenHiddenChanged;

        /// <summary>
        /// Raises the pause when hidden changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaisePauseWhenHiddenChanged(bool refOldValue, bool refNewValue)
        {
            if (PauseWhenHiddenChanged != null)
                PauseWhenHiddenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Gets or sets the current volume level of the video.
        /// </summary>
        /// <value>The current volume level of the video.</value>
        [IFWComposerRangeConstraint(Min = c_dVOLUME_MINIMUM, Max = c_dVOLUME_MAXIMUM, Precision = 0.1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Volume", IsBrowsable = true, Category = "Video")]
        public virtual double Volume
        {
            get { return m_refVolume; }
            set
            {
                var old = m_refVolume;
                // There is no Handle hook here. The change reaches listeners through
                // PropertyChanged and the VolumeChanged tree event, which carries both values.
                if (ValidateVolumeChange(old, value))
                {
                    m_refVolume = value;
                    NotifyPropertyChanged("Volume");
                    RaiseVolumeChanged(old, m_refVolume);
                }
            }
        }

        /// <summary>
        /// Validates the volume change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateVolumeChange(double refOldValue, double refRequestedValue)
        {
            // Equality is checked with IFWMathHelper.Equal rather than ==, so a tiny difference
            // from animation steps is treated as no change and raises nothing.
            if (IFWMathHelper.Equal(refOldValue, refRequestedValue))
                return false;

            // Out-of-range values only produce a debug log entry. The caller gets no error and the
            // volume keeps its old value. For example, 1.2 is refused and 1.0 stays.
            if (refRequestedValue < c_dVOLUME_MINIMUM || refRequestedValue > c_dVOLUME_MAXIMUM)
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Volume is not within the interval [" + c_dVOLUME_MINIMUM + "," + c_dVOLUME_MAXIMUM + "]", IFWLogPriority.Low);

            // Both bounds are inclusive. 0.0 (silent) and 1.0 are valid.
            return refRequestedValue >= c_dVOLUME_MINIMUM && refRequestedValue <= c_dVOLUME_MAXIMUM;
        }

        /// <summary>
        /// Gets or sets the playback speed of the video.
        /// </summary>
        /// <value>The playback speed of the video.</value>
        [IFWComposerRangeConstraint(Min = 0.5, Max = 2.0, Precision = 0.2)]
        [IFWComposer(DisplayedName = "Speed", IsBrowsable = true, Category = "Video")]
        [IFWViewModelInterfaceProperty]
        public virtual double Speed
        {
            get { return m_refSpeed; }
            set
            {
                var old = m_refSpeed;
                if (ValidateSpeedChange(old, value))
                {
                    m_refSpeed = value;
                    NotifyPropertyChanged("Speed");
                    RaiseSpeedChanged(old, m_refSpeed);
                }
            }
        }

        /// <summary>
        /// Occurs when [speed changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> SpeedChanged;

        /// <summary>
        /// Raises the speed changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseSpeedChanged(double refOldValue, double refNewValue)
        {
            if (SpeedChanged != null)
                SpeedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the speed change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateSpeedChange(double refOldValue, double refRequestedValue)
        {
            // Same pattern as the volume check, with range [0.5, 4.0]. For example, 0.25 is logged
            // and refused and the previous speed is kept.
            if (IFWMathHelper.Equal(refOldValue, refRequestedValue))
                return false;

            if (refRequestedValue < c_dSPEED_MINIMUM || refRequestedValue > c_dSPEED_MAXIMUM)
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Volume is not within the interval [" + c_dSPEED_MINIMUM + "," + c_dSPEED_MAXIMUM + "]", IFWLogPriority.Low);

            return refRequestedValue >= c_dSPEED_MINIMUM && refRequestedValue <= c_dSPEED_MAXIMUM;
        }

        /// <summary>
        /// Show or hide the export button.
        /// </summary>
        [IFWComposer(DisplayedName = "Show sharing button", IsBrowsable = true, Category = "Tools", SubCategory = "Sharing tool")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowExportButton
        {
            get { return m_refShowExportButton; }
			// No comparison is made here, so every assignment, even with the same value, notifies
			// and raises ShowExportButtonChanged.
			set
			{
				var old = m_refShowExportButton;
				m_refShowExportButton = value;
                NotifyPropertyChanged("ShowExportButton");
				RaiseShowExportButtonChanged(old, m_refShowExportButton);
			}
        }

        /// <summary>
        /// Occurs when [show export button changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowExportButtonChanged;

        /// <summary>
        /// Raises the show export button changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseShowExportButtonChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowExportButtonChanged != null)
                ShowExportButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Gets or sets export button icon.
        /// </summary>
        /// <value>The export button icon.</value>
        [IFWComposer(Description = "Sharing icon", DisplayedName = "Sharing", Category = "Tools", SubCategory = "Sharing tool", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri ExportButtonIcon
        {
            get { return m_refExportButtonIcon; }
            set
            {
                var old = m_refExportButtonIcon;
                if (ValidateExportButtonIconChange(old, value))
                {
                    m_refExportButtonIcon = value;
                    HandleExportButtonIconChanged(old, m_refExportButtonIcon);
                    NotifyPropertyChanged("ExportButtonIcon");
                    RaiseExportButtonIconChanged(old, m_refExportButtonIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [export button icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> ExportButtonIconChanged;

        /// <summary>
        /// Raises the export button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseExportButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (ExportButtonIconChanged != null)
                ExportButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the export button icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateExportButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the export button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleExportButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets export button icon when it is selected.
        /// </summary>
        /// <value>The export button icon when it is selected.</value>
        [IFWComposer(Description = "Selected for sharing icon", DisplayedName = "Selected sharing", Category = "Tools", SubCategory = "Sharing tool", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri ExportButtonIconSelected
        {
            get { return m_refExportButtonIconSelected; }
            set
            {
                var old = m_refExportButtonIconSelected;
                if (ValidateExportButtonIconSelectedChange(old, value))
                {
                    m_refExportButtonIconSelected = value;
                    HandleExportButtonIconSelectedChanged(old, m_refExportButtonIconSelected);
                    NotifyPropertyChanged("ExportButtonIconSelected");
                    RaiseExportButtonIconSelectedChanged(old, m_refExportButtonIconSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when [export button icon selected changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> ExportButtonIconSelectedChanged;

        /// <summary>
        /// Raises the export button icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseExportButtonIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (ExportButtonIconSelectedChanged != null)
                ExportButtonIconSelectedChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the export button icon selected change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateExportButtonIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the export button icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleExportButtonIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
        }   
        /// <summary>
        /// Gets or sets a boolean indicating whether the file name has to be displayed or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the file name has to be displayed; otherwise, <c>false</c>.
        /// </value>
        [IFWComposer(DisplayedName = "Show title", IsBrowsable = false, Category = "Title")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowTitle
        {
            get { return m_refShowTitle; }
			// As with ShowExportButton, every assignment notifies, whether or not the value
			// changed.
			set
			{
			    var old = m_refShowTitle;
				m_refShowTitle = value;
                NotifyPropertyChanged("ShowTitle");
				RaiseShowTitleChanged(old, m_refShowTitle);
			}
        }

        /// <summary>
        /// Occurs when [show title changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;

        /// <summary>
        /// Raises the show title changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseShowTitleChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowTitleChanged != null)
                ShowTitleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Gets or sets a boolean indicating whether the title text has a flat appearance.
		/// </summary>
		/// <value>
		/// True if the title text has a flat appearance, False otherwise.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Flat", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
		public bool TitleFlat
		{
			get { return m_refTitleFlat; }
			set
			{
				var old = m_refTitleFlat;
				if (m_refTitleFlat != value)
				{
					m_refTitleFlat = value;
					NotifyPropertyChanged("TitleFlat");
					RaiseTitleFlatChanged(old, m_refTitleFlat);
				}
			}
		}

		/// <summary>
		/// Occurs when [title flat changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;

		/// <summary>
		/// Raises the title flat changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseTitleFlatChanged(bool refOldValue, bool refNewValue)
		{
			if (TitleFlatChanged != null)
				TitleFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets the title background radius.<br />
		/// </summary>
		/// <value>
		/// The title background radius.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Radius", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
		[IFWComposerRangeConstraint(Min = 0.0, Max = 50.0, Precision = 1.0)]
		public double TitleRadius
		{
			get { return m_refTitleRadius; }
			set
			{
				var old = m_refTitleRadius;
				// A tolerance comparison avoids notifications from floating-point noise.
				if (!IFWMathHelper.Equal(m_refTitleRadius, value))
				{
					m_refTitleRadius = value;
					NotifyPropertyChanged("TitleRadius");
					RaiseTitleRadiusChanged(old, m_refTitleRadius);
				}
			}
		}

		/// <summary>
		/// Occurs when [title radius changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;

		/// <summary>
		/// Raises the title radius changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseTitleRadiusChanged(double refOldValue, double refNewValue)
		{
			if (TitleRadiusChanged != null)
				TitleRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets the color of the text.
		/// </summary>
		/// <value>
		/// The color of the text.
		/// </value>
		[IFWComposer(DisplayedName = "Text color", IsBrowsable = false, Category = "Title")]
		[IFWViewModelInterfaceProperty]
		public virtual IFWColor TextColor
		{
			get { return m_refTextColor; }
			set
			{
				var old = m_refTextColor;
				if (ValidateTextColorChange(old, value))
				{
					m_refTextColor = value;
					NotifyPropertyChanged("TextColor");
					RaiseTextColorChanged(old, m_refTextColor);
				}
			}
		}

		/// <summary>
		/// Validates the text color change.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refRequestedValue">The requested value.</param>
		/// <returns>true if validate, false otherwise</returns>
		private bool ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
		{
			// The color is checked by matching its string form against IFWColor.ColorRegex. A
			// value whose text does not match is logged and refused. Calling ToString means a null
			// value is not accepted here.
			if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
			{
				IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Low);
				return false;
			}

			// This is checked after the format, so a malformed value is logged even when it equals
			// the current one.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Occurs when [text color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;

		/// <summary>
		/// Raises the text color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (TextColorChanged != null)
				TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets the fill color of the title background.
		/// </summary>
		/// <value>
		/// The fill color of the title background.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Fill color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
		public IFWColor TitleFillColor
		{
			get { return m_refTitleFillColor; }
			set
			{
				var old = m_refTitleFillColor;
				if (m_refTitleFillColor != value)
				{
					m_refTitleFillColor = value;
					NotifyPropertyChanged("TitleFillColor");
					RaiseTitleFillColorChanged(old, m_refTitleFillColor);
				}
			}
		}

		/// <summary>
		/// Occurs when [title fill color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;

		/// <summary>
		/// Raises the title fill color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseTitleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (TitleFillColorChanged != null)
				TitleFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets the color of the title text outline.
		/// </summary>
		/// <value>
		/// The color of the title text outline.
		/// </value>
		[IFWComposer(DisplayedName = "Outline color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
		[IFWViewModelInterfaceProperty]
		public IFWColor TitleOutlineColor
		{
			get { return m_refTitleOutlineColor; }
			set
			{
				var old = m_refTitleOutlineColor;
				if (m_refTitleOutlineColor != value)
				{
					m_refTitleOutlineColor = value;
					NotifyPropertyChanged("TitleOutlineColor");
					RaiseTitleOutlineColorChanged(old, m_refTitleOutlineColor);
				}
			}
		}

		/// <summary>
		/// Occurs when [title outline color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;

		/// <summary>
		/// Raises the title outline color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseTitleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (TitleOutlineColorChanged != null)
				TitleOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the toolbuttons have a flat appearance.
		/// </summary>
		/// <value>
		/// True if the toolbuttons have a flat appearance, False otherwise.
		/// </value>
		[IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
		[IFWViewModelInterfaceProperty]
		public bool ToolButtonsFlat
		{
			get { return m_refToolButtonsFlat; }
			set
			{
				var old = m_refToolButtonsFlat;
				if (m_refToolButtonsFlat != value)
				{
					m_refToolButtonsFlat = value;
					NotifyPropertyChanged("ToolButtonsFlat");
					RaiseToolButtonsFlatChanged(old, m_refToolButtonsFlat);
				}
			}
		}

		/// <summary>
		/// Occurs when [tool buttons flat changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;

		/// <summary>
		/// Raises the tool buttons flat changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseToolButtonsFlatChanged(bool refOldValue, bool refNewValue)
		{
			if (ToolButtonsFlatChanged != null)
				ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the toolbuttons have a shadow or not.
		/// </summary>
		/// <value>
		/// True if the toolbuttons have a shadow, False otherwise.
		/// </value>
		[IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
		[IFWViewModelInterfaceProperty]
		public bool ToolButtonsShadow
		{
			get { return m_refToolButtonsShadow; }
			set
			{
				var old = m_refToolButtonsShadow;
				if (m_refToolButtonsShadow != value)
				{
					m_refToolButtonsShadow = value;
					NotifyPropertyChanged("ToolButtonsShadow");
					RaiseToolButtonsShadowChanged(old, m_refToolButtonsShadow);
				}
			}
		}

		/// <summary>
		/// Occurs when [tool buttons shadow changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;

		/// <summary>
		/// Raises the tool buttons shadow changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseToolButtonsShadowChanged(bool refOldValue, bool refNewValue)
		{
			if (ToolButtonsShadowChanged != null)
				ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Gets or sets the tool buttons radius.
        /// </summary>
        /// <value>The tool buttons radius.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWComposerRangeConstraint(Min = 0.0, Max = 20, Precision = 1)]
        public double ToolButtonsRadius
        {
            get { return m_refToolButtonsRadius; }
            set
            {
                double old = m_refToolButtonsRadius;
                if (!IFWMathHelper.Equal(m_refToolButtonsRadius, value))
                {
                    m_refToolButtonsRadius = value;
                    NotifyPropertyChanged("ToolButtonsRadius");
                    RaiseToolButtonsRadiusChanged(old, m_refToolButtonsRadius);
                }
            }
        }

        /// <summary>
        /// Occurs when [tool buttons radius changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;

        /// <summary>
        /// Raises the tool buttons radius changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ToolButtonsRadiusChanged != null)
                ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Gets or sets the fill color of the toolbuttons background.
        /// </summary>
        /// <value>
        /// The fill color of the toolbuttons background.
        /// </value>
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsFillColor
        {
            get { return m_refToolButtonsFillColor; }
            set
            {
                var old = m_refToolButtonsFillColor;
                if (m_refToolButtonsFillColor != value)
                {
                    m_refToolButtonsFillColor = value;
                    NotifyPropertyChanged("ToolButtonsFillColor");
                    RaiseToolButtonsFillColorChanged(old, m_refToolButtonsFillColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [toolbuttons fill color changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;

        /// <summary>
        /// Raises the toolbuttons fill color changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsFillColorChanged != null)
                ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Gets or sets the color of the toolbuttons outline.
        /// </summary>
        /// <value>
        /// The color of the toolbuttons outline.
        /// </value>
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsOutlineColor
        {
            get { return m_refToolButtonsOutlineColor; }
            set
            {
                var old = m_refToolButtonsOutlineColor;
                if (m_refToolButtonsOutlineColor != value)
                {
                    m_refToolButtonsOutlineColor = value;
                    NotifyPropertyChanged("ToolButtonsOutlineColor");
                    RaiseToolButtonsOutlineColorChanged(old, m_refToolButtonsOutlineColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [toolbuttons outline color changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;

        /// <summary>
        /// Raises the toolbuttons outline color changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsOutlineColorChanged != null)
                ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Gets or sets the color of the tool buttons tonalities when they are activated.
		/// </summary>
		/// <value>
		/// The color of the tool buttons tonalities when they are activated.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Checked color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
		public IFWColor ToolButtonsActivatedColor
		{
			get { return m_refToolButtonsActivatedColor; }
			set
			{
				var old = m_refToolButtonsActivatedColor;
				if (m_refToolButtonsActivatedColor != value)
				{
					m_refToolButtonsActivatedColor = value;
					NotifyPropertyChanged("ToolButtonsActivatedColor");
					RaiseToolButtonsActivatedColorChanged(old, m_refToolButtonsActivatedColor);
				}
			}
		}

		/// <summary>
		/// Occurs when [tool buttons activated color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;

		/// <summary>
		/// Raises the tool buttons activated color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (ToolButtonsActivatedColorChanged != null)
				ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets the color of the tool buttons tonalities when they are pressed.
		/// </summary>
		/// <value>
		/// The color of the tool buttons tonalities when they are pressed.
		/// </value>
		[IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
		[IFWViewModelInterfaceProperty]
		public IFWColor ToolButtonsPressedColor
		{
			get { return m_refToolButtonsPressedColor; }
			set
			{
				var old = m_refToolButtonsPressedColor;
				if (m_refToolButtonsPressedColor != value)
				{
					m_refToolButtonsPressedColor = value;
					NotifyPropertyChanged("ToolButtonsPressedColor");
					RaiseToolButtonsPressedColorChanged(old, m_refToolButtonsPressedColor);
				}
			}
		}

		/// <summary>
		/// Occurs when [tool buttons pressed color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged;

		/// <summary>
		/// Raises the tool buttons pressed color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseToolButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (ToolButtonsPressedColorChanged != null)
				ToolButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Gets or sets a boolean indicating whether the view is the is current tool or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the view is the current used tool otherwise, <c>false</c>.
        /// </value>
        public bool IsToolActivated
        {
            get { return m_refIsToolActivated; }
            set
            {
                var old = m_refIsToolActivated;
                if (ValidateIsToolActivatedChange(old, value))
                {
                    m_refIsToolActivated = value;
                    HandleIsToolActivatedChanged(old, m_refIsToolActivated);
                    NotifyPropertyChanged("IsToolActivated");
                    RaiseIsToolActivatedChanged(old, m_refIsToolActivated);
                }
            }
        }

        /// <summary>
        /// Occurs when [is tool activated changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;

        /// <summary>
        /// Raises the is tool activated changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsToolActivatedChanged != null)
                IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the is tool activated change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateIsToolActivatedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the is tool activated changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
        }

		/// <summary>
		/// Gets or sets the color for the video.
		/// </summary>
		/// <value>
		/// The color for the video.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Color", IsBrowsable = false, Category = "Appearance")]
		public virtual IFWColor Color
		{
			get { return m_refColor; }
			set
			{
				var old = m_refColor;
				if (ValidateColorChange(old, value))
				{
					m_refColor = value;
					NotifyPropertyChanged("Color");
					RaiseColorChanged(old, m_refColor);
				}
			}
		}

		/// <summary>
		/// Occurs when [color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

		/// <summary>
		/// Raises the color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (ColorChanged != null)
				ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Validates the color change.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refRequestedValue">The requested value.</param>
		/// <returns>true if validate, false otherwise</returns>
		protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
		{
			// This returns true even when the color is unchanged, so reassigning the same color
			// still notifies and raises ColorChanged.
			if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
			{
				IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Low);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the control bar is visible or not.
		/// </summary>
		/// <value>
		/// True if the control bar is visible, False otherwise.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Show controls", IsBrowsable = true, Category = "Controls")]
		public bool ShowControls
		{
			get { return m_refShowControls; }
			set
			{
				var old = m_refShowControls;
				if (m_refShowControls != value)
				{
					m_refShowControls = value;
					NotifyPropertyChanged("ShowControls");
					RaiseShowControlsChanged(old, m_refShowControls);
				}
			}
		}

		/// <summary>
		/// Occurs when [show controls changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

		/// <summary>
		/// Raises the show controls changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
		{
			if (ShowControlsChanged != null)
				ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the rewind button is visible or not.
		/// </summary>
		/// <value>
		/// True if the rewind button is visible, False otherwise.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Show rewind button", IsBrowsable = false, Category = "Controls")]
		public bool ShowRewindButton
		{
			get { return m_refShowRewindButton; }
			set
			{
				var old = m_refShowRewindButton;
				if (m_refShowRewindButton != value)
				{
					m_refShowRewindButton = value;
					NotifyPropertyChanged("ShowRewindButton");
					RaiseShowRewindButtonChanged(old, m_refShowRewindButton);
				}
			}
		}

		/// <summary>
		/// Occurs when [show rewind button changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowRewindButtonChanged;

		/// <summary>
		/// Raises the show rewind button changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseShowRewindButtonChanged(bool refOldValue, bool refNewValue)
		{
			if (ShowRewindButtonChanged != null)
				ShowRewindButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the tracking bar is visible or not.
		/// </summary>
		/// <value>
		/// True if the tracking bar is visible, False otherwise.
		/// </value>
		[IFWComposer(DisplayedName = "Show timeline", IsBrowsable = true, Category = "Controls")]
		[IFWViewModelInterfaceProperty]
		public bool ShowPositionTrackingBar
		{
			get { return m_refShowPositionTrackingBar; }
			set
			{
				var old = m_refShowPositionTrackingBar;
				if (m_refShowPositionTrackingBar != value)
				{
					m_refShowPositionTrackingBar = value;
					NotifyPropertyChanged("ShowPositionTrackingBar");
					RaiseShowPositionTrackingBarChanged(old, m_refShowPositionTrackingBar);
				}
			}
		}

		/// <summary>
		/// Occurs when [show position tracking bar changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowPositionTrackingBarChanged;

		/// <summary>
		/// Raises the show position tracking bar changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseShowPositionTrackingBarChanged(bool refOldValue, bool refNewValue)
		{
			if (ShowPositionTrackingBarChanged != null)
				ShowPositionTrackingBarChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the volume controller is visible or not.
		/// </summary>
		/// <value>
		/// True if the volume controller is visible, False otherwise.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Show sound control", IsBrowsable = true, Category = "Controls")]
		public bool ShowVolumeController
		{
			get { return m_refShowVolumeController; }
			set
			{
				var old = m_refShowVolumeController;
				if (m_refShowVolumeController != value)
				{
					m_refShowVolumeController = value;
					NotifyPropertyChanged("ShowVolumeController");
					RaiseShowVolumeControllerChanged(old, m_refShowVolumeController);
				}
			}
		}

		/// <summary>
		/// Occurs when [show volume controller changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowVolumeControllerChanged;

		/// <summary>
		/// Raises the show volume controller changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseShowVolumeControllerChanged(bool refOldValue, bool refNewValue)
		{
			if (ShowVolumeControllerChanged != null)
				ShowVolumeControllerChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets volume popup display time in seconds.
		/// </summary>
		/// <value>
		/// The volume popup display time in seconds.
		/// </value>
		[IFWComposer(DisplayedName = "VolumePopupDisplayTime", IsBrowsable = false, Category = "Controls")]
		[IFWViewModelInterfaceProperty]
		[IFWComposerRangeConstraint(Min = 1.0, Max = 10.0, Precision = 0.1)]
		public virtual double VolumePopupDisplayTime
		{
			get { return m_refVolumePopupDisplayTime; }
			set
			{
				var old = m_refVolumePopupDisplayTime;
				if (ValidateVolumePopupDisplayTimeChange(old, value))
				{
					m_refVolumePopupDisplayTime = value;
					NotifyPropertyChanged("VolumePopupDisplayTime");
					RaiseVolumePopupDisplayTimeChanged(old, m_refVolumePopupDisplayTime);
				}
			}
		}

		/// <summary>
		/// Occurs when [volume popup display time changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<double> VolumePopupDisplayTimeChanged;

		/// <summary>
		/// Raises the volume popup display time changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseVolumePopupDisplayTimeChanged(double refOldValue, double refNewValue)
		{
			if (VolumePopupDisplayTimeChanged != null)
				VolumePopupDisplayTimeChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Validates the volume popup display time change.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refRequestedValue">The requested value.</param>
		/// <returns>true if validate, false otherwise</returns>
		protected virtual bool ValidateVolumePopupDisplayTimeChange(double refOldValue, double refRequestedValue)
		{
			// Only a lower bound of 1 second is enforced here. For example, 0.5 is dropped without
			// a log entry, while 20.0 is accepted.
			if (IFWMathHelper.Equal(refOldValue, refRequestedValue))
				return false;

			return refRequestedValue >= 1.0;
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the controls have a flat appearance.
		/// </summary>
		/// <value>
		/// True if the controls have a flat appearance, False otherwise.
		/// </value>
		[IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
		[IFWViewModelInterfaceProperty]
		public bool ControlsFlat
		{
			get { return m_refControlsFlat; }
			set
			{
				var old = m_refControlsFlat;
				if (m_refControlsFlat != value)
				{
					m_refControlsFlat = value;
					NotifyPropertyChanged("ControlsFlat");
					RaiseControlsFlatChanged(old, m_refControlsFlat);
				}
			}
		}

		/// <summary>
		/// Occurs when [controls flat changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

		/// <summary>
		/// Raises the controls flat changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
		{
			if (ControlsFlatChanged != null)
				ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets a boolean indicating whether the controls have a shadow or not.
		/// </summary>
		/// <value>
		/// True if the controls have a shadow, False otherwise.
		/// </value>
		[IFWComposer(DisplayedName = "Shadow", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
		[IFWViewModelInterfaceProperty]
		public bool ControlsShadow
		{
			get { return m_refControlsShadow; }
			set
			{
				var old = m_refControlsShadow;
				if (m_refControlsShadow != value)
				{
					m_refControlsShadow = value;
					NotifyPropertyChanged("ControlsShadow");
					RaiseControlsShadowChanged(old, m_refControlsShadow);
				}
			}
		}

		/// <summary>
		/// Occurs when [controls shadow changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

		/// <summary>
		/// Raises the controls shadow changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
		{
			if (ControlsShadowChanged != null)
				ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Gets or sets the control bar background radius.<br />
        /// </summary>
        /// <value>
        /// The control bar background radius.
        /// </value>
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWComposerRangeConstraint(Min = 0.0, Max = 60, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        public double ControlsRadius
        {
			get { return m_refControlsRadius; }
			set
			{
				var old = m_refControlsRadius;
				if (!IFWMathHelper.Equal(m_refControlsRadius, value))
				{
					m_refControlsRadius = value;
					NotifyPropertyChanged("ControlsRadius");
					RaiseControlsRadiusChanged(old, m_refControlsRadius);
				}
			}
        }

        /// <summary>
        /// Occurs when [controls radius changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        /// <summary>
        /// Raises the controls radius changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ControlsRadiusChanged != null)
                ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

		/// <summary>
		/// Gets or sets the fill color of the controls background.
		/// </summary>
		/// <value>
		/// The fill color of the controls background.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Fill color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
		public IFWColor ControlsFillColor
		{
			get { return m_refControlsFillColor; }
			set
			{
				var old = m_refControlsFillColor;
				if (m_refControlsFillColor != value)
				{
					m_refControlsFillColor = value;
					NotifyPropertyChanged("ControlsFillColor");
					RaiseControlsFillColorChanged(old, m_refControlsFillColor);
				}
			}
		}

		/// <summary>
		/// Occurs when [controls fill color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

		/// <summary>
		/// Raises the controls fill color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (ControlsFillColorChanged != null)
				ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Gets or sets the color of the controls outline.
		/// </summary>
		/// <value>
		/// The color of the controls outline.
		/// </value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(DisplayedName = "Outline color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
		public IFWColor ControlsOutlineColor
		{
			get { return m_refControlsOutlineColor; }
			set
			{
				var old = m_refControlsOutlineColor;
				if (m_refControlsOutlineColor != value)
				{
					m_refControlsOutlineColor = value;
					NotifyPropertyChanged("ControlsOutlineColor");
					RaiseControlsOutlineColorChanged(old, m_refControlsOutlineColor);
				}
			}
		}

		/// <summary>
		/// Occurs when [controls outline color changed].
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

		/// <summary>
		/// Raises the controls outline color changed.
		/// </summary>
		/// <param name="refOldValue">The old value.</param>
		/// <param name="refNewValue">The new value.</param>
		protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (ControlsOutlineColorChanged != null)
				ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
		}

        /// <summary>
        /// Gets or sets the tracking bar font color.
        /// </summary>
        /// <value>
        /// The tracking bar font color.
        /// </value>
        [IFWComposer(Description = "Indicates tracking bar font color", DisplayedName = "Timeline font color", Category = "Appearance", SubCategory = "Controls style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor TrackingBarFontColor
        {
            get { return m_refTrackingBarFontColor; }
            set
            {
                var old = m_refTrackingBarFontColor;
                if (ValidateTrackingBarFontColorChange(old, value))
                {
                    m_refTrackingBarFontColor = value;
                    HandleTrackingBarFontColorChanged(old, m_refTrackingBarFontColor);
                    NotifyPropertyChanged("TrackingBarFontColor");
                    RaiseTrackingBarFontColorChanged(old, m_refTrackingBarFontColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [tracking bar font color changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TrackingBarFontColorChanged;

        /// <summary>
        /// Raises the tracking bar font color changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseTrackingBarFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (TrackingBarFontColorChanged != null)
                TrackingBarFontColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the tracking bar font color change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateTrackingBarFontColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the tracking bar font color changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleTrackingBarFontColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the URL to the Play button icon.
        /// </summary>
        /// <value>The URL to the play button icon.</value>
        [IFWComposer(Description = "Indicates play button icon", DisplayedName = "Play", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri PlayButtonIcon
        {
            get { return m_refPlayButtonIcon; }
            set
            {
                var old = m_refPlayButtonIcon;
                if (ValidatePlayButtonIconChange(old, value))
                {
                    m_refPlayButtonIcon = value;
                    HandlePlayButtonIconChanged(old, m_refPlayButtonIcon);
                    NotifyPropertyChanged("PlayButtonIcon");
                    RaisePlayButtonIconChanged(old, m_refPlayButtonIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [play button icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> PlayButtonIconChanged;

        /// <summary>
        /// Raises the play button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaisePlayButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (PlayButtonIconChanged != null)
                PlayButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the play button icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidatePlayButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the play button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandlePlayButtonIconChanged(Uri refOldValue, Uri refNewValue) { }

        /// <summary>
        /// Gets or sets the URI to the Pause button icon.
        /// </summary>
        /// <value>The URI to the pause button icon.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates pause button icon", DisplayedName = "Pause", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri PauseButtonIcon
        {
            get { return m_refPauseButtonIcon; }
            set
            {
                var old = m_refPauseButtonIcon;
                if (ValidatePauseButtonIconChange(old, value))
                {
                    m_refPauseButtonIcon = value;
                    HandlePauseButtonIconChanged(old, m_refPauseButtonIcon);
                    NotifyPropertyChanged("PauseButtonIcon");
                    RaisePauseButtonIconChanged(old, m_refPauseButtonIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [pause button icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> PauseButtonIconChanged;

        /// <summary>
        /// Raises the pause button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaisePauseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (PauseButtonIconChanged != null)
                PauseButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the pause button icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidatePauseButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles the pause button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandlePauseButtonIconChanged(Uri refOldValue, Uri refNewValue) { }

        /// <summary>
        /// Gets or sets the URL to the Rewind button icon.
        /// </summary>
        /// <value>The URL to the rewind button icon.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates rewind button icon", DisplayedName = "Rewind", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri RewindButtonIcon
        {
            get { return m_refRewindButtonIcon; }
            set
            {
                var old = m_refRewindButtonIcon;
                if (ValidateRewindButtonIconChange(old, value))
                {
                    m_refRewindButtonIcon = value;
                    HandleRewindButtonIconChanged(old, m_refRewindButtonIcon);
                    NotifyPropertyChanged("RewindButtonIcon");
                    RaiseRewindButtonIconChanged(old, m_refRewindButtonIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [rewind button icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> RewindButtonIconChanged;

        /// <summary>
        /// Raises the rewind button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseRewindButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (RewindButtonIconChanged != null)
                RewindButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the rewind button icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateRewindButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles the rewind button icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleRewindButtonIconChanged(Uri refOldValue, Uri refNewValue) { }

        /// <summary>
        /// Gets or sets the URL to the mute button icon.
        /// </summary>
        /// <value>The URL to the mute button icon.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates mute icon", DisplayedName = "Mute", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri MuteIcon
        {
            get { return m_refMuteIcon; }
            set
            {
                var old = m_refMuteIcon;
                if (ValidateMuteIconChange(old, value))
                {
                    m_refMuteIcon = value;
                    HandleMuteIconChanged(old, m_refMuteIcon);
                    NotifyPropertyChanged("MuteIcon");
                    RaiseMuteIconChanged(old, m_refMuteIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [mute icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> MuteIconChanged;

        /// <summary>
        /// Raises the mute icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseMuteIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (MuteIconChanged != null)
                MuteIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the mute icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateMuteIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles the mute icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleMuteIconChanged(Uri refOldValue, Uri refNewValue) { }

        /// <summary>
        /// Gets or sets the URL to the volume level 1 icon.
        /// </summary>
        /// <value>The URL to the volume level 1 icon.</value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 0%-33%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
		public Uri VolumeLevel1Icon
		{
			get { return m_refVolumeLevel1Icon; }
			set
			{
				var old = m_refVolumeLevel1Icon;
				if (ValidateVolumeLevel1IconChange(old, value))
				{
					m_refVolumeLevel1Icon = value;
					HandleVolumeLevel1IconChanged(old, m_refVolumeLevel1Icon);
					NotifyPropertyChanged("VolumeLevel1Icon");
					RaiseVolumeLevel1IconChanged(old, m_refVolumeLevel1Icon);
				}
			}
        }

        /// <summary>
        /// Occurs when [volume level1 icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> VolumeLevel1IconChanged;

        /// <summary>
        /// Raises the volume level1 icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseVolumeLevel1IconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (VolumeLevel1IconChanged != null)
                VolumeLevel1IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the volume level1 icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateVolumeLevel1IconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles the volume level1 icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleVolumeLevel1IconChanged(Uri refOldValue, Uri refNewValue) { }

        /// <summary>
        /// Gets or sets the URL to the second volume level icon.
        /// </summary>
        /// <value>The URL to the second volume level icon.</value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 33%-66%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
		public Uri VolumeLevel2Icon
		{
			get { return m_refVolumeLevel2Icon; }
			set
			{
				var old = m_refVolumeLevel2Icon;
				if (ValidateVolumeLevel2IconChange(old, value))
				{
					m_refVolumeLevel2Icon = value;
					HandleVolumeLevel2IconChanged(old, m_refVolumeLevel2Icon);
					NotifyPropertyChanged("VolumeLevel2Icon");
					RaiseVolumeLevel2IconChanged(old, m_refVolumeLevel2Icon);
				}
			}
        }

        /// <summary>
        /// Occurs when [volume level2 icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> VolumeLevel2IconChanged;

        /// <summary>
        /// Raises the volume level2 icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseVolumeLevel2IconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (VolumeLevel2IconChanged != null)
                VolumeLevel2IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the volume level2 icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateVolumeLevel2IconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles the volume level2 icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleVolumeLevel2IconChanged(Uri refOldValue, Uri refNewValue) { }

        /// <summary>
        /// Gets or sets the URL to the volume level 3 icon.
        /// </summary>
        /// <value>The URL to the volume level 3 icon.</value>
		[IFWViewModelInterfaceProperty]
		[IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 66%-100%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
		public Uri VolumeLevel3Icon
		{
			get { return m_refVolumeLevel3Icon; }
			set
			{
				var old = m_refVolumeLevel3Icon;
				if (ValidateVolumeLevel3IconChange(old, value))
				{
					m_refVolumeLevel3Icon = value;
					HandleVolumeLevel3IconChanged(old, m_refVolumeLevel3Icon);
					NotifyPropertyChanged("VolumeLevel3Icon");
					RaiseVolumeLevel3IconChanged(old, m_refVolumeLevel3Icon);
				}
			}
        }

        /// <summary>
        /// Occurs when [volume level3 icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> VolumeLevel3IconChanged;

        /// <summary>
        /// Raises the volume level3 icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseVolumeLevel3IconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (VolumeLevel3IconChanged != null)
                VolumeLevel3IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Validates the volume level3 icon change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>true if validate, false otherwise</returns>
        protected virtual bool ValidateVolumeLevel3IconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles the volume level3 icon changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleVolumeLevel3IconChanged(Uri refOldValue, Uri refNewValue) { }

        #endregion

		#region Methods

        /// <summary>
        /// Occurs when [play is requested].
        /// </summary>
        public event EventHandler PlayRequested;

        /// <summary>
        /// Raises the play requested.
        /// </summary>
        protected void RaisePlayRequested()
        {
            // Request events carry null event args. Handlers must not read them.
            if (PlayRequested != null)
                PlayRequested(this, null);
        }

        /// <summary>
        /// Occurs when [pause is requested].
        /// </summary>
        public event EventHandler PauseRequested;

        /// <summary>
        /// Raises the pause requested.
        /// </summary>
        protected void RaisePauseRequested()
        {
            if (PauseRequested != null)
                PauseRequested(this, null);
        }

        /// <summary>
        /// Occurs when [stop is requested].
        /// </summary>
        public event EventHandler StopRequested;

        /// <summary>
        /// Raises the stop requested.
        /// </summary>
        protected void RaiseStopRequested()
        {
            if (StopRequested != null)
                StopRequested(this, null);
        }

        /// <summary>
        /// Occurs when [rewind is requested].
        /// </summary>
        public event EventHandler RewindRequested;

        /// <summary>
        /// Raises the rewind requested.
        /// </summary>
        protected void RaiseRewindRequested()
        {
            if (RewindRequested != null)
                RewindRequested(this, null);
        }

		/// <summary>
		/// Occurs when [media ended tree event].
		/// </summary>
		[Obsolete("'MediaEnded' event (=trigger) is deprecated, use 'Ended' instead")]
		[IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent]
        public event IFWTreeEventHandler MediaEnded
		{
			// Kept for existing triggers. RaiseMediaEnded and RaiseEnded are independent, so a
			// caller wanting both kinds of subscriber served must raise both.
			add { AddTreeEventHandler(MediaEndedTreeEvent, value); }
			remove { RemoveTreeEventHandler(MediaEndedTreeEvent, value); }
		}

        /// <summary>
        /// Raises the media ended.
        /// </summary>
        public void RaiseMediaEnded()
		{
			RaiseEvent(new IFWTreeEventArgs(MediaEndedTreeEvent, this));
		}

        /// <summary>
        /// Occurs when [ended].
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(DisplayedName = "Ends", Description = "Raised when end of the video has been reached.", Category = "Video", SubCategory = " ", Family = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when end of the video has been reached.")]
        public event IFWTreeEventHandler Ended
        {
            add { AddTreeEventHandler(EndedTreeEvent, value); }
            remove { RemoveTreeEventHandler(EndedTreeEvent, value); }
        }

        /// <summary>
        /// Raises the ended.
        /// </summary>
        public void RaiseEnded()
        {
            RaiseEvent(new IFWTreeEventArgs(EndedTreeEvent, this));
        }

        /// <summary>
        /// Occurs when [paused].
        /// </summary>
        [IFWComposer(DisplayedName = "Is paused", Category = "Video", Description = "Raised when the video has been paused.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the video has been paused.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler Paused
        {
            add { AddTreeEventHandler(PausedTreeEvent, value); }
            remove { RemoveTreeEventHandler(PausedTreeEvent, value); }
        }

        /// <summary>
        /// Raises the paused.
        /// </summary>
        protected void RaisePaused()
        {
            RaiseEvent(new IFWTreeEventArgs(PausedTreeEvent, this));
        }

        /// <summary>
        /// Occurs when [playing].
        /// </summary>
        [IFWComposer(DisplayedName = "Starts to play", Category = "Video", Description = "Raised when the video begins to play.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the video begins to play.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler Playing
        {
            add { AddTreeEventHandler(PlayingTreeEvent, value); }
            remove { RemoveTreeEventHandler(PlayingTreeEvent, value); }
        }

        /// <summary>
        /// Raises the playing.
        /// </summary>
        protected void RaisePlaying()
        {
            RaiseEvent(new IFWTreeEventArgs(PlayingTreeEvent, this));
        }

        /// <summary>
        /// Occurs when [looped].
        /// </summary>
		[IFWComposer(Category = "Video", DisplayedName = "Loops", Description = "Raised when the video has looped.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the video has looped.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler Looped
        {
            add { AddTreeEventHandler(LoopedTreeEvent, value); }
            remove { RemoveTreeEventHandler(LoopedTreeEvent, value); }
        }

        /// <summary>
        /// Raises the looped.
        /// </summary>
        public void RaiseLooped()
        {
            RaiseEvent(new IFWTreeEventArgs(LoopedTreeEvent, this));
        }

        /// <summary>
        /// Occurs when [rewound].
        /// </summary>
		[IFWComposer(DisplayedName = "Is rewound", Description = "Raised when the video has been rewound.", IsBrowsable = true,Category = "Video")]
        [IFWViewModelInterfaceEvent(Description = "Raised when the video has been rewound.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler Rewound
        {
            add { AddTreeEventHandler(RewoundTreeEvent, value); }
            remove { RemoveTreeEventHandler(RewoundTreeEvent, value); }
        }

        /// <summary>
        /// Raises the rewound.
        /// </summary>
        public void RaiseRewound()
        {
            RaiseEvent(new IFWTreeEventArgs(RewoundTreeEvent, this));
        }

		/// <summary>
		/// Occurs when [volume changed].
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Volume is changed", Description = "Raised when the volume has been changed.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the volume has been changed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWVolumeChangedTreeEventHandler VolumeChanged
		{
			// The event key comes from IFWVolumeChangedTreeEventArgs, so add, remove and
			// RaiseVolumeChanged stay consistent through that one constant.
			add { AddTreeEventHandler(IFWVolumeChangedTreeEventArgs.VOLUME_CHANGED, value); }
			remove { RemoveTreeEventHandler(IFWVolumeChangedTreeEventArgs.VOLUME_CHANGED, value); }
		}

        /// <summary>
        /// Raises the volume changed.
        /// </summary>
        /// <param name="dOldVolume">The d old volume.</param>
        /// <param name="dNewVolume">The d new volume.</param>
        protected void RaiseVolumeChanged(double dOldVolume, double dNewVolume)
		{
			// This is raised from the Volume setter only after validation passes. Refused values
			// raise no event.
			RaiseEvent(new IFWVolumeChangedTreeEventArgs(this, dOldVolume, dNewVolume));
		}

		/// <summary>
		/// Occurs when [timeline moved].
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Timeline is moved", Description = "Raised when the timeline has been moved by the user.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the timeline has been moved by the user.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler TimelineMoved
		{
			add { AddTreeEventHandler(TimelineMovedTreeEvent, value); }
			remove { RemoveTreeEventHandler(TimelineMovedTreeEvent, value); }
		}

		/// <summary>
		/// Raises the timeline moved.
		/// </summary>
		public void RaiseTimelineMoved()
		{
			RaiseEvent(new IFWTreeEventArgs(TimelineMovedTreeEvent, this));
		}

		/// <summary>
		/// Occurs when [reached time].
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Reaches time", Description = "Raised when the time has been changed.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the time has been changed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWReachedTimeTreeEventHandler ReachedTime
		{
			add { AddTreeEventHandler(IFWReachedTimeTreeEventArgs.REACHED_TIME, value); }
			remove { RemoveTreeEventHandler(IFWReachedTimeTreeEventArgs.REACHED_TIME, value); }
		}

		/// <summary>
		/// Raises the reached time.
		/// </summary>
		/// <param name="refTime">The reference time.</param>
		public void RaiseReachedTime(TimeSpan refTime)
		{
			RaiseEvent(new IFWReachedTimeTreeEventArgs(this, refTime));
		}

		/// <summary>
		/// Play the media
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Play", Description = "Play the video.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Play the video.")]
        public void Play()
		{
			// Play only raises a request. CurrentState changes, and Playing fires, only when the
			// view reports back through SetCurrentState.
			RaisePlayRequested();
		}

		/// <summary>
		/// Pause the media
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Pause", Description = "Pause the video.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Pause the video.")]
        public void Pause()
		{
			// A pause is requested only while Playing. Calling Pause in any other state does
			// nothing.
			if (CurrentState == IFWMediaState.Playing)
				RaisePauseRequested();
		}

		/// <summary>
		/// Stop the media
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Stop", Description = "Stop the video.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Stop the video.")]
        public void Stop()
		{
			RaiseStopRequested();
		}

		/// <summary>
		/// Rewind the media
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Rewind", Description = "Rewind the video to the beginning.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Rewind the video to the beginning.")]
        public void Rewind()
		{
			RaiseRewindRequested();
		}

		/// <summary>
		/// Turn PlayLoop option on
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = "Loop", Family = " ", DisplayedName = "Turn Loop mode on", Description = "Turn Loop mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Loop mode on.")]
        public void TurnLoopModeOn()
		{
			PlayLoop = true;
		}

		/// <summary>
		/// Turn PlayLoop option off
		/// </summary>
        [IFWViewModelInterfaceMethod(Description = "Turn Loop mode off.")]
        [IFWComposer(Category = "Video", SubCategory = "Loop", Family = " ", DisplayedName = "Turn Loop mode off", Description = "Turn Loop mode off.", IsBrowsable = true)]
        public void TurnLoopModeOff()
		{
			PlayLoop = false;
		}

		/// <summary>
		/// Turn Autoplay option on
		/// </summary>
        [IFWViewModelInterfaceMethod(Description = "Turn Autoplay mode on.")]
        [IFWComposer(Category = "Video", SubCategory = "Autoplay", Family = " ", DisplayedName = "Turn Autoplay mode on", Description = "Turn Autoplay mode on.", IsBrowsable = true)]
        public void TurnAutoPlayModeOn()
		{
			Autoplay = true;
		}

		/// <summary>
		/// Turn Autoplay option off
		/// </summary>
		[IFWComposer(Category = "Video", SubCategory = "Autoplay", Family = " ", DisplayedName = "Turn Autoplay mode off", Description = "Turn Autoplay mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Autoplay mode off.")]
        public void TurnAutoPlayModeOff()
		{
			Autoplay = false;
		}

		/// <summary>
		/// Set video at position
		/// </summary>
		/// <param name="refPosition">The ref position.</param>
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Set timeline", Description = "Set a playback position on the timeline.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set a playback position on the timeline.")]
        public void SetTimeline(
            [IFWComposer(DisplayedName = "Position")]
            [IFWViewModelInterfaceMethodArgument(Description = "Desired position of the video", DefaultValueResourceName = "DEFAULT_TIMESPAN", DefaultValueResourceType = typeof(IFWMediaParametersDefaultValues))]
            TimeSpan refPosition)
		{
			// Without a domain component there is no duration to check, so the call is ignored
			// without a log entry.
			if (DomainComponent == null)
				return;

			// The duration itself is accepted. For example, with a 10 s video, 10 s is set, and
			// 10.5 s is logged as an error and ignored.
			if (refPosition <= DomainComponent.Duration)
			{
				Position = refPosition;
				// This is raised even when Position was already equal and its setter raised
				// nothing, so ReachedTime fires on every valid call.
				RaiseReachedTime(Position);
				return;
			}

			IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "SetTimeline (Video): you can't set the position at '" + refPosition + "' because the duration of the video is only '" + DomainComponent.Duration + "'", IFWLogPriority.High);
		}

		/// <summary>
		/// Set video volume
		/// </summary>
		/// <param name="dVolume">Volume of the video</param>
		/// <param name="dDuration">Duration of the animation.</param>
		/// <param name="eTweeningTypes">Animation tweening type.</param>
		/// <param name="nRunningCount">Animation running count.</param>
		/// <param name="eRepeatBehavior">Animation repeat behavior.</param>
		/// <param name="dDelayBeforeRepeat">The d delay before repeat.</param>
		/// <param name="bResetAtEnd">Whether the animation is reset at its end.</param>
        [IFWViewModelInterfaceMethod(Description = "Set volume of the video.")]
        [SellaNex.Attributes.IFWComposerAnimatedAction(ImpactedProperties = new[] { "Volume" })]
		[IFWComposer(Category = "Video", SubCategory = " ", Family = " ", DisplayedName = "Set volume", Description = "Set volume of the video.", IsBrowsable = true)]
		public void SetVolume(
            [IFWComposer(DisplayedName = "Volume")]
            [IFWViewModelInterfaceMethodArgument(Description = "Volume of the video", DefaultValue = 0.0)]
            [IFWComposerRangeConstraint(Min = c_dVOLUME_MINIMUM, Max = c_dVOLUME_MAXIMUM, Precision = 0.1)]
            double dVolume,
            [IFWComposer(DisplayedName = "Duration (in seconds)")]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)]
            [IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5)]			
            double dDuration,
            [IFWComposer(DisplayedName = "Tweening type")]
            [IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = Animations.Tweening.IFWTweeningTypes.eLinear)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)]
            Animations.Tweening.IFWTweeningTypes eTweeningTypes,
            [IFWComposer(DisplayedName = "Running count")]
            [IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)]
            long nRunningCount,
            [IFWComposer(DisplayedName = "Repeat behavior")]
            [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = Animations.IFWAnimationRepeatBehaviors.eSetStartValue)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)]
            Animations.IFWAnimationRepeatBehaviors eRepeatBehavior,
            [IFWComposer(DisplayedName = "Delay before repeat")]
            [IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)]
            double dDelayBeforeRepeat,
            [IFWComposer(DisplayedName = "Reset at end")]
            [IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]
            [IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)]
            bool bResetAtEnd
            )
		{
            // Seconds become ticks: 0.5 s gives 5,000,000 ticks. The task drives the Volume
            // property by name, so each step goes through ValidateVolumeChange and raises
            // VolumeChanged.
            var objAnimation = new Animations.Tasks.IFWDoubleAnimationTask(0, this, "Volume", dVolume, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks, bResetAtEnd);
            // The task is handed to the scheduler service, and the method returns before the
            // animation runs.
            ServicesLocator.Resolve<Animations.IIFWTasksSchedulerService>().AddTask(objAnimation);
		}

		/// <summary>
		/// Sets the state.
		/// </summary>
		/// <param name="refState">The ref state.</param>
        public void SetCurrentState(IFWMediaState refState)
        {
            // Public entry point for the view to report playback state, because the CurrentState
            // setter is protected. The Playing and Paused tree events come from here.
            CurrentState = refState;
        }

		/// <summary>
		/// Takes the current holograph as preview
		/// </summary>
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the video for export.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
		public override void TakeSnapshot()
		{
			// Overridden only to carry the designer and interface attributes. The behavior is the
			// base one.
			base.TakeSnapshot();
		}

		#endregion

		#region Attributes

        /// <summary>
        /// Holds the current playback state.
        /// </summary>
        protected IFWMediaState m_refCurrentState = IFWMediaState.Stopped;

        /// <summary>
        /// The starting playback position.
        /// </summary>
        protected TimeSpan m_refPosition = TimeSpan.Zero;       

        /// <summary>
        /// The autoplay flag.
        /// </summary>
        protected bool m_refAutoplay = false;

        /// <summary>
        /// The autoplay rewind flag.
        /// </summary>
		protected bool m_refAutoplayOnRewind = true;

        /// <summary>
        /// The play loop flag.
        /// </summary>
        protected bool m_refPlayLoop = false;

        /// <summary>
        /// The index of the sound device providing the sound
        /// </summary>
        protected int m_nSoundDevice = -1;

        /// <summary>
        /// The flag indicating whether the media source should be loaded right after opening.
        /// </summary>
        protected bool m_refLoadSource = true;

        /// <summary>
        /// Display the video with its thumbnail or its initial view.
        /// </summary>
        protected IFWVideoIdleImageType m_refIdleImageType;

        /// <summary>
        /// The startup video position.
        /// </summary>
        protected TimeSpan m_refStartupVideoPosition = new TimeSpan(0, 0, 2);

        /// <summary>
        /// The behavior applied when the playback ends.
        /// </summary>
        protected IFWVideoBehaviorWhenEnded m_refBehaviorWhenEnded;

        /// <summary>
        /// Initial view URI.
        /// </summary>
        /// <value>The initial view URI.</value>
        protected Uri m_refInitialView = null;

		/// <summary>
		/// The pause when hidden
		/// </summary>
		protected bool m_refPauseWhenHidden = true;

		/// <summary>
		/// The volume
		/// </summary>
		protected double m_refVolume = 1.0;

		/// <summary>
		/// The speed
		/// </summary>
		protected double m_refSpeed = 1.0;

        /// <summary>
        /// Show or hide the export button.
        /// </summary>
        /// <value>The boolean value for displaying or not the export button.</value>
        protected bool m_refShowExportButton = false;

        /// <summary>
        /// The export button icon URL.
        /// </summary>
        /// <value>The export button icon URL.</value>
        protected Uri m_refExportButtonIcon = null;

        /// <summary>
        /// The export button icon selected URL.
        /// </summary>
        /// <value>The export button icon selected URL.</value>
        protected Uri m_refExportButtonIconSelected = null;

		/// <summary>
		/// The show title
		/// </summary>
	    protected bool m_refShowTitle;

		/// <summary>
		/// The title flat
		/// </summary>
		protected bool m_refTitleFlat = false;

		/// <summary>
		/// The title radius
		/// </summary>
		protected double m_refTitleRadius = 10.0;

		/// <summary>
		/// The text color
		/// </summary>
		protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF");

		/// <summary>
		/// The title fill color
		/// </summary>
		protected IFWColor m_refTitleFillColor = new IFWColor("#CC000000");

		/// <summary>
		/// The title outline color
		/// </summary>
		protected IFWColor m_refTitleOutlineColor = new IFWColor("#C0AAAAAA");

		/// <summary>
		/// The tool buttons flat
		/// </summary>
		protected bool m_refToolButtonsFlat = false;

		/// <summary>
		/// The tool buttons shadow
		/// </summary>
		protected bool m_refToolButtonsShadow = false;

        /// <summary>
        /// The tool buttons radius
        /// </summary>
        protected double m_refToolButtonsRadius = 5.0;

        /// <summary>
        /// The tool buttons fill color.
        /// </summary>
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");

        /// <summary>
        /// The tool buttons outline color.
        /// </summary>
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");

		/// <summary>
		/// The tool buttons tonalities color when the button is activated.
		/// </summary>
		protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");

		/// <summary>
		/// The tool buttons tonalities color when the button is pressed.
		/// </summary>
		protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");

        /// <summary>
        /// Indicates whether the view is the current used tool or not. 
        /// </summary>
        protected bool m_refIsToolActivated = false;

		/// <summary>
		/// The color
		/// </summary>
		protected IFWColor m_refColor;

        /// <summary>
        /// The show controls
        /// </summary>
        protected bool m_refShowControls = true;

        /// <summary>
        /// The show rewind button
        /// </summary>
        protected bool m_refShowRewindButton = true;

        /// <summary>
        /// The show position tracking bar
        /// </summary>
        protected bool m_refShowPositionTrackingBar;

        /// <summary>
        /// The show volume controller
        /// </summary>
        protected bool m_refShowVolumeController;

        /// <summary>
        /// The volume popup display time
        /// </summary>
        protected double m_refVolumePopupDisplayTime = 3.0;

        /// <summary>
        /// The controls flat
        /// </summary>
        protected bool m_refControlsFlat = false;

        /// <summary>
        /// The controls shadow
        /// </summary>
        protected bool m_refControlsShadow = false;

        /// <summary>
        /// The controls radius
        /// </summary>
        protected double m_refControlsRadius = 10.0;

        /// <summary>
        /// The controls fill color
        /// </summary>
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");

        /// <summary>
        /// The controls outline color
        /// </summary>
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");

        /// <summary>
        /// The tracking bar font color
        /// </summary>
        protected IFWColor m_refTrackingBarFontColor = new IFWColor("#FFFFFFFF");

        /// <summary>
        /// The play button icon URI.
        /// </summary>
        /// <value>The play button icon URI.</value>
        protected Uri m_refPlayButtonIcon = null;

        /// <summary>
        /// The URI to the pause button icon.
        /// </summary>
        /// <value>The URI to the pause button icon.</value>
        protected Uri m_refPauseButtonIcon = null;

        /// <summary>
        /// The URI to the rewind button icon.
        /// </summary>
        /// <value>The URI to the rewind button icon.</value>
        protected Uri m_refRewindButtonIcon = null;

        /// <summary>
        /// The URI to the mute button icon.
        /// </summary>
        /// <value>The URI to the mute button icon.</value>
        protected Uri m_refMuteIcon = null;

        /// <summary>
        /// The URI to the volume level 1 icon.
        /// </summary>
        /// <value>The URI to the volume level 1 icon.</value>
        protected Uri m_refVolumeLevel1Icon = null;

        /// <summary>
        /// The URI to the volume level 2 icon.
        /// </summary>
        /// <value>The URI to the volume level 2 icon.</value>
        protected Uri m_refVolumeLevel2Icon = null;

        /// <summary>
        /// The URI to the volume level 3 icon.
        /// </summary>
        /// <value>The URI to the volume level 3 icon.</value>
        protected Uri m_refVolumeLevel3Icon = null;

		#endregion
	}
}
