using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SellaNex.MGRE.Gestures;

namespace SellaNex.Triggers
{
	/// <summary>
	/// This custom trigger invokes its actions when a tap gesture is recognized on the source.
	/// </summary>
	/// 
	public class IFWTapGestureTrigger : IFWTargetedTriggerBase<DependencyObject>
	{
		/// <summary>
		/// One static command is shared by all tap triggers; the command binding on each element
		/// keeps the routing local to it.
		/// </summary>
		public static RoutedCommand ExecuteAction = new RoutedCommand("ExecuteAction", typeof(IFWTapGestureTrigger));
		/// <summary>
		/// Dependency property for the maximum time of contact for a tap to be valid. After 
		/// checking the number of contact points and the maximum displacement, this threshold
		/// is used to check if the user tapped faster than expected and allows the tap gesture
		/// to finish and raise the specified event. This dependency property has a default
		/// value of 750 milliseconds.
		/// </summary>
		public static readonly DependencyProperty DurationThresholdProperty = DependencyProperty.Register(
			"DurationThreshold", typeof(double), typeof(IFWTapGestureTrigger)
			, new FrameworkPropertyMetadata(750.0));

		/// <summary>
		/// Dependency property for the maximum displacement that the contact point can achieve and still consider it
		/// a valid tap gesture. The value is given in centimeters and the default is 5.0 centimeters.
		/// </summary>
		public static readonly DependencyProperty DisplacementThresholdProperty = DependencyProperty.Register(
			"DisplacementThreshold", typeof(double), typeof(IFWTapGestureTrigger)
			, new FrameworkPropertyMetadata(5.0));

		/// <summary>
		/// Dependency property for the minimum number of contact points that should be observed for a tap gesture
		/// to end and raise its specific event. The default value currently is 1.
		/// </summary>
		public static readonly DependencyProperty MinContactPointsProperty = DependencyProperty.Register(
			"MinContactPoints", typeof(int), typeof(IFWTapGestureTrigger)
			, new FrameworkPropertyMetadata(1));

		/// <summary>
		/// Dependency property for the maximum number of contact points that can be observed for the tap
		/// to end and raise the corresponding event. The default value currently is 1.
		/// </summary>
		public static readonly DependencyProperty MaxContactPointsProperty = DependencyProperty.Register(
			"MaxContactPoints", typeof(int), typeof(IFWTapGestureTrigger)
			, new FrameworkPropertyMetadata(1));

		/// <summary>
		/// Dependency property for the flag that indicates if the unit of measurement for displacements is
		/// centimeters or pixels. Should be true for centimeters when DisplacementThreshold dependency property is defined.
		/// </summary>
		public static readonly DependencyProperty UseCentimetersProperty = DependencyProperty.Register(
			"UseCentimeters", typeof(bool), typeof(IFWTapGestureTrigger)
			, new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Gets and sets the DurationThreshold property. This dependency property specifies the maximum time of contact for a tap to be valid. After 
		/// checking the number of contact points and the maximum displacement, this threshold
		/// is used to check if the user tapped faster than expected and allows the tap gesture
		/// to finish and raise the specified event. This dependency property has a default
		/// value of 750 milliseconds.
		/// </summary>
		public double DurationThreshold
		{
			get
			{
				return (double)GetValue(DurationThresholdProperty);
			}
			set
			{
				SetValue(DurationThresholdProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the DisplacementThreshold property. This dependency property specifies the maximum displacement that the contact point can achieve and still consider it
		/// a valid tap gesture. The value is given in centimeters and the default is 5.0 centimeters.
		/// </summary>
		public double DisplacementThreshold
		{
			get
			{
				return (double)GetValue(DisplacementThresholdProperty);
			}
			set
			{
				SetValue(DisplacementThresholdProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the MinContactPoints property. This dependency 
		/// property specifies the minimum number of contact points that should be observed for a tap gesture
		/// to end and raise its specific event. The default value currently is 1.
		/// </summary>
		public int MinContactPoints
		{
			get
			{
				return (int)GetValue(MinContactPointsProperty);
			}
			set
			{
				SetValue(MinContactPointsProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the MaxContactPoints property. This dependency property specifies the maximum number of contact points that can be observed for the tap
		/// to end and raise the corresponding event. The default value currently is 1.
		/// </summary>
		public int MaxContactPoints
		{
			get
			{
				return (int)GetValue(MaxContactPointsProperty);
			}
			set
			{
				SetValue(MaxContactPointsProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the UseCentimeters property. This dependency property specifies the flag that indicates if the unit of measurement for displacements is
		/// centimeters or pixels. Should be true for centimeters when DisplacementThreshold dependency property is defined.
		/// </summary>
		public bool UseCentimeters
		{
			get
			{
				return (bool)GetValue(UseCentimetersProperty);
			}
			set
			{
				SetValue(UseCentimetersProperty, value);
			}
		}


		/// <summary>
		/// Called when the object is attached to the source. This method will check if the source is a frameworkElement,
		/// it will create the tap gesture with the configured thresholds, bind it to the command that invokes
		/// the actions and, when gestures are not managed on the element, forward its touch events to the gesture manager.
		/// </summary>
		protected override void OnSourceAttached()
		{
			base.OnSourceAttached();

			// Verify Source:
			m_refAttachedElement = Source as FrameworkElement;

			// Non-framework sources leave the trigger inert, since input and command bindings only
			// exist on FrameworkElement.
			if (m_refAttachedElement == null)
				return;

			// Define custom gesture:
			SellaNex.MGRE.Gestures.MultitouchGestureTap lTap = new MultitouchGestureTap();
			// Thresholds are copied once at attach, so later property changes have no effect until
			// the trigger is attached again.
			lTap.MinContactPoints = MinContactPoints;
			lTap.MaxContactPoints = MaxContactPoints;
			lTap.DisplacementThreshold = DisplacementThreshold;
			lTap.UseCentimeters = UseCentimeters;
			lTap.DurationThreshold = DurationThreshold;
			m_refMultitouchGestureBinding = new MultitouchGestureBinding();
			m_refMultitouchGestureBinding.Command = ExecuteAction;
			m_refMultitouchGestureBinding.Gesture = lTap;

			// This binding executes the trigger's command when the gesture is recognized on the element
			m_refAttachedElement.InputBindings.Add(m_refMultitouchGestureBinding);
			m_refCommandBinding = new CommandBinding(ExecuteAction, ExecuteActionExecuted, CanExecuteAction);
			m_refAttachedElement.CommandBindings.Add(m_refCommandBinding);

			// When the element is already gesture-managed, for example by a shortcut gesture
			// trigger attached earlier, the manager gets the touches already and forwarding them
			// again would feed each touch twice.
			if (!MultitouchGestureManager.GetAreGesturesManaged(m_refAttachedElement))
			{
				// The true argument makes these handlers run even when another handler has marked
				// the touch event handled.
				m_refAttachedElement.AddHandler(UIElement.GotTouchCaptureEvent, new EventHandler<TouchEventArgs>(OnGotTouchCapture), true);
				m_refAttachedElement.AddHandler(UIElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(OnTouchMove), true);
				m_refAttachedElement.AddHandler(UIElement.LostTouchCaptureEvent, new EventHandler<TouchEventArgs>(OnLostTouchCapture), true);
			}
		}

		/// <summary>
		/// Called when the object is detaching from the source, to dispose of the 
		/// data objects.
		/// </summary>
		protected override void OnSourceDetaching()
		{
			base.OnSourceDetaching();

			if (m_refAttachedElement != null)
			{
				// The Contains check makes removal harmless if the binding was already taken out.
				if (m_refMultitouchGestureBinding != null && m_refAttachedElement.InputBindings.Contains(m_refMultitouchGestureBinding))
				{
					m_refAttachedElement.InputBindings.Remove(m_refMultitouchGestureBinding);
				}
				m_refMultitouchGestureBinding = null;

				if (m_refCommandBinding != null && m_refAttachedElement.CommandBindings.Contains(m_refCommandBinding))
				{
					m_refAttachedElement.CommandBindings.Remove(m_refCommandBinding);
				}
				m_refCommandBinding = null;

				// Removing handlers that were never added has no effect, so this runs whether or
				// not forwarding was set up at attach.
				m_refAttachedElement.RemoveHandler(UIElement.GotTouchCaptureEvent, new EventHandler<TouchEventArgs>(OnGotTouchCapture));
				m_refAttachedElement.RemoveHandler(UIElement.TouchMoveEvent, new EventHandler<TouchEventArgs>(OnTouchMove));
				m_refAttachedElement.RemoveHandler(UIElement.LostTouchCaptureEvent, new EventHandler<TouchEventArgs>(OnLostTouchCapture));

				m_refAttachedElement = null;
			}
		}

		private void OnGotTouchCapture(object sender, TouchEventArgs e)
		{
			UIElement lElement = sender as UIElement;
			if (lElement != null)
			{
				MultitouchGestureManager.ProcessTouchDown(sender as UIElement, e.TouchDevice);
			}
		}

		private void OnTouchMove(object sender, TouchEventArgs e)
		{
			UIElement lElement = sender as UIElement;
			// Only moves of a touch captured by this element are forwarded, so unrelated fingers
			// passing over it do not disturb the tap.
			if (lElement != null && lElement.TouchesCaptured.Contains(e.TouchDevice))
			{
				MultitouchGestureManager.ProcessTouchMove(sender as UIElement, e.TouchDevice);
			}
		}

		private void OnLostTouchCapture(object sender, TouchEventArgs e)
		{
			MultitouchGestureManager.ProcessTouchUp(sender as UIElement, e.TouchDevice);
		}

		private void ExecuteActionExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The command parameter from the gesture is passed to the actions, unlike the shortcut
			// trigger, which passes null.
			InvokeActions(e.Parameter);
		}

		private void CanExecuteAction(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		protected FrameworkElement m_refAttachedElement;
		protected MultitouchGestureBinding m_refMultitouchGestureBinding;
		protected CommandBinding m_refCommandBinding;
	}
}
