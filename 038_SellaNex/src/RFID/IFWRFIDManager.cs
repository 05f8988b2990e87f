using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Documents;

namespace SellaNex.RFID
{
	/// <summary>
	/// Represents the class that manages the behaviors for any RFID event.
	/// </summary>
	public class IFWRFIDManager : UIElement
    {
		/// <summary>
		/// Static constructor.
		/// </summary>
		static IFWRFIDManager()
		{
			s_refPrimaryDevice = null;
			s_lstRFIDDevices = null;
			s_refVirtualDevice = null;
			s_lstRFIDListeners = null;
			s_refTranslateInputMethod = null;
			m_refLockForRFIDListenersList = new object();

			// IsRFIDListener is attached; setting it true registers the element to receive RFID
			// command translation.
			IsRFIDListenerProperty = DependencyProperty.RegisterAttached("IsRFIDListener",
				typeof(bool),
				typeof(IInputElement),
				new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsRFIDListenerChanged)));

			PreviewRFIDEvent = EventManager.RegisterRoutedEvent("PreviewRFID", RoutingStrategy.Tunnel, typeof(EventHandler<IFWRFIDInputEventArgs>), typeof(IFWRFIDManager));
			// The bubbling event is the one the class handler below listens to.
			RFIDEvent = EventManager.RegisterRoutedEvent("RFID", RoutingStrategy.Bubble, typeof(EventHandler<IFWRFIDInputEventArgs>), typeof(IFWRFIDManager));

			BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			// CommandManager.TranslateInput is non-public, so it is looked up by reflection; if
			// absent it stays null and RFIDThunk translates nothing.
			s_refTranslateInputMethod = typeof(CommandManager).GetMethod("TranslateInput", flags);

			s_lstRFIDDevices = new List<IFWRFIDDevice>();
			s_lstRFIDDevices.Add(new IFWRFIDMirrorDevice());
			s_lstRFIDDevices.Add(new IFWRFIDTouchatagDevice());
			s_refVirtualDevice = new IFWRFIDVirtualDevice();
			// The virtual device is the primary device and is the target of ReportDown and
			// ReportUp.
			s_refPrimaryDevice = s_refVirtualDevice;
			s_lstRFIDDevices.Add(s_refVirtualDevice);

			s_refTagGainedCommand = new RoutedUICommand("TagGained", "TagGained", typeof(IFWRFIDManager));
			s_refTagLostCommand = new RoutedUICommand("TagLost", "TagLost", typeof(IFWRFIDManager));

			s_lstRFIDListeners = new List<IInputElement>();
			// handledEventsToo is true so the thunk runs even if a handler earlier on the route
			// already marked the event handled.
			EventManager.RegisterClassHandler(typeof(UIElement), RFIDEvent, new EventHandler<IFWRFIDInputEventArgs>(RFIDThunk), true);
		}

		#region Attached Properties

		/// <summary>
		///     Accesses the IsRFIDListener attached property.
		/// </summary>
		/// === IFWRFIDManager.IsRFIDListenerProperty ===
		public static readonly DependencyProperty IsRFIDListenerProperty;

		/// <summary>
		///     Accesses the IsRFIDListener attached property.
		/// </summary>
		/// === IFWRFIDManager.IsRFIDListenerProperty ===
		public static bool GetIsRFIDListener(DependencyObject d)
		{
			return (bool)d.GetValue(IFWRFIDManager.IsRFIDListenerProperty);
		}

		/// <summary>
		///     Modifies the IsRFIDListener attached property.
		/// </summary>
		/// === IFWRFIDManager.IsRFIDListenerProperty ===
		public static void SetIsRFIDListener(DependencyObject d, bool value)
		{
			d.SetValue(IFWRFIDManager.IsRFIDListenerProperty, value);
		}
		#endregion

		#region Custom Commands

		/// <summary>
		///     The IsRFIDListenerProperty changed handler.
		/// </summary>
		/// <param name="d"> The RFIDManager whose IsRFIDListenerProperty value is changing. </param>
		/// <param name="e"> InformationPose event data. </param>
		/// === IFWRFIDManager.IsRFIDListenerProperty ===
		private static void OnIsRFIDListenerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				lock (m_refLockForRFIDListenersList)
				{
					// Adding the same element twice adds a second entry, so it then has to be
					// cleared twice before it is removed.
					s_lstRFIDListeners.Add((IInputElement)d);

					// Devices connect only when the first listener appears.
					if (s_lstRFIDListeners.Count == 1)
					{
						foreach (IFWRFIDDevice refRFIDDevice in s_lstRFIDDevices)
						{
							refRFIDDevice.Connect();
						}
					}
				}
			}
			else
			{
				lock (m_refLockForRFIDListenersList)
				{
					int nNumListeners = s_lstRFIDListeners.Count;
					s_lstRFIDListeners.Remove((IInputElement)d);

					// Devices disconnect only when the last listener leaves; a removal from an
					// already empty list does nothing.
					if (s_lstRFIDListeners.Count == 0 && nNumListeners > 0)
					{
						foreach (IFWRFIDDevice refRFIDDevice in s_lstRFIDDevices)
						{
							refRFIDDevice.Disconnect();
						}
					}
				}
			}
		}
		#endregion

		#region Custom Commands

		/// <summary>
		/// TagGained command.
		/// </summary>
		/// === IFWRFIDManager.TagGained ===
		public static RoutedUICommand TagGained
		{
			get
			{
				return s_refTagGainedCommand;
			}
		}
		
		/// <summary>
		/// TagLost command.
		/// </summary>
		/// === IFWRFIDManager.TagLost ===
		public static RoutedUICommand TagLost
		{
			get
			{
				return s_refTagLostCommand;
			}
		}
		#endregion

		#region RFID device management
		/// <summary>
		/// Primary RFID device, which will be mainly used by the command manager.
		/// </summary>
		public static IFWRFIDDevice PrimaryDevice
		{
			get
			{
				return s_refPrimaryDevice;
			}
		}

		/// <summary>
		/// Injects a RFID Down event to the virtual device
		/// </summary>
		/// <param name="strRFIDTag">Tag of the pose detected.</param>
		public static bool ReportDown(string strRFIDTag)
		{
			// Null or empty tags are rejected before reaching the virtual device.
			return s_refVirtualDevice != null && !string.IsNullOrEmpty(strRFIDTag) && s_refVirtualDevice.ReportDown(strRFIDTag);
		}

		/// <summary>
		/// Injects a RFID Up event to the virtual device
		/// </summary>
		/// <param name="strRFIDTag">Tag of the pose detected.</param>
		public static bool ReportUp(string strRFIDTag)
		{
			return s_refVirtualDevice != null && !string.IsNullOrEmpty(strRFIDTag) && s_refVirtualDevice.ReportUp(strRFIDTag);
		}
		#endregion

		#region Thunk methods
		/// <summary>
		/// Thunk method.
		/// </summary>
		/// <param name="sender"> The sender.</param>
		/// <param name="e"> RFID event data </param>
		public static void RFIDThunk(object sender, IFWRFIDInputEventArgs e)
		{
			// The class handler is registered for every UIElement, so one event reaches it once
			// per element on the bubble route; only the first call does any work.
			if (!e.Handled)
			{
				if (s_refTranslateInputMethod != null && s_lstRFIDListeners != null)
				{
					lock (m_refLockForRFIDListenersList)
					{
						// Iterates over a copy of the listener list inside the lock.
						List<IInputElement> elementsHandlingInput = s_lstRFIDListeners.ToList<IInputElement>();
						foreach (IInputElement elementHandlingMultitouch in elementsHandlingInput)
						{
							try
							{
								// Each listener has its input translated into command bindings, so
								// a gesture like IFWRFIDGesture fires on every listener, not just
								// along the route.
								s_refTranslateInputMethod.Invoke(null, new Object[] { elementHandlingMultitouch, e });
							}
							catch (Exception ex)
							{
								// A failing listener is logged and skipped so the remaining
								// listeners still receive the event.
								System.Console.WriteLine("IFWRFIDManager error: " + ex);
							}
						}
					}
				}
				// Handled is set even when no translation ran, so later calls on the same route
				// skip this work.
				e.Handled = true; // mark this event as handled to prevent to over called listeners too specific to handle it.
			}
		}
		#endregion

		#region Preview Handler
		/// <summary>
		///     Adds a handler for the PreviewRFIDEvent attached event.
		/// </summary>
		/// <param name="element"> The UIElement that listens to this event.</param>
		/// <param name="handler"> Event handler to be added.</param>
		/// === IFWRFIDManager.PreviewRFIDEvent ===
		public static void AddPreviewRFIDHandler(DependencyObject element, EventHandler<IFWRFIDInputEventArgs> handler)
		{
			((UIElement)element).AddHandler(PreviewRFIDEvent, handler);
		}

		/// <summary>
		///     Removes a handler for the PreviewRFIDEvent attached event.
		/// </summary>
		/// <param name="element"> The UIElement that listens to this event.</param>
		/// <param name="handler"> Event handler to be removed.</param>
		/// === IFWRFIDManager.PreviewRFIDEvent ===
		public static void RemovePreviewRFIDHandler(DependencyObject element, EventHandler<IFWRFIDInputEventArgs> handler)
		{
			((UIElement)element).RemoveHandler(PreviewRFIDEvent, handler);
		}

		/// <summary>
		/// Exposes the PreviewRFID attached event.
		/// </summary>

		/// === IFWRFIDManager.PreviewRFIDEvent ===
		public static readonly RoutedEvent PreviewRFIDEvent;

		#endregion

		#region Handler

		/// <summary>
		///     Adds a handler for the RFIDEvent attached event.
		/// </summary>
		/// <param name="element"> The UIElement that listens to this event.</param>
		/// <param name="handler"> Event handler to be added.</param>
		/// === IFWRFIDManager.RFIDEvent ===
		public static void AddRFIDHandler(DependencyObject element, EventHandler<IFWRFIDInputEventArgs> handler)
		{
			((UIElement)element).AddHandler(RFIDEvent, handler);
		}

		/// <summary>
		///     Removes a handler for the RFIDEvent attached event.
		/// </summary>
		/// <param name="element"> The UIElement that listens to this event.</param>
		/// <param name="handler"> Event handler to be removed.</param>
		/// === IFWRFIDManager.RFIDEvent ===
		public static void RemoveRFIDHandler(DependencyObject element, EventHandler<IFWRFIDInputEventArgs> handler)
		{
			((UIElement)element).RemoveHandler(RFIDEvent, handler);
		}

		/// <summary>
		/// Exposes the RFID attached event.
		/// </summary>
		/// === IFWRFIDManager.RFIDEvent ===
		public static readonly RoutedEvent RFIDEvent;
		#endregion

		#region Private members

		static RoutedUICommand s_refTagGainedCommand;
		static RoutedUICommand s_refTagLostCommand;
		static IFWRFIDDevice s_refPrimaryDevice;
		static List<IFWRFIDDevice> s_lstRFIDDevices;
		static IFWRFIDVirtualDevice s_refVirtualDevice;
		static List<IInputElement> s_lstRFIDListeners;
		static MethodInfo s_refTranslateInputMethod;
		static object m_refLockForRFIDListenersList;

		#endregion
	}
}
