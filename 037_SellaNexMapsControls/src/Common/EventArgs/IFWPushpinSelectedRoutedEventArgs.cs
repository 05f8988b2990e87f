using System.Windows;
using SellaNex.Maps.Model;

namespace SellaNex.Maps.Controls.Common.EventArgs
{
    /// <summary>
    /// Provides route event data for a pushpin cliked event.
    /// </summary>
    public class IFWPushpinSelectedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Gets the model of the pushpin.
        /// </summary>
        public IFWPushpinModel Pushpin { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the IFWPushpinSelectedRoutedEventArgs class.
        /// </summary>
        /// <param name="refRoutedEvent">The event to be handled.</param>
        /// <param name="refSender">The object raising the event.</param>
        /// <param name="refPushpinModel">Pushpin model</param>
        public IFWPushpinSelectedRoutedEventArgs(RoutedEvent refRoutedEvent, object refSender, IFWPushpinModel refPushpinModel)
            : base(refRoutedEvent, refSender)
        {
            // The model is stored as given and may be null. Handlers read it to learn which
            // pushpin was selected.
            Pushpin = refPushpinModel;
        }
    }
}
