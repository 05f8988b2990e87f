namespace SellaNex.Assets.Collections.CollectionViews
{
    using System;

    /// <summary>
    /// Change viewport requested event arguments
    /// </summary>
    public class IFWChangeMapViewportRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// The latitude to go to.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// The longitude to go to.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// The zoom to go to. If not defined, no change.
        /// </summary>
        public double Zoom { get; set; }

        /// <summary>
        /// The heading to go to. If not defined, no change.
        /// </summary>
        public double Heading { get; set; }
    }
}
