#region

using System;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Assets.AssetViews.Medias
{
    /// <summary>
    ///     Implementation of the <see cref="IIFWAssetViewVM" /> that encapsulate a webcam.
    /// </summary>
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    [IFWAssetViewDefinition(Name = "VlcWebcam", Priority = 1, ContractType = typeof (IIFWWebcamContract))]
    public class IFWVlcWebcamViewVM : IFWAssetViewVM<IIFWWebcamContract>
    {
        /// <summary>
        ///     Offset in milliseconds added to the delay.
        /// </summary>
        private const int RealDelayOffset = 100;

        #region Fields

        /// <summary>
        ///     Flag indicating if the webcam stream should begin as soon as possible.
        /// </summary>
        protected bool m_refAutoplay = true;

        /// <summary>
        ///     Flag indicating if the webcam image is mirrored.
        /// </summary>
        protected bool m_refMirrored = true;

        /// <summary>
        ///     Indicates delay
        /// </summary>
        protected double m_refDelay;

        /// <summary>
        ///     Indicates real delay
        /// </summary>
        protected int m_refRealDelay = RealDelayOffset;
        
        /// <summary>
        ///     Indicates the current state of video stream from the webcam.
        /// </summary>
        protected IFWMediaState m_refCurrentState = IFWMediaState.Stopped;

        /// <summary>
        ///     Indicates the webcam device name.
        /// </summary>
        protected string m_refWebcamDeviceName;

        #endregion

        #region Constructor/Destructor

        public IFWVlcWebcamViewVM()
        {
        }

        #endregion

        #region Commands

        /// <summary>
        ///     Display video stream from the webcam
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Display video stream from the webcam")]
        [IFWComposer(Category = "Webcam", DisplayedName = "Start capture",
            Description = "Display video stream from the webcam", IsBrowsable = true, SubCategory = " ", Family = " ")]
        public void Start()
        {
            // Start only sets the state; the Started tree event comes from
            // HandleCurrentStateChanged, so it fires only when the state actually changes.
            CurrentState = IFWMediaState.Playing;
        }

        /// <summary>
        ///     Stop displaying video stream from the webcam
        /// </summary>
        [IFWComposer(Category = "Webcam", DisplayedName = "Stop capture",
            Description = "Stop displaying video stream from the webcam", IsBrowsable = true, SubCategory = " ",
             Family = " ")]
        [IFWViewModelInterfaceMethod(Description = "Stop displaying video stream from the webcam")]
        public void Stop()
        {
            // As with Start, the Stopped tree event fires only on an actual transition to Stopped;
            // an instance that was never started begins Stopped and stays silent here.
            CurrentState = IFWMediaState.Stopped;
        }

        #endregion

        #region Events ViewModelLayer

        /// <summary>
        /// The tree event is created once per type and shared by all instances; handlers are stored
        /// per instance through AddTreeEventHandler, and the same event object identifies them when
        /// raised.
        /// </summary>
        public static IFWTreeEvent StartedTreeEvent = new IFWTreeEvent("Started", IFWRoutingMode.Cascading);

        /// <summary>
        ///     Raised when video begins to stream from the webcam.
        /// </summary>
        [IFWComposer(Category = "Webcam", DisplayedName = "Starts capture",
            Description = "Raised when video begins to stream from the webcam.", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when video begins to stream from the webcam.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        public event IFWTreeEventHandler Started
        {
            add { AddTreeEventHandler(StartedTreeEvent, value); }
            remove { RemoveTreeEventHandler(StartedTreeEvent, value); }
        }

        /// <summary>
        ///     Raises the Started event on the current instance.
        /// </summary>
        protected void RaiseStarted()
        {
            // The arguments carry this instance as the source, letting handlers reached by tunnel
            // broadcast tell which webcam view started.
            IFWTreeEventArgs eventArgs = new IFWTreeEventArgs(StartedTreeEvent, this);
            RaiseEvent(eventArgs);
        }

        public static IFWTreeEvent StoppedTreeEvent = new IFWTreeEvent("Stopped", IFWRoutingMode.Cascading);

        /// <summary>
        ///     Raised when video stops streaming from the webcam.
        /// </summary>
        [IFWComposer(Category = "Webcam", DisplayedName = "Stops capture",
            Description = "Raised when video stops streaming from the webcam.", IsBrowsable = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Raised when video stops streaming from the webcam.")]
        public event IFWTreeEventHandler Stopped
        {
            add { AddTreeEventHandler(StoppedTreeEvent, value); }
            remove { RemoveTreeEventHandler(StoppedTreeEvent, value); }
        }

        /// <summary>
        ///     Raises the Stopped event on the current instance.
        /// </summary>
        protected void RaiseStopped()
        {
            IFWTreeEventArgs eventArgs = new IFWTreeEventArgs(StoppedTreeEvent, this);
            RaiseEvent(eventArgs);
        }

        #endregion

        #region Events ViewModel

        /// <summary>
        ///     Gets or sets whether the webcam stream should begin as soon as possible.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Autoplay", IsBrowsable = false, Category = "Webcam")]
        public bool Autoplay
        {
            get { return m_refAutoplay; }
            set
            {
                bool refOldValue = m_refAutoplay;
                // Autoplay compares inline instead of through a virtual validate method, so
                // subclasses cannot veto or alter Autoplay changes the way they can for the other
                // properties.
                if (m_refAutoplay != value)
                {
                    m_refAutoplay = value;
                    // Each setter follows the same order: store, handler hook, property
                    // notification, then typed changed event. Subclass hooks therefore run before
                    // any external listener is told of the change.
                    HandleAutoplayChanged(refOldValue, m_refAutoplay);
                    NotifyPropertyChanged("Autoplay");
                    RaiseAutoplayChanged(refOldValue, m_refAutoplay);
                }
            }
        }

        /// <summary>
        ///     Occurs when the <see cref='Autoplay'/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AutoplayChanged;

        /// <summary>
        ///     Raises the <see cref='this.AutoplayChanged'/> event.
        /// </summary>
        /// <param name="refOldValue"> Old value of the <see cref='this.Autoplay'/> property. </param>
        /// <param name="refNewValue"> New value of the <see cref='this.Autoplay'/> property. </param>
        protected void RaiseAutoplayChanged(bool refOldValue, bool refNewValue)
        {
            // The null check skips allocation of event arguments when there are no subscribers;
            // the delegate is read twice, so a handler removed between the test and the call on
            // another thread is not guarded against.
            if (AutoplayChanged != null)
                AutoplayChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        ///     The method to handle specifics changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.Autoplay'/> property. </param>
        /// <param name="refNewValue"> New value for the <see cref='this.Autoplay'/> property. </param>
        protected virtual void HandleAutoplayChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        ///     Gets or sets whether the webcam image is mirrored.
        /// </summary>
        [IFWComposer(DisplayedName = "Mirror image", Description = "Indicates if the webcam image is morrored",
            IsBrowsable = true, Category = "Webcam")]
        [IFWViewModelInterfaceProperty]
        public bool Mirrored
        {
            get { return m_refMirrored; }
            set
            {
                bool refOldValue = m_refMirrored;
                // The virtual validation lets subclasses refuse a mirror change; the default only
                // rejects setting the value it already holds.
                if (ValidateMirroredChange(refOldValue, value))
                {
                    m_refMirrored = value;
                    HandleMirroredChanged(refOldValue, m_refMirrored);
                    NotifyPropertyChanged("Mirrored");
                    RaiseMirroredChanged(refOldValue, m_refMirrored);
                }
            }
        }

        /// <summary>
        ///     Occurs when the <see cref='Mirrored'/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> MirroredChanged;

        /// <summary>
        ///     Raises the <see cref='this.MirroredChanged'/> event.
        /// </summary>
        /// <param name="refOldValue"> Old value of the <see cref='this.Mirrored'/> property. </param>
        /// <param name="refNewValue"> New value of the <see cref='this.Mirrored'/> property. </param>
        protected void RaiseMirroredChanged(bool refOldValue, bool refNewValue)
        {
            if (MirroredChanged != null)
                MirroredChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        ///     A method that validate the property changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.Mirrored'/> property. </param>
        /// <param name="refRequestedValue"> The requested value of the <see cref='this.Mirrored'/> property change. </param>
        /// <returns> True if the change is allowed otherwise false. </returns>
        protected virtual bool ValidateMirroredChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        ///     The method to handle specifics changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.Mirrored'/> property. </param>
        /// <param name="refNewValue"> New value for the <see cref='this.Mirrored'/> property. </param>
        protected virtual void HandleMirroredChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        ///     Gets or sets the delay in seconds.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 5, Precision = 0.1)]
        [IFWComposer(DisplayedName = "Delay", Description = "Indicates delay", IsBrowsable = true, Category = "Webcam")]
        [IFWViewModelInterfaceProperty]
        public double Delay
        {
            get { return m_refDelay; }
            set
            {
                double refOldValue = m_refDelay;
                // Coercion runs before validation, so the change test compares the stored value
                // with the clamped value rather than with what the caller passed.
                double refRequestedValue = CoerceDelay(value);
                if (ValidateDelayChange(refOldValue, refRequestedValue))
                {
                    m_refDelay = refRequestedValue;
                    // HandleDelayChanged runs before the Delay notification, so RealDelay already
                    // holds its new value and has raised its own notification by the time
                    // listeners of Delay or DelayChanged read it.
                    HandleDelayChanged(refOldValue, m_refDelay);
                    NotifyPropertyChanged("Delay");
                    RaiseDelayChanged(refOldValue, m_refDelay);
                }
            }
        }

        /// <summary>
        ///     Occurs when the <see cref='Delay'/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DelayChanged;

        /// <summary>
        ///     Raises the <see cref='this.DelayChanged'/> event.
        /// </summary>
        /// <param name="refOldValue"> Old value of the <see cref='this.Delay'/> property. </param>
        /// <param name="refNewValue"> New value of the <see cref='this.Delay'/> property. </param>
        protected void RaiseDelayChanged(double refOldValue, double refNewValue)
        {
            if (DelayChanged != null)
                DelayChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        ///     A method that coerce the property value.
        /// </summary>
        /// <param name="refRequestedValue"> The value to coerce. </param>
        /// <returns> The coerced value of the <see cref='this.Delay'/> property. </returns>
        protected virtual double CoerceDelay(double refRequestedValue)
        {
            double value = refRequestedValue;
            // Negative requests become 0 before validation, so setting a negative delay while the
            // delay is already 0 is treated as no change and raises nothing.
            value = Math.Max(value, 0);
            // The upper clamp here is 30 seconds while the composer range constraint caps the
            // editor at 5, so values between 5 and 30 set from code or script are kept unchanged.
            // The result never exceeds 30, so the millisecond conversion in HandleDelayChanged
            // stays far inside the int range.
            value = Math.Min(value, 30);

            return value;
        }

        /// <summary>
        ///     A method that validate the property changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.Delay'/> property. </param>
        /// <param name="refRequestedValue"> The requested value of the <see cref='this.Delay'/> property change. </param>
        /// <returns> True if the change is allowed otherwise false. </returns>
        protected virtual bool ValidateDelayChange(double refOldValue, double refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        ///     The method to handle specifics changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.Delay'/> property. </param>
        /// <param name="refNewValue"> New value for the <see cref='this.Delay'/> property. </param>
        protected virtual void HandleDelayChanged(double refOldValue, double refNewValue)
        {
            // RealDelay is derived from the coerced seconds value: (int)(seconds * 1000) truncates
            // toward zero, then the fixed offset is added. Example: Delay 2.5 gives 2500 + 100 =
            // 2600 ms; Delay 0 gives 100 ms, which matches the field's initial value, so an
            // instance that never had its delay set still reports the offset. Because of
            // truncation, a seconds value whose product with 1000 lands just below an integer
            // loses one millisecond.
            RealDelay = (int)(refNewValue * 1000) + RealDelayOffset;
        }
        /// <summary>
        ///     Gets the delay in milliseconds, offset included.
        /// </summary>
        public int RealDelay
        {
            get { return m_refRealDelay; }
            protected set
            {
                int refOldValue = m_refRealDelay;
                // The int overload is chosen here because value is an int; the double overload is
                // kept for Delay. Both only reject an unchanged value, so an override of one does
                // not affect the other.
                if (ValidateDelayChange(refOldValue, value))
                {
                    m_refRealDelay = value;
                    // RealDelay raises only a property notification; it has no dedicated changed
                    // event and no handler hook, unlike the public settable properties.
                    NotifyPropertyChanged("RealDelay");
                }
            }
        }

        /// <summary>
        ///     A method that validate the property changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.RealDelay'/> property. </param>
        /// <param name="refRequestedValue"> The requested value of the <see cref='this.RealDelay'/> property change. </param>
        /// <returns> True if the change is allowed otherwise false. </returns>
        protected virtual bool ValidateDelayChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        ///     Gets or sets the current state of the video stream.
        /// </summary>
        [IFWComposer(DisplayedName = "State", Description = "Indicates the current state", IsBrowsable = false,
            Category = "Webcam")]
        [IFWViewModelInterfaceProperty]
        public IFWMediaState CurrentState
        {
            get { return m_refCurrentState; }
            set
            {
                IFWMediaState refOldValue = m_refCurrentState;
                if (ValidateCurrentStateChange(refOldValue, value))
                {
                    m_refCurrentState = value;
                    // The tree event (Started or Stopped) is raised before the CurrentState
                    // notification and before CurrentStateChanged, so scene listeners reacting to
                    // the tree event still see the new state through the getter but property
                    // listeners are notified afterwards.
                    HandleCurrentStateChanged(refOldValue, m_refCurrentState);
                    NotifyPropertyChanged("CurrentState");
                    RaiseCurrentStateChanged(refOldValue, m_refCurrentState);
                }
            }
        }

        /// <summary>
        ///     Occurs when the <see cref='CurrentState'/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWMediaState> CurrentStateChanged;

        /// <summary>
        ///     Raises the <see cref='this.CurrentStateChanged'/> event.
        /// </summary>
        /// <param name="refOldValue"> Old value of the <see cref='this.CurrentState'/> property. </param>
        /// <param name="refNewValue"> New value of the <see cref='this.CurrentState'/> property. </param>
        protected void RaiseCurrentStateChanged(IFWMediaState refOldValue, IFWMediaState refNewValue)
        {
            if (CurrentStateChanged != null)
                CurrentStateChanged(this, new IFWPropertyChangedEventArgs<IFWMediaState>(refOldValue, refNewValue));
        }

        /// <summary>
        ///     A method that validate the property changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.CurrentState'/> property. </param>
        /// <param name="refRequestedValue"> The requested value of the <see cref='this.CurrentState'/> property change. </param>
        /// <returns> True if the change is allowed otherwise false. </returns>
        protected virtual bool ValidateCurrentStateChange(IFWMediaState refOldValue, IFWMediaState refRequestedValue)
        {
            // Because an unchanged state is rejected, calling Start while already Playing, or Stop
            // while already Stopped, raises neither a tree event nor a property notification.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        ///     The method to handle specifics changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.CurrentState'/> property. </param>
        /// <param name="refNewValue"> New value for the <see cref='this.CurrentState'/> property. </param>
        protected virtual void HandleCurrentStateChanged(IFWMediaState refOldValue, IFWMediaState refNewValue)
        {
            // Only Playing and Stopped raise tree events; any other state value is stored and
            // notified without raising Started or Stopped.
            switch (refNewValue)
            {
                case IFWMediaState.Playing:
                    RaiseStarted();
                    break;

                case IFWMediaState.Stopped:
                    RaiseStopped();
                    break;
            }
        }

        /// <summary>
        ///     Gets or sets the webcam device name.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Webcam name", Description = "Indicates the webcam device name", IsBrowsable = false,
            Category = "Webcam")]
        public string WebcamDeviceName
        {
            get { return m_refWebcamDeviceName; }
            set
            {
                string refOldValue = m_refWebcamDeviceName;
                // The != test on strings compares contents, so assigning an equal name from a
                // different string instance is not a change; null and a non-null name differ, so
                // setting or clearing the name always counts.
                if (ValidateWebcamDeviceNameChange(refOldValue, value))
                {
                    m_refWebcamDeviceName = value;
                    HandleWebcamDeviceNameChanged(refOldValue, m_refWebcamDeviceName);
                    NotifyPropertyChanged("WebcamDeviceName");
                    RaiseWebcamDeviceNameChanged(refOldValue, m_refWebcamDeviceName);
                }
            }
        }

        /// <summary>
        ///     Occurs when the <see cref='WebcamDeviceName'/> property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> WebcamDeviceNameChanged;

        /// <summary>
        ///     Raises the <see cref='this.WebcamDeviceNameChanged'/> event.
        /// </summary>
        /// <param name="refOldValue"> Old value of the <see cref='this.WebcamDeviceName'/> property. </param>
        /// <param name="refNewValue"> New value of the <see cref='this.WebcamDeviceName'/> property. </param>
        protected void RaiseWebcamDeviceNameChanged(string refOldValue, string refNewValue)
        {
            if (WebcamDeviceNameChanged != null)
                WebcamDeviceNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        ///     A method that validate the property changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.WebcamDeviceName'/> property. </param>
        /// <param name="refRequestedValue"> The requested value of the <see cref='this.WebcamDeviceName'/> property change. </param>
        /// <returns> True if the change is allowed otherwise false. </returns>
        protected virtual bool ValidateWebcamDeviceNameChange(string refOldValue, string refRequestedValue)
        {
            // No trimming or case folding is done, so names that differ only by case or whitespace
            // are treated as different devices.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        ///     The method to handle specifics changes.
        /// </summary>
        /// <param name="refOldValue"> Old value for the <see cref='this.WebcamDeviceName'/> property. </param>
        /// <param name="refNewValue"> New value for the <see cref='this.WebcamDeviceName'/> property. </param>
        protected virtual void HandleWebcamDeviceNameChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion
    }
}
