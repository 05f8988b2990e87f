using System;
using System.Threading;
using System.Threading.Tasks;
using SellaNex.Events;
using SellaNex.Helpers;

namespace SellaNex.Base.Deferring
{
    /// <summary>
    /// Allow object to monitor a background task
    /// </summary>
    public class IFWBackgroundTaskMonitor
    {
        //Stores the progress value
        private long _progress = 0;

        #region Events

        /// <summary>
        /// Backing delegate for the explicit event accessors, so RaiseProgressChanged can read the
        /// current subscriber list.
        /// </summary>
        private IFWGenericEventHandler<long> ffProgressChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the status of the task
        /// </summary>
        public IFWBackgroundTaskStatus Status { get; internal set; }

        /// <summary>
        /// Gets or sets the progress status in percent of the task
        /// </summary>
        public long Progress { 
            get
            {
                // A long is read and written through Interlocked so a 64-bit value is never seen
                // half written on 32-bit processes.
                return Interlocked.Read(ref _progress);
            }
            set
            {
                //Update the progress count
                Interlocked.Exchange(ref _progress, value);

                //Notify if a handler is set
                RaiseProgressChanged();
            } 
        }

        /// <summary>
        /// Allow any handler to be informed when the progress changed
        /// </summary>
        public event IFWGenericEventHandler<long> ProgressChanged
        {
            add { ffProgressChanged += value; }
            remove { ffProgressChanged -= value; }
        }


        #endregion


        /// <summary>
        /// Asynchronously raise the ProgressChanged event
        /// </summary>
        protected void RaiseProgressChanged()
        {
            // Handlers run on a separate task, not on the setter's thread. Notifications can
            // arrive out of order, and each one reads Progress when it runs, so it may report a
            // newer value than the set that caused it.
            Task.Factory.StartNew(() =>
            {
                if (null != ffProgressChanged)
                {
                    ffProgressChanged(this, new IFWGenericEventArgs<long>(this.Progress));
                }
            });
        }

        /// <summary>
        /// The internal cancellation token
        /// </summary>
        private CancellationToken _token;

        /// <summary>
        /// Instantiate this object with a cancellation token
        /// </summary>
        /// <param name="token"></param>
        public IFWBackgroundTaskMonitor(CancellationToken token)
        {
            _token = token;
        }

        /// <summary>
        /// Throw an exception if the task is cancelled
        /// </summary>
        public void ThrowIfCancellationRequested()
        {
            // A Cancelled status alone throws nothing: the token only throws once it is itself
            // cancelled.
            if(this.Status == IFWBackgroundTaskStatus.Cancelled || _token.IsCancellationRequested)
            {
                _token.ThrowIfCancellationRequested();
            }
        }
        
    }

    /// <summary>
    /// Work run in the background; it receives its monitor and returns a result.
    /// </summary>
    public delegate T IFWBackgroundTaskAction<T>(IFWBackgroundTaskMonitor monitor);

    /// <summary>
    /// Idle is 0 and is the default. Failed, Cancelled and Completed are end states.
    /// </summary>
    public enum IFWBackgroundTaskStatus
    {
        Idle = 0,
        Running = 1,
        Failed = 2,
        Cancelled = 3,
        Completed = 4
    }
}
