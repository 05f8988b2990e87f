using System;
using CyleRex;

namespace SellaNex.Network
{
    /// <summary>
    /// End of IIFSClientService.GetDataSets: the data sets the server holds for this device, or
    /// the error.
    /// </summary>
    public class GetDataSetsCompletedEventArgs : EventArgs
    {
        public GetDataSetsCompletedEventArgs(NetDataSets result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public NetDataSets Result { get; private set; }
        public Exception Error { get; private set; }
    }
}
