using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Containers
{
    /// <summary>
    /// Event data naming the tree item being exported, alongside the event and its source.
    /// </summary>
    public class IFWCollectionExportEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Is the exported item
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public IFWTreeViewModel Item { get; set; }

        public IFWCollectionExportEventArgs(IFWTreeEvent evt, IFWTreeViewModel refSource, IFWTreeViewModel item) : base(evt, refSource)
        {
            this.Item = item;
        }
    }

    /// <summary>
    /// Event data for an item dropped into a collection, carrying its placement and size as given
    /// by the caller.
    /// </summary>
    public class IFWCollectionItemDroppedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Is the X position of the item
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public double X { get; set; }

        /// <summary>
        /// Is the Y position of the item
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public double Y { get; set; }

        /// <summary>
        /// Is the orientation of the item represented as an angle
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public double Orientation { get; set; }
         
        /// <summary>
        /// Is the Width of the item
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public double Width { get; set; }

        /// <summary>
        /// Is the Height of the item
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public double Height { get; set; }

        /// <summary>
        /// Is the dropped item
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public IFWTreeViewModel ItemDropped { get; set; }

        /// <summary>
        /// Values are stored unchanged; no range or unit check is made on position, angle or size.
        /// </summary>
        public IFWCollectionItemDroppedEventArgs(IFWTreeEvent evt, IFWTreeViewModel refSource, IFWTreeViewModel itemDropped, double dX, double dY, double dOrientation, double dWidth, double dHeight) : base(evt, refSource)
        {
            this.X = dX;
            this.Y = dY;
            this.Orientation = dOrientation;
            this.Width = dWidth;
            this.Height = dHeight;
            this.ItemDropped = itemDropped;
        }
    }
}
