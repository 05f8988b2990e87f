/*
 * Keeps a concurrent registry of background task infos keyed by task id. It also provides three
 * lazily created task factories whose schedulers cap concurrency by processor count. Both start
 * methods join or create the info for an id, register a new token and ask the info to start.
 * GetOrAdd returns an existing entry, so a second call with the same id attaches to the run
 * already registered and its action is not used. Entries stay until RemoveBackgroundTaskInfo
 * removes them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Environment = System.Environment;
using SellaNex.Helpers;

namespace SellaNex.Base.Deferring
{
    public static class IFWTaskManager
    {
        private static readonly ConcurrentDictionary<string, IIFWBackgroundTaskInfo> _backgroundTasksInfos = new ConcurrentDictionary<string, IIFWBackgroundTaskInfo>();

        private static TaskFactory _imageTaskFactory;
        public static TaskFactory ImageTaskFactory
        {
            get
            {
                if ( _imageTaskFactory == null )
                {
                    // One slot per processor, e.g. 8 on an 8-core machine.
                    var refTasksScheduler = new IFWLimitedConcurrencyTaskScheduler( Environment.ProcessorCount );
                    _imageTaskFactory = new TaskFactory( refTasksScheduler );
                }

                return _imageTaskFactory;
            }
        }

        private static TaskFactory _externalProcessTaskFactory;
        public static TaskFactory ExternalProcessTaskFactory
        {
            get
            {
                if ( _externalProcessTaskFactory == null )
                {
                    // Processor count minus two, but at least one: 8 cores give 6, and 2 cores
                    // give 1.
                    var refTasksScheduler = new IFWLimitedConcurrencyTaskScheduler( Math.Max( Environment.ProcessorCount - 2, 1 ) );
                    _externalProcessTaskFactory = new TaskFactory( refTasksScheduler );
                }

                return _externalProcessTaskFactory;
            }
        }

        private static TaskFactory _backgroundTaskFactory;
        public static TaskFactory BackgroundTaskFactory
        {
            get
            {
                if ( _backgroundTaskFactory == null )
                {
                    // Processor count minus one, but at least one: 8 cores give 7, and 1 core
                    // gives 1.
                    var refTasksScheduler = new IFWLimitedConcurrencyTaskScheduler( Math.Max( Environment.ProcessorCount - 1, 1 ) );
                    _backgroundTaskFactory = new TaskFactory( refTasksScheduler );
                }

                return _backgroundTaskFactory;
            }
        }

        internal static void RemoveBackgroundTaskInfo( string taskId )
        {
            IIFWBackgroundTaskInfo refTaskInfo;
            _backgroundTasksInfos.TryRemove( taskId, out refTaskInfo );
        }

        public static IFWBackgroundTaskCancellationToken<T> StartNewBackgroundTask<T>( string taskId, IFWBackgroundTaskAction<T> action, Action<IFWBackgroundTaskResult<T>> resultHandler = null, Action<long> progressHandler = null )
        {
            // If the id is already registered with a different T, the as cast yields null and the
            // next call throws NullReferenceException.
            var refBackgroundTaskInfo = _backgroundTasksInfos.GetOrAdd( taskId, id => new IFWBackgroundTaskInfo<T>( id, action ) ) as IFWBackgroundTaskInfo<T>;

            var refToken = refBackgroundTaskInfo.GetCancellationToken( resultHandler, progressHandler );
            refBackgroundTaskInfo.TryStartTask( BackgroundTaskFactory );

            return refToken;
        }

        public static IFWBackgroundTaskCancellationToken<T> StartNewTask<T>( string taskId, IFWBackgroundTaskAction<T> action, Action<IFWBackgroundTaskResult<T>> resultHandler = null, Action<long> progressHandler = null )
        {
            var refBackgroundTaskInfo = _backgroundTasksInfos.GetOrAdd( taskId, id => new IFWBackgroundTaskInfo<T>( id, action ) ) as IFWBackgroundTaskInfo<T>;

            var refToken = refBackgroundTaskInfo.GetCancellationToken( resultHandler, progressHandler );
            // Uses the default Task.Factory, so none of the processor-based limits above apply.
            refBackgroundTaskInfo.TryStartTask( Task.Factory );

            return refToken;
        }
    }
}
