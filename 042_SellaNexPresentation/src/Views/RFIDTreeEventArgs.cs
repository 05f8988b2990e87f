/*
 * Event arguments for the RFID tag events of the view-model tree, carrying the detected or lost
 * tag's id with the routed event and its view model.
 */
using SellaNex.Assets.Composites;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.Views
{
    public class RFIDTreeEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Both RFID events are dispatchable, with direct routing and bottom-up dispatching, unlike
        /// the visual tag events, which are plain tree events.
        /// </summary>
        public static IFWTreeEvent RFID_TAG_DETECTED = new IFWDispatchableTreeEvent("RFIDTagDetected", IFWRoutingMode.Direct, IFWDispatchingModes.BottomUp);
        public static IFWTreeEvent RFID_TAG_LOST = new IFWDispatchableTreeEvent("RFIDTagLost", IFWRoutingMode.Direct, IFWDispatchingModes.BottomUp);

        [IFWComposer(Description = "Tag ID", DisplayedName = "Tag ID", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public string TagId { get; protected set; }

        public RFIDTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, string tagId) :
            base(refRoutedEvent, refViewModel)
        {
            TagId = tagId;
        }
    }
}
