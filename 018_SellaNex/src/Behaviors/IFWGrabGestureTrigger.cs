/*
 * Turns a multitouch grab on the trigger's source element into a run of the trigger's actions.
 * When a source is attached, it builds a MultitouchGestureGrab from the five dependency
 * properties. It links that gesture through an input binding to the static ExecuteAction routed
 * command, and adds a command binding on the same element whose handler invokes the actions.
 * Detaching removes both bindings again. The properties are copied only at attach time, so later
 * changes leave the existing gesture as it is until a source is attached again.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Input;
using SellaNex.MGRE.Gestures;
using SellaNex.Triggers;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// Source comes from the targeted base, so it may be the associated object, a SourceName match
    /// or SourceObject; it is cast to FrameworkElement whenever bindings are added or removed.
    /// </summary>
    public class IFWGrabGestureTrigger : IFWTargetedTriggerBase<DependencyObject>
    {
        /// <summary>
        /// Both bindings are kept so OnSourceDetaching can remove the very instances it added; they
        /// stay null until a source has been attached.
        /// </summary>
        protected MultitouchGestureBinding m_refGestureBinding = null;
        protected CommandBinding m_refCommandBinding = null;

        /// <summary>
        /// Defaults are true here and 2.0, 0.8, 2 and 65535 below; OnSourceAttached copies each
        /// into the matching gesture property.
        /// </summary>
        public static readonly DependencyProperty UseCentimersProperty = DependencyProperty.Register(
            "UseCentimers",
            typeof(bool),
            typeof(IFWGrabGestureTrigger),
            new FrameworkPropertyMetadata(true)
        );

        public static readonly DependencyProperty DistanceThresholdProperty = DependencyProperty.Register(
            "DistanceThreshold",
            typeof(double),
            typeof(IFWGrabGestureTrigger),
            new FrameworkPropertyMetadata(2.0)
        );

        public static readonly DependencyProperty ScaleThresholdProperty = DependencyProperty.Register(
            "ScaleThreshold",
            typeof(double),
            typeof(IFWGrabGestureTrigger),
            new FrameworkPropertyMetadata(0.8)
        );

        public static readonly DependencyProperty MinContactPointProperty = DependencyProperty.Register(
            "MinContactPoint",
            typeof(ushort),
            typeof(IFWGrabGestureTrigger),
            new FrameworkPropertyMetadata((ushort)2)
        );

        /// <summary>
        /// 65535 is ushort.MaxValue, the largest count this property can hold.
        /// </summary>
        public static readonly DependencyProperty MaxContactPointProperty = DependencyProperty.Register(
            "MaxContactPoint",
            typeof(ushort),
            typeof(IFWGrabGestureTrigger),
            new FrameworkPropertyMetadata((ushort)65535)
        );


        public bool UseCentimers
        {
            get { return (bool)this.GetValue(UseCentimersProperty); }
            set { this.SetValue(UseCentimersProperty, value); }
        }

        public double DistanceThreshold
        {
            get { return (double)this.GetValue(DistanceThresholdProperty); }
            set { this.SetValue(DistanceThresholdProperty, value); }
        }

        public double ScaleThreshold
        {
            get { return (double)this.GetValue(ScaleThresholdProperty); }
            set { this.SetValue(ScaleThresholdProperty, value); }
        }

        public ushort MinContactPoint
        {
            get { return (ushort)this.GetValue(MinContactPointProperty); }
            set { this.SetValue(MinContactPointProperty, value); }
        }

        public ushort MaxContactPoint
        {
            get { return (ushort)this.GetValue(MaxContactPointProperty); }
            set { this.SetValue(MaxContactPointProperty, value); }
        }


        /// <summary>
        /// A single command is shared by every instance; the input binding raises it on the source
        /// element, and the command binding added beside it on that element handles it.
        /// </summary>
        public static RoutedCommand ExecuteAction = new RoutedCommand("ExecuteAction", typeof(IFWGrabGestureTrigger));

        protected override void OnSourceAttached()
        {
            base.OnSourceAttached();
            var gesture = new MultitouchGestureGrab();
            
            gesture.MinContactPoints = MinContactPoint;
            gesture.MaxContactPoints = MaxContactPoint;
            gesture.ScaleThreshold = ScaleThreshold;
            gesture.UseCentimeters = UseCentimers;
            gesture.DistanceThreshold = DistanceThreshold;
            if (gesture != null)
            {
                // The source is marked as gesture-managed through the manager before the gesture
                // binding is added to it.
                MultitouchGestureManager.SetAreGesturesManaged(Source, true);
                this.m_refGestureBinding = new MultitouchGestureBinding();
                this.m_refGestureBinding.Command = IFWGrabGestureTrigger.ExecuteAction;
                this.m_refGestureBinding.Gesture = gesture;

                ((FrameworkElement)Source).InputBindings.Add(this.m_refGestureBinding);

                // The handler pair is registered on the same element as the input binding, so the
                // command raised there reaches this binding.
                this.m_refCommandBinding = new CommandBinding(IFWGrabGestureTrigger.ExecuteAction,
                                                              ExecuteActionExecuted,
                                                              CanExecuteAction);
                ((FrameworkElement)Source).CommandBindings.Add(this.m_refCommandBinding);
            }
            
        }


        /// <summary>
        /// Runs while Source still refers to the element being let go, because the base clears
        /// Source only afterwards, so the removals hit the element the bindings were added to.
        /// </summary>
        protected override void OnSourceDetaching()
        {
            base.OnSourceDetaching();
            if(this.m_refGestureBinding != null)
            {
                ((FrameworkElement)this.Source).InputBindings.Remove(this.m_refGestureBinding);
            }
            if (this.m_refCommandBinding != null)
            {
                ((FrameworkElement)this.Source).CommandBindings.Remove(this.m_refCommandBinding);
            }
        }

        /// <summary>
        /// Actions get a null parameter, so nothing about the gesture is passed on to them.
        /// </summary>
        private void ExecuteActionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.InvokeActions(null);
        }

        /// <summary>
        /// Always allows execution, so the command tied to the gesture is never disabled.
        /// </summary>
        void CanExecuteAction(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

    }
}
