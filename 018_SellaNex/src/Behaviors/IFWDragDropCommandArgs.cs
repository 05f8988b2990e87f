using System.Windows;

namespace SellaNex.Behaviors
{
    /// <summary>
    /// Argument object carried by the ItemMoved and ItemDropped commands.
    /// </summary>
    public class IFWDragDropCommandArgs
    {
        #region Member objects
        private Point m_ptItemPosition;
        private FrameworkElement m_refDropTarget;
        private FrameworkElement m_refDroppedItem;

        #endregion

        #region Public Properties
        /// <summary>
        /// Position of the mouse or the touch point
        /// </summary>
        public Point ItemPosition {
            get { return m_ptItemPosition; }
            set { m_ptItemPosition = value; }
        }

        /// <summary>
        /// Give the DropTarget on MoveItem or DropItem command
        /// The targeted control or null if the item has been removed from drop target.
        /// </summary>
        public FrameworkElement DropTarget {
            get { return m_refDropTarget; }
            set { m_refDropTarget = value; }
        }

        /// <summary>
        /// Give the DroppedItem on MoveItem or DropItem command
        /// The moved ressource
        /// </summary>
        public FrameworkElement DroppedItem {
            get { return m_refDroppedItem; }
            set { m_refDroppedItem = value; }
        }
        #endregion

        #region Constructor & Destructor
        /// <summary>
        /// Argument order is dropped item, drop target, position, which differs from the field
        /// order; swapping the first two would still compile.
        /// </summary>
        public IFWDragDropCommandArgs(FrameworkElement refDroppedItem, FrameworkElement refDropTarget, Point refItemPosition)
        {
            // DropTarget may be null, as for ItemMoved where no target has been resolved.
            m_ptItemPosition = refItemPosition;
            m_refDropTarget = refDropTarget;
            m_refDroppedItem = refDroppedItem;
        }
        #endregion
    }
}
