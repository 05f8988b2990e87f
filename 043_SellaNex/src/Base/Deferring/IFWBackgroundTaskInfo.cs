/*
 * Runs one keyed background job that any number of subscribers can share, and each subscriber
 * holds its own token with a result callback and a progress callback. GetCancellationToken
 * registers a subscriber, and TryStartTask launches the action on the given factory at most once.
 * ExecuteAction gives the action a monitor, and the monitor's progress is sent on to every token.
 * When the task ends or fails to start, each registered token gets one result, is unhooked and is
 * dropped from the list. The task is cancelled once the number of cancelled tokens reaches the
 * size of the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SellaNex.Events;
using SellaNex.Helpers;

namespace SellaNex.Base.Deferring
{
    [Obfuscation( Exclude = true, ApplyToMembers = true )]
    internal class IFWBackgroundTaskInfo<T> : IIFWBackgroundTaskInfo
    {
        /// <summary>
        /// The manager stores this info under this key. It is also given to each token and to
        /// process-info removal when the start fails.
        /// </summary>
        public string TaskId { get; private set; }
        /// <summary>
        /// Also used as the lock for every read and write of the subscriber list. The list is
        /// cleared after results are delivered.
        /// </summary>
        public List<IFWBackgroundTaskCancellationToken<T>> Tokens { get; private set; }

        private IFWBackgroundTaskStatus _status;
        public IFWBackgroundTaskStatus Status
        {
            get { return _status; }
            // Once ExecuteAction has created the monitor, every status assigned here is copied to
            // it as well.
            private set
            {
                _status = value;

                if ( _monitor != null )
                    _monitor.Status = value;
            }
        }

        private IFWBackgroundTaskAction<T> _action;
        /// <summary>
        /// Non-null means a start was attempted, and TryStartTask uses it as its one-time guard.
        /// Its token goes both to StartNew and to the monitor.
        /// </summary>
        private CancellationTokenSource _taskTokenSource;

        private IFWBackgroundTaskMonitor _monitor;
        /// <summary>
        /// This counter is never reset. It is compared against the current Tokens.Count in
        /// OnTokenCancelled.
        /// </summary>
        private int _cancelledTokensCount;

        public IFWBackgroundTaskInfo( string taskId, IFWBackgroundTaskAction<T> action )
        {
            TaskId = taskId;

            _action = action;

            Tokens = new List<IFWBackgroundTaskCancellationToken<T>>();
            Status = IFWBackgroundTaskStatus.Idle;
        }

        /// <summary>
        /// The lock keeps the add from interleaving with the loops over Tokens that deliver
        /// results, cancellations and progress.
        /// </summary>
        public IFWBackgroundTaskCancellationToken<T> GetCancellationToken( Action<IFWBackgroundTaskResult<T>> resultHandler, Action<long> progressHandler )
        {
            lock ( Tokens )
            {
                var refToken = new IFWBackgroundTaskCancellationToken<T>( TaskId, resultHandler, progressHandler );
                refToken.Cancelled += OnTokenCancelled;

                Tokens.Add( refToken );
                return refToken;
            }
        }

        public void TryStartTask( TaskFactory factory )
        {
            // Later subscribers attach to the run already started instead of launching another
            // one.
            if ( _taskTokenSource != null )
                return;

            _taskTokenSource = new CancellationTokenSource();

            try
            {
                // Passing the token to StartNew lets a cancellation made before the action starts
                // end the task as canceled. ContinueWith runs OnTaskFinished whether the task
                // completed, faulted or was canceled.
                var refTask = factory.StartNew( () => ExecuteAction( _taskTokenSource.Token ), _taskTokenSource.Token );
                refTask.ContinueWith( OnTaskFinished );
            }
            catch ( Exception exp )
            {
                NotifyStartFailed( exp );
            }
        }

        /// <summary>
        /// Clears the process infos for TaskId. It then sends each token a Failed result with
        /// default(T) and the start exception, without changing Status.
        /// </summary>
        private void NotifyStartFailed( Exception exp )
        {
            IFWProcessHelper.RemoveProcessInfos( TaskId );

            var refResult = new IFWBackgroundTaskResult<T>( IFWBackgroundTaskStatus.Failed, default( T ), exp );

            lock ( Tokens )
            {
                foreach ( var refToken in Tokens )
                {
                    if ( refToken.TaskCompletedHandler != null )
                        refToken.TaskCompletedHandler( refResult );

                    refToken.Cancelled -= OnTokenCancelled;
                }

                Tokens.Clear();
            }
        }

        /// <summary>
        /// Checks IsCanceled before IsFaulted before IsCompleted, because IsCompleted is also true
        /// for canceled and faulted tasks. GetBaseException unwraps the AggregateException to its
        /// innermost cause.
        /// </summary>
        private void OnTaskFinished( Task<T> task )
        {
            IFWBackgroundTaskResult<T> refResult = null;

            if ( task.IsCanceled )
            {
                Status = IFWBackgroundTaskStatus.Cancelled;
                refResult = new IFWBackgroundTaskResult<T>( IFWBackgroundTaskStatus.Cancelled, default( T ), null );
            }
            else if ( task.IsFaulted )
            {
                Status = IFWBackgroundTaskStatus.Failed;
                refResult = new IFWBackgroundTaskResult<T>( IFWBackgroundTaskStatus.Failed, default( T ), task.Exception.GetBaseException() );
            }
            else if ( task.IsCompleted )
            {
                Status = IFWBackgroundTaskStatus.Completed;
                refResult = new IFWBackgroundTaskResult<T>( IFWBackgroundTaskStatus.Completed, task.Result, null );
            }

            lock ( Tokens )
            {
                foreach ( var refToken in Tokens )
                {
                    if ( refToken.TaskCompletedHandler != null )
                        refToken.TaskCompletedHandler( refResult );

                    // Unhooking stops a token cancelled after completion from raising the counter
                    // or cancelling anything.
                    refToken.Cancelled -= OnTokenCancelled;
                }

                Tokens.Clear();
            }
        }

        /// <summary>
        /// Runs on a thread of the factory's scheduler. With a null action the task completes with
        /// default(T) and no monitor is created.
        /// </summary>
        private T ExecuteAction( CancellationToken token )
        {
            Status = IFWBackgroundTaskStatus.Running;

            if ( _action != null )
            {
                _monitor = new IFWBackgroundTaskMonitor( token );
                _monitor.ProgressChanged += OnTaskProgressChanged;

                return _action( _monitor );
            }

            return default( T );
        }

        /// <summary>
        /// Example: with three tokens, the first two cancellations bring the count to 1 and 2, and
        /// the third makes 3 equal Tokens.Count, so the source is cancelled. With a single token,
        /// one cancellation is enough.
        /// </summary>
        private void OnTokenCancelled( object sender, EventArgs eventArgs )
        {
            lock ( Tokens )
            {
                var refToken = sender as IFWBackgroundTaskCancellationToken<T>;
                refToken.Cancelled -= OnTokenCancelled;

                _cancelledTokensCount++;

                if ( Tokens.Count == _cancelledTokensCount )
                {
                    // Before TryStartTask has run there is no source, so reaching the count
                    // changes nothing.
                    if ( _taskTokenSource != null )
                    {
                        Status = IFWBackgroundTaskStatus.Cancelled;
                        _taskTokenSource.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Progress values go to every token that supplied a progress handler, while the list lock
        /// is held.
        /// </summary>
        private void OnTaskProgressChanged( object sender, IFWGenericEventArgs<long> args )
        {
            lock ( Tokens )
            {
                foreach ( var refToken in Tokens )
                {
                    if ( refToken.TaskProgressChangedHandler != null )
                        refToken.TaskProgressChangedHandler( args.Param );
                }
            }
        }
    }
}
