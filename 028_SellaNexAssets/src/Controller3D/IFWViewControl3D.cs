/*
 * Turns raw mouse and touch presses on a 3D model into single-tap and double-tap notifications for
 * a view model, and keeps a chain of view-model references in step with the control. The six
 * preview handlers are attached to whatever ContainerUIElement3D is the current model, and they
 * all feed one shared down/move/up path. That path tracks a single input device at a time and uses
 * a DispatcherTimer plus a displacement flag to decide whether a press counts as a tap. A first
 * tap is held back for a shortened wait; a second nearby tap within that wait becomes a double
 * tap, otherwise the held tap is reported as a single tap. Setting Interface cascades to
 * TypedInterface and, in the asset subclass, to DomainComponent, with each step calling
 * AddReference or RemoveReference. Each change event uses a lock-free CompareExchange loop for
 * subscription.
 */
namespace SellaNex.Assets.Controller3D
{
    using System;
    using System.Collections.Generic;
    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.Controls;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.SystemCore;
    using Microsoft.Surface.Presentation.Input;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Media3D;
    using System.Windows.Threading;

    /// <summary>
    /// Base for 3D view controls bound to a view model of type T. All tap state is per instance and
    /// shared by mouse and touch, so only one gesture from one device is tracked at a time.
    /// </summary>
    public abstract class IFWViewControl3D<T> : IFWControl3D, IIFWViewControl where T : IFWAbstractViewVM
    {
        #region Private Fields
        /// <summary>
        /// DURATION time: 750 ms
        /// </summary>
        public const double TAP_DURATION_THRESHOLD = 750;
        /// <summary>
        /// DISPLACEMENT of POSITION: 10 px
        /// </summary>
        public const double TAP_DISPLACEMENT_THRESHOLD = 10;

        /// <summary>
        /// Device that initiated input
        /// </summary>
        private InputDevice m_refInputDevice = null;

        /// <summary>
        /// Timer used to compute tap duration threshold
        /// </summary>
        private DispatcherTimer m_refTapTimer = null;

        /// <summary>
        /// True if tap duration is ok for double tap recognistion
        /// </summary>
        private bool m_bTapDurationOK = false;

        /// <summary>
        /// True if displacement is ok for double tap recognition
        /// </summary>
        private bool m_bTapDisplacementOK = false;

        /// <summary>
        /// Last touch position detected for tap event
        /// </summary>
        private Point m_ptStartupTapPosition = default(Point);

        /// <summary>
        /// True if we are waiting for a double tap
        /// </summary>
        private bool m_bWaitingDoubleTap = false;

        /// <summary>
        /// Last input element captured 
        /// </summary>
        private IInputElement m_refLastCapturedElement = null;

        /// <summary>
        /// Last detected tap position (last up position regardless of the clicks count)
        /// </summary>
        private Point m_ptLastDetectedTapPosition = default(Point);
        #endregion

        #region Public Properties
        /// <summary>
        /// Backing delegate for InterfaceChanged; it is only replaced through the CompareExchange
        /// loops in the event accessors.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWAbstractViewVM> _InterfaceChanged;
        #endregion

        #region Protected Properties
        /// <summary>
        /// Gets or sets the Interface associated with this control
        /// </summary>
        protected IFWAbstractViewVM m_refInterface = null;
        #endregion

        #region Methods
        /// <summary>
        /// Manage tap detection for child IIFWViewControl3D
        /// </summary>
        /// <param name="refCapturedElement">captured element</param>
        /// <param name="localPosition">relative position in captured element</param>
        /// <param name="screenPosition">screen position</param>
        protected virtual void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            // Without a typed view model there is nothing to report the tap to.
            if (TypedInterface == null)
            {
                return;
            }

            ///Do not manage Buttons
            if ((refCapturedElement != null) && (refCapturedElement.GetType().IsInheritingType(typeof(Button))))
            {
                // A press captured by a Button, or by any type inheriting from it, is never
                // reported as a tap.
                return;
            }

            ///Grab 
            DependencyObject refDependencyObject = refCapturedElement as DependencyObject;
            // The ancestor check only runs when the captured element is a DependencyObject; a null
            // element or a non-DependencyObject skips straight to reporting.
            if (refDependencyObject != null)
            {
                IIFWViewControl refOwnerControl = refDependencyObject.FindAncestor<IIFWViewControl>();
                // The tap is not reported here when the element belongs to a different view
                // control whose own view model has tap behavior active and is not this control's
                // view model. This keeps one press from being reported by both the nested control
                // and this one.
                if ((refOwnerControl != null) && (refOwnerControl != this) && (refOwnerControl.Interface != null) &&
                    (refOwnerControl.Interface.IsTapBehaviorActive) && (refOwnerControl.Interface != TypedInterface))
                {
                    return;
                }
            }
            // Only the screen coordinates reach the view model.
            TypedInterface.ManageTapRecognition(screenPosition.X, screenPosition.Y);
        }

        /// <summary>
        /// Manage double tap detection for child IIFW 3DView
        /// </summary>
        /// <param name="refCapturedElement">captured element</param>
        /// <param name="localPosition">relative postion in captured element</param>
        /// <param name="screenPosition">screen position</param>
        protected virtual void ManageDoubleTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            // Same filtering as ManageTapRecognition, so single and double taps are suppressed
            // under exactly the same conditions.
            if (TypedInterface == null)
            {
                return;
            }

            ///Do not manage Buttons
            if ((refCapturedElement != null) && (refCapturedElement.GetType().IsInheritingType(typeof(Button))))
            {
                return;
            }

            ///Grab 
            DependencyObject refDependencyObject = refCapturedElement as DependencyObject;
            if (refDependencyObject != null)
            {
                IIFWViewControl refOwnerControl = refDependencyObject.FindAncestor<IIFWViewControl>();
                if ((refOwnerControl != null) && (refOwnerControl != this) && (refOwnerControl.Interface != null) &&
                    (refOwnerControl.Interface.IsTapBehaviorActive) && (refOwnerControl.Interface != TypedInterface))
                {
                    return;
                }
            }
            // The double tap is reported at the screen point the caller passed in, which
            // OnPreviewInputUp derives from the first tap's down position.
            TypedInterface.ManageDoubleTapRecognition(screenPosition.X, screenPosition.Y);
        }

        /// <summary>
        /// OnPreviewMouseDown event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        protected virtual void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse and touch args both derive from InputEventArgs, so both feed the same
            // down/move/up logic and share one tap state.
            OnPreviewInputDown(e);
        }

        /// <summary>
        /// OnMouseMove event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        protected virtual void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            OnPreviewInputMove(e);
        }

        /// <summary>
        /// OnMouseUp event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        protected virtual void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnPreviewInputUp(e);
        }

        /// <summary>
        /// OnPreviewTouchDown event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        protected virtual void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            // A touch down competes with a mouse down for the single tracked device slot;
            // whichever arrives first owns the gesture.
            OnPreviewInputDown(e);
        }

        /// <summary>
        /// OnTouchMove event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        protected virtual void OnPreviewTouchMove(object sender, TouchEventArgs e)
        {
            OnPreviewInputMove(e);
        }

        /// <summary>
        /// OnPreviewTouchUp event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event args</param>
        protected virtual void OnPreviewTouchUp(object sender, TouchEventArgs e)
        {
            OnPreviewInputUp(e);
        }

        /// <summary>
        /// Start tap timer in order to detect tap event (double tap)
        /// </summary>
        protected void StartTapTimer(bool isWaitingDoubleTapTimer = false)
        {
            // Any running timer is stopped first, so only one timer can ever tick; that also
            // clears the duration flag before it is set again.
            StopTapTimer();
            // The duration flag stays true only until the timer ticks, because the tick calls
            // StopTapTimer. A release after the interval therefore no longer counts as a tap.
            m_bTapDurationOK = true;
            double dThreshold = TAP_DURATION_THRESHOLD;
            if (isWaitingDoubleTapTimer)
            {
                // While waiting for a second tap, the interval is halved, for example 750 / 2 =
                // 375 ms instead of 750 ms.
                dThreshold = dThreshold / 2;
            }
            // A new timer is created on every start. DispatcherTimer raises Tick on the dispatcher
            // of the creating thread, so the tick runs on the UI thread alongside the input
            // handlers.
            m_refTapTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(dThreshold) };
            m_refTapTimer.Tick += OnTapTimerTick;
            m_refTapTimer.Start();
        }

        /// <summary>
        /// Stop tap timer in order to detect tap event (double tap)
        /// </summary>
        protected void StopTapTimer()
        {
            // Clearing the flag here makes any later release fail the duration check until a new
            // timer starts.
            m_bTapDurationOK = false;
            if (m_refTapTimer != null)
            {
                // Unsubscribing before stopping keeps an old timer from calling back into the
                // current gesture state.
                m_refTapTimer.Tick -= OnTapTimerTick;
                m_refTapTimer.Stop();
            }
        }

        /// <summary>
        /// OnTapTimerTick event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        protected void OnTapTimerTick(object sender, EventArgs e)
        {
            ///Clean
            StopTapTimer();
            // The press exceeded the duration, so the device is forgotten. Its eventual release no
            // longer matches the tracked device and produces no tap, and the next down starts a
            // fresh gesture.
            m_refInputDevice = null;
            // A pending first tap whose 375 ms wait ran out with no second tap is reported now as
            // a single tap.
            if (m_bWaitingDoubleTap == true)
            {
                m_bWaitingDoubleTap = false;
                Point ptScreen = default(Point);
                try
                {
                    // PointToScreen throws when the viewport is not connected to a presentation
                    // source. In that case the pending tap is dropped, and the stored element is
                    // not cleared.
                    ptScreen = this.ViewportDescription.Viewport.PointToScreen(m_ptLastDetectedTapPosition);
                }
                catch (Exception)
                {
                    return;
                }
                // Reported with the element and position saved at the first tap's release, not
                // with any current state.
                ManageTapRecognition(m_refLastCapturedElement, m_ptLastDetectedTapPosition, ptScreen);
                m_refLastCapturedElement = null;
            }
        }

        /// <summary>
        /// Update tap dispalcement flag if startup position is no more close to current position
        /// </summary>
        /// <param name="ptCurrentPosition">Current position</param>
        protected void UpdateTapDisplacementFlag(Point ptCurrentPosition, bool isWaitingDoubleTapCheck = false)
        {
            // Squared Euclidean distance from the down position, compared with the squared
            // threshold so no square root is needed.
            double dDistance = (ptCurrentPosition.X - m_ptStartupTapPosition.X) * (ptCurrentPosition.X - m_ptStartupTapPosition.X) + (ptCurrentPosition.Y - m_ptStartupTapPosition.Y) * (ptCurrentPosition.Y - m_ptStartupTapPosition.Y);
            double dThreshold = TAP_DISPLACEMENT_THRESHOLD;
            if (isWaitingDoubleTapCheck)
            {
                // For the second-tap check the radius doubles to 20 px, so the squared limit
                // becomes 400.
                dThreshold = dThreshold * 2;
            }

            // Example with the 10 px radius: an offset of (6, 8) gives 36 + 64 = 100, which is not
            // greater than 100, so the flag stays set. An offset of (6, 9) gives 117, which clears
            // it.
            if (dDistance > (dThreshold * dThreshold))
            {
                // This method only ever clears the flag; it is set back to true only when a new
                // gesture starts in OnPreviewInputDown.
                m_bTapDisplacementOK = false;
            }
        }
        #endregion

        #region Protected Virtual Methods
        /// <summary>
        /// OnPreviewInputDown event handler
        /// </summary>
        /// <param name="e">event args</param>
        protected virtual void OnPreviewInputDown(InputEventArgs e)
        {
            // With no typed view model, or with tap behavior switched off, presses leave the tap
            // state untouched.
            if ((TypedInterface == null) || (TypedInterface.IsTapBehaviorActive == false))
            {
                return;
            }

            ///Sanity
            if (m_refInputDevice == null)
            {
                // Only a down arriving while no device is tracked starts a gesture; downs from
                // other devices during a gesture are ignored.
                m_refInputDevice = e.Device;
                Point ptPosition = default(Point);
                try
                {
                    // Positions are taken relative to the viewport, the same frame used for every
                    // later distance check and for PointToScreen.
                    ptPosition = e.Device.GetPosition(this.ViewportDescription.Viewport);
                }
                catch
                {
                    return;
                }

                ///Manage potential Double tap detection
                if (m_bWaitingDoubleTap == true)
                {
                    // At this point the start position and the displacement flag still hold the
                    // first tap's values. The second down is therefore measured against the first
                    // tap's down point, using the 20 px radius.
                    UpdateTapDisplacementFlag(ptPosition, true);
                    if (m_bTapDisplacementOK == false)
                    {
                        // A second down farther than 20 px away ends the wait. The first tap is
                        // reported as a single tap, and this down begins a new gesture.
                        m_bWaitingDoubleTap = false;
                        Point ptScreen = default(Point);
                        try
                        {
                            ptScreen = this.ViewportDescription.Viewport.PointToScreen(m_ptLastDetectedTapPosition);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        // Uses the element captured at the first tap's release, not the one under
                        // the new press.
                        ManageTapRecognition(m_refLastCapturedElement, m_ptLastDetectedTapPosition, ptScreen);
                        m_refLastCapturedElement = null;
                    }
                }
                ///End Managing potential Double tap detection

                m_bTapDisplacementOK = true;

                // The new down point becomes the reference for later moves and the release.
                // StartTapTimer then replaces the 375 ms wait timer with a full 750 ms timer. For
                // a nearby second down this prevents the single-tap report on tick and keeps the
                // double-tap wait pending.
                m_ptStartupTapPosition = ptPosition;
                ///Start tap timer
                StartTapTimer();
            }
        }

        /// <summary>
        /// OnMouseMove event handler
        /// </summary>
        /// <param name="e">event args</param>
        protected virtual void OnPreviewInputMove(InputEventArgs e)
        {
            // Same gate as OnPreviewInputDown, so moves are ignored while tap behavior is off.
            if ((TypedInterface == null) || (TypedInterface.IsTapBehaviorActive == false))
            {
                return;
            }

            // Moves are checked only for the tracked device while the press still qualifies. Once
            // either flag is false, it stays false for the rest of the gesture.
            if (m_refInputDevice == e.Device && m_bTapDurationOK && m_bTapDisplacementOK)
            {
                try
                {
                    // Moves use the normal 10 px radius, even during a second tap.
                    Point ptPosition = e.Device.GetPosition(this.ViewportDescription.Viewport);
                    UpdateTapDisplacementFlag(ptPosition);
                }
                catch (Exception)
                {
                    // A position that cannot be read counts as having moved too far.
                    m_bTapDisplacementOK = false;
                }
            }
        }

        /// <summary>
        /// OnPreviewInputUp event handler
        /// </summary>
        /// <param name="e">Event args</param>
        protected virtual void OnPreviewInputUp(InputEventArgs e)
        {
            if ((TypedInterface == null) || (TypedInterface.IsTapBehaviorActive == false))
            {
                return;
            }

            try
            {
                // The release point is checked as well, catching movement after the last move
                // event. This check runs before the device match, so an untracked device's release
                // can still clear the flag.
                Point ptPosition = e.Device.GetPosition(this.ViewportDescription.Viewport);
                UpdateTapDisplacementFlag(ptPosition);
            }
            catch (Exception)
            {
                m_bTapDisplacementOK = false;
            }

            // Releases from an untracked device do nothing further.
            if (m_refInputDevice == e.Device)
            {
                // A tap requires release before the timer ticks and no point farther than 10 px
                // from the down. Example: down at (100, 100) and up at (105, 103) after 300 ms
                // qualifies.
                if (m_bTapDurationOK && m_bTapDisplacementOK)
                {
                    ///Manage clicks count
                    StopTapTimer();
                    // A pending first tap plus this qualifying second tap makes a double tap.
                    if (m_bWaitingDoubleTap)
                    {
                        ///Double tap detected
                        m_bWaitingDoubleTap = false;

                        Point ptScreen = default(Point);
                        try
                        {
                            ptScreen = this.ViewportDescription.Viewport.PointToScreen(m_ptLastDetectedTapPosition);
                        }
                        catch (Exception)
                        {
                            return;
                        }
                        // The double tap is reported at the first tap's down position and with the
                        // element captured at this second release.
                        ManageDoubleTapRecognition(e.Device.GetCaptured(), m_ptLastDetectedTapPosition, ptScreen);
                        m_refLastCapturedElement = null;
                    }
                    else
                    {
                        ///Still need to check for a potential second click ...
                        m_bWaitingDoubleTap = true;

                        // Saved so a later single-tap report, from the timer or a far second down,
                        // can use the first tap's element.
                        m_refLastCapturedElement = e.Device.GetCaptured();
                        ///Update last detected tap position with the valid tap position (down)
                        m_ptLastDetectedTapPosition = m_ptStartupTapPosition;
                        // Waits 375 ms for a second down before treating this as a single tap.
                        StartTapTimer(true);
                    }
                }
                // The device is released even when the press failed the checks, so the next down
                // always starts a new gesture.
                m_refInputDevice = null;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Setting a different view model first runs HandleInterfaceChanged and then raises
        /// InterfaceChanged with the old and new values; setting the same value does nothing.
        /// </summary>
        public IFWAbstractViewVM Interface
        {
            get
            {
                return m_refInterface;
            }
            set
            {
                IFWAbstractViewVM refOldValue = m_refInterface;
                if (m_refInterface != value)
                {
                    m_refInterface = value;
                    HandleInterfaceChanged(refOldValue, m_refInterface);
                    RaiseInterfaceChanged(refOldValue, m_refInterface);
                }
            }
        }

        /// <summary>
        /// Lock-free subscription: the current delegate is combined with the handler, and
        /// CompareExchange stores the result only if the field still holds the delegate that was
        /// read. Otherwise the loop retries with the newer value, so concurrent adds or removes are
        /// not lost.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAbstractViewVM> InterfaceChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWAbstractViewVM> refHandler = _InterfaceChanged;
                IFWPropertyChangedEventHandler<IFWAbstractViewVM> refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<IFWAbstractViewVM> refNewHandler = (IFWPropertyChangedEventHandler<IFWAbstractViewVM>)Delegate.Combine(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _InterfaceChanged, refNewHandler, refExpectedHandler);
                } while (refHandler != refExpectedHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<IFWAbstractViewVM> refHandler = _InterfaceChanged;
                IFWPropertyChangedEventHandler<IFWAbstractViewVM> refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<IFWAbstractViewVM> refNewHandler = (IFWPropertyChangedEventHandler<IFWAbstractViewVM>)Delegate.Remove(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _InterfaceChanged, refNewHandler, refExpectedHandler);
                } while (refHandler != refExpectedHandler);
            }
        }

        protected void RaiseInterfaceChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            // Raised only when at least one handler is attached.
            if (_InterfaceChanged != null)
            {
                _InterfaceChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractViewVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Normally assigned by HandleInterfaceChanged as the Interface value cast to T. Tap
        /// handling and the 3D visual both depend on it being non-null.
        /// </summary>
        public T TypedInterface
        {
            get
            {
                return m_refTypedInterface;
            }
            set
            {
                T refOldValue = m_refTypedInterface;
                if (m_refTypedInterface != value)
                {
                    m_refTypedInterface = value;
                    HandleTypedInterfaceChanged(refOldValue, m_refTypedInterface);
                    RaiseTypedInterfaceChanged(refOldValue, m_refTypedInterface);
                }
            }
        }

        /// <summary>
        /// Backing delegate for TypedInterfaceChanged, maintained by the same CompareExchange
        /// pattern.
        /// </summary>
        private IFWPropertyChangedEventHandler<T> _TypedInterfaceChanged;

        public event IFWPropertyChangedEventHandler<T> TypedInterfaceChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<T> refHandler = _TypedInterfaceChanged;
                IFWPropertyChangedEventHandler<T> refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<T> refNewHandler = (IFWPropertyChangedEventHandler<T>)Delegate.Combine(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _TypedInterfaceChanged, refNewHandler, refExpectedHandler);
                } while (refHandler != refExpectedHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<T> refHandler = _TypedInterfaceChanged;
                IFWPropertyChangedEventHandler<T> refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<T> refNewHandler = (IFWPropertyChangedEventHandler<T>)Delegate.Remove(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _TypedInterfaceChanged, refNewHandler, refExpectedHandler);
                } while (refHandler != refExpectedHandler);
            }
        }

        /// <summary>
        /// Raised after HandleTypedInterfaceChanged has already cleaned or built the visual.
        /// </summary>
        protected void RaiseTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (_TypedInterfaceChanged != null)
            {
                _TypedInterfaceChanged(this, new IFWPropertyChangedEventArgs<T>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Backing delegate for Disposing, maintained by the same CompareExchange pattern.
        /// </summary>
        private EventHandler _Disposing;

        /// <summary>
        /// The event handler that are raised once the current object is to be disposed
        /// </summary>
        public event EventHandler Disposing
        {
            add
            {
                EventHandler refHandler = _Disposing;
                EventHandler refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    var refNewHandler = (EventHandler)Delegate.Combine(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _Disposing, refNewHandler, refExpectedHandler);
                }
                while (refHandler != refExpectedHandler);
            }

            remove
            {
                EventHandler refHandler = _Disposing;
                EventHandler refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    var refNewHandler = (EventHandler)Delegate.Remove(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _Disposing, refNewHandler, refExpectedHandler);
                }
                while (refHandler != refExpectedHandler);
            }
        }

        /// <summary>
        /// Called from Dispose after the view model chain has been cleared, so handlers see the
        /// control already detached.
        /// </summary>
        protected void RaiseDisposing()
        {
            if (_Disposing != null)
                _Disposing(this, new EventArgs());
        }
        #endregion

        #region Protected Fields
        /// <summary>
        /// True if a contact is currently on the control
        /// </summary>
        protected bool m_bHasContact;

        /// <summary>
        /// Touch device currently in contact
        /// </summary>
        protected TouchDevice m_refTouchDevice;

        /// <summary>
        /// The Typed (by T) interface Fields
        /// </summary>
        protected T m_refTypedInterface = default(T);

        /// <summary>
        /// Last known position
        /// </summary>
        protected Point m_ptLastPosition = default(Point);
        #endregion

        #region Constructor(s)--------------------------------------------------------------------
        public IFWViewControl3D()
        {
        }
        #endregion

        #region [Methods] Protected Virtual--------------------------------------------------------
        /// <summary>
        /// The old view model is detached before its reference is released, and the new one is
        /// referenced before being cast. If the new value is not a T, the as-cast yields null, so
        /// TypedInterface ends up null and tap handling and the visual stay off. The same object
        /// receives one reference here and a second one in HandleTypedInterfaceChanged, and each is
        /// released by the matching handler.
        /// </summary>
        protected virtual void HandleInterfaceChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Clearing TypedInterface first runs its cleanup, which removes the visual and
                // releases the typed reference, before the Interface reference is released.
                TypedInterface = default(T);

                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // Copied before TypedInterface is assigned, so the locator is already in place
                // when InitializeModelVisual3D runs.
                ServicesLocator = refNewValue.ServicesLocator;

                refNewValue.AddReference();
                TypedInterface = refNewValue as T;
            }
        }
        /// <summary>
        /// The old visual is cleaned before its view model is released. The new view model is
        /// referenced before the visual is built from it.
        /// </summary>
        protected virtual void HandleTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
            {
                CleanModelVisual3D();

                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                InitializeModelVisual3D();
            }
        }

        /// <summary>
        /// Moves all six preview handlers from the old model element to the new one after the base
        /// handling. Tap tracking therefore always follows the current ContainerUIElement3D, and a
        /// replaced model no longer feeds the shared gesture state.
        /// </summary>
        protected override void HandleModelChanged(ContainerUIElement3D refOldValue, ContainerUIElement3D refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                refOldValue.PreviewMouseDown -= OnPreviewMouseDown;
                refOldValue.PreviewMouseMove -= OnPreviewMouseMove;
                refOldValue.PreviewMouseUp -= OnPreviewMouseUp;
                refOldValue.PreviewTouchDown -= OnPreviewTouchDown;
                refOldValue.PreviewTouchMove -= OnPreviewTouchMove;
                refOldValue.PreviewTouchUp -= OnPreviewTouchUp;
            }

            if (refNewValue != null)
            {
                refNewValue.PreviewMouseDown += OnPreviewMouseDown;
                refNewValue.PreviewMouseMove += OnPreviewMouseMove;
                refNewValue.PreviewMouseUp += OnPreviewMouseUp;
                refNewValue.PreviewTouchDown += OnPreviewTouchDown;
                refNewValue.PreviewTouchMove += OnPreviewTouchMove;
                refNewValue.PreviewTouchUp += OnPreviewTouchUp;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Setting Interface to null cascades through TypedInterface, and in subclasses
        /// DomainComponent, releasing every reference taken. Disposing is then raised, and only
        /// after that is the base disposed.
        /// </summary>
        public override void Dispose()
        {
            // Release IIFWViewControl3D references and handlers
            Interface = null;

            // Raise Disposing event
            RaiseDisposing();

            base.Dispose();
        }
        #endregion
    }

    /// <summary>
    /// Adds a domain component, taken from the typed asset view model, that follows the view
    /// model's own DomainComponentChanged notifications.
    /// </summary>
    public abstract class IFWAssetViewControl3D<T, U> : IFWViewControl3D<T>
                where T : IFWAssetViewVM<U>
                where U : class, IIFWContract
    {
        #region Protected Fields
        /// <summary>
        /// The domain component Fields
        /// </summary>
        protected U m_refDomainComponent = default(U);
        #endregion

        #region Constructor(s)--------------------------------------------------------------------
        public IFWAssetViewControl3D()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Set from the typed view model and kept in sync through OnDomainComponentChanged.
        /// </summary>
        public U DomainComponent
        {
            get
            {
                return m_refDomainComponent;
            }
            set
            {
                U refOldValue = m_refDomainComponent;
                // Because U is constrained to class, this is a reference comparison, so only a
                // different instance triggers the handler and the event.
                if (m_refDomainComponent != value)
                {
                    m_refDomainComponent = value;
                    HandleDomainComponentChanged(refOldValue, m_refDomainComponent);
                    RaiseDomainComponentChanged(refOldValue, m_refDomainComponent);
                }
            }
        }

        /// <summary>
        /// Backing delegate for DomainComponentChanged, maintained by the same CompareExchange
        /// pattern.
        /// </summary>
        private IFWPropertyChangedEventHandler<U> _DomainComponentChanged;

        public event IFWPropertyChangedEventHandler<U> DomainComponentChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<U> refHandler = _DomainComponentChanged;
                IFWPropertyChangedEventHandler<U> refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<U> refNewHandler = (IFWPropertyChangedEventHandler<U>)Delegate.Combine(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _DomainComponentChanged, refNewHandler, refExpectedHandler);
                } while (refHandler != refExpectedHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<U> refHandler = _DomainComponentChanged;
                IFWPropertyChangedEventHandler<U> refExpectedHandler;
                do
                {
                    refExpectedHandler = refHandler;
                    IFWPropertyChangedEventHandler<U> refNewHandler = (IFWPropertyChangedEventHandler<U>)Delegate.Remove(refExpectedHandler, value);
                    refHandler = System.Threading.Interlocked.CompareExchange(ref _DomainComponentChanged, refNewHandler, refExpectedHandler);
                } while (refHandler != refExpectedHandler);
            }
        }

        /// <summary>
        /// Raised after HandleDomainComponentChanged has moved the reference from the old component
        /// to the new one.
        /// </summary>
        protected void RaiseDomainComponentChanged(U refOldValue, U refNewValue)
        {
            if (_DomainComponentChanged != null)
            {
                _DomainComponentChanged(this, new IFWPropertyChangedEventArgs<U>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region [Methods] Callback-----------------------------------------------------------------
        /// <summary>
        /// Mirrors the view model's new domain component into this control, which moves the
        /// reference through the DomainComponent setter.
        /// </summary>
        protected void OnDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<U> args)
        {
            DomainComponent = args.NewValue;
        }
        #endregion

        #region [Methods] Protected Virtual--------------------------------------------------------
        /// <summary>
        /// The domain component is switched and the subscription moved before the base handler
        /// runs. DomainComponent is therefore already current when the visual is cleaned or built.
        /// </summary>
        protected override void HandleTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
            {
                // Clearing the component releases its reference before the old view model is
                // unsubscribed.
                DomainComponent = default(U);

                refOldValue.DomainComponentChanged -= OnDomainComponentChanged;
            }

            if (refNewValue != null)
            {
                DomainComponent = refNewValue.DomainComponent;

                refNewValue.DomainComponentChanged += OnDomainComponentChanged;
            }
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// Keeps one reference on whichever domain component is current: the old one is released
        /// and the new one acquired on every change.
        /// </summary>
        protected virtual void HandleDomainComponentChanged(U refOldValue, U refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The base Dispose clears Interface, and the cascade reaches HandleTypedInterfaceChanged
        /// here, which clears DomainComponent and its subscription.
        /// </summary>
        public override void Dispose()
        {
            // IFWViewControl3D<T>
            base.Dispose();
        }
        #endregion
    }
}
