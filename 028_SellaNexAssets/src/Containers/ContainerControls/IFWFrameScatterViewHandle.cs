/*
 * A touch-driven resize grip for one edge of a frame scatter view container. Its Orientation
 * chooses which of the four resize commands it raises. Its touch handlers on the PART_Resize
 * template part turn the driving finger's movement, measured relative to the ancestor
 * IFWScatterViewItem, into a pixel delta sent with that command. ManipulationState, set by the
 * container, and IsPressed, set on touch down and up, each switch the control between visual
 * states. OnApplyTemplate must run before any touch handling, because it finds the ancestor and
 * wires the touch events.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Commands;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Helpers;

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// Define handles of a frame scatter view template container
    /// </summary>
    [TemplateVisualState(Name = "Idle", GroupName = "ManipulationModeStateGroup")]
    [TemplateVisualState(Name = "Resize", GroupName = "ManipulationModeStateGroup")]
    [TemplateVisualState(Name = "IsResizing", GroupName = "ResizeStateGroup")]
    [TemplateVisualState(Name = "IsNotResizing", GroupName = "ResizeStateGroup")]
    [TemplatePart(Name = "PART_Resize", Type = typeof(FrameworkElement))]
    public class IFWFrameScatterViewHandle : Control
    {
        /// <summary>
        /// Set in OnApplyTemplate; all touch events are wired to this element, and
        /// GetContactsCaptured counts the touches it holds.
        /// </summary>
        private FrameworkElement m_refResizeElement;
        /// <summary>
        /// The nearest IFWScatterViewItem ancestor; every touch position is measured relative to
        /// it.
        /// </summary>
        private FrameworkElement m_refParentFrameScatterView;
        /// <summary>
        /// Reference point for drag deltas: the first contact for Left and Top handles, and the
        /// previous move for Right and Bottom handles.
        /// </summary>
        private Point m_ptFirstContactPosition;
        /// <summary>
        /// The finger that drives the resize; other fingers on the handle do not move the frame.
        /// </summary>
        private TouchDevice m_refActiveTouchDevice;

        /// <summary>
        /// Identifies the <see cref="ManipulationState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ManipulationStateProperty;

        public IFWFrameScatterViewHandleManipulationMode ManipulationState
        {
            get
            {
                return (IFWFrameScatterViewHandleManipulationMode)GetValue(ManipulationStateProperty);
            }
            set
            {
                SetValue(ManipulationStateProperty, value);
            }
        }

        /// <summary>
        /// ManipulationState property changed callback, invoked when ManipulationState
        /// dependency property's value is changed.
        /// It delegates the call to the instance level handler.
        /// </summary>
        /// <param name="d">DependencyObject that triggered the callback, in this case this would be the
        /// instance of FrameScatterViewHandle that caused the ManipulationState
        /// value to change</param>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        private static void OnManipulationStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as IFWFrameScatterViewHandle).OnManipulationStateChanged(e);
        }

        /// <summary>
        /// Called when ManipulationState dependency property is changed. Responsible for moving to
        /// the proper visual state corresponding to the property's new value.
        /// </summary>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        protected virtual void OnManipulationStateChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any value other than Idle or Resize, such as an arbitrary integer cast to the enum,
            // throws ArgumentOutOfRangeException.
            var value = (IFWFrameScatterViewHandleManipulationMode)e.NewValue;

            switch (value)
            {
                case IFWFrameScatterViewHandleManipulationMode.Idle:
                    VisualStateManager.GoToState(this, "Idle", true);
                    break;
                case IFWFrameScatterViewHandleManipulationMode.Resize:
                    VisualStateManager.GoToState(this, "Resize", true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Coerce value handler for the ManipulationState property, registered on ManipulationState
        /// dependency property.
        /// </summary>
        /// <param name="d">DependencyObject that triggered the callback, in this case this would be the
        /// instance of FrameScatterViewHandle that caused the ManipulationState value to change</param>
        /// <param name="value">Value to be coerced</param>
        /// <returns>Coerced value</returns>
        private static object CoerceManipulationStateValue(DependencyObject d, object value)
        {
            // Returns every value unchanged.
            return value;
        }

        /// <summary>
        /// Identifies the <see cref="Orientation"/> property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;

        /// <summary>
        /// Gets or sets the orientation of the <see cref="IFWFrameScatterViewHandle"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="Dock" /> member that defines the orientation of this instance. The default
        /// is <c>Top</c>.
        /// </returns>
        public Dock Orientation
        {
            // Orientation picks the edge: Left raises the West command, Top raises North, Right
            // raises East and Bottom raises South.
            get { return (Dock)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty IsPressedProperty;

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        private static void OnIsPressedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A hard cast is used because this callback is registered only on this type's
            // property.
            var itemContainer = (IFWFrameScatterViewHandle)d;
            bool oldIsPressed = (bool)e.OldValue;
            bool newIsPressed = itemContainer.IsPressed;
            itemContainer.OnIsPressedChanged(oldIsPressed, newIsPressed);
        }

        protected virtual void OnIsPressedChanged(bool oldIsPressed, bool newIsPressed)
        {
            // Pressed maps to the IsResizing state and released to IsNotResizing.
            if (newIsPressed)
            {
                VisualStateManager.GoToState(this, "IsResizing", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "IsNotResizing", true);
            }
        }

        static IFWFrameScatterViewHandle()
        {
            // Defaults to Idle, so a new handle stays idle until the container sets Resize.
            ManipulationStateProperty = DependencyProperty.Register("ManipulationState",
                                                                    typeof(IFWFrameScatterViewHandleManipulationMode),
                                                                    typeof(IFWFrameScatterViewHandle),
                                                                    new FrameworkPropertyMetadata(IFWFrameScatterViewHandleManipulationMode.Idle,
                                                                                                  OnManipulationStateChanged, CoerceManipulationStateValue));

            OrientationProperty = DependencyProperty.Register("Orientation",
                                                              typeof(Dock),
                                                              typeof(IFWFrameScatterViewHandle),
                                                              new FrameworkPropertyMetadata(Dock.Top));

            IsPressedProperty = DependencyProperty.Register("IsPressed",
                                                            typeof(bool),
                                                            typeof(IFWFrameScatterViewHandle),
                                                            new FrameworkPropertyMetadata(false,
                                                                                          OnIsPressedChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWFrameScatterViewHandle),
                                                     new FrameworkPropertyMetadata(typeof(IFWFrameScatterViewHandle)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_refParentFrameScatterView = IFWVisualHelper.FindAncestor<IFWScatterViewItem>(this);

            // In the designer the resize part is neither required nor wired, so the touch handlers
            // never run there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                m_refResizeElement = GetTemplateChild("PART_Resize") as FrameworkElement;
                if (m_refResizeElement == null)
                {
                    // A template without PART_Resize fails when it is applied, not at the first
                    // touch.
                    throw new Exception("IFWFrameScatterViewHandle : Invalid template, missing \"PART_Resize\"");
                }

                m_refResizeElement.TouchDown += OnResizeTouchDown;
                m_refResizeElement.TouchMove += OnResizeTouchMove;
                m_refResizeElement.TouchUp += OnResizeTouchUp;
            }
        }

        public int GetContactsCaptured()
        {
            // Requires the template to have been applied, since the resize element is set in
            // OnApplyTemplate.
            return m_refResizeElement.TouchesCaptured.Count();
        }

        public void OnResizeTouchDown(object sender, TouchEventArgs e)
        {
            // A new touch becomes the driving finger only when none is active or the active one no
            // longer holds capture on the resize element; a second finger on a handle already
            // being dragged is captured but does not take over.
            if (m_refActiveTouchDevice == null || m_refActiveTouchDevice.Captured != m_refResizeElement)
            {
                m_refActiveTouchDevice = e.TouchDevice;
                m_ptFirstContactPosition = e.GetTouchPoint(m_refParentFrameScatterView).Position;
            }
            // Every touching device is captured, so IsPressed stays true until the last one lifts,
            // and marking the event handled stops it from reaching parent handlers.
            m_refResizeElement.CaptureTouch(e.TouchDevice);
            IsPressed = true;
            e.Handled = true;
        }

        public void OnResizeTouchMove(object sender, TouchEventArgs e)
        {
            // Moves from fingers other than the driving one are ignored.
            if (e.TouchDevice != m_refActiveTouchDevice)
            {
                return;
            }
            var refNewContactPosition = e.GetTouchPoint(m_refParentFrameScatterView).Position;

            double refLinearDifference;

            switch (Orientation)
            {
                case Dock.Left:
                    // Left and Top keep the first contact as the reference, so each move sends the
                    // offset from where the drag started, in the parent's coordinates.
                    refLinearDifference = refNewContactPosition.X - m_ptFirstContactPosition.X;
                    IFWCommandHelper.RaiseCommand(IFWFrameScatterViewContainerControl.CommandResizeWest, refLinearDifference, this, m_refParentFrameScatterView);
                    break;
                case Dock.Top:
                    refLinearDifference = refNewContactPosition.Y - m_ptFirstContactPosition.Y;
                    IFWCommandHelper.RaiseCommand(IFWFrameScatterViewContainerControl.CommandResizeNorth, refLinearDifference, this, m_refParentFrameScatterView);
                    break;
                case Dock.Right:
                    refLinearDifference = refNewContactPosition.X - m_ptFirstContactPosition.X;
                    // Right and Bottom reset the reference on every move, so each command carries
                    // only the step since the last move; for example, moves to X 105 and then 112
                    // from a first contact at 100 send 5 and then 7.
                    m_ptFirstContactPosition = refNewContactPosition;
                    IFWCommandHelper.RaiseCommand(IFWFrameScatterViewContainerControl.CommandResizeEast, refLinearDifference, this, m_refParentFrameScatterView);
                    break;
                case Dock.Bottom:
                    refLinearDifference = refNewContactPosition.Y - m_ptFirstContactPosition.Y;
                    m_ptFirstContactPosition = refNewContactPosition;
                    IFWCommandHelper.RaiseCommand(IFWFrameScatterViewContainerControl.CommandResizeSouth, refLinearDifference, this, m_refParentFrameScatterView);
                    break;
                default:
                    // Orientation values outside the four Dock members throw.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnResizeTouchUp(object sender, TouchEventArgs e)
        {
            // Releases capture for the lifting finger whether or not it was the driving one.
            e.TouchDevice.Capture(null);
            if (e.TouchDevice == m_refActiveTouchDevice)
            {
                m_refActiveTouchDevice = null;
            }
            // IsPressed clears only when no finger is still captured, so with two fingers down,
            // lifting one keeps the handle in IsResizing.
            if (!m_refResizeElement.AreAnyTouchesCaptured)
            {
                IsPressed = false;
            }
        }
    }
}
