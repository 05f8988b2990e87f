using System.Windows;
using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    #region MultitouchGestureDevice
    /// <summary>
    /// A polymorphyc class is needed to use the common architecture of WPF events and trigger GestureBindings.
    /// </summary>
    public partial class MultitouchGestureDevice : InputDevice
    {
        #region EventType definition
        /// <summary>
        /// this constant value describes the type of gesture event
        /// known only in MGRE context.
        /// </summary>
        public const int EVENTTYPE_APPEAR    = 0x00000001;
        /// <summary>
        /// this constant value describes the type of gesture event
        /// known only in MGRE context.
        /// </summary>
        public const int EVENTTYPE_DISAPPEAR = 0x00000002;
        /// <summary>
        /// this constant value describes the type of gesture event
        /// known only in MGRE context.
        /// </summary>
        public const int EVENTTYPE_UPDATE    = 0x00000004;
        /// <summary>
        /// this constant value describes the type of gesture event
        /// known only in MGRE context.
        /// </summary>
        public const int EVENTTYPE_DELETE    = 0x00000008;
        #endregion

        #region EvtHandling
        /// <summary>
        /// MultitouchGestureEvent event dispatching.
        /// </summary>
        /// <param name="refSender">Event receiver.</param>
        /// <param name="refMultitouchGestureEventArgs">Multitouch gesture event arguments.</param>
        public void DispatchMultitouchGestureEvent(UIElement refSender, MultitouchGestureEventArgs refMultitouchGestureEventArgs)
        {
            // initialize the target element for the device
            SetTarget(refSender);

            // call the ProcessInput method to dispatch the event
            InputManager.Current.ProcessInput(refMultitouchGestureEventArgs);

            // finish the event dispatching process
            SetTarget(null);
        }
        #endregion
    }
    #endregion
}
