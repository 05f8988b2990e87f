/*
 * Event arguments for visual tag down, move and up events in the view-model tree, carrying a tag
 * id with its X, Y and orientation. The constructor fills every value once and only subclasses can
 * change them. Each property is marked for the composer and for view model interfaces, so handlers
 * and bindings can read it.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Input.Tag;

namespace SellaNex.Presentation.Views
{
    public class VisualTagTreeEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// These three events are plain direct-routed tree events, with no dispatching mode, unlike
        /// the RFID events.
        /// </summary>
        public static IFWTreeEvent VISUAL_TAG_DOWN = new IFWTreeEvent("VisualTagDown", IFWRoutingMode.Direct);
        public static IFWTreeEvent VISUAL_TAG_MOVE = new IFWTreeEvent("VisualTagMove", IFWRoutingMode.Direct);
        public static IFWTreeEvent VISUAL_TAG_UP = new IFWTreeEvent("VisualTagUp", IFWRoutingMode.Direct);
        [IFWComposer(Description = "Tag ID", DisplayedName = "Tag ID", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public TagValue TagId { get; protected set; }
        [IFWComposer(Description = "X", DisplayedName = "X", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double X { get; protected set; }
        [IFWComposer(Description = "Y", DisplayedName = "Y", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double Y { get; protected set; }
        [IFWComposer(Description = "Orientation", DisplayedName = "Orientation", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double Orientation { get; protected set; }

        /// <summary>
        /// The numeric tag is wrapped in a TagValue. X, Y and orientation are stored unchanged,
        /// in whatever units the tag source uses.
        /// </summary>
        public VisualTagTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, long tagId, double x, double y, double orientation) :
            base(refRoutedEvent, refViewModel)
        {
            // The id arrives as a long and is kept as a TagValue, while the RFID arguments keep
            // theirs as a string.
            TagId = new TagValue(tagId);
            X = x;
            Y = y;
            Orientation = orientation;
        }
    }
}
