/*
 * Event data that carries a single Exception through a settable property.
 */
using System;

namespace SellaNex.Composer.Contracts.Services
{
    public class CopyFailedEventArgs : System.EventArgs
    {
        public Exception Exception { get; set; }
    }
}
