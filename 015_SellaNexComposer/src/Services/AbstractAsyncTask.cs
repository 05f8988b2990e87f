using SellaNex.Composer.Contracts.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using SellaNex.IO;
using System.Collections.Generic;
using System.IO;


namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Abstract class for async task.
    /// </summary>
    public abstract class AbstractAsyncTask : IAsyncTask, IDisposable
    {
        /// <summary>
        /// The background worker which will be used to execute the task.
        /// </summary>
        protected BackgroundWorker backgroundWorker;
        /// <summary>
        /// Indicates whether the object has been disposed.
        /// </summary>
        protected bool disposed = false;
        /// <summary>
        /// Used to enforce ordering on asynchronous operations.
        /// </summary>
        protected AutoResetEvent syncEvent;

        /// <summary>
        /// The list of resources handle by the copy.
        /// </summary>
        public List<ResourceDependencyDefinition> listResourceDependencies = new List<ResourceDependencyDefinition>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractAsyncTask"/> class.
        /// </summary>
        public AbstractAsyncTask()
        {
            // Created signalled; AsyncCompleted signals it again at the end of every run.
            syncEvent = new AutoResetEvent(true);
            backgroundWorker = new BackgroundWorker();
            // BackgroundWorker.ReportProgress throws InvalidOperationException unless this flag is
            // set.
            backgroundWorker.WorkerReportsProgress = true;
            // CancelAsync throws InvalidOperationException unless this flag is set.
            backgroundWorker.WorkerSupportsCancellation = true;
            // DoWork runs on a thread-pool thread. ProgressChanged and RunWorkerCompleted are
            // raised through the synchronization context captured by RunWorkerAsync, so they run
            // on the UI thread when the task is started from one.
            backgroundWorker.DoWork += new DoWorkEventHandler(DoAsyncWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AsyncCompleted);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(AsyncProgressChanged);
        }

        /// <summary>
        /// Task that contains the task logic.
        /// It must be override in derived classes.
        /// </summary>
        /// <param name="sender">The object that fire the event.</param>
        /// <param name="e">Event args.</param>
        abstract protected void DoAsyncWork(object sender, DoWorkEventArgs e);
        /// <summary>
        /// Task that will be executed when the task is completed.
        /// </summary>
        /// <param name="sender">The object that fire the event.</param>
        /// <param name="e">Event args.</param>
        virtual protected void AsyncCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The event is signalled before the completion event is raised, so handlers already
            // see it set.
            syncEvent.Set();
            OnAsyncTaskCompleted(e);
        }

        /// <summary>
        /// Task that will be executed when the status of the task changes.
        /// </summary>
        /// <param name="sender">The object that fire the event.</param>
        /// <param name="e">Event args.</param>
        virtual protected void AsyncProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Check if we received a progress value
            var progress = e.UserState as int[];
            // Only an int[] UserState produces a progress event, and its first element is the
            // value forwarded. ReportProgress(int) leaves UserState null, so that call arrives
            // here as a status change with a null message.
            if (progress != null)
            {
                // Notify the progress change event to clients
                OnAsyncTaskProgressChanged(progress[0]);
            }
            // Else we receive a message
            else
            {
                // Notify the status change event to clients
                var stringProgress = e.UserState as string;
                // Any UserState that is not a string is forwarded as a null message.
                OnAsyncTaskStatusChanged(stringProgress);
            }
        }

        /// <summary>
        /// Asynchronous Task Completed Event.
        /// </summary>
        public event EventHandler<AsyncTaskCompletedEventArgs> AsyncTaskCompleted;
        /// <summary>
        /// Call the AsyncTaskCompleted event handler.
        /// </summary>
        /// <param name="e">The completion arguments of the background worker.</param>
        protected void OnAsyncTaskCompleted(RunWorkerCompletedEventArgs e)
        {
            if (AsyncTaskCompleted != null)
            {
                AsyncTaskCompletedEventArgs ev = null;

                // Cancellation is checked first because RunWorkerCompletedEventArgs.Result throws
                // when the run was cancelled or failed. Result is only read after both checks have
                // passed.
                if (e.Cancelled)
                {
                    ev = new AsyncTaskCompletedEventArgs(string.Empty, null, true);
                }
                else if (e.Error == null)
                {
                    // A single string is a copied path, as the file and folder tasks return. A
                    // two-element string[] is a path plus a folder name, as the deep zoom and
                    // Unity tasks return.
                    if (e.Result is string)
                    {
                        ev = new AsyncTaskCompletedEventArgs(e.Result.ToString(), e.Error, e.Cancelled);
                    }
                    else
                    {
                        var results = e.Result as string[];
                        // Any other Result leaves ev null. This includes null, when DoAsyncWork
                        // skipped the copy, and arrays of another length.
                        if (results != null && results.Length == 2)
                        {
                            ev = new AsyncTaskCompletedEventArgs(results[0], e.Error, e.Cancelled, results[1]);
                        }
                    }
                }
                else
                {
                    ev = new AsyncTaskCompletedEventArgs(string.Empty, e.Error, e.Cancelled);
                }
                // Raised even when ev is still null, so handlers must accept null arguments.
                AsyncTaskCompleted(this, ev);
            }
        }

        /// <summary>
        /// Asynchronous Task Progress Event.
        /// </summary>
        public event EventHandler<AsyncTaskProgressChangedEventArgs> AsyncTaskProgressChanged;
        /// <summary>
        /// Call the AsyncTaskProgressChanged event handler.
        /// </summary>
        /// <param name="progress">Progress value of the process</param>
        protected void OnAsyncTaskProgressChanged(int progress)
        {
            if (AsyncTaskProgressChanged != null)
            {
                var e = new AsyncTaskProgressChangedEventArgs(progress);
                AsyncTaskProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Asynchronous Task Status Event.
        /// </summary>
        public event EventHandler<AsyncTaskStatusChangedEventArgs> AsyncTaskStatusChanged;
        /// <summary>
        /// Call the AsyncTaskStatusChanged event handler.
        /// </summary>
        /// <param name="message">Status message of the process</param>
        protected void OnAsyncTaskStatusChanged(string message)
        {
            if (AsyncTaskStatusChanged != null)
            {
                var e = new AsyncTaskStatusChangedEventArgs(message);
                AsyncTaskStatusChanged(this, e);
            }
        }

        #region IAsyncTask Members

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is running; otherwise, <c>false</c>.
        /// </value>
        public bool IsRunning
        {
            get
            {
                CheckDisposed();
                return backgroundWorker.IsBusy;
            }
        }

        /// <summary>
        /// Run the task.
        /// </summary>
        /// <param name="args">Array of the task arguments.</param>
        public void DoTask(object[] args)
        {
            // RunWorkerAsync throws InvalidOperationException while a run is in progress, so each
            // instance runs one task at a time.
            backgroundWorker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Notify the progression of the task with a message and a value.
        /// </summary>
        /// <param name="progress">The value for progression.</param>
        /// <param name="message">The message to notify status.</param>
        public void ReportProgress(int progress, string message)
        {
            // The message becomes UserState, so this call reaches clients as a status change and
            // the value is not forwarded.
            backgroundWorker.ReportProgress(progress, message);
        }

        /// <summary>
        /// Notify the progression of the task.
        /// </summary>
        /// <param name="progress">The value for progression.</param>
        public void ReportProgress(int progress)
        {
            backgroundWorker.ReportProgress(progress);
        }

        /// <summary>
        /// Add resources into the task depedency list.
        /// </summary>
        /// <param name="strImageSourceTargetPath">The source/destination path of the resource.</param>
        public void AddDependency(string strImageSourceTargetPath)
        {
            // Reading Length throws FileNotFoundException if the file is absent, so call this only
            // after the copy has finished.
            FileInfo imageSourceTargetFi = new FileInfo(strImageSourceTargetPath);
            // An entry is a duplicate only when path, size and UTC write time all match. The same
            // path with a different size or time adds a second entry.
            var currRef = listResourceDependencies.Where(item => item.Length == imageSourceTargetFi.Length &&
                item.LastModificationDate == imageSourceTargetFi.LastWriteTimeUtc &&
                item.URI == strImageSourceTargetPath).FirstOrDefault();

            if (currRef == null)
                listResourceDependencies.Add(new ResourceDependencyDefinition(strImageSourceTargetPath, imageSourceTargetFi.Length, imageSourceTargetFi.LastWriteTimeUtc));
        }

        /// <summary>
        /// Cancel the task
        /// </summary>
        public void Cancel()
        {
            // This only sets CancellationPending; the run stops only where DoAsyncWork checks that
            // flag.
            CheckDisposed();
            backgroundWorker.CancelAsync();
        }
        
        #endregion

        /// <summary>
        /// Checks if the object is disposed. If it is it throws an ObjectDisposedException.
        /// </summary>
        protected void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Frees resources.
        /// </summary>
        public void Dispose()
        {
            // The flag is set in finally, so a failure while releasing still makes later calls
            // throw ObjectDisposedException. A second Dispose does nothing.
            try
            {
                if (!disposed)
                {
                    if (backgroundWorker != null)
                    {
                        // Removing a new delegate works because delegates compare equal by target
                        // and method.
                        backgroundWorker.DoWork -= new DoWorkEventHandler(DoAsyncWork);
                        backgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(AsyncCompleted);
                        backgroundWorker.ProgressChanged -= new ProgressChangedEventHandler(AsyncProgressChanged);
                        backgroundWorker.Dispose();
                    }
                    if (syncEvent != null)
                    {
                        syncEvent.Close();
                    }
                }
            }
            finally
            {
                disposed = true;
            }
        }

        #endregion
    }
}
