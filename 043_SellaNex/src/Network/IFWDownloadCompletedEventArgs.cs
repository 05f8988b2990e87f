using System;

namespace SellaNex.Network
{
    /// <summary>
    /// End of a download: the response when it succeeded, the error when it failed, or Canceled.
    /// </summary>
    public class IFWDownloadCompletedEventArgs : EventArgs
    {
        public IFWDownloadCompletedEventArgs(IFWDownloadRequest request, IFWDownloadResponse result, Exception error, bool canceled)
        {
            Request = request;
            Result = result;
            Error = error;
            Canceled = canceled;
        }

        public IFWDownloadRequest Request { get; private set; }
        public IFWDownloadResponse Result { get; private set; }
        public Exception Error { get; private set; }
        public bool Canceled { get; private set; }
    }
}
