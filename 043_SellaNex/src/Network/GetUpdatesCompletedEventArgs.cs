using System;
using CyleRex;

namespace SellaNex.Network
{
    /// <summary>
    /// End of IIFSClientService.GetUpdateApplications: the updates the server offers, or the
    /// error; both are null when nothing was asked.
    /// </summary>
    public class GetUpdatesCompletedEventArgs : EventArgs
    {
        public GetUpdatesCompletedEventArgs(NetUpdateApplications result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public NetUpdateApplications Result { get; private set; }
        public Exception Error { get; private set; }
    }
}
