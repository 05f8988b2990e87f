/*
 * Runs the trigger's actions when a multitouch ungrab gesture is recognized on the source element.
 * On attach, the current property values are copied into a new gesture. An input binding ties that
 * gesture to the shared ExecuteAction command, and a command binding on the same element sends the
 * command to InvokeActions. Detaching removes both bindings again.
 */
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Triggers
{
    public class IFWUngrabGestureTrigger : IFWTargetedTriggerBase<UIElement>
    {
        /// <summary>
        /// Static and shared by every instance. The command binding added to each source element
        /// decides which trigger handles a given execution.
        /// </summary>
        public static RoutedCommand ExecuteAction = new RoutedCommand("ExecuteAction", typeof(IFWUngrabGestureTrigger));

		public static readonly DependencyProperty UseCentimersProperty =
			DependencyProperty.Register("UseCentimers", typeof(bool), 
			typeof(IFWUngrabGestureTrigger), new FrameworkPropertyMetadata(true));

		public bool UseCentimers
		{
			get { return (bool)GetValue(UseCentimersProperty); }
			set { SetValue(UseCentimersProperty, value); }
		}

		public static readonly DependencyProperty MinDistanceThresholdProperty =
			DependencyProperty.Register("MinDistanceThreshold", typeof(double), 
			typeof(IFWUngrabGestureTrigger), new FrameworkPropertyMetadata(5.0));

		public double MinDistanceThreshold
		{
			get { return (double)GetValue(MinDistanceThresholdProperty); }
			set { SetValue(MinDistanceThresholdProperty, value); }
		}

		public static readonly DependencyProperty MaxDistanceThresholdProperty =
			DependencyProperty.Register("MaxDistanceThreshold", typeof(double), 
			typeof(IFWUngrabGestureTrigger), new FrameworkPropertyMetadata(double.MaxValue));

		public double MaxDistanceThreshold
		{
			get { return (double)GetValue(MaxDistanceThresholdProperty); }
			set { SetValue(MaxDistanceThresholdProperty, value); }
		}

		public static readonly DependencyProperty ScaleThresholdProperty =
			DependencyProperty.Register("ScaleThreshold", typeof(double), 
			typeof(IFWUngrabGestureTrigger), new FrameworkPropertyMetadata(1.25));

		public double ScaleThreshold
		{
			get { return (double)GetValue(ScaleThresholdProperty); }
			set { SetValue(ScaleThresholdProperty, value); }
		}

		/// <summary>
		/// Contact counts are ushort, so they cannot be negative. The defaults of 2 and
		/// ushort.MaxValue leave the upper limit effectively open.
		/// </summary>
		public static readonly DependencyProperty MinContactPointProperty =
			DependencyProperty.Register("MinContactPoint", typeof(ushort), 
			typeof(IFWUngrabGestureTrigger), new FrameworkPropertyMetadata((ushort)2));

		public ushort MinContactPoint
		{
			get { return (ushort)GetValue(MinContactPointProperty); }
			set { SetValue(MinContactPointProperty, value); }
		}

		public static readonly DependencyProperty MaxContactPointProperty =
			DependencyProperty.Register("MaxContactPoint", typeof(ushort), 
			typeof(IFWUngrabGestureTrigger), new FrameworkPropertyMetadata(ushort.MaxValue));

		public ushort MaxContactPoint
		{
			get { return (ushort)GetValue(MaxContactPointProperty); }
			set { SetValue(MaxContactPointProperty, value); }
		}

	    /// <summary>
	    /// Kept so that OnSourceDetaching can remove exactly the bindings this trigger added.
	    /// </summary>
	    protected SellaNex.MGRE.Gestures.MultitouchGestureBinding m_refGestureBinding;
	    protected CommandBinding m_refCommandBinding;


		/// <summary>
		/// The property values are read once here, so changing them after the source is attached
		/// does not affect the gesture already built.
		/// </summary>
		protected override void OnSourceAttached()
		{
			base.OnSourceAttached();

			SellaNex.MGRE.Gestures.MultitouchGestureUngrab gestureUngrab = new SellaNex.MGRE.Gestures.MultitouchGestureUngrab();
			gestureUngrab.MinContactPoints = MinContactPoint;
			gestureUngrab.MaxContactPoints = MaxContactPoint;
			gestureUngrab.ScaleThreshold = ScaleThreshold;
			gestureUngrab.UseCentimeters = UseCentimers;
			gestureUngrab.MinDistanceThreshold = MinDistanceThreshold;
			gestureUngrab.MaxDistanceThreshold = MaxDistanceThreshold;

			if (gestureUngrab != null)
			{
                SellaNex.MGRE.Gestures.MultitouchGestureManager.SetAreGesturesManaged(Source, true);

			    m_refGestureBinding = new SellaNex.MGRE.Gestures.MultitouchGestureBinding
			    {
			        Command = ExecuteAction,
			        Gesture = gestureUngrab
			    };

			    Source.InputBindings.Add(m_refGestureBinding);

                m_refCommandBinding = new CommandBinding(ExecuteAction, ExecuteActionExecuted, CanExecuteAction);
                Source.CommandBindings.Add(m_refCommandBinding);
            }
		}

        /// <summary>
        /// The fields are not cleared, so a later attach simply replaces them with new bindings.
        /// </summary>
        protected override void OnSourceDetaching()
        {
		    base.OnSourceDetaching();

		    if (null != m_refGestureBinding)
		    {
                Source.InputBindings.Remove(m_refGestureBinding);
		    }
            if (null != m_refCommandBinding)
            {
                Source.CommandBindings.Remove(m_refCommandBinding);
            }
        }

        /// <summary>
        /// Passes null as the parameter, so no gesture details reach the actions.
        /// </summary>
        private void ExecuteActionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            InvokeActions(null);
        }

        /// <summary>
        /// Always enabled, so every recognized gesture on this source runs the actions.
        /// </summary>
        private void CanExecuteAction(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
	}
}
