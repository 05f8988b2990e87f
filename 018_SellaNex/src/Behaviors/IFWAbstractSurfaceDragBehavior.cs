/*
 * Turns a press and move of a touch, or of the left mouse button, on the associated element into a
 * Surface drag. Down events record the device's start point in m_dicOriginPoints. Move events test
 * the path from that point against Orientation, MinDisplacement and MaxOppositeDisplacement, and
 * up events forget the device. When the test passes, BeginDrag asks the derived class for a cursor
 * through BeginDragOverride and raises DragStartedCommand. The Surface completion and cancel
 * events then raise the other two commands, and OnDetaching removes each subscription made in
 * OnAttached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Commands;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Input;
using SellaNex.SystemCore;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// Drag source through Surface drag and drop. Remembers where each device went down and, once
    /// that device has moved far enough in Orientation, lets the derived behaviour start the drag
    /// (BeginDragOverride) with its own cursor. The commands are raised when the drag starts,
    /// completes or is canceled.
    /// </summary>
    public abstract class IFWAbstractSurfaceDragBehavior<T> : IFWTargetBehavior<T> where T : FrameworkElement
    {
        #region Public properties

        /// <summary>
        /// The direction the pointer must travel for a drag to start, Right by default. It is read
        /// on every move, so a change also applies to devices that are already down.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(IFWOrientation), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(IFWOrientation.Right));

        public IFWOrientation Orientation
        {
            get { return (IFWOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// A value of zero or below makes the drag start on the down event itself.
        /// </summary>
        public static readonly DependencyProperty MinDisplacementProperty = DependencyProperty.Register(
            "MinDisplacement", typeof(double), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(.0));

        /// <summary>
        /// Passed to CheckValidMovementForOrientation as the distance to reach. Because the default
        /// is 0, a behaviour left unconfigured starts dragging on the down event itself.
        /// </summary>
        public double MinDisplacement
        {
            get { return (double)GetValue(MinDisplacementProperty); }
            set { SetValue(MinDisplacementProperty, value); }
        }

        /// <summary>
        /// How far the pointer may stray against Orientation before the gesture counts as a
        /// wrong-direction move.
        /// </summary>
        public static readonly DependencyProperty MaxOppositeDisplacementProperty = DependencyProperty.Register(
            "MaxOppositeDisplacement", typeof(double), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(12.0));

        /// <summary>
        /// The default is 12. It is passed together with MinDisplacement to
        /// CheckValidMovementForOrientation on each move.
        /// </summary>
        public double MaxOppositeDisplacement
        {
            get { return (double)GetValue(MaxOppositeDisplacementProperty); }
            set { SetValue(MaxOppositeDisplacementProperty, value); }
        }

        /// <summary>
        /// When true, a move that would start a drag is vetoed while the device is captured by a
        /// FrameworkElement whose IFWCaptureThief.AllowsParentToStealCapture is false. The default
        /// is false, and then capture is not looked at.
        /// </summary>
        public static readonly DependencyProperty UseChildCaptureThiefPropertiesProperty = DependencyProperty.Register(
            "UseChildCaptureThiefProperties", typeof(bool), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(false));

        public bool UseChildCaptureThiefProperties
        {
            get { return (bool)GetValue(UseChildCaptureThiefPropertiesProperty); }
            set { SetValue(UseChildCaptureThiefPropertiesProperty, value); }
        }

        /// <summary>
        /// Style of the cursor (ghost) that follows the contact during the drag.
        /// </summary>
        public static readonly DependencyProperty DragCursorStyleProperty = DependencyProperty.Register(
            "DragCursorStyle", typeof(Style), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(null));

        public Style DragCursorStyle
        {
            get { return (Style)GetValue(DragCursorStyleProperty); }
            set { SetValue(DragCursorStyleProperty, value); }
        }

        /// <summary>
        /// BeginDrag raises this only when BeginDragOverride returned a cursor; a null command is
        /// skipped.
        /// </summary>
        public static readonly DependencyProperty DragStartedCommandProperty = DependencyProperty.Register(
            "DragStartedCommand", typeof(ICommand), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(null));

        public ICommand DragStartedCommand
        {
            get { return (ICommand)GetValue(DragStartedCommandProperty); }
            set { SetValue(DragStartedCommandProperty, value); }
        }

        /// <summary>
        /// Raised with the SurfaceDragCompletedEventArgs of the drag as parameter.
        /// </summary>
        public static readonly DependencyProperty DragCompletedCommandProperty = DependencyProperty.Register(
            "DragCompletedCommand", typeof(ICommand), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(null));

        public ICommand DragCompletedCommand
        {
            get { return (ICommand)GetValue(DragCompletedCommandProperty); }
            set { SetValue(DragCompletedCommandProperty, value); }
        }

        /// <summary>
        /// Raised from the Surface drag-canceled event, with its SurfaceDragDropEventArgs passed on
        /// to RaiseCommand.
        /// </summary>
        public static readonly DependencyProperty DragCanceledCommandProperty = DependencyProperty.Register(
            "DragCanceledCommand", typeof(ICommand), typeof(IFWAbstractSurfaceDragBehavior<T>), new FrameworkPropertyMetadata(null));

        public ICommand DragCanceledCommand
        {
            get { return (ICommand)GetValue(DragCanceledCommandProperty); }
            set { SetValue(DragCanceledCommandProperty, value); }
        }

        #endregion

        #region Protected fields

        /// <summary>
        /// Keyed by device, so touches and the mouse each keep their own start point. A device is
        /// removed once its movement is decided.
        /// </summary>
        protected Dictionary<InputDevice, Point> m_dicOriginPoints = new Dictionary<InputDevice, Point>();

        #endregion

        #region Overrides

        /// <summary>
        /// Touch and mouse preview events feed the same three device methods, so both kinds of
        /// input share one start-point table. Preview events tunnel, so the associated object
        /// records the start before its descendants handle the input.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTouchDown += this.OnAssociatedObjectPreviewTouchDown;
            AssociatedObject.PreviewTouchMove += this.OnAssociatedObjectPreviewTouchMove;
            AssociatedObject.PreviewTouchUp += this.OnAssociatedObjectPreviewTouchUp;

            AssociatedObject.PreviewMouseDown += this.OnAssociatedObjectPreviewMouseDown;
            AssociatedObject.PreviewMouseMove += this.OnAssociatedObjectPreviewMouseMove;
            AssociatedObject.PreviewMouseUp += this.OnAssociatedObjectPreviewMouseUp;

            // Drag completion and cancellation are observed through SurfaceDragDrop handlers on
            // the associated object.
            SurfaceDragDrop.AddDragCompletedHandler(AssociatedObject, OnDragCompleted);
            SurfaceDragDrop.AddDragCanceledHandler(AssociatedObject, OnDragCanceled);
        }

        /// <summary>
        /// Each handler added in OnAttached is removed before base.OnDetaching runs, while
        /// AssociatedObject is still set.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.PreviewTouchDown -= this.OnAssociatedObjectPreviewTouchDown;
            AssociatedObject.PreviewTouchMove -= this.OnAssociatedObjectPreviewTouchMove;
            AssociatedObject.PreviewTouchUp -= this.OnAssociatedObjectPreviewTouchUp;

            AssociatedObject.PreviewMouseDown -= this.OnAssociatedObjectPreviewMouseDown;
            AssociatedObject.PreviewMouseMove -= this.OnAssociatedObjectPreviewMouseMove;
            AssociatedObject.PreviewMouseUp -= this.OnAssociatedObjectPreviewMouseUp;

            SurfaceDragDrop.RemoveDragCompletedHandler(AssociatedObject, OnDragCompleted);
            SurfaceDragDrop.RemoveDragCanceledHandler(AssociatedObject, OnDragCanceled);
            base.OnDetaching();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Touch events pass through unfiltered. Each finger is its own device, so each finger gets
        /// its own entry in the table.
        /// </summary>
        protected virtual void OnAssociatedObjectPreviewTouchDown(object sender, TouchEventArgs e)
        {
            this.OnInputDeviceDown(e);
        }

        protected virtual void OnAssociatedObjectPreviewTouchMove(object sender, TouchEventArgs e)
        {
            this.OnInputDeviceMove(e);
        }

        protected virtual void OnAssociatedObjectPreviewTouchUp(object sender, TouchEventArgs e)
        {
            this.OnInputDeviceUp(e);
        }

        /// <summary>
        /// A mouse event raised by promoting a touch is filtered out, so one finger does not drive
        /// the gesture twice.
        /// </summary>
        protected virtual void OnAssociatedObjectPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceDown(e);
            }
        }

        /// <summary>
        /// Mouse moves count only while the left button is held, so hovering never starts a drag.
        /// </summary>
        protected virtual void OnAssociatedObjectPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceMove(e);
            }
        }

        /// <summary>
        /// The mouse entry is dropped on any button release that leaves the left button up, not
        /// only on the release of the left button itself.
        /// </summary>
        protected virtual void OnAssociatedObjectPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceUp(e);
            }
        }

        /// <summary>
        /// Records the device's start point relative to the associated object, replacing any point
        /// left from an earlier press. An exception from reading the position or from BeginDrag
        /// ends the handler without further effect.
        /// </summary>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            try
            {
                m_dicOriginPoints[e.Device] = e.Device.GetPosition(AssociatedObject);

                // When the drag starts here, the start point still stays in the table until an up
                // or a decided move removes it.
                if (MinDisplacement <= 0)
                {
                    this.BeginDrag(e);
                    // Marking the event handled keeps later handlers that skip handled events from
                    // acting on this press.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the drag once the device has moved MinDisplacement in Orientation; a move against
        /// it ends the tracking of that device.
        /// </summary>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            // Devices with no start point are ignored, whether they never went down here or were
            // already decided.
            Point originPoint;

            if (m_dicOriginPoints.TryGetValue(e.Device, out originPoint))
            {
                try
                {
                    var targetPoint = e.Device.GetPosition(AssociatedObject);

                    // The result has three states, and only true lets a drag start.
                    bool? positiveMovement = Orientation.CheckValidMovementForOrientation(originPoint, targetPoint, MinDisplacement, MaxOppositeDisplacement);
                    bool canDrag = positiveMovement.HasValue && positiveMovement.Value;

                    // Example: with the flag set, if a child FrameworkElement holds the device's
                    // capture and its AllowsParentToStealCapture is false, canDrag becomes false.
                    if (canDrag && UseChildCaptureThiefProperties)
                    {
                        var capturedObject = e.Device.GetCaptured() as FrameworkElement;
                        if (capturedObject != null && !IFWCaptureThief.GetAllowsParentToStealCapture(capturedObject))
                        {
                            canDrag = false;
                        }
                    }

                    // Any decided result, true or false, ends tracking for the device. This
                    // includes a true that was vetoed by capture above, so that press cannot start
                    // a drag later. Null keeps the point for the next move.
                    if (positiveMovement.HasValue)
                    {
                        m_dicOriginPoints.Remove(e.Device);
                    }

                    if (canDrag)
                    {
                        this.BeginDrag(e);
                        e.Handled = true;
                    }
                }
                catch (Exception)
                {
                    // A failure while testing drops the device, so later moves of that device no
                    // longer retry the test.
                    m_dicOriginPoints.Remove(e.Device);
                }
            }
        }

        /// <summary>
        /// Releasing the device forgets its start point, so the next press measures from a new
        /// origin.
        /// </summary>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            m_dicOriginPoints.Remove(e.Device);
        }

        /// <summary>
        /// Starts the drag through BeginDragOverride and raises DragStartedCommand when a drag did
        /// start.
        /// </summary>
        protected void BeginDrag(InputEventArgs e)
        {
            // The returned cursor is the only sign that a drag actually began.
            SurfaceDragCursor refCursor = this.BeginDragOverride(e);

            if (refCursor != null && DragStartedCommand != null)
            {
                // Hands RaiseCommand the input event args, the associated object, and TargetObject
                // cast to IInputElement, which is null when TargetObject is not one.
                DragStartedCommand.RaiseCommand(e, AssociatedObject, TargetObject as IInputElement);
            }
        }

        /// <summary>
        /// Builds the cursor and starts the Surface drag; returns null when no drag started.
        /// </summary>
        protected abstract SurfaceDragCursor BeginDragOverride(InputEventArgs e);

        protected virtual void OnDragCompleted(object sender, SurfaceDragCompletedEventArgs e)
        {
            if (DragCompletedCommand != null)
            {
                DragCompletedCommand.RaiseCommand(e, AssociatedObject, TargetObject as IInputElement);
            }
        }

        protected virtual void OnDragCanceled(object sender, SurfaceDragDropEventArgs e)
        {
            if (DragCanceledCommand != null)
            {
                DragCanceledCommand.RaiseCommand(e, AssociatedObject, TargetObject as IInputElement);
            }
        }

        #endregion
    }
}
