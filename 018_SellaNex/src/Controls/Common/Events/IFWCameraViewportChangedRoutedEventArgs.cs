using System.Windows;

namespace SellaNex.Controls.Common.Events
{
    /// <summary>
    /// ViewportChangedRoutedEventArgs
    /// </summary>
    public class IFWCameraViewportChangedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets or sets X coordinate.
        /// </summary>
        public double X
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Y coordinate.
        /// </summary>
        public double Y
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Z coordinate.
        /// </summary>
        public double Z
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets Zoom parameter.
        /// </summary>
        public double Zoom
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refRoutedEvent">The Routed Event</param>
        /// <param name="dX">X coordinate</param>
        /// <param name="dY">Y coordinate</param>
        /// <param name="dZ">Z coordinate</param>
        /// <param name="dZoom">Zoom parameter</param>
        public IFWCameraViewportChangedRoutedEventArgs(RoutedEvent refRoutedEvent, double dX, double dY, double dZ, double dZoom) :
            base(refRoutedEvent)
        {
            // All four values are stored exactly as given; no range check is made on the zoom or
            // the coordinates.
            X = dX;
            Y = dY;
            Z = dZ;
            Zoom = dZoom;
        }
    }
}
