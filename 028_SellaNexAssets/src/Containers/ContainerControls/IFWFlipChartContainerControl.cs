/*
 * Turns taps and horizontal swipes into page flips for a flip chart container, and lets dropped
 * items open only in the middle band of the visible content. Tap handlers are moved from source to
 * source as the view model, its nested view and the thumbnail change. A tap in the left quarter of
 * the chosen element calls Previous and one in the right quarter calls Next, but only while the
 * view model enables tap-to-flip. Left-button mouse and all touch preview events are passed to
 * MultitouchGestureManager, and east and west gesture bindings added with the template parts
 * invoke SelectNext and SelectPrevious.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.ContainerControls.Common;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.ViewControls;
using SellaNex.Helpers;
using SellaNex.MGRE.Gestures;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Containers.ContainerControls
{
	/// <summary>
	/// The area tests convert screen coordinates into the local space of the chosen element and
	/// compare X with fractions of its ActualWidth.
	/// </summary>
	[IFWViewControlDefinition(InterfaceType = typeof(IFWFlipChartContainerVM))]
	public class IFWFlipChartContainerControl : IFWAbstractFocusedContainerControl<IFWFlipChartContainerVM>
	{
		static IFWFlipChartContainerControl()
		{
			// Makes WPF look up the default style keyed by this type instead of the base control's
			// style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWFlipChartContainerControl),
			 new FrameworkPropertyMetadata(typeof(IFWFlipChartContainerControl)));
		}

		/// <summary>
		/// Returns visual host if visible, else thumbnail if visible, else icon
		/// </summary>
		protected FrameworkElement GetElementForAreaCompute()
		{
			if (m_refPARTVisualHost != null &&
			    m_refPARTVisualHost.Visibility == Visibility.Visible)
			{
				return m_refPARTVisualHost;
			}
			if (m_refPARTThumbnail != null &&
			    m_refPARTThumbnail.Visibility == Visibility.Visible)
			{
				return m_refPARTThumbnail;
			}
			// The icon is returned without a visibility check and may be null; each area test then
			// answers false.
			return m_refPARTIcon;
		}
		protected bool IsInLeftArea(double dScreenX, double dScreenY)
		{
			FrameworkElement refElement = GetElementForAreaCompute();
			if (refElement == null)
			{
				return false;
			}
			try
			{
				// PointFromScreen throws when the element is not connected to a
				// PresentationSource; the error is logged and the tap counts as outside the area.
				// Example: ActualWidth 400 gives a left area of X < 100, and a point left of the
				// element (negative X) also counts.
				Point refPositionRelativeToHost = refElement.PointFromScreen(
					new Point(dScreenX, dScreenY));
				return refPositionRelativeToHost.X < 0.25 * refElement.ActualWidth;
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "FlipChart: Unable to get point from screen.", ex);
			}
			return false;
		}
		protected bool IsInMiddleArea(double dScreenX, double dScreenY)
		{
			FrameworkElement refElement = GetElementForAreaCompute();
			if (refElement == null)
			{
				return false;
			}
			// Only this test checks for a PresentationSource first, so an element that is not
			// displayed returns false without going through the logged exception.
			if (PresentationSource.FromVisual(refElement) == null)
			{
				return false;
			}
			try
			{
				Point refPositionRelativeToHost = refElement.PointFromScreen(
					new Point(dScreenX, dScreenY));
				// Both bounds are inclusive while the left test uses < and the right test uses >,
				// so with width 400 the bands are X < 100, 100 to 300, and X > 300, and no point
				// falls in two of them.
				return (refPositionRelativeToHost.X >= 0.25 * refElement.ActualWidth &&
				        refPositionRelativeToHost.X <= 0.75 * refElement.ActualWidth);
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "FlipChart: Unable to get point from screen.", ex);
			}
			return false;
		}
		protected bool IsInRightAreaOfVisualHost(double dScreenX, double dScreenY)
		{
			FrameworkElement refElement = GetElementForAreaCompute();
			if (refElement == null)
			{
				return false;
			}
			try
			{
				Point refPositionRelativeToHost = refElement.PointFromScreen(
                                                    new Point(dScreenX, dScreenY));
				return refPositionRelativeToHost.X > 0.75 * refElement.ActualWidth;
			}
			catch (Exception ex)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "FlipChart: Unable to get point from screen.", ex);
			}
			return false;
		}

		protected override void OnContainerInterfaceChanged(IFWFlipChartContainerVM oldContainerInterface,
		                                                    IFWFlipChartContainerVM newContainerInterface)
		{
			// The handler is detached from the outgoing nested view and attached to the incoming
			// one, so only the current view model's view can trigger flips.
			if (oldContainerInterface != null &&
			    oldContainerInterface.NestedView != null)
			{
				oldContainerInterface.NestedView.TapDetected -= OnNestedViewVMTapDetected;
			}

			base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);

			if (newContainerInterface != null &&
			    newContainerInterface.NestedView != null)
			{
				newContainerInterface.NestedView.TapDetected += OnNestedViewVMTapDetected;
			}
		}
		protected override void OnNestedViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractContainableViewVM> args)
		{
			// Covers a nested view replaced inside the same view model, which
			// OnContainerInterfaceChanged does not see.
			if (args.OldValue != null)
			{
				args.OldValue.TapDetected -= OnNestedViewVMTapDetected;
			}

			base.OnNestedViewChanged(sender, args);

			if (args.NewValue != null)
			{
				args.NewValue.TapDetected += OnNestedViewVMTapDetected;
			}
		}
		protected virtual void OnNestedViewVMTapDetected(object sender, IFWTapDetectionEventArgs args)
		{
			var refContainerVM = ContainerInterface as IFWFlipChartContainerVM;
			// With no flip chart view model attached, taps are ignored.
			if (refContainerVM == null)
			{
				return;
			}

			if (!refContainerVM.IsTapToFlipEnabled)
			{
				return;
			}

			double dScreenX = args.X;
			double dScreenY = args.Y;

			// A tap in the middle band does neither and leaves Handled unset, so other handlers
			// still receive it.
			if (IsInLeftArea(dScreenX, dScreenY))
			{
				Previous();
				args.Handled = true;
			}
			else if (IsInRightAreaOfVisualHost(dScreenX, dScreenY))
			{
				Next();
				args.Handled = true;
			}
		}
		protected override void ExecuteOpenItem(object sender, ExecutedRoutedEventArgs e)
		{
			// Only drop arguments carry coordinates; any other parameter is ignored, as is a drop
			// outside the middle band.
			var refEventArgs = e.Parameter as IFWItemDroppedEventArgs;
			if (refEventArgs == null)
			{
				return;
			}
			if (IsInMiddleArea(refEventArgs.X, refEventArgs.Y))
			{
				base.ExecuteOpenItem(sender, e);
			}
		}

		protected override void BindToTemplateParts()
		{
			base.BindToTemplateParts();
			// A swipe toward the east moves forward and one toward the west moves back.
			InputBindings.Add(new MultitouchGestureBinding
				{
					Command = SelectNext,
					Gesture = new MultitouchGestureSymbol
						{
							GestureName = MultitouchGestureName.DirectionE
						}
				});
			InputBindings.Add(new MultitouchGestureBinding
				{
					Command = SelectPrevious,
					Gesture = new MultitouchGestureSymbol
						{
							GestureName = MultitouchGestureName.DirectionW
						}
				});
		}
		protected override void UnbindFromTemplateParts()
		{
			base.UnbindFromTemplateParts();
			// Clear removes every input binding on the control, not only the two gestures added
			// above.
			InputBindings.Clear();
		}
		protected override void ClearTemplateParts()
		{
			// Tap handlers are detached while the part references are still available, before the
			// base clears the parts.
			if (m_refPARTThumbnail != null &&
			    m_refPARTThumbnail.Interface != null)
			{
				m_refPARTThumbnail.Interface.TapDetected -= OnNestedViewVMTapDetected;
			}
			if (m_refPARTIcon != null &&
			    m_refPARTIcon.Interface != null)
			{
				m_refPARTIcon.Interface.TapDetected -= OnNestedViewVMTapDetected;
			}
			base.ClearTemplateParts();
		}
		protected override void UpdateThumbnail()
		{
			// The base may replace the thumbnail's view model, so the handler leaves the old one
			// and is attached to whatever is present afterwards.
			if (m_refPARTThumbnail != null &&
			    m_refPARTThumbnail.Interface != null)
			{
				m_refPARTThumbnail.Interface.TapDetected -= OnNestedViewVMTapDetected;
			}

			base.UpdateThumbnail();

			if (m_refPARTThumbnail != null &&
			    m_refPARTThumbnail.Interface != null)
			{
				m_refPARTThumbnail.Interface.TapDetected += OnNestedViewVMTapDetected;
			}
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			// Only the left button is passed on; other buttons never reach the gesture manager.
			if (e.LeftButton == MouseButtonState.Pressed &&
			    e.ChangedButton == MouseButton.Left)
			{
				OnPreviewInputDeviceDown(e);
			}
		}
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			// Moves count only while the left button is held, so a hovering mouse produces no
			// gesture input.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				OnPreviewInputDeviceMove(e);
			}
		}
		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			// The release is passed on only when the left button is the one that changed.
			if (e.LeftButton == MouseButtonState.Released &&
			    e.ChangedButton == MouseButton.Left)
			{
				OnPreviewInputDeviceUp(e);
			}
		}

		/// <summary>
		/// Touch events are passed on without any filtering.
		/// </summary>
		protected override void OnPreviewTouchDown(TouchEventArgs e)
		{
			OnPreviewInputDeviceDown(e);
		}
		protected override void OnPreviewTouchMove(TouchEventArgs e)
		{
			OnPreviewInputDeviceMove(e);
		}
		protected override void OnPreviewTouchUp(TouchEventArgs e)
		{
			OnPreviewInputDeviceUp(e);
		}

		protected void OnPreviewInputDeviceDown(InputEventArgs e)
		{
			MultitouchGestureManager.ProcessTouchDown(this, e.Device);
		}
		protected void OnPreviewInputDeviceMove(InputEventArgs e)
		{
			MultitouchGestureManager.ProcessTouchMove(this, e.Device);
		}
		protected void OnPreviewInputDeviceUp(InputEventArgs e)
		{
			MultitouchGestureManager.ProcessTouchUp(this, e.Device);
		}
	}
}
