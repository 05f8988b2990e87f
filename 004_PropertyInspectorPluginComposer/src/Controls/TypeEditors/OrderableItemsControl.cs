using System.Windows;
using System.Windows.Controls;
using SellaNex.Events;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    /// <summary>
    /// Shows a list of items which can be dragged to another position
    /// </summary>
    public class OrderableItemsControl: ItemsControl
    {
        #region Routed Event

        /// <summary>
        /// Define RoutedEvent
        /// </summary>
        public static readonly RoutedEvent ItemMovedEvent = EventManager.RegisterRoutedEvent("ItemMoved", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<int, int>), typeof(OrderableItemsControl));

        /// <summary>
        /// Raised when an item has been moved
        /// </summary>
        public event IFWGenericRoutedEventHandler<int, int> ItemMoved
        {
            add
            {
                AddHandler(ItemMovedEvent, value);
            }
            remove
            {
                RemoveHandler(ItemMovedEvent, value);
            }
        }

        /// <summary>
        /// Raised the OnDragItemMovedEvent
        /// </summary>
        /// <param name="nItemIndex">Index of the item, which has been moved</param>
        /// <param name="nTargetIndex">Index of the drop target where the item should moved to</param>
        protected IFWGenericRoutedEventArgs<int, int> RaiseItemMovedEvent(int nItemIndex, int nTargetIndex)
        {
            return RaiseItemMovedEvent(this, nItemIndex, nTargetIndex);
        }

        /// <summary>
        /// Raised the OnDragItemMovedEvent
        /// </summary>
        /// <param name="target">target, which has raised the event</param>
        /// <param name="nItemIndex">Index of the item, which has been moved</param>
        /// <param name="nTargetIndex">Index of the drop target where the item should moved to</param>
        protected static IFWGenericRoutedEventArgs<int, int> RaiseItemMovedEvent(DependencyObject target, int nItemIndex, int nTargetIndex)
        {
            if (target == null)
            {
                return null;
            }

            // Arguments carry the source index first and the drop index second.
            IFWGenericRoutedEventArgs<int, int> args = new IFWGenericRoutedEventArgs<int, int>(nItemIndex, nTargetIndex);
            args.RoutedEvent = ItemMovedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);

            // Returned so a caller can inspect the args, for example whether a handler marked them
            // handled.
            return args;
        }
        #endregion Routed Event

        /// <summary>
        /// Default initializer
        /// </summary>
        static OrderableItemsControl()
        {
            // Makes the control look up its own default style in the theme instead of
            // ItemsControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OrderableItemsControl), new FrameworkPropertyMetadata(typeof(OrderableItemsControl)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OrderableItemsControl()
            : base()
        {
            // Registered on DragMoveEvent, so this empty handler runs on every move, not once at
            // start.
            AddHandler(OrderableContentControl.DragMoveEvent, new IFWGenericRoutedEventHandler<double, double>(OnDragStart));
            AddHandler(OrderableContentControl.DragMoveEvent, new IFWGenericRoutedEventHandler<double, double>(OnDragMove));
            AddHandler(OrderableContentControl.DragEndEvent, new IFWGenericRoutedEventHandler<double, double>(OnDragEnd));
        }

        /// <summary>
        /// Called when a drag operation started
        /// </summary>
        protected void OnDragStart(object sender, IFWGenericRoutedEventArgs<double, double> refArgs)
        {
        }

        /// <summary>
        /// Called when a drag operation is in progress
        /// </summary>
        protected void OnDragMove(object sender, IFWGenericRoutedEventArgs<double, double> refArgs)
        {
            // The drag events carry screen coordinates; they are turned into this control's space
            // before hit calculation.
            System.Windows.Point ptScreenPosition = new System.Windows.Point(refArgs.FirstParam, refArgs.SecondParam);
            System.Windows.Point ptLocalPosition = this.PointFromScreen(ptScreenPosition);

            int nDroppedPosition = GetDroppedPosition(ptLocalPosition);

            OrderableContentControl move_target = null;
            // An index equal to Items.Count means the pointer is past the last item; then the last
            // item shows a drop-below marker.
            if (nDroppedPosition < Items.Count)
            {
                move_target = ItemContainerGenerator.ContainerFromItem(Items[nDroppedPosition]) as OrderableContentControl;

                // The dragged item itself gets no drop-above marker.
                if (move_target != refArgs.OriginalSource)
                {
                    move_target.DropTargetType = DropTargetTypes.eDropAbove;
                }
            }
            else
            {
                // Assumes at least one item; an empty list fails here.
                move_target = ItemContainerGenerator.ContainerFromItem(Items[Items.Count - 1]) as OrderableContentControl;
                move_target.DropTargetType = DropTargetTypes.eDropBelow;
            }

            // Clears the marker on every item except the current target, so only one marker shows
            // at a time.
            foreach (object item in Items)
            {
                OrderableContentControl control = ItemContainerGenerator.ContainerFromItem(item) as OrderableContentControl;
                if (control != move_target)
                {
                    control.DropTargetType = DropTargetTypes.eNoDropTarget;
                }
            }
        }

        /// <summary>
        /// Called when a drag operation was finished
        /// </summary>
        protected void OnDragEnd(object sender, IFWGenericRoutedEventArgs<double, double> refArgs)
        {
            System.Windows.Point ptScreenPosition = new System.Windows.Point(refArgs.FirstParam, refArgs.SecondParam);
            System.Windows.Point ptLocalPosition = this.PointFromScreen(ptScreenPosition);

            // All markers are cleared before the move is reported, so none remain after the drop.
            foreach (object item in Items)
            {
                OrderableContentControl control = ItemContainerGenerator.ContainerFromItem(item) as OrderableContentControl;
                control.DropTargetType = DropTargetTypes.eNoDropTarget;
            }

            int nItem = -1;
            // The event source is the dragged container; its data item is matched back to an
            // index.
            object itemData = ItemContainerGenerator.ItemFromContainer(refArgs.OriginalSource as DependencyObject);
            for (int n = 0; n != Items.Count; ++n)
            {
                if (Items[n] == itemData)
                {
                    nItem = n;
                }
            }

            // If the source is not one of this list's containers, no move is reported.
            if (nItem != -1)
            {
                int nDroppedPosition = GetDroppedPosition(ptLocalPosition);
                // The target index is the slot before which the item is dropped, and may equal
                // Items.Count for "after the last". Example: with item heights 20, 20, 20 and Y =
                // 45, the running sums are 20, 40, 60, so the index is 2.
                RaiseItemMovedEvent(nItem, nDroppedPosition);
            }
        }

        /// <summary>
        /// Calculates the dropping position
        /// </summary>
        /// <param name="ptLocalPosition">Position where the mouse has been released. The coordinates are local coordinates of parent control.</param>
        /// <returns>index of the drop target</returns>
        protected int GetDroppedPosition(System.Windows.Point ptLocalPosition)
        {
            double dHeight = 0;
            for (int n = 0; n < Items.Count;  ++n)
            {
                OrderableContentControl control = ItemContainerGenerator.ContainerFromItem(Items[n]) as OrderableContentControl;
                // Heights are summed from the top, so items are assumed to be stacked vertically
                // with no gaps.
                dHeight += control.ContentHeight;
                if (dHeight > ptLocalPosition.Y)
                {
                    return n;
                }
            }
            // Positions below all items give Items.Count.
            return Items.Count;
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>true if the item is (or is eligible to be) its own container; otherwise, false.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already OrderableContentControl are used as their own containers;
            // every other item gets a new wrapper.
            return item is OrderableContentControl;
        }
        
        /// <summary>
        /// When implemented in a derived class, returns class-specific container object.
        /// </summary>
        /// <returns>Class specific container object.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new OrderableContentControl();
        }
    }
}
