/*
 * Lets a recognized touch shape or stroke direction on the source element run the trigger's
 * actions. On attach, GestureType selects a gesture symbol and one of the static routed commands.
 * An input binding raises that command when the gesture is recognized, and a command binding on
 * the same element catches it and invokes the actions. The two binding objects are kept in fields
 * so that detaching removes exactly what this instance added. GestureType has no change callback,
 * so changing it only takes effect at the next attach.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using SellaNex.MGRE.Gestures;

using SellaNex.Triggers;

namespace SellaNex.Triggers
{
	/// <summary>
	/// This custom trigger invokes its actions when a shortcut gesture of the specified type
	/// is recognized on the source.
	/// </summary>
	/// 
	public class IFWShortcutGestureTrigger : IFWTargetedTriggerBase<DependencyObject>
	{
		/// <summary>
		/// Each value is mapped to a gesture name and its own command in OnSourceAttached, where
		/// Question also serves as the fallback.
		/// </summary>
		public enum GestureTypes
		{
			Circle,
			Star,
			Rectangle,
			Triangle,
			ToLeft,
			ToRight,
			ToUp,
			ToDown,
			PigTail,
			Question
		}

		public IFWShortcutGestureTrigger()
		{

		}

		/// <summary>
		/// Dependency property for the type of gesture to trigger.
		/// </summary>
		public static readonly DependencyProperty GestureTypeProperty = DependencyProperty.Register(
			"GestureType", typeof(GestureTypes), typeof(IFWShortcutGestureTrigger)
			, new FrameworkPropertyMetadata(GestureTypes.ToLeft));

		/// <summary>
		/// Gets and sets the GestureType property. This dependency property 
		/// specifies the type of gesture to trigger.
		/// </summary>
		public GestureTypes GestureType
		{
			get
			{
				return (GestureTypes)GetValue(GestureTypeProperty);
			}
			set
			{
				SetValue(GestureTypeProperty, value);
			}
		}

		/// <summary>
		/// Called when the object is attached to the source. This method will create the gesture matching
		/// the gesture type, bind it to the corresponding command on the source and register the command
		/// binding that invokes the actions.
		/// </summary>
		protected override void OnSourceAttached()
		{
			base.OnSourceAttached();

			SellaNex.MGRE.Gestures.MultitouchGestureSymbol lGesture = new MultitouchGestureSymbol();
			ICommand lExecuteTransition = null;

			// Each gesture type gets its own command, so several triggers with different types on
			// one element route to separate command bindings. For example, ToLeft selects
			// DirectionW with ExecuteToLeftAction, and ToUp selects DirectionN.
			switch (GestureType)
			{
				case GestureTypes.Circle:
					lGesture.GestureName = MultitouchGestureName.Circle;
					lExecuteTransition = ExecuteCircleAction;
					break;
				case GestureTypes.Rectangle:
					lGesture.GestureName = MultitouchGestureName.Rectangle;
					lExecuteTransition = ExecuteRectangleAction;
					break;
				case GestureTypes.Star:
					lGesture.GestureName = MultitouchGestureName.Star;
					lExecuteTransition = ExecuteStarAction;
					break;
				case GestureTypes.Triangle:
					lGesture.GestureName = MultitouchGestureName.Triangle;
					lExecuteTransition = ExecuteTriangleAction;
					break;
				case GestureTypes.ToLeft:
					lGesture.GestureName = MultitouchGestureName.DirectionW;
					lExecuteTransition = ExecuteToLeftAction;
					break;
				case GestureTypes.ToRight:
					lGesture.GestureName = MultitouchGestureName.DirectionE;
					lExecuteTransition = ExecuteToRightAction;
					break;
				case GestureTypes.ToUp:
					lGesture.GestureName = MultitouchGestureName.DirectionN;
					lExecuteTransition = ExecuteToUpAction;
					break;
				case GestureTypes.ToDown:
					lGesture.GestureName = MultitouchGestureName.DirectionS;
					lExecuteTransition = ExecuteToDownAction;
					break;
				case GestureTypes.PigTail:
					lGesture.GestureName = MultitouchGestureName.Pigtail;
					lExecuteTransition = ExecutePigTailAction;
					break;
				case GestureTypes.Question:
				// An enum value outside the listed names, such as one cast from an integer, is
				// handled as Question.
				default:
					lGesture.GestureName = MultitouchGestureName.Question;
					lExecuteTransition = ExecuteQuestionAction;
					break;
			}

			if(lGesture != null && lExecuteTransition != null)
			{
				// Source must be a FrameworkElement from here on, because the as-casts below give
				// null for any other DependencyObject. Marking the source as managed makes the
				// gesture manager process its touches.
				MultitouchGestureManager.SetAreGesturesManaged(Source, true);
				m_refGestureBinding = new MultitouchGestureBinding();
				m_refGestureBinding.Command = lExecuteTransition;
				m_refGestureBinding.Gesture = lGesture;
				(Source as FrameworkElement).InputBindings.Add(m_refGestureBinding);
				// The handlers are this instance's methods, so this binding is what ties the
				// shared static command to this trigger's actions.
				m_refCommandBinding = new  CommandBinding(lExecuteTransition, ExecuteActionExecuted, CanExecuteAction);
				(Source as FrameworkElement).CommandBindings.Add(m_refCommandBinding);
			}
		}

		/// <summary>
		/// Called when the object is detaching from the source.
		/// </summary>
		protected override void OnSourceDetaching()
		{
			base.OnSourceDetaching();
			// Removal uses the stored instances, so bindings that other triggers added for the
			// same static command stay on the element.
			if(m_refGestureBinding != null)
				(Source as FrameworkElement).InputBindings.Remove(m_refGestureBinding);
			if(m_refCommandBinding != null)
				(Source as FrameworkElement).CommandBindings.Remove(m_refCommandBinding);
		}

		/// <summary>
		/// The actions always receive null, whatever parameter the command carried.
		/// </summary>
		private void ExecuteActionExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			InvokeActions(null);
		}

		/// <summary>
		/// The command is always executable, so a recognized gesture is never blocked at this step.
		/// </summary>
		private void CanExecuteAction(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#region Commands
		/// <summary>
		/// These commands are static and shared by every instance, one for each gesture type; only
		/// the per-element command bindings distinguish triggers.
		/// </summary>
		public static RoutedCommand ExecuteCircleAction = new RoutedCommand("ExecuteCircleAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteStarAction = new RoutedCommand("ExecuteStarAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteRectangleAction = new RoutedCommand("ExecuteRectangleAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteTriangleAction = new RoutedCommand("ExecuteTriangleAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteToLeftAction = new RoutedCommand("ExecuteToLeftAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteToRightAction = new RoutedCommand("ExecuteToRightAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteToUpAction = new RoutedCommand("ExecuteToUpAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteToDownAction = new RoutedCommand("ExecuteToDownAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecutePigTailAction = new RoutedCommand("ExecutePigTailAction", typeof(IFWShortcutGestureTrigger));
		public static RoutedCommand ExecuteQuestionAction = new RoutedCommand("ExecuteQuestionAction", typeof(IFWShortcutGestureTrigger));
		#endregion

		/// <summary>
		/// Set only in OnSourceAttached and read in OnSourceDetaching to undo that attach.
		/// </summary>
		protected MultitouchGestureBinding m_refGestureBinding;
		protected CommandBinding m_refCommandBinding;
	}
}
