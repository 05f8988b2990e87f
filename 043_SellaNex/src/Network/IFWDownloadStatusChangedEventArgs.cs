using System;

namespace SellaNex.Network
{
    /// <summary>
    /// Raised when a download worker starts (IsBusy true) or ends (IsBusy false) a request.
    /// </summary>
    public class IFWDownloadStatusChangedEventArgs : EventArgs
    {
        public IFWDownloadStatusChangedEventArgs(IFWDownloadRequest request, bool isBusy)
        {
            Request = request;
            IsBusy = isBusy;
        }

        public IFWDownloadRequest Request { get; private set; }
        public bool IsBusy { get; private set; }
    }
}
