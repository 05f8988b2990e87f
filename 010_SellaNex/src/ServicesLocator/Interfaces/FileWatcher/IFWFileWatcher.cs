/*
 * Wraps a FileSystemWatcher over a path and all its subdirectories, watching for changes to names,
 * size, write time and creation time. It re-raises the watcher's Changed, Created, Deleted and
 * Renamed events with this wrapper as sender. Watching starts inside the constructor. The inner
 * watcher raises events on thread-pool threads, so subscribers run there. Dispose detaches the
 * Created, Deleted and Renamed handlers, disposes and nulls the inner watcher, then calls the base
 * Dispose.
 */
using System.IO;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.ServicesLocator.Interfaces.FileWatcher
{
    public class IFWFileWatcher : IFWViewModel
    {
        /// <summary>
        /// Returns null once Dispose has run.
        /// </summary>
        public FileSystemWatcher InternalFileWatcher{ get { return m_refWatcher; }}

        public IFWFileWatcher(string path)
        {
            // The path must name an existing directory, or the FileSystemWatcher constructor
            // throws ArgumentException.
            m_refWatcher = new FileSystemWatcher(path);

            m_refWatcher.IncludeSubdirectories = true;
            m_refWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            m_refWatcher.EnableRaisingEvents = true;

            // Attach event.
            m_refWatcher.Changed += OnFileWatcherChanged;
            m_refWatcher.Created += OnFileWatcherCreated;
            m_refWatcher.Deleted += OnFileWatcherDeleted;
            m_refWatcher.Renamed += OnFileWatcherRenamed;
        }

        #region Events

        public event FileSystemEventHandler Created;
        protected void RaiseCreated(FileSystemEventArgs args)
        {
            // Without this check, raising the event with no subscribers would throw
            // NullReferenceException.
            if (Created != null)
                Created(this, args);
        }

        public event FileSystemEventHandler Deleted;
        protected void RaiseDeleted(FileSystemEventArgs args)
        {
            if (Deleted != null)
                Deleted(this, args);
        }

        public event FileSystemEventHandler Changed;
        protected void RaiseChanged(FileSystemEventArgs args)
        {
            if (Changed != null)
                Changed(this, args);
        }

        public event RenamedEventHandler Renamed;
        protected void RaiseRenamed(RenamedEventArgs args)
        {
            if (Renamed != null)
                Renamed(this, args);
        }

        #endregion

        protected void OnFileWatcherRenamed(object sender, RenamedEventArgs e)
		{
			RaiseRenamed(e);
		}

        protected void OnFileWatcherCreated(object sender, FileSystemEventArgs e)
        {
            RaiseCreated(e);
        }

        protected void OnFileWatcherDeleted(object sender, FileSystemEventArgs e)
        {
            RaiseDeleted(e);
        }

        public override void Dispose()
        {
            if (m_refWatcher != null)
            {
                // Detach event.
                m_refWatcher.Created -= OnFileWatcherCreated;
                m_refWatcher.Deleted -= OnFileWatcherDeleted;
				m_refWatcher.Renamed -= OnFileWatcherRenamed;
				
                // The inner watcher is released before the base Dispose, so it relays no more
                // events once the wrapper is torn down.
                m_refWatcher.Dispose();
                m_refWatcher = null;
            }

            base.Dispose();
        }

        private void OnFileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            RaiseChanged(e);
        }

        protected FileSystemWatcher m_refWatcher;
    }
}
