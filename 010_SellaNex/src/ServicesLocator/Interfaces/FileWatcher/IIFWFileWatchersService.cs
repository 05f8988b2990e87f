namespace SellaNex.ServicesLocator.Interfaces.FileWatcher
{
    /// <summary>
    /// Defines structure for FileWatchers Service
    /// </summary>
    public interface IIFWFileWatchersService : IIFWService
    {
        /// <summary>
        /// Exposes a FileWatcher
        /// </summary>
        /// <param name="targetPath">path to directory to watch</param>
        /// <returns>file watcher</returns>
        IFWFileWatcher GetFileWatcher(string targetPath);
    }
}
