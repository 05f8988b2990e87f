using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.RFID
{
	/// <summary>
	/// Class that implements the communication behavior of any device. It is an abstract class which
	/// is intended to be derived.
	/// </summary>
	public abstract class IFWRFIDDevice : InputDevice
    {
		/// <summary>
		/// Represents the source object corresponding to the RFIDDevice. This is derived from InputDevice base class. 
		/// It may return a different object than the InputDevice.Target object because the main target and the RFID source 
		/// may defer.
		/// </summary>
        public override PresentationSource ActiveSource
        {
            get
            {
                // There is no presentation source; events are routed to Target instead.
                return null;
            }
        }

		/// <summary>
		/// Represents the root window object associated with the RFIDDevice. This is derived from InputDevice base class.
		/// </summary>
        public override IInputElement Target
        {
            get
            {
                // Events target the main window, so Application.Current must exist with a
                // MainWindow when input is processed.
                return System.Windows.Application.Current.MainWindow;
            }
        }

		/// <summary>
		/// Activated the RFID mechanism to detect pose modification and notify state change if relevant.
		/// </summary>
		public abstract void Connect();

		/// <summary>
		/// Desactivates the RFID mechanism to detect pose modification and notify state change if relevant.
		/// </summary>
		public abstract void Disconnect();

		/// <summary>
		/// Triggers an event which contains pose information. This method can be called internally or
		/// from other assemblies (e.g. Mirror).
		/// </summary>
		/// <param name="enumRFIDState">RFID state performed on the device.</param>
		/// <param name="strRFIDTag">Tag of the poser detected.</param>
		protected void NotifyRFIDEvent(IFWRFIDState enumRFIDState, string strRFIDTag)
        {
			// Preview event is raised first
			IFWRFIDInputEventArgs argsPreview = new IFWRFIDInputEventArgs(this, System.Environment.TickCount, enumRFIDState, strRFIDTag);
			// The tunnelling preview event goes through the input manager before the bubbling
			// event, matching the WPF preview-then-main order.
			argsPreview.RoutedEvent = IFWRFIDManager.PreviewRFIDEvent;
			InputManager.Current.ProcessInput(argsPreview);

			// Then raise the real event
			IFWRFIDInputEventArgs args = new IFWRFIDInputEventArgs(this, Environment.TickCount, enumRFIDState, strRFIDTag);
			args.RoutedEvent = IFWRFIDManager.RFIDEvent;
			InputManager.Current.ProcessInput(args);

			// Logged after both events have been processed.
			Helpers.IFWLoggerHelper.WriteGeneralEntry(null, "Tag " + strRFIDTag + " change state to " + enumRFIDState, ServicesLocator.Interfaces.Logger.IFWLogPriority.Low);
		}
    }
}
