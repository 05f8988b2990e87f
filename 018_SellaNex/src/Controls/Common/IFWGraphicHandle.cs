using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Commands;
using SellaNex.Input;
using SellaNex.Maths;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents a generic graphic information system handle.
    /// </summary>
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStateGroup"), 
     TemplateVisualState(Name = "Normal",  GroupName = "CommonStateGroup")]
    public class IFWGraphicHandle : Control
    {
        #region Dependency properties

        /// <summary>
        /// Using a Dependency Property as the backing store for Command.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = 
            DependencyProperty.Register("Command", typeof(ICommand), typeof(IFWGraphicHandle), 
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCommandChanged)));
        /// <summary>
        /// Gets or sets the command to invoke when the button is pressed.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWGraphicHandle)d).OnCommandChanged((ICommand)e.OldValue, ((IFWGraphicHandle)d).Command); }
        /// <summary>
        /// A handler invoked when the Command property changes.
        /// </summary>
        /// <param name="oldCommand">The old command.</param>
        /// <param name="newCommand">The new command.</param>
        protected virtual void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
        {
        }

        /// <summary>
        /// Using a Dependency Property as the backing store for CommandTarget.
        /// </summary>
        public static readonly DependencyProperty CommandTargetProperty = 
            DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(IFWGraphicHandle), 
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCommandTargetChanged)));
        /// <summary>
        /// Gets or sets the target node.
        /// </summary>
        public IInputElement CommandTarget
        {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }
        private static void OnCommandTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWGraphicHandle)d).OnCommandTargetChanged((IInputElement)e.OldValue, ((IFWGraphicHandle)d).CommandTarget); }
        /// <summary>
        /// A handler invoked when the CommandTarget property changes.
        /// </summary>
        /// <param name="oldCommandTarget">The old TargetNode.</param>
        /// <param name="newCommandTarget">The new TargetNode.</param>
        protected virtual void OnCommandTargetChanged(IInputElement oldCommandTarget, IInputElement newCommandTarget)
        {
        }

        /// <summary>
        /// Using a Dependency Property as the backing store for IsPressed.
        /// </summary>
        public static readonly DependencyProperty IsPressedProperty =
            DependencyProperty.Register("IsPressed", typeof(bool), typeof(IFWGraphicHandle), 
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsPressedChanged)));
        /// <summary>
        /// Gets or sets a boolean value indicating if scale handle is pressed.
        /// </summary>
        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }
        private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWGraphicHandle)d).OnIsPressedChanged((bool)e.OldValue, ((IFWGraphicHandle)d).IsPressed); }
        /// <summary>
        /// A handler invoked when the IsPressed property changes.
        /// </summary>
        /// <param name="oldIsPressed">The old value.</param>
        /// <param name="newIsPressed">The new value.</param>
        protected virtual void OnIsPressedChanged(bool oldIsPressed, bool newIsPressed)
        {
        }

        /// <summary>
        /// Using a Dependency Property as the backing store for Orientation.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(SellaNex.Common.IFWResizingDirection), typeof(IFWGraphicHandle), 
            new FrameworkPropertyMetadata(SellaNex.Common.IFWResizingDirection.Bottom));
        /// <summary>
        /// Gets or sets the orientation of the graphic handle.
        /// </summary>
        public SellaNex.Common.IFWResizingDirection Orientation
        {
            get { return (SellaNex.Common.IFWResizingDirection)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the static members of <see cref="IFWGraphicHandle"/>
        /// </summary>
        static IFWGraphicHandle()
        {
            // Without this the control would use the Control default style and the Pressed and
            // Normal visual states would have no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWGraphicHandle), new FrameworkPropertyMetadata(typeof(IFWGraphicHandle)));
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Called when a dependency object's parent is changed 
        /// </summary>
        /// <param name="oldParent">Unused</param>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // Set to null when the parent is not a FrameworkElement or the handle has been
            // removed.
            m_refParentGraphic = System.Windows.Media.VisualTreeHelper.GetParent(this) as FrameworkElement;
        }
        /// <summary>
        /// Gets whether the object has captured the mouse (use OnInputDeviceCaptureChanged instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            // Mouse events promoted from touch are dropped so a single finger is not handled
            // twice, once as touch and once as mouse.
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnGotInputDeviceCapture(e);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when left mouse button is pressed (use OnInputDeviceDown instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceDown(e);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when left mouse button is down or mouse is moved (use OnInputDeviceMove instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceMove(e);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when left mouse button is released (use OnInputDeviceUp instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Left && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceUp(e);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Gets whether the object has lost the mouse capture (use OnInputDeviceCaptureChanged instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnLostInputDeviceCapture(e);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when mouse entered adorner (use OnInputDeviceEnter instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceEnter(e);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when mouse left adorner (use OnInputDeviceLeave instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                OnInputDeviceLeave(e);
            }
            e.Handled = true;
        }

        #region Touch overrides

        /// <summary>
        /// Gets whether the object has captured the specified touch. (use OnInputDeviceCaptureChanged instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            OnGotInputDeviceCapture(e);
        }
        /// <summary>
        /// Called when touch is pressed (use OnInputDeviceDown instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            OnInputDeviceDown(e);
        }
        /// <summary>
        /// Called when touch is down or is moved (use OnInputDeviceMove instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            OnInputDeviceMove(e);
        }
        /// <summary>
        /// Called when touch is released (use OnInputDeviceUp instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            OnInputDeviceUp(e);
        }
        /// <summary>
        /// Gets whether the object has lost the touch capture. (use OnInputDeviceCaptureChanged instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            base.OnLostTouchCapture(e);
            OnLostInputDeviceCapture(e);
        }
        /// <summary>
        /// Called when touch entered adorner (use OnInputDeviceEnter instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchEnter(TouchEventArgs e)
        {
            base.OnTouchEnter(e);
            OnInputDeviceEnter(e);
        }
        /// <summary>
        /// Called when touch left adorner (use OnInputDeviceLeave instead)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            OnInputDeviceLeave(e);
        }
        
        #endregion
        /// <summary>
        /// Common between mouse entered and touch entered events, mandatory
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceEnter(InputEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Common between got mouse capture and got touch capture events, mandatory
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnGotInputDeviceCapture(InputEventArgs e)
        {
            // Set on capture rather than on press, so the Pressed state follows the device that
            // actually owns the drag.
            IsPressed = true;
            e.Handled = true;
        }
        /// <summary>
        /// Common between lost mouse capture and lost touch capture events, mandatory
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLostInputDeviceCapture(InputEventArgs e)
        {
            // With several touches, IsPressed stays true until the last touch and the mouse have
            // both released capture.
            if(!this.AreAnyTouchesCaptured && !this.IsMouseCaptured)
            {
                IsPressed = false;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Common between got mouse press and got touch press events, mandatory
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            e.Handled = true;
            // Only the first device to press starts a drag; a second finger or the mouse is
            // ignored while any capture is held, so the stored start point belongs to the
            // capturing device.
            if(!this.AreAnyTouchesCaptured && !this.IsMouseCaptured)
            {
                // Stored in screen coordinates because the handle itself is expected to move as
                // the resize proceeds.
                Point ptLastTouchPositionInControlLandmark = e.Device.GetCenterPosition(this);
                m_ptLastTouchPositionInScreenLandmark = this.PointToScreen(ptLastTouchPositionInControlLandmark);
                // Capture is what lets move and up events reach the handle after the pointer
                // leaves it; OnInputDeviceMove and OnInputDeviceUp act only while this control
                // holds the capture.
                e.Device.Capture(this);
            }
        }
        /// <summary>
        /// Common between got mouse left button up and got touch release events, mandatory
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
            // Releasing capture here raises the lost-capture event, which clears IsPressed.
            if (e.Device.GetCaptured() == this)
            {
                e.Device.Capture(null);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Common between mouse move event and touch move events, mandatory
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                double dbIncrement = 0.0;

                Point ptCurrLocationInObjectCoordinates = e.Device.GetCenterPosition(this);
                // The last point is kept in screen coordinates and converted back here, so the
                // increment stays correct even after the parent has moved or resized the handle
                // since the previous move.
                Point ptLastLocationInObjectCoordinates = this.PointFromScreen(m_ptLastTouchPositionInScreenLandmark);

                // update the last seen screen coordinates with the current touch screen coordinates
                m_ptLastTouchPositionInScreenLandmark = this.PointToScreen(ptCurrLocationInObjectCoordinates);
                
                bool bMoveIsInsideObject = false;
                // Left and Right share the X axis, Top and Bottom the Y axis; any other
                // Orientation value leaves the increment at zero, so no command is raised.
                switch (Orientation)
                {
                    case SellaNex.Common.IFWResizingDirection.Left:
                        dbIncrement = ptCurrLocationInObjectCoordinates.X - ptLastLocationInObjectCoordinates.X;
                        // The inside test covers only the resize axis; the other coordinate is
                        // ignored.
                        if (ptCurrLocationInObjectCoordinates.X >= 0 && ptCurrLocationInObjectCoordinates.X <= this.ActualWidth)
                        {
                            bMoveIsInsideObject = true;
                        }
                        break;
                    case SellaNex.Common.IFWResizingDirection.Bottom:
                        dbIncrement = ptCurrLocationInObjectCoordinates.Y - ptLastLocationInObjectCoordinates.Y;
                        if (ptCurrLocationInObjectCoordinates.Y >= 0 && ptCurrLocationInObjectCoordinates.Y <= this.ActualHeight)
                        {
                            bMoveIsInsideObject = true;
                        }
                        break;
                    case SellaNex.Common.IFWResizingDirection.Right:
                        dbIncrement = ptCurrLocationInObjectCoordinates.X - ptLastLocationInObjectCoordinates.X;
                        if (ptCurrLocationInObjectCoordinates.X >= 0 && ptCurrLocationInObjectCoordinates.X <= this.ActualWidth)
                        {
                            bMoveIsInsideObject = true;
                        }
                        break;
                    case SellaNex.Common.IFWResizingDirection.Top:
                        dbIncrement = ptCurrLocationInObjectCoordinates.Y - ptLastLocationInObjectCoordinates.Y;
                        if (ptCurrLocationInObjectCoordinates.Y >= 0 && ptCurrLocationInObjectCoordinates.Y <= this.ActualHeight)
                        {
                            bMoveIsInsideObject = true;
                        }
                        break;
                }
                
                // invalid touch down case (that takes both values at the same time)
                if (!IFWMathHelper.Equal(dbIncrement, 0.0))
                {
                    // get the new screen position
                    Point m_ptCurrControlPositionInScreenLandmark = PointToScreen(new Point(0.0, 0.0));

                    // if the object has stopped moving AND the touch is outside the handle, then block the resizing
                    if(m_ptCurrControlPositionInScreenLandmark == m_ptLastControlPositionInScreenLandmark && !m_bIsHandleBlocked && !bMoveIsInsideObject)
                    {
                        m_bIsHandleBlocked = true;
                    }
                    // if the touch is down on the handle again AND the resizing has been blocked, then unblock the resizing
                    if (m_bIsHandleBlocked)
                    {
                        if (bMoveIsInsideObject)
                        {
                            m_bIsHandleBlocked = false;
                        }
                    }

                    // if not blocked, update the current position
                    if (!m_bIsHandleBlocked)
                    {
                        // update last current screen position
                        m_ptLastControlPositionInScreenLandmark = PointToScreen(new Point(0.0, 0.0));
                        // The command parameter is the signed increment in this control's own
                        // units; positive means right for Left and Right, and down for Top and
                        // Bottom.
                        IFWCommandHelper.RaiseCommand(Command, dbIncrement, this, CommandTarget);
                    }
                }
                e.Handled = true;
            }
        }


        /// <summary>
        /// Common between mouse lef event and touch leave events (global feature), mandatory
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnInputDeviceLeave(InputEventArgs e)
        {
            if (e.Device.GetCaptured() == this)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Object members

        /// <summary>
        /// Reference of the parent graphic
        /// </summary>
        protected FrameworkElement m_refParentGraphic;

        /// <summary>
        /// Last position touched in window landmark
        /// </summary>
        protected Point m_ptLastTouchPositionInScreenLandmark;
        /// <summary>
        /// Last graphic handle position, the floating number imprecision may prevent this value to be accurate (use directly m_ptLastControlPositionInScreenLandmark)
        /// </summary>
        protected Point m_ptLastControlPositionInScreenLandmark = new Point();
        /// <summary>
        /// Indicates if the handle is blocked or not
        /// </summary>
        protected bool m_bIsHandleBlocked = false;

        #endregion Object members
    }
}
