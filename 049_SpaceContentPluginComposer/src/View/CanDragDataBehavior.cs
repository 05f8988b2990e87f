using System.Windows;
using System.Windows.Interactivity;

namespace SpaceContent.Plugin.Composer.View
{
    /// <summary>
    /// Behavior that monitors its <see cref="Behavior{T}.AssociatedObject"/> to set <see cref="SpaceContentTreeControl.CanDragData"/>.
    /// </summary>
    public class CanDragDataBehavior : Behavior<FrameworkElement>
    {
        #region SpaceContentControl
        /// <summary>
        /// Identifies the SpaceContentControl dependency property
        /// </summary>
        public static readonly DependencyProperty SpaceContentControlProperty =
            DependencyProperty.Register("SpaceContentControl", typeof(SpaceContentTreeControl), typeof(CanDragDataBehavior),
                new FrameworkPropertyMetadata(null, OnSpaceContentControlChanged));

        /// <summary>
        /// Gets or sets the SpaceContentControl. This is a dependency property.
        /// </summary>
        /// <value></value>
        public SpaceContentTreeControl SpaceContentControl
        {
            get { return (SpaceContentTreeControl)GetValue(SpaceContentControlProperty); }
            set { SetValue(SpaceContentControlProperty, value); }
        }

        /// <summary>
        /// Reads the new value from the property rather than from e.NewValue. Both hold the same
        /// value once the change callback runs.
        /// </summary>
        private static void OnSpaceContentControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (CanDragDataBehavior)d;
            var oldValue = (SpaceContentTreeControl)e.OldValue;
            var newValue = behavior.SpaceContentControl;
            // Goes through the virtual overload so derived classes can extend the reaction. The
            // base version only recomputes CanDragData.
            behavior.OnSpaceContentControlChanged(oldValue, newValue);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the SpaceContentControl property.
        /// </summary>
        /// <param name="oldSpaceContentControl"></param>
        /// <param name="newSpaceContentControl"></param>
        protected virtual void OnSpaceContentControlChanged(SpaceContentTreeControl oldSpaceContentControl, SpaceContentTreeControl newSpaceContentControl)
        {
            // A newly assigned control gets a CanDragData value right away instead of waiting for
            // the next change or mouse press.
            this.SetCanBeDraggedProperty();
        }
        #endregion // SpaceContentControl

        #region IsNodeRenaming

        /// <summary>
        /// Identifies the IsNodeRenaming dependency property
        /// </summary>
        public static readonly DependencyProperty IsNodeRenamingProperty =
            DependencyProperty.Register("IsNodeRenaming", typeof(bool), typeof(CanDragDataBehavior),
                new FrameworkPropertyMetadata(false, OnIsNodeRenamingChanged));

        /// <summary>
        /// Gets or sets the IsNodeRenaming. This is a dependency property.
        /// </summary>
        /// <value></value>
        public bool IsNodeRenaming
        {
            get { return (bool)GetValue(IsNodeRenamingProperty); }
            set { SetValue(IsNodeRenamingProperty, value); }
        }

        private static void OnIsNodeRenamingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (CanDragDataBehavior)d;
            var oldValue = (bool)e.OldValue;
            var newValue = behavior.IsNodeRenaming;
            behavior.OnIsNodeRenamingChanged(oldValue, newValue);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsNodeRenaming property.
        /// </summary>
        /// <param name="oldIsNodeRenaming"></param>
        /// <param name="newIsNodeRenaming"></param>
        protected virtual void OnIsNodeRenamingChanged(bool oldIsNodeRenaming, bool newIsNodeRenaming)
        {
            // Renaming blocks dragging. Recomputing here also allows dragging again once renaming
            // ends.
            this.SetCanBeDraggedProperty();
        }

        #endregion // IsNodeRenaming

        #region IsMouseOverTriggerIndicator

        /// <summary>
        /// Identifies the IsMouseOverTriggerIndicator dependency property
        /// </summary>
        public static readonly DependencyProperty IsMouseOverTriggerIndicatorProperty =
            DependencyProperty.Register("IsMouseOverTriggerIndicator", typeof(bool), typeof(CanDragDataBehavior),
                new FrameworkPropertyMetadata(false, OnIsMouseOverTriggerIndicatorChanged));

        /// <summary>
        /// Gets or sets the IsMouseOverTriggerIndicator. This is a dependency property.
        /// </summary>
        /// <value></value>
        public bool IsMouseOverTriggerIndicator
        {
            get { return (bool)GetValue(IsMouseOverTriggerIndicatorProperty); }
            set { SetValue(IsMouseOverTriggerIndicatorProperty, value); }
        }

        private static void OnIsMouseOverTriggerIndicatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (CanDragDataBehavior)d;
            var oldValue = (bool)e.OldValue;
            var newValue = behavior.IsMouseOverTriggerIndicator;
            behavior.OnIsMouseOverTriggerIndicatorChanged(oldValue, newValue);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsMouseOverTriggerIndicator property.
        /// </summary>
        /// <param name="oldIsMouseOverTriggerIndicator"></param>
        /// <param name="newIsMouseOverTriggerIndicator"></param>
        protected virtual void OnIsMouseOverTriggerIndicatorChanged(bool oldIsMouseOverTriggerIndicator, bool newIsMouseOverTriggerIndicator)
        {
            // Hovering the trigger indicator blocks dragging, so pressing on it does not start a
            // drag.
            this.SetCanBeDraggedProperty();
        }

        #endregion // IsMouseOverTriggerIndicator

        #region IsMouseOverBindingsIndicator

        /// <summary>
        /// Identifies the IsMouseOverBindingsIndicator dependency property
        /// </summary>
        public static readonly DependencyProperty IsMouseOverBindingsIndicatorProperty =
            DependencyProperty.Register("IsMouseOverBindingsIndicator", typeof(bool), typeof(CanDragDataBehavior),
                new FrameworkPropertyMetadata(false, OnIsMouseOverBindingsIndicatorChanged));

        /// <summary>
        /// Gets or sets the IsMouseOverBindingsIndicator. This is a dependency property.
        /// </summary>
        /// <value></value>
        public bool IsMouseOverBindingsIndicator
        {
            get { return (bool)GetValue(IsMouseOverBindingsIndicatorProperty); }
            set { SetValue(IsMouseOverBindingsIndicatorProperty, value); }
        }

        private static void OnIsMouseOverBindingsIndicatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (CanDragDataBehavior)d;
            var oldValue = (bool)e.OldValue;
            var newValue = behavior.IsMouseOverBindingsIndicator;
            behavior.OnIsMouseOverBindingsIndicatorChanged(oldValue, newValue);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the IsMouseOverBindingsIndicator property.
        /// </summary>
        /// <param name="oldIsMouseOverBindingsIndicator"></param>
        /// <param name="newIsMouseOverBindingsIndicator"></param>
        protected virtual void OnIsMouseOverBindingsIndicatorChanged(bool oldIsMouseOverBindingsIndicator, bool newIsMouseOverBindingsIndicator)
        {
            // Hovering the bindings indicator blocks dragging, so pressing on it does not start a
            // drag.
            this.SetCanBeDraggedProperty();
        }

        #endregion // IsMouseOverBindingsIndicator

        #region ForbidDragging

        /// <summary>
        /// Identifies the ForbidDragging dependency property
        /// </summary>
        public static readonly DependencyProperty ForbidDraggingProperty =
            DependencyProperty.Register("ForbidDragging", typeof(bool), typeof(CanDragDataBehavior),
                new FrameworkPropertyMetadata(false, OnForbidDraggingChanged));

        /// <summary>
        /// Gets or sets the ForbidDragging. This is a dependency property.
        /// </summary>
        /// <value></value>
        public bool ForbidDragging
        {
            get { return (bool)GetValue(ForbidDraggingProperty); }
            set { SetValue(ForbidDraggingProperty, value); }
        }

        private static void OnForbidDraggingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (CanDragDataBehavior)d;
            var oldValue = (bool)e.OldValue;
            var newValue = behavior.ForbidDragging;
            behavior.OnForbidDraggingChanged(oldValue, newValue);
        }

        /// <summary>
        /// Provides derived classes an opportunity to handle changes to the ForbidDragging property.
        /// </summary>
        /// <param name="oldForbidDragging"></param>
        /// <param name="newForbidDragging"></param>
        protected virtual void OnForbidDraggingChanged(bool oldForbidDragging, bool newForbidDragging)
        {
            // Recomputing here allows dragging again from the other properties as soon as
            // ForbidDragging goes back to false.
            this.SetCanBeDraggedProperty();
        }
        #endregion // ForbidDragging

        #region Behavior overrides

        /// <summary>
        /// This method is called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to hook up functionality to the AssociatedObject.</remarks>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (this.AssociatedObject != null)
            {
                // The subscription is made only when there is an associated object, and
                // OnDetaching removes it under the same check, so attach and detach stay paired.
                this.AssociatedObject.PreviewMouseDown += OnPreviewMouseDown;
            }
        }

        /// <summary>
        /// This method is called after the behavior is Detached from an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to unhook functionality from the AssociatedObject.</remarks>

        protected override void OnDetaching()
        {
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.PreviewMouseDown -= OnPreviewMouseDown;
            }

            base.OnDetaching();
        }

        #endregion // Behavior overrides
        #region Event handlers

        /// <summary>
        /// Recomputes just before a press can start a drag, so CanDragData reflects the current
        /// state even if a property change was handled before SpaceContentControl was set.
        /// </summary>
        private void OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.SetCanBeDraggedProperty();
        }

        #endregion // Event handlers

        /// <summary>
        /// Recomputes SpaceContentControl.CanDragData from the current property values rather than
        /// from the change that triggered it, so every caller gets the same result whatever order
        /// the properties change in. While SpaceContentControl is null nothing is written; the
        /// value is applied once the control is assigned, because that change also calls this
        /// method.
        /// </summary>
        private void SetCanBeDraggedProperty()
        {
            if (this.SpaceContentControl != null)
            {
                // ForbidDragging overrides everything else: while it is true, CanDragData stays
                // false even when no node is being renamed and the pointer is over neither
                // indicator.
                if (!this.ForbidDragging)
                {
                    // Dragging is allowed only when no node is being renamed and the pointer is
                    // over neither indicator. Renaming alone, or hovering either indicator alone,
                    // is enough to block it.
                    this.SpaceContentControl.CanDragData = !this.IsNodeRenaming
                                                                && !this.IsMouseOverBindingsIndicator
                                                                && !this.IsMouseOverTriggerIndicator;
                }
                else
                {
                    this.SpaceContentControl.CanDragData = false;
                }
            }
        }
    }
}
