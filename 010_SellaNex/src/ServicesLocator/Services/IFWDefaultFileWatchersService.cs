using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.ServicesLocator.Services
{
    public class IFWDefaultFileWatchersService : IIFWFileWatchersService
    {
        public IFWFileWatcher GetFileWatcher(string targetPath)
        {
            // Detect the nature of the path (Relative or URI).
            Uri workUri = new Uri(targetPath, UriKind.RelativeOrAbsolute);
            string path;

            if (workUri.IsAbsoluteUri)
            {
                path = workUri.LocalPath;
            }
            else
            {
                path = workUri.OriginalString;
            }

            // Ensure the path exist at its location.
            if (!Directory.Exists(path) && !File.Exists(path))
            {
                IFWLoggerHelper.WriteWarningEntry(null, String.Format("Can't find directory or file to be watch '{0}'.", path), IFWLogPriority.Medium);
                // Callers must handle a null result for paths that do not exist.
                return null;
            }

            // Ensure not already have a watcher for the same path, if
            // so return the existing one.
            foreach (IFWFileWatcher refWatcher in m_refFileWatchers.ToList())
            {
                // A path under an existing watcher that includes subdirectories reuses that
                // watcher. The prefix must end at a directory separator, so "C:\a" does not match "C:\ab".
                if (path == refWatcher.InternalFileWatcher.Path || path.StartsWith(refWatcher.InternalFileWatcher.Path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar) && refWatcher.InternalFileWatcher.IncludeSubdirectories)
                    return refWatcher;
            }

            // Else create a new one (to the desired location).
            var result = new IFWFileWatcher(path);

            // Store into the lists.
            m_refFileWatchers.Add(result);

            // Hook-up the desired way to dispose the watcher.
            result.Disposed += new EventHandler(OnWatcherDisposed);

            return result;
        }

        private void OnWatcherDisposed(object sender, EventArgs eventArgs)
        {
            var watcher = sender as IFWFileWatcher;

            m_refFileWatchers.Remove(watcher);
        }

        protected List<IFWFileWatcher> m_refFileWatchers = new List<IFWFileWatcher>();
    }
}
