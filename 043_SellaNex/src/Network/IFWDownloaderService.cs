using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel; 
using System.ServiceModel;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;


using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Network
{
    /// <summary>
    /// Downloads queued requests one at a time through a single worker, reporting progress, each
    /// completion, and the end of the queue.
    /// </summary>
    public class IFWDownloaderService : IFWViewModel, Services.IIFWDownloaderService
    {
        #region EVENTs

        public event EventHandler AllDownloadFinished;
        protected void RaiseAllDownloadFinished()
        {
            if (AllDownloadFinished != null)
                AllDownloadFinished(this, new EventArgs());
        }

        /// <summary>
        /// Occurs when [download completed].
        /// </summary>
        public event EventHandler<IFWDownloadCompletedEventArgs> DownloadCompleted;
        /// <summary>
        /// Raises the <see cref="E:DownloadCompleted" /> event.
        /// </summary>
        /// <param name="args">The <see cref="IFWDownloadCompletedEventArgs"/> instance containing the event data.</param>
        protected void RaiseDownloadCompleted(IFWDownloadCompletedEventArgs args)
        {
            if (DownloadCompleted != null)
                DownloadCompleted(this, args);
        }

        /// <summary>
        /// Occurs when [download progress].
        /// </summary>
        public event EventHandler<IFWDownloadProgressChangedEventArgs> DownloadProgress;
        /// <summary>
        /// Raises the <see cref="E:DownloadProgress" /> event.
        /// </summary>
        /// <param name="args">The <see cref="IFWDownloadProgressChangedEventArgs"/> instance containing the event data.</param>
        protected void RaiseDownloadProgress(IFWDownloadProgressChangedEventArgs args)
        {
            if (DownloadProgress != null)
                DownloadProgress(this, args);
        }

        #endregion

        #region PROPERTIEs

        private bool m_refIsBusy;
        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </value>
        public bool IsBusy
        {
            get { return m_refIsBusy; }
            set { m_refIsBusy = value; NotifyPropertyChanged("IsBusy"); }
        }

        private int m_refProgressPercentage;

        public int ProgressPercentage
        {
            get { return m_refProgressPercentage; }
            set { m_refProgressPercentage = value; NotifyPropertyChanged("ProgressPercentage"); }
        }
        private int m_refDownloadRemaining;
        public int DownloadRemaining
        {
            get { return m_refDownloadRemaining; }
            set { m_refDownloadRemaining = value; NotifyPropertyChanged("DownloadRemaining"); }
        }
        private IFWDownloadRequest m_refCurrentRequest;
        public IFWDownloadRequest CurrentRequest
        {
            get { return m_refCurrentRequest; }
            set { m_refCurrentRequest = value; NotifyPropertyChanged("CurrentRequest"); }
        }
        /// <summary>
        /// The download queue
        /// </summary>
        protected Queue<IFWDownloadRequest> m_refDownloadQueue;
        /// <summary>
        /// The download worker
        /// </summary>
        protected IFWDownloadWorker m_refDownloadWorker;
        #endregion

        #region METHODs

        public IFWDownloaderService()
        {
            m_refDownloadQueue = new Queue<IFWDownloadRequest>();
        }

        /// <summary>
        /// Downloads the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public virtual void Download(IFWDownloadRequest request)
        {
            // The same request instance is never queued twice, but equal URIs in different request
            // objects are.
            if (!m_refDownloadQueue.Contains(request))
            {
                m_refDownloadQueue.Enqueue(request);
            }

            // Starts immediately only when idle; otherwise the request waits and is picked up when
            // the running download completes.
            if(IsBusy == false)
            {
                if ((m_refDownloadWorker == null || m_refDownloadWorker.IsBusy == false))
                {   
                    DownloadNext();
                }
            }
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public virtual void Cancel()
        {
            // Cancel does not empty the queue; call ClearQueue as well to drop pending requests.
            if (m_refDownloadWorker != null && m_refDownloadWorker.IsBusy)
            {
                /// Ask the worker to stop the download
                m_refDownloadWorker.Cancel();
            }
            // Clearing IsBusy lets the next Download call start the queue again.
            IsBusy = false;
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public virtual void ClearQueue()
        {
            m_refDownloadQueue.Clear();
        }

        /// <summary>
        /// Initializes the download worker.
        /// </summary>
        protected virtual void InitializeDownloadWorker()
        {
            // The worker is created lazily and kept across requests, so handlers are attached only
            // once.
            if (m_refDownloadWorker == null)
            {
                m_refDownloadWorker = new IFWDownloadWorker();
                m_refDownloadWorker.DownloadCompleted += OnDownloadCompleted;
                m_refDownloadWorker.DownloadStatusChanged += this.OnDownloadWorkerStatusChanged;
                m_refDownloadWorker.DownloadProgressChanged += this.OnDownloadWorkerProgressChanged;
            }
        }

        /// <summary>
        /// Disposes the download worker.
        /// </summary>
        protected virtual void DisposeDownloadWorker()
        {
            if (m_refDownloadWorker != null)
            {
                // Only the completion handler is detached; the status and progress handlers stay
                // attached to the disposed worker.
                m_refDownloadWorker.DownloadCompleted -= OnDownloadCompleted;
                m_refDownloadWorker.Dispose();
                m_refDownloadWorker = null;

                // Resetting to 0 lets the first progress report of the next batch pass the change
                // check below.
                this.ProgressPercentage = 0;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:DownloadWorkerProgressChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        protected  virtual void OnDownloadWorkerProgressChanged(object sender, IFWDownloadProgressChangedEventArgs e)
        {
            // Only changes are forwarded, so repeated reports of the same percentage raise no
            // event.
            if (this.ProgressPercentage != e.ProgressPercentage)
            {
                this.ProgressPercentage = e.ProgressPercentage;

                /// Notify the progress
                RaiseDownloadProgress(e);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:DownloadWorkerStatusChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The instance containing the event data.</param>
        protected virtual void OnDownloadWorkerStatusChanged(object sender, IFWDownloadStatusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Downloads the next.
        /// </summary>
        protected virtual void DownloadNext()
        {
            // An empty queue ends the batch: the worker is disposed and IsBusy clears, then
            // AllDownloadFinished is raised, so its handlers can start a new batch.
            if (m_refDownloadQueue.Count == 0)
            {
                /// No more download ... it is finished
                DisposeDownloadWorker();
                IsBusy = false;
                RaiseAllDownloadFinished();
            }
            else
            {
                InitializeDownloadWorker();
                // The request is dequeued before starting, so DownloadRemaining excludes the one
                // in progress; e.g. three queued gives 2 after the first starts.
                this.CurrentRequest = m_refDownloadQueue.Dequeue();
                IsBusy = true ;
                if (!m_refDownloadWorker.IsBusy)
                {
                    m_refDownloadWorker.Download(this.CurrentRequest);
                }
            }

            DownloadRemaining = m_refDownloadQueue.Count;
            IFWLoggerHelper.WriteDebugEntry(null, "DownloadRemaining = " + DownloadRemaining, IFWLogPriority.Medium);
        }

        /// <summary>
        /// Called when [download completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWDownloadCompletedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnDownloadCompleted(object sender, IFWDownloadCompletedEventArgs e)
        {
            // Subscribers see each completion before the next download starts, in the same call.
            RaiseDownloadCompleted(e);

            /// Download next
            DownloadNext();
        }
        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Pending requests are dropped without events; the service cannot queue downloads
            // after this because the queue is null.
            if (m_refDownloadWorker != null)
            {
                m_refDownloadWorker.Dispose();
                m_refDownloadWorker = null;
            }
            if (m_refDownloadQueue != null)
            {
                m_refDownloadQueue.Clear();
                m_refDownloadQueue = null;
            }
        }

        #endregion
    }
}
