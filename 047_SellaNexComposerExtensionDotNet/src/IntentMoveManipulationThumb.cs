/*
 * Turns mouse drags on a thumb into move intents for a manipulation client, and forwards key
 * shortcuts to that client's processor. A drag runs StartThumbDragging, then ExecuteThumbDragging
 * on each mouse move, then StopThumbDragging. These three share one MoveManipulationIntent and the
 * initial and last mouse positions, all measured in the client's reference element. Only a thumb
 * flagged as main captures the mouse the first time it becomes visible during an Alt-drag, and
 * only that thumb answers shortcuts.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SellaNex.Composer.Contracts.Services;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// This class inherit from manipulation thumb.
    /// It implements a move thumb using intent system.
    /// The thumb is used to drag the adorned elemnt to move it.
    /// </summary>
    public class IntentMoveManipulationThumb : IntentManipulationThumb, IGeometryProvider, IKeyShortcutClient
    {
        /// <summary>
        /// Shape of the thumb; its change callback forwards to an instance method that currently
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.Register("Geometry", typeof(Geometry), typeof(IntentMoveManipulationThumb),
            new FrameworkPropertyMetadata(null, OnGeometryChanged));

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        private static void OnGeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A direct cast is enough because the callback is registered on this type only.
            IntentMoveManipulationThumb thumb = (IntentMoveManipulationThumb)d;
            Geometry oldGeometry = (Geometry)e.OldValue;
            Geometry newGeometry = thumb.Geometry;
            thumb.OnGeometryChanged(oldGeometry, newGeometry);
        }

        protected void OnGeometryChanged(Geometry oldGeometry, Geometry newGeometry)
        {
            // Nothing to do for the moment
        }

        /// <summary>
        /// Defaults to false; only a thumb set to true captures the mouse on first display and
        /// forwards key shortcuts.
        /// </summary>
        public static readonly DependencyProperty IsMainMoveManipulationThumbProperty =
            DependencyProperty.Register("IsMainMoveManipulationThumb", typeof(bool), typeof(IntentMoveManipulationThumb),
            new FrameworkPropertyMetadata(false));

        public bool IsMainMoveManipulationThumb
        {
            get { return (bool)GetValue(IsMainMoveManipulationThumbProperty); }
            set { SetValue(IsMainMoveManipulationThumbProperty, value); }
        }

        #region members

        /// <summary>
        /// Mouse position in the reference element at drag start; CumulatedOffset is measured from
        /// it for the whole drag.
        /// </summary>
        protected Point m_ptInitialMousePosition;
        /// <summary>
        /// Previous mouse position, the base of LastOffset, moved forward on each drag step.
        /// </summary>
        protected Point m_ptLastMousePosition;
        protected MoveManipulationIntent m_refIntent;
        /// <summary>
        /// Set on the first visibility and never cleared, so the Alt-drag capture can happen at
        /// most once per instance.
        /// </summary>
        protected bool m_bAsAlreadyBeenVisible = false;

        #endregion

        #region constructor & destructor

        public IntentMoveManipulationThumb(IIFWServicesLocator refServicesLocator, IManipulationIntentClient refManipulationClient) : base(refServicesLocator, refManipulationClient)
        {
        }
        #endregion

        #region protected methods

        protected override void StartThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                FrameworkElement refManipulationElement = ManipulationClient.GetManipulationReference();

                // Without a reference element, no intent is created and the client is not notified
                // of this drag.
                if (refManipulationElement != null)
                {
                    // Retrieves current starting mouse position
                    m_ptInitialMousePosition = e.GetPosition(refManipulationElement);
                    m_ptLastMousePosition = m_ptInitialMousePosition;

                    m_refIntent = new MoveManipulationIntent();

                    // The client first learns that a manipulation has started, then immediately
                    // receives the intent before any offset has been set on it.
                    ManipulationClient.HandleManipulationStarted(m_refIntent);
                    ManipulationClient.HandleManipulationIntended(m_refIntent);
                }
            }
        }

        protected override void ExecuteThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                FrameworkElement refManipulationElement = ManipulationClient.GetManipulationReference();

                if (refManipulationElement != null)
                {
                    // Retrieves current mouse position
                    Point ptMousePosition = e.GetPosition(refManipulationElement);

                    // Performs cumulated and last mouse offsets
                    m_refIntent.CumulatedOffset = new Point(ptMousePosition.X - m_ptInitialMousePosition.X, ptMousePosition.Y - m_ptInitialMousePosition.Y);
                    // The last mouse position starts at the drag start point, so the first
                    // LastOffset is measured from where the drag began.
                    m_refIntent.LastOffset = new Point(ptMousePosition.X - m_ptLastMousePosition.X, ptMousePosition.Y - m_ptLastMousePosition.Y);
                    // Moving the last position forward makes each LastOffset a per-step delta:
                    // starting at (10,10), a move to (15,12) gives cumulated (5,2) and last (5,2),
                    // and a further move to (20,20) gives cumulated (10,10) and last (5,8).
                    m_ptLastMousePosition = ptMousePosition;

                    // Notifies the manipulation processor with modified data
                    ManipulationClient.HandleManipulationIntended(m_refIntent);
                }
            }
        }

        protected override void StopThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                // The client gets the intent with the offsets from the final mouse move; dropping
                // it afterwards means the next drag starts with a fresh one.
                ManipulationClient.HandleManipulationCompleted(m_refIntent);
            }

            // Resets the intent
            m_refIntent = null;
        }

        protected override void OnThumbIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnThumbIsVisibleChanged(sender, e);
            // Runs only on the first transition to visible.
            if (IsVisible && !m_bAsAlreadyBeenVisible)
            {
                m_bAsAlreadyBeenVisible = true;
                if (IsMainMoveManipulationThumb)
                {
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        // Capture needs the left button still down and either Alt key held, so
                        // mouse input keeps coming to this thumb while that gesture is under way.
                        if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            bool dragFocuszed = false;
                            if (ServicesLocator != null)
                            {
                                // Without a locator or a drag-and-drop service, no draggable item
                                // counts as focused and the capture goes ahead.
                                if (ServicesLocator.HasService<IDragAndDropManager>())
                                {
                                    if (ServicesLocator.Resolve<IDragAndDropManager>().IsDraggableItemFocused)
                                        dragFocuszed = true;
                                }
                            }

                            if (!dragFocuszed)
                                CaptureMouse();
                        }
                    }
                }
            }
        }

        #endregion

        #region IKeyShortcutClient implementation

        public bool NotifyShortcut(Key refKey, ModifierKeys refModifier)
        {
            // When this is not the main thumb, or there is no client or processor, the method
            // returns false without consulting any processor.
            if (IsMainMoveManipulationThumb && ManipulationClient != null)
            {
                ManipulationProcessor refProcessor = ManipulationClient.GetManipulationProcessor();
                if (refProcessor != null)
                {
                    return refProcessor.HandleKeyShortcut(refKey, refModifier);
                }
            }

            return false;
        }

        #endregion
    }
}
