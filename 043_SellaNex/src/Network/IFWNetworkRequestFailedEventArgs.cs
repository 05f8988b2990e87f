using System;

namespace SellaNex.Network
{
    /// <summary>
    /// Raised when a request to the server failed; carries the response it ended with.
    /// </summary>
    public class IFWNetworkRequestFailedEventArgs : EventArgs
    {
        public IFWNetworkRequestFailedEventArgs(IFWHttpResponse response)
        {
            Response = response;
        }

        public IFWHttpResponse Response { get; private set; }
    }
}
