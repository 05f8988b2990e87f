/*
 * Turns a press-and-move on the attached element, by touch or left mouse button, into a WPF
 * drag-and-drop operation with a floating ghost window. A down event stores the start point for
 * its input device, and later moves test the offset against Orientation, MinDisplacement and
 * MaxOppositeDisplacement, and optionally against capture-thief settings on a child holding
 * capture. Once allowed, StartDragWindow raises DragStartedCommand, shows a click-through ghost
 * window and blocks in DoDragDrop. While that runs, QueryContinueDrag moves the ghost and raises
 * the cancel or end command. Afterwards the window closes and the temporary handlers are removed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Input;
using SellaNex.Common;
using SellaNex.Controls.Common;
using SellaNex.Commands;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.Input;
using SellaNex.SystemCore;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// The FrameworkElement type argument gives AssociatedObject the ActualWidth, ActualHeight and
    /// preview touch and mouse events used below.
    /// </summary>
    public class IFWDragBehavior : IFWTargetBehavior<FrameworkElement>
    {
        #region Public properties

        /// <summary>
        /// Payload handed to DoDragDrop and to a styled ghost; when left null, StartDragWindow
        /// drags the associated element itself.
        /// </summary>
        public static readonly DependencyProperty DraggedDataProperty = DependencyProperty.Register(
            "DraggedData", typeof(Object), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));

        public object DraggedData
        {
            get { return GetValue(DraggedDataProperty); }
            set { SetValue(DraggedDataProperty, value); }
        }

        /// <summary>
        /// Direction a gesture must travel before a drag starts, checked through its
        /// CheckValidMovementForOrientation extension in OnInputDeviceMove; defaults to Right.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(IFWOrientation), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(IFWOrientation.Right, null));

        public IFWOrientation Orientation
        {
            get { return (IFWOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Distance threshold passed to the orientation check. At the default of 0, or any negative
        /// value, OnInputDeviceDown starts the drag on the press itself without waiting for
        /// movement.
        /// </summary>
        public static readonly DependencyProperty MinDisplacementProperty = DependencyProperty.Register(
            "MinDisplacement", typeof(double), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(.0, OnMinDisplacementChanged, CoerceMinDisplacement));

        public double MinDisplacement
        {
            get { return (double)GetValue(MinDisplacementProperty); }
            set { SetValue(MinDisplacementProperty, value); }
        }

        /// <summary>
        /// Forwards to the virtual overload so subclasses can react, reading the new value back
        /// from the property.
        /// </summary>
        static void OnMinDisplacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (IFWDragBehavior)d;
            double oldValue = (double)e.OldValue;
            double value = behavior.MinDisplacement;

            behavior.OnMinDisplacementChanged(oldValue, value);
        }

        /// <summary>
        /// Hook for subclasses; the base does nothing.
        /// </summary>
        protected virtual void OnMinDisplacementChanged(double oldMinDisplacement, double newMinDisplacement)
        {
        }

        /// <summary>
        /// Routes coercion to the virtual overload, which subclasses can override to clamp the
        /// value.
        /// </summary>
        static object CoerceMinDisplacement(DependencyObject d, object value)
        {
            var behavior = (IFWDragBehavior)d;
            return behavior.CoerceMinDisplacement(value);
        }

        /// <summary>
        /// The base passes the value through unchanged.
        /// </summary>
        protected virtual object CoerceMinDisplacement(object value)
        {
            return (double)value;
        }

        /// <summary>
        /// Tolerance for movement against the intended direction, passed as the last argument to
        /// the orientation check; defaults to 12.
        /// </summary>
        public static readonly DependencyProperty MaxOppositeDisplacementProperty = DependencyProperty.Register(
          "MaxOppositeDisplacement", typeof(double), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(12.0));

        public double MaxOppositeDisplacement
        {
            get { return (double)GetValue(MaxOppositeDisplacementProperty); }
            set { SetValue(MaxOppositeDisplacementProperty, value); }
        }

        /// <summary>
        /// When true, a drag that passes the orientation check must also satisfy the
        /// IFWCaptureThief attached settings of whichever element holds the device's capture.
        /// </summary>
        public static readonly DependencyProperty UseChildCaptureThiefPropertiesProperty = DependencyProperty.Register(
          "UseChildCaptureThiefProperties", typeof(Boolean), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(false));

        public bool UseChildCaptureThiefProperties
        {
            get { return (bool)GetValue(UseChildCaptureThiefPropertiesProperty); }
            set { SetValue(UseChildCaptureThiefPropertiesProperty, value); }
        }

        /// <summary>
        /// Raised once per drag, before the ghost window is created and shown.
        /// </summary>
        public static readonly DependencyProperty DragStartedCommandProperty = DependencyProperty.Register(
              "DragStartedCommand", typeof(ICommand), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));

        public ICommand DragStartedCommand
        {
            get { return (ICommand)GetValue(DragStartedCommandProperty); }
            set { SetValue(DragStartedCommandProperty, value); }
        }

        /// <summary>
        /// Raised from OnQueryContinueDrag when Escape is pressed during the drag.
        /// </summary>
        public static readonly DependencyProperty DragCanceledCommandProperty = DependencyProperty.Register(
            "DragCanceledCommand", typeof(ICommand), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));

        public ICommand DragCanceledCommand
        {
            get { return (ICommand)GetValue(DragCanceledCommandProperty); }
            set { SetValue(DragCanceledCommandProperty, value); }
        }

        /// <summary>
        /// Raised from OnQueryContinueDrag when no mouse button or modifier key is held, that is on
        /// release.
        /// </summary>
        public static readonly DependencyProperty DragEndedCommandProperty = DependencyProperty.Register(
            "DragEndedCommand", typeof(ICommand), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));

        public ICommand DragEndedCommand
        {
            get { return (ICommand)GetValue(DragEndedCommandProperty); }
            set { SetValue(DragEndedCommandProperty, value); }
        }

        /// <summary>
        /// When set, the ghost is a ContentControl showing the drag data with this style; when
        /// null, a VisualBrush snapshot of the element is used.
        /// </summary>
        public static readonly DependencyProperty DragGhostStyleProperty = DependencyProperty.Register(
            "DragGhostStyle", typeof(Style), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));

        public Style DragGhostStyle
        {
            get { return (Style)GetValue(DragGhostStyleProperty); }
            set { SetValue(DragGhostStyleProperty, value); }
        }

        /// <summary>
        /// Subtracted from the element's size for the snapshot ghost only; a 300-wide element with
        /// left and right margins of 10 gives a 280-wide ghost.
        /// </summary>
        public static readonly DependencyProperty DragGhostMarginProperty = DependencyProperty.Register(
            "DragGhostMargin", typeof(Thickness), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(new Thickness(0.0, 0.0, 0.0, 0.0), null));

        public Thickness DragGhostMargin
        {
            get { return (Thickness)GetValue(DragGhostMarginProperty); }
            set { SetValue(DragGhostMarginProperty, value); }
        }

        /// <summary>
        /// Applied only to the snapshot rectangle, not to a styled ghost.
        /// </summary>
        public static readonly DependencyProperty DragGhostOpacityProperty = DependencyProperty.Register(
            "DragGhostOpacity", typeof(double), typeof(IFWDragBehavior), new FrameworkPropertyMetadata(1.0, null));

        public double DragGhostOpacity
        {
            get { return (double)GetValue(DragGhostOpacityProperty); }
            set { SetValue(DragGhostOpacityProperty, value); }
        }

        #endregion

        #region Protected fields

        /// <summary>
        /// Start point of each tracked device, keyed by device so simultaneous touches are handled
        /// independently; an entry lives from the press until a move gives a definite answer or
        /// throws.
        /// </summary>
        protected Dictionary<InputDevice, Point> m_dicOriginPoints = new Dictionary<InputDevice, Point>();

        #endregion

        #region Protected fields

        /// <summary>
        /// True only while StartDragWindow is inside DoDragDrop.
        /// </summary>
        protected bool m_bIsDragging;

        /// <summary>
        /// Ghost window of the current drag; null otherwise, which CreateDragDropWindow requires
        /// before it builds a new one.
        /// </summary>
        protected Window m_refDragDropWindow;

        #endregion

        #region Overrides

        /// <summary>
        /// Preview (tunnelling) events let the behavior see input before child controls that might
        /// mark it handled.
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
        }

        /// <summary>
        /// Handlers are removed before the base detaches, while AssociatedObject is still set.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.PreviewTouchDown -= this.OnAssociatedObjectPreviewTouchDown;
            AssociatedObject.PreviewTouchMove -= this.OnAssociatedObjectPreviewTouchMove;
            AssociatedObject.PreviewTouchUp -= this.OnAssociatedObjectPreviewTouchUp;

            AssociatedObject.PreviewMouseDown -= this.OnAssociatedObjectPreviewMouseDown;
            AssociatedObject.PreviewMouseMove -= this.OnAssociatedObjectPreviewMouseMove;
            AssociatedObject.PreviewMouseUp -= this.OnAssociatedObjectPreviewMouseUp;
            base.OnDetaching();
        }

        #endregion

        #region Protected methods

        protected virtual void OnAssociatedObjectPreviewTouchMove(object sender, TouchEventArgs e)
        {
            this.OnInputDeviceMove(e);
        }

        protected virtual void OnAssociatedObjectPreviewTouchDown(object sender, TouchEventArgs e)
        {
            this.OnInputDeviceDown(e);
        }

        protected virtual void OnAssociatedObjectPreviewTouchUp(object sender, TouchEventArgs e)
        {
            this.OnInputDeviceUp(e);
        }

        /// <summary>
        /// Only left-button moves that were not promoted from touch are forwarded, so a touch is
        /// not processed twice through both the touch and mouse paths.
        /// </summary>
        protected virtual void OnAssociatedObjectPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceMove(e);
            }
        }

        protected virtual void OnAssociatedObjectPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceDown(e);
            }
        }

        /// <summary>
        /// The up path checks for the left button being Released rather than Pressed.
        /// </summary>
        protected virtual void OnAssociatedObjectPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released && e.MouseEventIsNotATouch())
            {
                this.OnInputDeviceUp(e);
            }
        }

        /// <summary>
        /// Records the press position relative to the element, replacing any stale entry for the
        /// same device; an immediate drag marks the event handled so children do not see the press.
        /// Exceptions from the position lookup or the drag are caught, so a failed press is
        /// ignored.
        /// </summary>
        protected virtual void OnInputDeviceDown(InputEventArgs e)
        {
            try
            {
                var point = e.Device.GetPosition(AssociatedObject);
                m_dicOriginPoints[e.Device] = point;

                if (MinDisplacement <= 0) {
                    this.BeginDrag(e);
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only for devices with a recorded start point; the tri-state result of the
        /// orientation check decides between starting, waiting and giving up.
        /// </summary>
        protected virtual void OnInputDeviceMove(InputEventArgs e)
        {
            Point originPoint;

            if (m_dicOriginPoints.TryGetValue(e.Device, out originPoint))
            {
                try
                {
                    var targetPoint = e.Device.GetPosition(AssociatedObject);

                    bool? positiveMovement = Orientation.CheckValidMovementForOrientation(originPoint, targetPoint, MinDisplacement, MaxOppositeDisplacement);
                    // Trace: null keeps following with no drag yet; true both keeps following and
                    // allows the drag; false stops following.
                    bool continueFollowMovement = !positiveMovement.HasValue || positiveMovement.Value;
                    bool canDrag = positiveMovement.HasValue && positiveMovement.Value;

                    if (canDrag) {
                        // The element holding the device's capture may veto the drag through its
                        // IFWCaptureThief attached properties.
                        var capturedObject = e.Device.GetCaptured() as FrameworkElement;

                        if (capturedObject != null && UseChildCaptureThiefProperties) {
                            bool allowsParentToStealCapture = IFWCaptureThief.GetAllowsParentToStealCapture(capturedObject);

                            // A captured child that does not allow its parent to steal capture
                            // cancels the drag for this gesture.
                            if (!allowsParentToStealCapture) {
                                canDrag = false;
                            }
                            else {
                                var parentStealCaptureOrientation = IFWCaptureThief.GetParentStealCaptureOrientation(capturedObject);
                                var parentStealCaptureRadiusThreshold = IFWCaptureThief.GetParentStealCaptureRadiusThreshold(capturedObject);
                                var parentStealCaptureWrongDirectionThreshold = IFWCaptureThief.GetParentStealCaptureWrongDirectionThreshold(capturedObject);

                                // A second check with the child's own orientation and thresholds
                                // replaces the first outcome entirely.
                                bool? positiveCaptureMovement = parentStealCaptureOrientation.CheckValidMovementForOrientation(originPoint, targetPoint, 
                                                                    parentStealCaptureRadiusThreshold, parentStealCaptureWrongDirectionThreshold);

                                canDrag = positiveCaptureMovement.HasValue && positiveCaptureMovement.Value;
                                continueFollowMovement = canDrag;
                            }
                        }   
                    }

                    // The start point is dropped whenever the first check gave a definite answer
                    // and kept only on null. Example: the first check returns true but the
                    // captured child forbids stealing, so canDrag is false and the entry is
                    // removed; no drag starts until the next press.
                    if (!continueFollowMovement || positiveMovement.HasValue) {
                        m_dicOriginPoints.Remove(e.Device);
                    }

                    // Marking the move handled keeps it from reaching child controls once the drag
                    // has begun.
                    if (canDrag) {
                        this.BeginDrag(e);
                        e.Handled = true;
                    }
                }
                catch (Exception)
                {
                    // Any failure stops tracking this device so later moves are ignored.
                    m_dicOriginPoints.Remove(e.Device);
                }
            }
        }

        /// <summary>
        /// The base does nothing on release.
        /// </summary>
        protected virtual void OnInputDeviceUp(InputEventArgs e)
        {
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Entry point for starting a drag, used by both the down and move paths and available to
        /// subclasses.
        /// </summary>
        protected void BeginDrag(InputEventArgs e)
        {
            this.StartDragWindow(e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs a complete drag synchronously: attach drag handlers, raise the start command, show
        /// the ghost, block in DoDragDrop, then tear everything down.
        /// </summary>
        void StartDragWindow(InputEventArgs e)
        {
            object draggedData = this.DraggedData;
            if (draggedData == null)
                draggedData = AssociatedObject;

            // These handlers exist only for the lifetime of one drag.
            AssociatedObject.GiveFeedback += new GiveFeedbackEventHandler(this.OnDragGiveFeedback);
            AssociatedObject.QueryContinueDrag += new QueryContinueDragEventHandler(this.OnQueryContinueDrag);

            m_bIsDragging = true;

            if (this.DragStartedCommand != null) {
                // The target passed to the command is null when TargetObject is not an
                // IInputElement.
                IInputElement target = TargetObject as IInputElement;
                DragStartedCommand.RaiseCommand(e, AssociatedObject, target);
            }

            this.CreateDragDropWindow(this.AssociatedObject, draggedData);

            if (m_refDragDropWindow != null)
                m_refDragDropWindow.Show();

            try
            {
                // DoDragDrop blocks until the drop completes or is cancelled; the only offered
                // effect is Move.
                DragDrop.DoDragDrop(AssociatedObject, draggedData, DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                // A failing drag is logged and the method continues to the cleanup below instead
                // of rethrowing.
                IFWLoggerHelper.WriteErrorEntry(null, "Drag and drop error", ex, IFWLogPriority.High);
            }
            finally
            {
                // The ghost window is closed even when DoDragDrop throws.
                this.DestroyDragDropWindow();
            }

            // Removing with new delegate instances works because delegates to the same method and
            // target compare equal.
            m_bIsDragging = false;
            AssociatedObject.GiveFeedback -= new GiveFeedbackEventHandler(this.OnDragGiveFeedback);
            AssociatedObject.QueryContinueDrag -= new QueryContinueDragEventHandler(this.OnQueryContinueDrag);
        }

        /// <summary>
        /// Does nothing when the element is not a FrameworkElement or a ghost window already
        /// exists.
        /// </summary>
        void CreateDragDropWindow(Visual refDraggedElement, object refDraggedData)
        {
            if (refDraggedElement != null && refDraggedElement is FrameworkElement && m_refDragDropWindow == null)
            {
                m_refDragDropWindow = new Window();
                // Borderless, transparent, not a drop target, not hit-testable, sized to content,
                // topmost and out of the taskbar, so the ghost floats above everything without
                // intercepting the drop.
                m_refDragDropWindow.WindowStyle = WindowStyle.None;
                m_refDragDropWindow.AllowsTransparency = true;
                m_refDragDropWindow.AllowDrop = false;
                m_refDragDropWindow.Background = null;
                m_refDragDropWindow.IsHitTestVisible = false;
                m_refDragDropWindow.SizeToContent = SizeToContent.WidthAndHeight;
                m_refDragDropWindow.Topmost = true;
                m_refDragDropWindow.ShowInTaskbar = false;

                // The native handle exists only once the source is initialized; OR-ing in
                // WS_EX_LAYERED and WS_EX_TRANSPARENT keeps the existing style bits and lets mouse
                // input pass through the ghost to windows below.
                m_refDragDropWindow.SourceInitialized += delegate(object sender, EventArgs args)
                {
                    var windowSource = PresentationSource.FromVisual(m_refDragDropWindow) as System.Windows.Interop.HwndSource;
                    if (windowSource != null)
                    {
                        var windowHandle = windowSource.Handle;
                        var extendedStyle = NativeMethods.GetWindowLong(windowHandle, NativeMethods.GWL_EXSTYLE);
                        NativeMethods.SetWindowLong(windowHandle, NativeMethods.GWL_EXSTYLE, extendedStyle | NativeMethods.WS_EX_LAYERED | NativeMethods.WS_EX_TRANSPARENT);
                    }
                };

                if (DragGhostStyle == null)
                {
                    var draggedElementVisualBrush = new Rectangle();
                    // Width and height are the element's rendered size minus the ghost margins.
                    draggedElementVisualBrush.Width = (refDraggedElement as FrameworkElement).ActualWidth - (DragGhostMargin.Left + DragGhostMargin.Right);
                    draggedElementVisualBrush.Height = (refDraggedElement as FrameworkElement).ActualHeight - (DragGhostMargin.Top + DragGhostMargin.Bottom);
                    draggedElementVisualBrush.Fill = new VisualBrush(refDraggedElement);
                    draggedElementVisualBrush.Opacity = DragGhostOpacity;
                    m_refDragDropWindow.Content = draggedElementVisualBrush;
                }
                else
                {
                    var contentControl = new ContentControl()
                    {
                        Content = refDraggedData,
                        Style = DragGhostStyle
                    };
                    m_refDragDropWindow.Content = contentControl;
                }

                // Places the ghost on the cursor before it is first shown.
                this.UpdateWindowLocation();
            }
        }

        /// <summary>
        /// Centres the ghost on the screen-pixel cursor position, then converts through
        /// GetDpiSafeLocation. Example: cursor at (500, 300) with a 200 by 100 ghost gives (400,
        /// 250) before conversion. If GetCursorPos fails, the window keeps its previous position.
        /// </summary>
        void UpdateWindowLocation()
        {
            if (m_refDragDropWindow != null)
            {
               
                NativeMethods.Win32Point w32Mouse;

                if (NativeMethods.GetCursorPos(out w32Mouse) == false) 
                { 
                    return; 
                }
                
                // Width and Height are not set explicitly on this SizeToContent window, so the
                // rendered ActualWidth and ActualHeight are used instead.
                var mousePosition = new Point(w32Mouse.X - (m_refDragDropWindow.ActualWidth) / 2, w32Mouse.Y - (m_refDragDropWindow.ActualHeight) / 2);
                var dpiSafeLocation = mousePosition.GetDpiSafeLocation();

                m_refDragDropWindow.Left = dpiSafeLocation.X; 
                m_refDragDropWindow.Top = dpiSafeLocation.Y;
            }
        }

        /// <summary>
        /// Clearing the field lets the next drag build a fresh window.
        /// </summary>
        void DestroyDragDropWindow()
        {
            if (m_refDragDropWindow != null)
            {
                m_refDragDropWindow.Close();
                m_refDragDropWindow = null;
            }
        }

        /// <summary>
        /// Suppresses the standard drag cursors; the ghost window is the visual feedback.
        /// </summary>
        void OnDragGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// WPF raises this repeatedly during DoDragDrop, so the ghost follows the cursor from here.
        /// Neither branch sets e.Action, so the continue, drop or cancel decision stays with WPF's
        /// default handling; the commands are only notified.
        /// </summary>
        void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            this.UpdateWindowLocation();

            if (e.EscapePressed) {
                if (DragCanceledCommand != null) {
                    IInputElement target = TargetObject as IInputElement;
                    DragCanceledCommand.RaiseCommand(e, AssociatedObject, target);
                }
            }
            else if (e.KeyStates == DragDropKeyStates.None) {
                if (DragEndedCommand != null) {
                    IInputElement target = TargetObject as IInputElement;
                    DragEndedCommand.RaiseCommand(e, AssociatedObject, target);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// user32 P/Invoke declarations for reading and changing a window's extended style and for
    /// reading the cursor position in screen pixels.
    /// </summary>
    public static class NativeMethods
    {
        public const Int32 GWL_EXSTYLE = -20;
        public const UInt32 WS_EX_LAYERED = 0x00080000;
        public const UInt32 WS_EX_TRANSPARENT = 0x00000020;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        public static extern UInt32 GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, UInt32 dwNewLong);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos(out Win32Point lpPoint);
 
        /// <summary>
        /// Matches the layout of the Win32 POINT structure, two 32-bit integers X then Y, with an
        /// implicit conversion to a WPF Point.
        /// </summary>
        public struct Win32Point
        {
            public Int32 X;
            public Int32 Y;

            public static implicit operator Point(Win32Point point)
            {
                return new Point(point.X, point.Y);
            }
        }
    }
}
