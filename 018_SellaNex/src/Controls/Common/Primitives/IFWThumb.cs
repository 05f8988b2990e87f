/*
 * Surface thumb that reports drag start and end to its containers through the UpdateIsScrolling
 * command, and can end a drag without inertia. When IsInertiaEnabled is false, manipulation
 * completion is handled here: an uncancelled DragCompleted with zero change is raised and dragging
 * is cleared, so the base completion path does not run.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Surface.Presentation.Controls.Primitives;
using SellaNex.Commands;

namespace SellaNex.Controls.Common.Primitives
{
	public class IFWThumb : SurfaceThumb
	{
		/// <summary>
		/// Defaults to true, so the base completion handling is used unless this is set to false.
		/// </summary>
		public static readonly DependencyProperty IsInertiaEnabledProperty = DependencyProperty.Register(
			"IsInertiaEnabled",
			typeof (bool),
			typeof (IFWThumb),
			new FrameworkPropertyMetadata(
				true,
				OnIsInertiaEnabledChanged));

		public bool IsInertiaEnabled
		{
			get { return (bool)GetValue(IsInertiaEnabledProperty); }
			set { SetValue(IsInertiaEnabledProperty, value); }
		}

		private static void OnIsInertiaEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thumb = (IFWThumb)d;
			var oldValue = (bool)e.OldValue;
			var newValue = thumb.IsInertiaEnabled;
			thumb.OnIsInertiaEnabledChanged(oldValue, newValue);
		}

		protected virtual void OnIsInertiaEnabledChanged(bool oldIsInertiaEnabled, bool newIsInertiaEnabled)
		{
		}

		static IFWThumb()
		{
			var type = typeof (IFWThumb);
			DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
		}

		protected override void OnDraggingChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnDraggingChanged(e);
			var isDragging = (bool)e.NewValue;
			// The parameter is the new IsDragging value, true when a drag starts and false when it
			// ends.
			IFWCommandHelper.RaiseCommand(IFWContainerCommands.UpdateIsScrolling, isDragging, this, null);
		}

		protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
		{
			if (!IsInertiaEnabled)
			{
				// Zero horizontal and vertical change, not canceled; the event is marked handled
				// so it goes no further.
				RaiseEvent(
					new DragCompletedEventArgs(
						0,
						0,
						false));
				IsDragging = false;
				e.Handled = true;
			}
			else
			{
				base.OnManipulationCompleted(e);
			}
		}
	}
}
