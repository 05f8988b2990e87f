/*
 * Base Bing map control that exposes two read-only states, IsManipulating and IsAnimating.
 * Whenever either changes, it raises a bubbling routed event carrying the old and new value.
 * IsAnimating follows the map's ViewChangeStart and ViewChangeEnd events, while IsManipulating
 * follows mouse and touch capture and is briefly set while a mouse wheel step is handled. The
 * input overrides mark every keyboard, mouse and touch event they receive as handled. The mouse
 * overrides, apart from the wheel, pass the event to the base map only when MouseEventIsNotATouch
 * returns true.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF;
using SellaNex.Events;
using SellaNex.Input;

namespace SellaNex.Maps.Controls.BingMaps
{
	/// <summary>
	/// This class must be the parent of all the bing map classes.
	/// It is not intended to be used as is.
	/// Its purpose is to allow xaml-defined Styles.
	/// </summary>
	public class IFWBingMap : Map
	{
		#region Fields
		/// <summary>
		/// Registered as bubbling, so containers above the map can listen for IsManipulatingChanged
		/// without holding a reference to it.
		/// </summary>
		public static readonly RoutedEvent IsManipulatingChangedEvent = EventManager.RegisterRoutedEvent("IsManipulatingChanged", RoutingStrategy.Bubble,
			typeof(IFWGenericRoutedEventHandler<bool,bool>), typeof(IFWBingMap));
		public static readonly RoutedEvent IsAnimatingChangedEvent = EventManager.RegisterRoutedEvent("IsAnimatingChanged", RoutingStrategy.Bubble,
			typeof(IFWGenericRoutedEventHandler<bool,bool>), typeof(IFWBingMap));
		/// <summary>
		/// With read-only registration, only code holding this private key can change the value,
		/// which means this class and its subclasses through SetIsManipulating. The callback fires
		/// only when the value actually changes.
		/// </summary>
		private static readonly DependencyPropertyKey IsManipulatingPropertyKey = DependencyProperty.RegisterReadOnly("IsManipulating", typeof(bool), typeof(IFWBingMap),
			new FrameworkPropertyMetadata(false, OnIsManipulatingChanged));
		private static readonly DependencyPropertyKey IsAnimatingPropertyKey = DependencyProperty.RegisterReadOnly("IsAnimating", typeof(bool), typeof(IFWBingMap),
			new FrameworkPropertyMetadata(false, OnIsAnimatingChanged));
		/// <summary>
		/// Public identifier for reading and binding; setting a value through it throws, because
		/// the property is read-only.
		/// </summary>
		public static readonly DependencyProperty IsManipulatingProperty = IsManipulatingPropertyKey.DependencyProperty;
		public static readonly DependencyProperty IsAnimatingProperty = IsAnimatingPropertyKey.DependencyProperty;
		#endregion

		#region Dependency Properties methods

		public bool IsManipulating
		{
			get
			{
				return (bool)GetValue(IsManipulatingProperty);
			}
		}

		protected void SetIsManipulating(bool value)
		{
			SetValue(IsManipulatingPropertyKey, value);
		}


		private static void OnIsManipulatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWBingMap me = (IFWBingMap)d;

			bool oldIsManipulating = (bool)e.OldValue;
			// The new value is read back from the property, which equals e.NewValue inside this
			// callback.
			bool newIsManipulating = me.IsManipulating;
			me.OnIsManipulatingChanged(oldIsManipulating, newIsManipulating);
		}


		/// <summary>
		/// Called when IsManipulating property changed.
		/// </summary>
		/// <param name="oldIsManipulating">Old value.</param>
		/// <param name="newIsManipulating">New value.</param>
		protected virtual void OnIsManipulatingChanged(bool oldIsManipulating, bool newIsManipulating)
		{
			RaiseIsManipulatingChangedEvent(oldIsManipulating, newIsManipulating);
		}


		public bool IsAnimating
		{
			get
			{
				return (bool)GetValue(IsAnimatingProperty);
			}
		}

		protected void SetIsAnimating(bool value)
		{
			SetValue(IsAnimatingPropertyKey, value);
		}


		private static void OnIsAnimatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWBingMap me = (IFWBingMap)d;

			bool oldIsAnimating = (bool)e.OldValue;
			bool newIsAnimating = me.IsAnimating;
			me.OnIsAnimatingChanged(oldIsAnimating, newIsAnimating);
		}


		/// <summary>
		/// Called when IsAnimating property changed.
		/// </summary>
		/// <param name="oldIsAnimating">Old value.</param>
		/// <param name="newIsAnimating">New value.</param>
		protected virtual void OnIsAnimatingChanged(bool oldIsAnimating, bool newIsAnimating)
		{
			RaiseIsAnimatingChangedEvent(oldIsAnimating, newIsAnimating);
		}
		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="IFWBingMap"/> class.
		/// </summary>
		public IFWBingMap()
		{
			// Set as a local value in the constructor, which takes precedence over a Style setter
			// for Foreground.
			Foreground = Brushes.Black;
			// Handlers are attached in the constructor, so IsAnimating follows the map for its
			// whole lifetime.
			ViewChangeStart += OnViewChangeStart;
			ViewChangeEnd += OnViewChangeEnd;
		}
		#endregion

		#region Methods

		protected virtual void OnViewChangeStart(object sender, MapEventArgs e)
		{
			SetIsAnimating(true);
		}


		protected virtual void OnViewChangeEnd(object sender, MapEventArgs e)
		{
			SetIsAnimating(false);
		}
		#endregion

		#region Events
		#region IsManipulatingChanged

		/// <summary>
		/// Event of the IsManipulatingChanged.
		/// </summary>
		[IFWEventRoutedEvent("IsManipulatingChangedEvent", typeof(IFWBingMap))]
		public event IFWGenericRoutedEventHandler<bool,bool> IsManipulatingChanged
		{
			add { AddHandler(IsManipulatingChangedEvent, value); }
			remove { RemoveHandler(IsManipulatingChangedEvent, value); }
		}

		/// <summary>
		/// Returns the raised args so a caller can check whether a handler marked them handled.
		/// </summary>
		protected IFWGenericRoutedEventArgs<bool,bool> RaiseIsManipulatingChangedEvent(bool arg, bool arg2)
		{
			return RaiseIsManipulatingChangedEvent(this, arg, arg2);
		}


		internal static IFWGenericRoutedEventArgs<bool,bool> RaiseIsManipulatingChangedEvent(DependencyObject target, bool arg, bool arg2)
		{
			// A null target raises nothing and returns null.
			if (target == null) return null;

			IFWGenericRoutedEventArgs<bool,bool> args;
			args = new IFWGenericRoutedEventArgs<bool,bool>(arg, arg2) { RoutedEvent = IsManipulatingChangedEvent };
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}
		#endregion

		#region IsAnimatingChanged

		/// <summary>
		/// Event of the IsAnimatingChanged.
		/// </summary>
		[IFWEventRoutedEvent("IsAnimatingChangedEvent", typeof(IFWBingMap))]
		public event IFWGenericRoutedEventHandler<bool,bool> IsAnimatingChanged
		{
			// The CLR event only forwards to AddHandler and RemoveHandler, so handlers attached in
			// XAML and in code share the same routed event.
			add { AddHandler(IsAnimatingChangedEvent, value); }
			remove { RemoveHandler(IsAnimatingChangedEvent, value); }
		}

		protected IFWGenericRoutedEventArgs<bool,bool> RaiseIsAnimatingChangedEvent(bool arg, bool arg2)
		{
			return RaiseIsAnimatingChangedEvent(this, arg, arg2);
		}


		internal static IFWGenericRoutedEventArgs<bool,bool> RaiseIsAnimatingChangedEvent(DependencyObject target, bool arg, bool arg2)
		{
			if (target == null) return null;

			IFWGenericRoutedEventArgs<bool,bool> args;
			args = new IFWGenericRoutedEventArgs<bool,bool>(arg, arg2) { RoutedEvent = IsAnimatingChangedEvent };
			IFWRoutedEventHelper.RaiseEvent(target, args);
			return args;
		}
		#endregion
		#endregion

		#region Overriden Methods
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Marking the key handled after the base map has seen it stops the key event from
			// bubbling to the map's ancestors.
			e.Handled = true;
		}

		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			// The base map sees this event only when MouseEventIsNotATouch returns true. Either
			// way the event is marked handled so it does not bubble further; the mouse overrides
			// below follow the same pattern.
			if (e.MouseEventIsNotATouch())
				base.OnMouseDoubleClick(e);
			e.Handled = true;
		}


		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e.MouseEventIsNotATouch())
				base.OnMouseDown(e);
			e.Handled = true;
		}


		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (e.MouseEventIsNotATouch())
				base.OnMouseLeftButtonDown(e);
			e.Handled = true;
		}


		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (e.MouseEventIsNotATouch())
				base.OnMouseUp(e);
			e.Handled = true;
		}


		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (e.MouseEventIsNotATouch())
				base.OnMouseLeftButtonUp(e);
			e.Handled = true;
		}


		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.MouseEventIsNotATouch())
				base.OnMouseMove(e);
			e.Handled = true;
		}


		protected override void OnGotMouseCapture(MouseEventArgs e)
		{
			if (e.MouseEventIsNotATouch())
				base.OnGotMouseCapture(e);
			e.Handled = true;
		}


		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			if (e.MouseEventIsNotATouch())
				base.OnLostMouseCapture(e);
			e.Handled = true;
		}


		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			// Set around the base call, so when IsManipulating was false, one wheel step raises
			// IsManipulatingChanged twice: false to true, then true to false.
			SetIsManipulating(true);
			base.OnMouseWheel(e);
			SetIsManipulating(false);
			e.Handled = true;
		}

		protected override void OnTouchDown(TouchEventArgs e)
		{
			// Touch input always reaches the base map and is then marked handled so it does not
			// bubble; the touch overrides below do the same.
			base.OnTouchDown(e);
			e.Handled = true;
		}


		protected override void OnTouchMove(TouchEventArgs e)
		{
			base.OnTouchMove(e);
			e.Handled = true;
		}


		protected override void OnTouchUp(TouchEventArgs e)
		{
			base.OnTouchUp(e);
			e.Handled = true;
		}


		protected override void OnGotTouchCapture(TouchEventArgs e)
		{
			base.OnGotTouchCapture(e);
			e.Handled = true;
		}


		protected override void OnLostTouchCapture(TouchEventArgs e)
		{
			base.OnLostTouchCapture(e);
			e.Handled = true;
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Matched by name to catch both UIElement capture properties; a change to any other
			// property leaves IsManipulating alone.
			if (e.Property.Name == "AreAnyTouchesCaptured" || e.Property.Name == "IsMouseCaptured")
			{
				// IsManipulating stays true while the map holds mouse capture or any touch
				// capture. For example, releasing the mouse while a finger is still captured keeps
				// it true.
				if (AreAnyTouchesCaptured || IsMouseCaptured)
					SetIsManipulating(true);
				else
					SetIsManipulating(false);
			}
		}
		#endregion
	}
}
