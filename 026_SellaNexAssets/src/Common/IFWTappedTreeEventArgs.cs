/*
 * Event data for a tap routed through the view model tree, carrying screen coordinates and
 * optional map coordinates, each tagged with composer and view-model interface attributes.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;

namespace SellaNex.Assets.Common
{
    public class IFWTappedTreeEventArgs : IFWTreeEventArgs
    {
        [IFWComposerAttribute(Description = "X coordinate in the screen.", 
                               DisplayedName = "X",
                               Category = " ",
                               IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        public double X { get; private set; }

        [IFWComposerAttribute(Description = "Y coordinate in the screen.", 
                               DisplayedName = "Y",
                               Category = " ",
                               IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        public double Y { get; private set; }

        /// <summary>
        /// IsBrowsable is false here and on Longitude, unlike X and Y.
        /// </summary>
        [IFWComposerAttribute(Description = "Latitude coordinate in the map.",
                               DisplayedName = "Latitude",
                               Category = " ",
                               IsBrowsable = false)]
        [IFWViewModelInterfaceProperty()]
        public double Latitude { get; private set; }

        [IFWComposerAttribute(Description = "Longitude coordinate in the map.",
                               DisplayedName = "Longitude",
                               Category = " ",
                               IsBrowsable = false)]
        [IFWViewModelInterfaceProperty()]
        public double Longitude { get; private set; }

        /// <summary>
        /// The routed event comes from the caller, so this args type can carry whichever tree event
        /// is passed in. Latitude and longitude default to 0, so a tap created without map
        /// coordinates reports 0,0 rather than an absent value.
        /// </summary>
        public IFWTappedTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, double x, double y, double latitude = 0, double longitude = 0)
            : base(refRoutedEvent, refViewModel)
        {
            X = x;
            Y = y;
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
