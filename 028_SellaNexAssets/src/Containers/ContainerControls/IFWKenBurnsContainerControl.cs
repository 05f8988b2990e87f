/*
 * Hosts a Ken Burns container view model as a WPF control that steps between items when its
 * content is tapped near the edges or swiped. Taps from the nested view model and the thumbnail
 * interface reach one handler. That handler maps the screen point onto whichever of the visual
 * host, thumbnail or icon is showing and splits its width into zones: the left quarter calls
 * Previous and the right quarter calls Next. Open-item commands that carry drop coordinates reach
 * the base only when the drop lands in the middle half. Mouse and touch preview input is forwarded
 * to MultitouchGestureManager. Directional gestures are linked to the select commands through
 * input bindings, which are added when template parts are bound and cleared when they are unbound.
 */
namespace SellaNex.Assets.Containers.ContainerControls
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Containers.ContainerControls.Common;
    using SellaNex.Assets.Containers.Containers;
    using SellaNex.Assets.Controls;
    using SellaNex.Assets.Medias.AssetViews;
    using SellaNex.Assets.ViewControls;
    using SellaNex.MGRE.Gestures;
    using SellaNex.MVVM.ViewModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// The attribute and the generic base both name IFWKenBurnsContainerVM as the view model type
    /// this control serves.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWKenBurnsContainerVM))]
    public class IFWKenBurnsContainerControl : IFWAbstractFocusedContainerControl<IFWKenBurnsContainerVM>
    {
        static IFWKenBurnsContainerControl()
        {
            // Makes WPF look up a default style keyed by this type instead of using the base
            // class's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWKenBurnsContainerControl), new FrameworkPropertyMetadata(typeof(IFWKenBurnsContainerControl)));
        }

        /// <summary>
        /// Chooses the element whose width defines the tap zones. The visual host wins if visible,
        /// then a visible thumbnail; otherwise the icon is returned whatever its visibility, and it
        /// may be null.
        /// </summary>
        protected FrameworkElement GetElementForAreaCompute()
        {
            if(m_refPARTVisualHost != null && m_refPARTVisualHost.Visibility == Visibility.Visible)
            {
                return m_refPARTVisualHost;
            }

            else if(m_refPARTThumbnail!=null && m_refPARTThumbnail.Visibility == Visibility.Visible)
            {
                return m_refPARTThumbnail;
            }

            return m_refPARTIcon;
        }

        protected bool IsInLeftArea(double dScreenX, double dScreenY)
        {
            FrameworkElement oneOfTemplateParts = GetElementForAreaCompute();
            if (oneOfTemplateParts == null) return false;

            // PointFromScreen turns the event's screen coordinates into the element's own space,
            // so X can be compared with ActualWidth.
            Point ptOnVisualHost = oneOfTemplateParts.PointFromScreen(new Point(dScreenX, dScreenY));

            // With ActualWidth 400, X of 99.9 is left and X of 100 is not; any negative X also
            // counts as left.
            return ptOnVisualHost.X < 0.25 * oneOfTemplateParts.ActualWidth;
        }

        protected bool IsInMiddleArea(double dScreenX, double dScreenY)
        {
            FrameworkElement oneOfTemplateParts = GetElementForAreaCompute();
            if(oneOfTemplateParts == null) return false;

            Point ptOnVisualHost = oneOfTemplateParts.PointFromScreen(new Point(dScreenX, dScreenY));

            // Both bounds are inclusive, so with width 400 the middle runs from 100 through 300.
            return ptOnVisualHost.X >= 0.25 * oneOfTemplateParts.ActualWidth
                && ptOnVisualHost.X <= 0.75 * oneOfTemplateParts.ActualWidth;
        }

        protected bool IsInRightAreaOfVisualHost(double dScreenX, double dScreenY)
        {
            FrameworkElement oneOfTemplateParts = GetElementForAreaCompute();
            if (oneOfTemplateParts == null) return false;
            Point ptOnVisualHost = oneOfTemplateParts.PointFromScreen(new Point(dScreenX, dScreenY));

            // The comparison is strict: with width 400, X of 300 stays in the middle and 300.1 is
            // right, as is any point past the right edge.
            return ptOnVisualHost.X > 0.75 * oneOfTemplateParts.ActualWidth;
        }

        protected override void OnContainerInterfaceChanged(IFWKenBurnsContainerVM oldContainerInterface, IFWKenBurnsContainerVM newContainerInterface)
        {
            // Detaching before the base swaps interfaces stops taps on the old nested view from
            // still moving this control.
            if(oldContainerInterface != null && oldContainerInterface.NestedView != null)
            {
                oldContainerInterface.NestedView.TapDetected -= OnNestedViewVMTapDetected;
            }

            base.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);

            if (newContainerInterface != null && newContainerInterface.NestedView != null)
            {
                newContainerInterface.NestedView.TapDetected += OnNestedViewVMTapDetected;
            }
        }

        /// <summary>
        /// The nested view can change while the container interface stays the same. Removing the
        /// handler first and adding it after keeps one subscription per view.
        /// </summary>
        protected override void OnNestedViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractContainableViewVM> args)
        {
            if (args.OldValue != null)
                args.OldValue.TapDetected -= OnNestedViewVMTapDetected;

            base.OnNestedViewChanged(sender, args);

            if (args.NewValue != null)
                args.NewValue.TapDetected += OnNestedViewVMTapDetected;
        }

        protected virtual void OnNestedViewVMTapDetected(object sender, IFWTapDetectionEventArgs args)
        {
            // Taps in the middle half are left unhandled, so other listeners still receive them.
            double dScreenX = args.X, dScreenY = args.Y;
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
            // Only drop arguments carry coordinates; any other parameter makes the command do
            // nothing.
            IFWItemDroppedEventArgs dragArgs = e.Parameter as IFWItemDroppedEventArgs;
            if (dragArgs == null) return;

            if (IsInMiddleArea(dragArgs.X, dragArgs.Y))
            {
                base.ExecuteOpenItem(sender, e);
            }

        }

        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            // The westward gesture is bound to SelectNext and the eastward one to SelectPrevious.
            MultitouchGestureSymbol moveLeftGesture = new MultitouchGestureSymbol { GestureName = MultitouchGestureName.DirectionW }, moveRightGesture = new MultitouchGestureSymbol { GestureName = MultitouchGestureName.DirectionE };

            MultitouchGestureBinding moveLeftBinding = new MultitouchGestureBinding { Command = SelectNext, Gesture = moveLeftGesture };
            InputBindings.Add(moveLeftBinding);

            MultitouchGestureBinding moveRightBinding = new MultitouchGestureBinding { Command = SelectPrevious, Gesture = moveRightGesture };
            InputBindings.Add(moveRightBinding);
        }

        protected override void UnbindFromTemplateParts()
        {
            base.UnbindFromTemplateParts();

            // This empties the whole collection, not just the two gesture bindings. Without it,
            // each rebind would add another pair.
            InputBindings.Clear();
        }

        protected override void ClearTemplateParts()
        {
            // Thumbnail and icon interfaces lose the tap handler before the base drops the parts.
            if (m_refPARTThumbnail != null && m_refPARTThumbnail.Interface != null)
            {
                m_refPARTThumbnail.Interface.TapDetected -= OnNestedViewVMTapDetected;
            }

            if(m_refPARTIcon != null && m_refPARTIcon.Interface != null)
            {
                m_refPARTIcon.Interface.TapDetected -= OnNestedViewVMTapDetected;
            }

            base.ClearTemplateParts();
        }


        /// <summary>
        /// The base may replace the thumbnail, so the handler moves from the old thumbnail
        /// interface to the new one.
        /// </summary>
        protected override void UpdateThumbnail()
        {
            if (m_refPARTThumbnail != null && m_refPARTThumbnail.Interface != null)
            {
                m_refPARTThumbnail.Interface.TapDetected -= OnNestedViewVMTapDetected;
            }

            base.UpdateThumbnail();

            if(m_refPARTThumbnail != null && m_refPARTThumbnail.Interface != null)
            {
                m_refPARTThumbnail.Interface.TapDetected += OnNestedViewVMTapDetected;
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Forwards only a left-button press; other buttons are ignored. The base handler is
            // not called.
            if(e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
            {
                OnPreviewInputDeviceDown(e);
            }
        }


        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Moves are forwarded only while the left button is held, so plain hovering is not fed
            // to the gesture manager.
            if(e.LeftButton == MouseButtonState.Pressed)
            {
                OnPreviewInputDeviceMove(e);
            }
        
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Released && e.ChangedButton == MouseButton.Left)
            {
                OnPreviewInputDeviceUp(e);
            }
        }

        /// <summary>
        /// Touch input is forwarded without any filter.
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



        /// <summary>
        /// e.Device is the mouse or touch device that raised the event, so one path serves both
        /// kinds of input.
        /// </summary>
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
