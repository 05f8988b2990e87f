using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Timers;
using System.Windows.Threading;

namespace SellaNex.Triggers
{
	/// <summary>
	/// IFWInactivity is a specific trigger for a framework element. It invokes its actions when no touch
	/// contact has been observed on the associated element for a given timeout. Every observed contact
	/// restarts the inactivity timer, which only runs while the element is loaded and visible.
	/// </summary>
	/// 
#pragma warning disable 0618
	public class IFWInactivityTrigger : System.Windows.Interactivity.TriggerBase<FrameworkElement>
#pragma warning restore 0618
	{
		#region public properties

		/// <summary>
		/// Dependency property for the timeout in seconds of an inactivity.
		/// </summary>
		public static readonly DependencyProperty TimeoutInSecondsProperty = DependencyProperty.Register(
			 "TimeoutInSeconds", typeof(int), typeof(IFWInactivityTrigger)
			 , new FrameworkPropertyMetadata(10, OnTimeoutInSecondsChanged));

		/// <summary>
		/// Gets and sets the TimeoutInSeconds property. This dependency property 
		/// specifies the timeout in seconds of an inactivity.
		/// </summary>
		public int TimeoutInSeconds
		{
			get
			{
				return (int)GetValue(TimeoutInSecondsProperty);
			}
			set
			{
				SetValue(TimeoutInSecondsProperty, value);
			}
		}

		/// <summary>
		/// Handles changes to the TimeoutInSeconds property.
		/// </summary>
		private static void OnTimeoutInSecondsChanged(DependencyObject d
			, DependencyPropertyChangedEventArgs e)
		{
			// The cast holds because the property is registered with this type as owner, so WPF
			// only calls back for instances of it.
			IFWInactivityTrigger target = (IFWInactivityTrigger)d;
			target.OnTimeoutInSecondsChanged(e);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the TimeoutInSeconds property.
		/// </summary>
		protected virtual void OnTimeoutInSecondsChanged(DependencyPropertyChangedEventArgs e)
		{
			// The timer is null before attach, in design mode and after detach, so a change then
			// is only stored and read when the next timer is built.
			if (m_inactivityTimer != null)
			{
				// Seconds become milliseconds: the default 10 gives 10000. Setting Interval on a
				// running timer restarts its countdown; zero or a negative value makes the setter
				// throw.
				m_inactivityTimer.Interval = 1000 * TimeoutInSeconds;
			}
		}

		/// <summary>
		/// Dependency property for the flag that specifies if OnTouchDown should be processed to detect
		/// an inactivity.
		/// </summary>
		public static readonly DependencyProperty IsListeningToContactDownProperty = DependencyProperty.Register(
			 "IsListeningToContactDown", typeof(bool), typeof(IFWInactivityTrigger)
			 , new FrameworkPropertyMetadata(true, OnIsListeningToContactDownChanged));

		/// <summary>
		/// Gets and sets the IsListeningToContactDown property. This dependency property 
		/// specifies the flag that specifies if OnTouchDown should be processed to detect an inactivity.
		/// </summary>
		public bool IsListeningToContactDown
		{
			get
			{
				return (bool)GetValue(IsListeningToContactDownProperty);
			}
			set
			{
				SetValue(IsListeningToContactDownProperty, value);
			}
		}

		/// <summary>
		/// Handles changes to the IsListeningToContactDown property.
		/// </summary>
		private static void OnIsListeningToContactDownChanged(DependencyObject d
			, DependencyPropertyChangedEventArgs e)
		{
			IFWInactivityTrigger target = (IFWInactivityTrigger)d;
			target.OnIsListeningToContactDownChanged(e);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the 
		/// IsListeningToContactDown property.
		/// </summary>
		protected virtual void OnIsListeningToContactDownChanged(DependencyPropertyChangedEventArgs e)
		{
			// Before attach there is no AssociatedObject to subscribe on; OnAttached reads the
			// current flag instead, so the change is not lost.
			if (m_bIsAttached)
			{
				// Each change toggles the value, so one add is always paired with one remove and
				// the handler never ends up subscribed twice.
				bool lListening = (bool)e.NewValue;
				if (lListening)
				{
					this.AssociatedObject.PreviewTouchDown += OnPreviewContact;
				}
				else
				{
					this.AssociatedObject.PreviewTouchDown -= OnPreviewContact;
				}
			}
		}

		/// <summary>
		/// Dependency property for the flag that specifies if OnTouchMove should be processed to detect an
		/// inactivity. Should be false by default because we can have any kind of movements in any control
		/// that can happen regardless of taps or inactivities. An example of an inactivity is the  swipes from
		/// videos or a playlist that makes the interface go on to sleep mode.
		/// </summary>
		public static readonly DependencyProperty IsListeningToContactChangedProperty = DependencyProperty.Register(
			 "IsListeningToContactChanged", typeof(bool), typeof(IFWInactivityTrigger)
			 , new FrameworkPropertyMetadata(false, OnIsListeningToContactChangedChanged));

		/// <summary>
		/// Gets and sets the IsListeningToContactChanged property. This dependency property indicates         
		/// the flag that specifies if OnTouchMove should be processed to detect an inactivity.
		/// Should be false by default because we can have any kind of movements in any control
		/// that can happen regardless of taps or inactivities. An example of an inactivity is the  swipes from
		/// videos or a playlist that makes the interface go on to sleep mode.
		/// </summary>
		public bool IsListeningToContactChanged
		{
			get
			{
				return (bool)GetValue(IsListeningToContactChangedProperty);
			}
			set
			{
				SetValue(IsListeningToContactChangedProperty, value);
			}
		}

		/// <summary>
		/// Handles changes to the IsListeningToContactChanged property.
		/// </summary>
		private static void OnIsListeningToContactChangedChanged(DependencyObject d
			, DependencyPropertyChangedEventArgs e)
		{
			IFWInactivityTrigger target = (IFWInactivityTrigger)d;
			target.OnIsListeningToContactChangedChanged(e);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the                 
		/// IsListeningToContactChanged property.
		/// </summary>
		protected virtual void OnIsListeningToContactChangedChanged(DependencyPropertyChangedEventArgs e)
		{
			// Same rule as for contact down: before attach the flag is only stored and OnAttached
			// applies it.
			if (m_bIsAttached)
			{
				bool lListening = (bool)e.NewValue;
				if (lListening)
				{
					this.AssociatedObject.PreviewTouchMove += OnPreviewContact;
				}
				else
				{
					this.AssociatedObject.PreviewTouchMove -= OnPreviewContact;
				}
			}
		}

		/// <summary>
		/// Dependency property for the flag that specifies if OnTouchUp should be processed to detect an
		/// inactivity.
		/// </summary>
		public static readonly DependencyProperty IsListeningToContactUpProperty = DependencyProperty.Register(
			 "IsListeningToContactUp", typeof(bool), typeof(IFWInactivityTrigger)
			 , new FrameworkPropertyMetadata(true, OnIsListeningToContactUpChanged));

		/// <summary>
		/// Gets and sets the IsListeningToContactUp property. This dependency 
		/// property indicates the flag that specifies if OnTouchUp should be processed to detect
		/// an inactivity.
		/// </summary>
		public bool IsListeningToContactUp
		{
			get
			{
				return (bool)GetValue(IsListeningToContactUpProperty);
			}
			set
			{
				SetValue(IsListeningToContactUpProperty, value);
			}
		}

		/// <summary>
		/// Handles changes to the IsListeningToContactUp property.
		/// </summary>
		private static void OnIsListeningToContactUpChanged(DependencyObject d
			, DependencyPropertyChangedEventArgs e)
		{
			IFWInactivityTrigger target = (IFWInactivityTrigger)d;
			target.OnIsListeningToContactUpChanged(e);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IsListeningToContactUp property.
		/// </summary>
		protected virtual void OnIsListeningToContactUpChanged(DependencyPropertyChangedEventArgs e)
		{
			// Same rule as for contact down: before attach the flag is only stored and OnAttached
			// applies it.
			if (m_bIsAttached)
			{
				bool lListening = (bool)e.NewValue;
				if (lListening)
				{
					this.AssociatedObject.PreviewTouchUp += OnPreviewContact;
				}
				else
				{
					this.AssociatedObject.PreviewTouchUp -= OnPreviewContact;
				}
			}
		}

		#endregion

		#region public methods
		/// <summary>
		/// Called after the trigger is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			// In the designer nothing is subscribed and no timer is made, so the trigger never
			// fires while a screen is being edited.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				if (IsListeningToContactDown)
				{
					AssociatedObject.PreviewTouchDown += this.OnPreviewContact;
				}
				if (IsListeningToContactChanged)
				{
					AssociatedObject.PreviewTouchMove += this.OnPreviewContact;
				}
				if (IsListeningToContactUp)
				{
					AssociatedObject.PreviewTouchUp += this.OnPreviewContact;
				}

				AssociatedObject.Loaded += this.OnAssociatedObjectLoaded;
				AssociatedObject.Unloaded += this.OnAssociatedObjectUnloaded;
				AssociatedObject.IsVisibleChanged += this.OnAssociatedObjectIsVisibleChanged;

				// Set before the timer exists so the listening-flag callbacks can subscribe from
				// here on.
				m_bIsAttached = true;

				// The interval is fixed here from the current TimeoutInSeconds; later changes go
				// through OnTimeoutInSecondsChanged.
				m_inactivityTimer = new System.Timers.Timer(TimeoutInSeconds * 1000);
				m_inactivityTimer.Elapsed += this.OnInactivityTimerElapsed;
				// One shot: after firing, the timer stays stopped until a contact, load or
				// visibility change starts it again, so actions run once per idle period.
				m_inactivityTimer.AutoReset = false;

				// If the element is already loaded and shown, Loaded may not be raised again, so
				// the countdown starts here.
				if (AssociatedObject.IsLoaded && AssociatedObject.IsVisible)
				{
					m_inactivityTimer.Start();
				}
			}
		}

		/// <summary>
		/// Called when the trigger is being detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching()
		{
			// A null timer means attach was skipped or detach already ran, so a second call
			// unsubscribes nothing twice.
			if (!DesignerProperties.GetIsInDesignMode(this) && m_inactivityTimer != null)
			{
				m_inactivityTimer.Stop();
				m_inactivityTimer.Elapsed -= this.OnInactivityTimerElapsed;
				m_inactivityTimer = null;
				m_bIsAttached = false;

				// Removal follows the current flags, matching what the change callbacks keep
				// subscribed.
				if (IsListeningToContactDown)
				{
					AssociatedObject.PreviewTouchDown -= this.OnPreviewContact;
				}
				if (IsListeningToContactChanged)
				{
					AssociatedObject.PreviewTouchMove -= this.OnPreviewContact;
				}
				if (IsListeningToContactUp)
				{
					AssociatedObject.PreviewTouchUp -= this.OnPreviewContact;
				}

				AssociatedObject.Loaded -= this.OnAssociatedObjectLoaded;
				AssociatedObject.Unloaded -= this.OnAssociatedObjectUnloaded;
				AssociatedObject.IsVisibleChanged -= this.OnAssociatedObjectIsVisibleChanged;
			}

			base.OnDetaching();
		}

		/// <summary>
		/// Handles the PreviewTouchDown, PreviewTouchMove and PreviewTouchUp events to reset the inactivity timer.
		/// </summary>
		protected virtual void OnPreviewContact(object sender, TouchEventArgs e)
		{
			if (m_inactivityTimer != null)
			{
				// Stop then Start restarts the full countdown from this contact.
				m_inactivityTimer.Stop();
				m_inactivityTimer.Start();
			}
		}

		/// <summary>
		/// Handles the Elapsed event from the inactivity timer to trigger the inactivity timeout.
		/// </summary>
		protected virtual void OnInactivityTimerElapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed is raised on a thread-pool thread; the actions touch WPF objects, so they
			// are marshalled to the trigger's dispatcher.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new TimeoutDelegate(Timeout));
		}

		/// <summary>
		/// Handles the Loaded event of the associated object, to start the inactivity timer.
		/// </summary>
		protected virtual void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
		{
			// A hidden element stays idle until IsVisibleChanged starts the timer.
			if (m_inactivityTimer != null && AssociatedObject.IsVisible)
			{
				m_inactivityTimer.Stop();
				m_inactivityTimer.Start();
			}
		}

		/// <summary>
		/// Handles the Unloaded event of the associated object, to stop the inactivity timer.
		/// </summary>
		protected void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs e)
		{
			if (m_inactivityTimer != null)
			{
				m_inactivityTimer.Stop();
			}
			// Handlers stay subscribed, so a later Loaded restarts the timer.
		}

		/// <summary>
		/// Handles changes to the object being visible, to stop to disable the inactivity timer
		/// when the object is hidden.
		/// </summary>
		protected void OnAssociatedObjectIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			bool lVisible = (bool)e.NewValue;
			if (m_inactivityTimer != null)
			{
				// Stopping first means a hide cancels any pending countdown and a show always
				// starts a fresh full timeout.
				m_inactivityTimer.Stop();
				if (lVisible && AssociatedObject.IsLoaded)
				{
					m_inactivityTimer.Start();
				}
			}
		}

		/// <summary>
		/// Triggers an action when an inactivity is detected. A derived class may override this 
		/// method to change what will happen when an inactivity is detected.
		/// </summary>
		protected virtual void Timeout()
		{
			// No parameter is passed to the actions.
			InvokeActions(null);
		}
		#endregion

		#region protected methods

		/// <summary>
		/// The delegate used when it is necessary to use the BeginInvokeMethod provided
		/// by this class.
		/// </summary>
		protected delegate void TimeoutDelegate();
		#endregion

		protected Timer m_inactivityTimer;

		protected bool m_bIsAttached;

	}
}
