/*
 * Declares a disposable download service. Requests are submitted through Download. It exposes a
 * busy flag, a progress percentage, a remaining count and the current request. It raises
 * per-download progress and completion events and an all-finished event, and it can cancel or
 * clear its queue.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;
using CyleRex;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Network.Services
{
    public interface IIFWDownloaderService : IIFWService, IDisposable
    {
        bool IsBusy { get; set; }
        int ProgressPercentage { get; set; }
        int DownloadRemaining { get; set; }
        IFWDownloadRequest CurrentRequest { get; set; }
        event EventHandler AllDownloadFinished;
        event EventHandler<IFWDownloadCompletedEventArgs> DownloadCompleted;
        event EventHandler<IFWDownloadProgressChangedEventArgs> DownloadProgress;

        void Download(IFWDownloadRequest request);
        void Cancel();
        void ClearQueue();
    }
}
