using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SellaNex.Events;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    /// <summary>
    /// ContentControl class allowing to easily create items that can be dragged, dropped and removed.
    /// </summary>
    [TemplateVisualState(Name = "IsReadyForDraggingState", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "DropAboveState", GroupName = "DropTargetStates")]
    [TemplateVisualState(Name = "DropBelowState", GroupName = "DropTargetStates")]
    [TemplateVisualState(Name = "IsNotDropTargetState", GroupName = "DropTargetStates")]
    [TemplateVisualState(Name = "IsDraggedState", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "IsNotDraggedState", GroupName = "DraggingStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "MouseStates")]
    [TemplateVisualState(Name = "Idle", GroupName = "MouseStates")]
    public class OrderableContentControl : ContentControl
    {
        #region Properties

        #region CanBeDragged
        /// <summary>
        /// This dependency property indicates whether the item can be dragged.
        /// </summary>
        public static readonly DependencyProperty CanBeDraggedProperty = DependencyProperty.Register(
            "CanBeDragged", 
            typeof(bool), 
            typeof(OrderableContentControl), 
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnCanBeDraggedChanged)));
        /// <summary>
        /// Gets or sets the CanBeDragged property. This dependency property indicates whether the item can be dragged.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the CanBeDragged property. This dependency property indicates whether the item can be dragged."), System.ComponentModel.Category("IFWSortableContentControl Properties")]
        public bool CanBeDragged
        {
            get { return (bool)GetValue(CanBeDraggedProperty); }
            set { SetValue(CanBeDraggedProperty, value); }
        }
        private static void OnCanBeDraggedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (OrderableContentControl)d;
            var oldCanBeDragged = (bool)e.OldValue;
            var newCanBeDragged = item.CanBeDragged;
            item.OnCanBeDraggedChanged(oldCanBeDragged, newCanBeDragged);
        }
        #endregion
        #region CanBeRemoved
        /// <summary>
        /// This dependency property indicates whether the item can be removed.
        /// </summary>
        public static readonly DependencyProperty CanBeRemovedProperty = DependencyProperty.Register("CanBeRemoved", typeof(bool), typeof(OrderableContentControl), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnCanBeRemovedChanged)));
        /// <summary>
        /// Gets or sets the CanBeRemoved property. This dependency property indicates whether the item can be removed.
        /// </summary>
        [System.ComponentModel.Category("IFWSortableContentControl Properties"), System.ComponentModel.Description("Gets or sets the CanBeRemoved property. This dependency property indicates whether the item can be removed.")]
        public bool CanBeRemoved
        {
            get { return (bool)GetValue(CanBeRemovedProperty); }
            set { SetValue(CanBeRemovedProperty, value); }
        }
        private static void OnCanBeRemovedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OrderableContentControl item = (OrderableContentControl)d;
            bool oldCanBeRemoved = (bool)e.OldValue;
            bool newCanBeRemoved = item.CanBeRemoved;
            item.OnCanBeRemovedChanged(oldCanBeRemoved, newCanBeRemoved);
        }
        #endregion
        #region IsDragged

        /// <summary>
        /// This dependency property indicates that the item is currently being dragged.
        /// </summary>
        public static readonly DependencyProperty IsDraggedProperty = DependencyProperty.Register("IsDragged", typeof(bool), typeof(OrderableContentControl), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsDraggedChanged)));
        /// <summary>
        /// Gets or sets the IsDragged property. This dependency property indicates that the item is currently being dragged.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the IsDragged property. This dependency property indicates that the item is currently being dragged."), System.ComponentModel.Category("IFWSortableContentControl Properties")]
        public bool IsDragged
        {
            get { return (bool)GetValue(IsDraggedProperty); }
            set { SetValue(IsDraggedProperty, value); }
        }
		private static void OnIsDraggedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			OrderableContentControl item = (OrderableContentControl)d;
			bool oldIsDragged = ((bool)(e.OldValue));
			bool newIsDragged = item.IsDragged;
			item.OnIsDraggedChanged(oldIsDragged, newIsDragged);
		}
        #endregion
        #region DropTargetType

        /// <summary>
        /// This dependency property indicates the current behavior of the item, as a drop target.
        /// </summary>
        public static readonly DependencyProperty DropTargetTypeProperty = DependencyProperty.Register("DropTargetType", typeof(DropTargetTypes), typeof(OrderableContentControl), new FrameworkPropertyMetadata(DropTargetTypes.eNoDropTarget, new PropertyChangedCallback(OnDropTargetTypeChanged)));
        /// <summary>
        /// Gets or sets the DropTargetType property. This dependency property indicates the current behavior of the item, as a drop target.
        /// </summary>
        [System.ComponentModel.Category("OrderableContentControl Properties"), System.ComponentModel.Description("Gets or sets the DropTargetType property. This dependency property indicates the current behavior of the item, as a drop target.")]
        public DropTargetTypes DropTargetType
        {
            get { return (DropTargetTypes)GetValue(DropTargetTypeProperty); }
            set { SetValue(DropTargetTypeProperty, value); }
        }
        private static void OnDropTargetTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OrderableContentControl item = (OrderableContentControl)d;
            DropTargetTypes oldDropTargetType = (DropTargetTypes)e.OldValue;
            DropTargetTypes newDropTargetType = item.DropTargetType;
            item.OnDropTargetTypeChanged(oldDropTargetType, newDropTargetType);
        }
        #endregion

        /// <summary>
        /// Protected field saving the PART_ContentHost element <see cref="Panel"/> instance once the template applied.
        /// </summary>
        protected Panel m_refPARTContentHost;

        /// <summary>
        /// Protected field saving the PART_Content element <see cref="FrameworkElement"/> instance once the template applied.
        /// </summary>
        protected FrameworkElement m_refPARTContent;

        /// <summary>
        /// Protected field saving the PART_DragHandle element <see cref="Panel"/> instance once the template applied.
        /// </summary>
        protected Panel m_refPARTDragHandle;

        /// <summary>
        /// Protected field saving the PART_Remove element <see cref="Button"/> instance once the template applied.
        /// </summary>
        protected Button m_refPARTRemove;

        /// <summary>
        /// Protected field saving the two dimensions of the position of the last handled drag event.
        /// </summary>
        protected Point m_ptLastDragPosition;

        /// <summary>
        /// Protected field saving the current <see cref="OrderableContentControlAdorner"/> instance.
        /// </summary>
        protected OrderableContentControlAdorner m_refDragAdorner;

        /// <summary>
        /// Gets the height of the element occupied by the item element.
        /// </summary>
        public double ContentHeight
        {
            // Measured in screen coordinates, so any render transform or display scaling is
            // included. A host whose top maps to Y 100 and bottom to Y 140 reports 40.
            // PointToScreen requires the control to be connected to a presentation source.
            get
            {
                if (m_refPARTContentHost != null)
                {
                    var ptScreenStart = m_refPARTContentHost.PointToScreen(new Point(0, 0));
                    var ptScreenStop = m_refPARTContentHost.PointToScreen(new Point(m_refPARTContentHost.ActualWidth, m_refPARTContentHost.ActualHeight));

                    return ptScreenStop.Y - ptScreenStart.Y;
                }

                // Before a template with PART_ContentHost is applied, the height is 0.
                return 0;
            }
        }
        #endregion

        #region Class events
        #region RemoveRequested
        /// <summary>
        /// RemoveRequested routed event declaration.
        /// </summary>
        public static readonly RoutedEvent RemoveRequestedEvent = EventManager.RegisterRoutedEvent("RemoveRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OrderableContentControl));

        /// <summary>
        /// RemoveRequested event.
        /// </summary>
        public event RoutedEventHandler RemoveRequested
        {
            add { AddHandler(RemoveRequestedEvent, value); }
            remove { RemoveHandler(RemoveRequestedEvent, value); }
        }

        /// <summary>
        /// RemoveRequested raiser
        /// </summary>
        protected RoutedEventArgs RaiseRemoveRequestedEvent()
        {
            return RaiseRemoveRequestedEvent(this);
        }

        /// <summary>
        /// RemoveRequested raiser
        /// </summary>
        internal static RoutedEventArgs RaiseRemoveRequestedEvent(DependencyObject target)
        {
            // A null target raises nothing and returns null. Otherwise the arguments are returned
            // so the caller can read Handled after routing.
            if (target == null)
            {
                return null;
            }

            var args = new RoutedEventArgs();
            args.RoutedEvent = RemoveRequestedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
        #endregion
        #region DragStart
        /// <summary>
        /// DragStart routed event declaration.
        /// </summary>
        public static readonly RoutedEvent DragStartEvent = EventManager.RegisterRoutedEvent("DragStart", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<double, double>), typeof(OrderableContentControl));

        /// <summary>
        /// DragStart event.
        /// </summary>
        public event IFWGenericRoutedEventHandler<double, double> DragStart
        {
            add { AddHandler(DragStartEvent, value); }
            remove { RemoveHandler(DragStartEvent, value); }
        }

        /// <summary>
        /// DragStart raiser
        /// </summary>
        protected IFWGenericRoutedEventArgs<double, double> RaiseDragStartEvent(double arg, double arg2)
        {
            return RaiseDragStartEvent(this, arg, arg2);
        }

        /// <summary>
        /// DragStart raiser
        /// </summary>
        internal static IFWGenericRoutedEventArgs<double, double> RaiseDragStartEvent(DependencyObject target, double arg, double arg2)
        {
            if (target == null)
            {
                return null;
            }

            var args = new IFWGenericRoutedEventArgs<double, double>(arg, arg2);
            args.RoutedEvent = DragStartEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
        #endregion
        #region DragMove
        /// <summary>
        /// DragMove routed event declaration.
        /// </summary>
        public static readonly RoutedEvent DragMoveEvent = EventManager.RegisterRoutedEvent("DragMove", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<double, double>), typeof(OrderableContentControl));

        /// <summary>
        /// DragMove event.
        /// </summary>
        public event IFWGenericRoutedEventHandler<double, double> DragMove
        {
            add { AddHandler(DragMoveEvent, value); }
            remove { RemoveHandler(DragMoveEvent, value); }
        }

        /// <summary>
        /// DragMove raiser
        /// </summary>
        protected IFWGenericRoutedEventArgs<double, double> RaiseDragMoveEvent(double arg, double arg2)
        {
            return RaiseDragMoveEvent(this, arg, arg2);
        }

        /// <summary>
        /// DragMove raiser
        /// </summary>
        internal static IFWGenericRoutedEventArgs<double, double> RaiseDragMoveEvent(DependencyObject target, double arg, double arg2)
        {
            if (target == null)
            {
                return null;
            }

            var args = new IFWGenericRoutedEventArgs<double, double>(arg, arg2);
            args.RoutedEvent = DragMoveEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
        #endregion
        #region DragEnd
        /// <summary>
        /// DragEnd routed event declaration.
        /// </summary>
        public static readonly RoutedEvent DragEndEvent = EventManager.RegisterRoutedEvent("DragEnd", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<double, double>), typeof(OrderableContentControl));

        /// <summary>
        /// DragEnd event.
        /// </summary>
        public event IFWGenericRoutedEventHandler<double, double> DragEnd
        {
            add { AddHandler(DragEndEvent, value); }
            remove { RemoveHandler(DragEndEvent, value); }
        }

        /// <summary>
        /// DragEnd raiser
        /// </summary>
        protected IFWGenericRoutedEventArgs<double, double> RaiseDragEndEvent(double arg, double arg2)
        {
            return RaiseDragEndEvent(this, arg, arg2);
        }

        /// <summary>
        /// DragEnd raiser
        /// </summary>
        internal static IFWGenericRoutedEventArgs<double, double> RaiseDragEndEvent(DependencyObject target, double arg, double arg2)
        {
            if (target == null)
            {
                return null;
            }

            var args = new IFWGenericRoutedEventArgs<double, double>(arg, arg2);
            args.RoutedEvent = DragEndEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }
        #endregion
        #endregion

        /// <summary>
        /// Static constructor to initialize class globals.
        /// </summary>
        static OrderableContentControl()
        {
            // Without this the control would take ContentControl's default style, whose template
            // has none of the PART elements.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(OrderableContentControl), new FrameworkPropertyMetadata(typeof(OrderableContentControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderableContentControl"/> class.
        /// </summary>
        public OrderableContentControl()
        {
            // Passing true runs the handler even when a child already marked the event handled.
            AddHandler(MouseEnterEvent, (MouseEventHandler)OnMouseEnter, true);
            AddHandler(MouseLeaveEvent, (MouseEventHandler)OnMouseLeave, true);
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhook event handlers.
            if (m_refPARTRemove != null)
            {
                m_refPARTRemove.Click -= OnRemoveClick;
            }
            if (m_refPARTDragHandle != null)
            {
                m_refPARTDragHandle.MouseEnter -= OnDragHandleMouseEnter;
                m_refPARTDragHandle.MouseLeave -= OnDragHandleMouseLeave;
                m_refPARTDragHandle.MouseLeftButtonDown -= OnDragHandleMouseLeftButtonDown;
                m_refPARTDragHandle.MouseLeftButtonUp -= OnDragHandleMouseLeftButtonUp;
                m_refPARTDragHandle.MouseMove -= OnDragHandleMouseMove;
                m_refPARTDragHandle.LostMouseCapture -= OnDragHandleLostMouseCapture;
            }

            // Get references to template parts.
            m_refPARTContentHost = GetTemplateChild("PART_ContentHost") as Panel;
            m_refPARTContent = GetTemplateChild("PART_Content") as FrameworkElement;
            m_refPARTRemove = GetTemplateChild("PART_Remove") as Button;
            m_refPARTDragHandle = GetTemplateChild("PART_DragHandle") as Panel;

            if (m_refPARTRemove != null)
            {
                m_refPARTRemove.Click += OnRemoveClick;
            }
            if (m_refPARTDragHandle != null)
            {
                m_refPARTDragHandle.MouseEnter += OnDragHandleMouseEnter;
                m_refPARTDragHandle.MouseLeave += OnDragHandleMouseLeave;
                m_refPARTDragHandle.MouseLeftButtonDown += OnDragHandleMouseLeftButtonDown;
                m_refPARTDragHandle.MouseLeftButtonUp += OnDragHandleMouseLeftButtonUp;
                m_refPARTDragHandle.MouseMove += OnDragHandleMouseMove;
                m_refPARTDragHandle.LostMouseCapture += OnDragHandleLostMouseCapture;
            }

            // Update state
            UpdateMouseState();
            UpdateDropTargetState(false);
            UpdateDragState(false);
        }

        #region Events handling
        /// <summary>
        /// Handles the MouseEnter event.
        /// </summary>
        protected void OnMouseEnter(object sender, MouseEventArgs e)
        {
            UpdateMouseState();
        }

        /// <summary>
        /// Handles the MouseLeave event.
        /// </summary>
        protected void OnMouseLeave(object sender, MouseEventArgs e)
        {
            UpdateMouseState();
        }

        /// <summary>
        /// Handles the Remove button click action.
        /// </summary>
        protected void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // Only raises the request; removing the item is left to whoever handles the event.
            RaiseRemoveRequestedEvent();
        }

        /// <summary>
        /// Handles the DragHandle MouseEnter event.
        /// </summary>
        protected void OnDragHandleMouseEnter(object sender, MouseEventArgs e)
        {
            UpdateDragState(true);
        }

        /// <summary>
        /// Handles the DragHandle MouseLeave event.
        /// </summary>
        protected void OnDragHandleMouseLeave(object sender, MouseEventArgs e)
        {
            // Enter and leave both recompute the state from IsMouseOver, so one call serves both.
            UpdateDragState(true);
        }

        /// <summary>
        /// Handles the DragHandle MouseLeftButtonUp event.
        /// </summary>
        protected void OnDragHandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture triggers LostMouseCapture, which ends the drag.
            m_refPARTDragHandle.ReleaseMouseCapture();
        }

        /// <summary>
        /// Handles the DragHandle LostMouseCapture event.
        /// </summary>
        protected void OnDragHandleLostMouseCapture(object sender, MouseEventArgs e)
        {
            // The drag ends here rather than on button up, so it also ends when capture is lost
            // for any other reason, such as another element taking capture or the window
            // deactivating. The release on button up reaches this handler through the capture
            // loss.
            if (IsDragged)
            {
                // End the drag
                m_ptLastDragPosition = PointToScreen(e.GetPosition(this));
                IsDragged = false;

                // Remove the adorner from the adorner layer
                AdornerLayer refAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (refAdornerLayer != null)
                {
                    // The adorner is taken out before DragEnd is raised, so handlers see the item
                    // without its drag copy.
                    refAdornerLayer.Remove(m_refDragAdorner);
                }

                RaiseDragEndEvent(m_ptLastDragPosition.X, m_ptLastDragPosition.Y);
            }
        }

        /// <summary>
        /// Handles the DragHandle MouseMove event.
        /// </summary>
        protected void OnDragHandleMouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragged)
            {
                var ptNewDragPosition = PointToScreen(e.GetPosition(this));

                // The adorner moves by the delta since the last event, not to an absolute point.
                // With last (200,300) and new (205,290), LeftOffset grows by 5 and TopOffset
                // shrinks by 10.
                m_refDragAdorner.LeftOffset += ptNewDragPosition.X - m_ptLastDragPosition.X;
                m_refDragAdorner.TopOffset += ptNewDragPosition.Y - m_ptLastDragPosition.Y;

                // Must be stored after the offsets are applied, or the next move would add the
                // same delta again.
                m_ptLastDragPosition = ptNewDragPosition;

                RaiseDragMoveEvent(m_ptLastDragPosition.X, m_ptLastDragPosition.Y);
            }
        }

        /// <summary>
        /// Handles the DragHandle MouseLeftButtonDown event.
        /// </summary>
        protected void OnDragHandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // CanBeDragged only gates the start of a drag; clearing it during a drag does not end
            // that drag.
            if (CanBeDragged)
            {
                // Begin the drag
                m_ptLastDragPosition = PointToScreen(e.GetPosition(this));
                // Setting IsDragged runs OnIsDraggedChanged, which switches the visual state
                // before DragStart is raised.
                IsDragged = true;

                RaiseDragStartEvent(m_ptLastDragPosition.X, m_ptLastDragPosition.Y);

                AdornerLayer refAdornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (refAdornerLayer != null)
                {
                    m_refDragAdorner = new OrderableContentControlAdorner(this, m_refPARTContent);
                    refAdornerLayer.Add(m_refDragAdorner);
                }

                // Capture the mouse
                m_refPARTDragHandle.CaptureMouse();
            }
        }
        #endregion

        #region Properties values changed handling
        /// <summary>
        /// Handles changes to the <see cref="CanBeDragged"/> property.
        /// </summary> 
        protected virtual void OnCanBeDraggedChanged(bool oldCanBeDragged, bool newCanBeDragged)
        {
        }

        /// <summary>
        /// Handles changes to the <see cref="CanBeRemoved"/> property.
        /// </summary> 
        protected virtual void OnCanBeRemovedChanged(bool oldCanBeRemoved, bool newCanBeRemoved)
        {
        }

        /// <summary>
        /// Handles changes to the <see cref="IsDragged"/> property.
        /// </summary> 
        protected virtual void OnIsDraggedChanged(bool oldIsDragged, bool newIsDragged)
        {
            // Every IsDragged change, including one made from outside the control, refreshes the
            // visual state.
            UpdateDragState(true);
        }

        /// <summary>
        /// Handles changes to the <see cref="DropTargetType"/> property.
        /// </summary> 
        protected virtual void OnDropTargetTypeChanged(DropTargetTypes oldDropTargetType, DropTargetTypes newDropTargetType)
        {
            // Whoever runs the drag sets DropTargetType on the hovered item; this only maps that
            // value to a visual state.
            UpdateDropTargetState(true);
        }
        #endregion

        #region Update functions
        /// <summary>
        /// Updates the appearance of the control from the current drag state.
        /// </summary> 
        protected void UpdateDragState(bool bUseTransition)
        {
            // IsDragged is checked first so the dragged look wins over the hover-on-handle look.
            if (IsDragged)
            {
                VisualStateManager.GoToState(this, "IsDraggedState", bUseTransition);
            }
            else if (m_refPARTDragHandle != null && m_refPARTDragHandle.IsMouseOver)
            {
                VisualStateManager.GoToState(this, "IsReadyForDraggingState", bUseTransition);
            }
            else
            {
                VisualStateManager.GoToState(this, "IsNotDraggedState", bUseTransition);
            }
        }

        /// <summary>
        /// Updates the appearance of the control from the current state of <see cref="DropTargetType"/> property.
        /// </summary> 
        protected void UpdateDropTargetState(bool bUseTransition)
        {
            if (DropTargetType == DropTargetTypes.eDropAbove)
            {
                VisualStateManager.GoToState(this, "DropAboveState", bUseTransition);
            }
            else if (DropTargetType == DropTargetTypes.eDropBelow)
            {
                VisualStateManager.GoToState(this, "DropBelowState", bUseTransition);
            }
            else
            {
                VisualStateManager.GoToState(this, "IsNotDropTargetState", bUseTransition);
            }
        }

        /// <summary>
        /// Updates the appearance of the control from the current mouse state.
        /// </summary> 
        protected void UpdateMouseState()
        {
            // Mouse states never use transitions.
            if (IsMouseOver)
            {
                VisualStateManager.GoToState(this, "MouseOver", false);
            }
            else
            {
                VisualStateManager.GoToState(this, "Idle", false);
            }
        }
        #endregion
    }
}
