using System;

namespace SellaNex.Network
{
    /// <summary>
    /// Progress of a download, in percent of the file.
    /// </summary>
    public class IFWDownloadProgressChangedEventArgs : EventArgs
    {
        public IFWDownloadProgressChangedEventArgs(IFWDownloadRequest request, int progressPercentage)
        {
            Request = request;
            ProgressPercentage = progressPercentage;
        }

        public IFWDownloadRequest Request { get; private set; }
        public int ProgressPercentage { get; private set; }
    }
}
