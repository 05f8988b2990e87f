/*
 * Downloads one file at a time on a WebClient and turns its callbacks into this worker's status,
 * progress and completion events. Download stores the current request, which is what IsBusy tests,
 * raises a busy status and starts an asynchronous download to Destination plus FileName. The
 * download ends in Complete, either from the WebClient's completion or from a failure while
 * starting. Complete clears the state, then raises a not-busy status followed by
 * DownloadCompleted. A new WebClient is made for each download and released when it ends.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace SellaNex.Network
{
    /// <summary>
    /// Downloads one request at a time to its destination folder under its file name, reporting
    /// its status, progress and end. Events are raised on the thread that started the download
    /// when it has a synchronization context (the UI thread).
    /// </summary>
    public class IFWDownloadWorker : IDisposable
    {
        private WebClient m_refWebClient;
        private IFWDownloadRequest m_refRequest;
        private Stopwatch m_refStopwatch;

        public event EventHandler<IFWDownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<IFWDownloadStatusChangedEventArgs> DownloadStatusChanged;
        public event EventHandler<IFWDownloadProgressChangedEventArgs> DownloadProgressChanged;

        public bool IsBusy
        {
            get { return m_refRequest != null; }
        }

        public void Download(IFWDownloadRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            if (IsBusy)
                throw new InvalidOperationException("A download is already running.");

            // Set before the status event, so its handlers already see IsBusy true and the
            // request.
            m_refRequest = request;
            RaiseDownloadStatusChanged(true);

            string strFilePath = Path.Combine(request.Destination, request.FileName);
            try
            {
                // The destination folder is created first, so a nested path that does not exist
                // yet still works.
                Directory.CreateDirectory(request.Destination);

                m_refWebClient = new WebClient();
                m_refWebClient.DownloadProgressChanged += OnWebClientDownloadProgressChanged;
                m_refWebClient.DownloadFileCompleted += OnWebClientDownloadFileCompleted;
                m_refStopwatch = Stopwatch.StartNew();
                // The file path is passed as user state and read back in
                // OnWebClientDownloadFileCompleted to build the response.
                m_refWebClient.DownloadFileAsync(request.FileUri, strFilePath, strFilePath);
            }
            catch (Exception ex)
            {
                // A failure before the download starts, such as a folder that cannot be created or
                // a bad URI, still raises both end events, synchronously, and leaves the worker
                // free.
                Complete(null, ex, false);
            }
        }

        public void Cancel()
        {
            if (m_refWebClient != null && m_refWebClient.IsBusy)
            {
                // The WebClient reports the cancellation through DownloadFileCompleted with
                // Cancelled set, which then goes through Complete like any other end.
                m_refWebClient.CancelAsync();
            }
        }

        public void Dispose()
        {
            Cancel();
            ReleaseWebClient();
        }

        private void OnWebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The request check drops progress callbacks that arrive after the worker has been
            // cleared.
            if (m_refRequest != null && DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, new IFWDownloadProgressChangedEventArgs(m_refRequest, e.ProgressPercentage));
            }
        }

        private void OnWebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            IFWDownloadResponse refResponse = null;
            // Only a finished, uncancelled download gets a response; its size is read from the
            // file on disk and its time from the stopwatch started next to DownloadFileAsync.
            if (e.Error == null && !e.Cancelled)
            {
                string strFilePath = (string)e.UserState;
                refResponse = new IFWDownloadResponse
                {
                    FilePath = strFilePath,
                    DownloadTime = m_refStopwatch.Elapsed,
                    FileSize = new FileInfo(strFilePath).Length
                };
            }
            Complete(refResponse, e.Error, e.Cancelled);
        }

        private void Complete(IFWDownloadResponse response, Exception error, bool canceled)
        {
            // The request is kept in a local and the field is cleared before any event, so a
            // DownloadCompleted handler can start the next download at once without hitting the
            // busy check.
            IFWDownloadRequest refRequest = m_refRequest;
            ReleaseWebClient();
            m_refRequest = null;

            // The request is passed explicitly because m_refRequest is already null at this point.
            RaiseDownloadStatusChanged(false, refRequest);
            if (DownloadCompleted != null)
            {
                DownloadCompleted(this, new IFWDownloadCompletedEventArgs(refRequest, response, error, canceled));
            }
        }

        private void ReleaseWebClient()
        {
            if (m_refWebClient != null)
            {
                // Handlers are detached before disposing, so no later callback from this WebClient
                // reaches the worker.
                m_refWebClient.DownloadProgressChanged -= OnWebClientDownloadProgressChanged;
                m_refWebClient.DownloadFileCompleted -= OnWebClientDownloadFileCompleted;
                m_refWebClient.Dispose();
                m_refWebClient = null;
            }
        }

        private void RaiseDownloadStatusChanged(bool isBusy, IFWDownloadRequest request = null)
        {
            if (DownloadStatusChanged != null)
            {
                // Without an explicit request the current one is reported, which is the case when
                // Download raises the busy status.
                DownloadStatusChanged(this, new IFWDownloadStatusChangedEventArgs(request ?? m_refRequest, isBusy));
            }
        }
    }
}
