/*
 * Deletes a file or a folder only when it lies inside a given project resource folder. Each method
 * returns true only when the delete call completes. Both methods refuse a blank resource folder
 * with a warning, check that the path exists, then test containment with
 * IFWFileHelper.IsPathIncluded and log a warning when the path is outside. They differ on failure:
 * exceptions while deleting a file are swallowed silently, while exceptions while deleting a
 * folder are logged as errors.
 */
using System;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Services
{
    using IO = System.IO;

    public class FileService : IFileService, IIFWService, IIFWServicesClient
    {
        #region IIFWServicesClient
        public IIFWServicesLocator ServicesLocator { get; set; }
        #endregion

        #region Public Methods

        public bool DeleteFile(string path, string projectResourceFolder)
        {
            // A null, empty or whitespace resource folder returns false before the path itself is
            // examined.
            if (String.IsNullOrWhiteSpace(projectResourceFolder))
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Can't delete a file without knowing the current project resource folder.", IFWLogPriority.Low);
                return false;
            }

            // A missing file skips the try block and falls through to the final false without any
            // log entry.
            if (IO.File.Exists(path))
            {
                try
                {
                    // Only files inside the current project resource folder may be deleted.
                    bool isPathIncluded = IFWFileHelper.IsPathIncluded(projectResourceFolder, path);
                    if(!isPathIncluded)
                    {
                        IFWLoggerHelper.WriteWarningEntry(null, "Can't delete a file that isn't in project resource folder. (Project resource folder='" + projectResourceFolder + "' - File='" + path + "')", IFWLogPriority.Low);
                        return false;
                    }

                    // Reaching this call means the file exists and sits under the resource folder;
                    // only a completed delete returns true.
                    IO.File.Delete(path);
                    return true;
                }
                catch (Exception)
                {
                }
            }
            // Reached when the file does not exist, or when the containment check or the deletion
            // throws, because the empty catch block records nothing.
            return false;
        }

        public bool DeleteFolder(string path, string projectResourceFolder)
        {
            if (String.IsNullOrWhiteSpace(projectResourceFolder))
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Can't delete a folder without knowing the current project resource folder.", IFWLogPriority.Low);
                return false;
            }

            if (IO.Directory.Exists(path))
            {
                try
                {
                    // Only folders inside the current project resource folder may be deleted.
                    bool isPathIncluded = IFWFileHelper.IsPathIncluded(projectResourceFolder, path);
                    if (!isPathIncluded)
                    {
                        IFWLoggerHelper.WriteWarningEntry(null, "Can't delete a folder that isn't in project resource folder. (Project resource folder='" + projectResourceFolder + "' - Folder to delete='" + path + "')", IFWLogPriority.Low);
                        return false;
                    }

                    // The true argument deletes all contents recursively. A failure such as a
                    // locked file is logged and yields false, although part of the tree may
                    // already have been removed by then.
                    IO.Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't delete folder='" + path + "') ", ex, IFWLogPriority.Low);
                    return false;
                }
                return true;
            }

            // A folder that does not exist returns false without logging.
            return false;
        }

        #endregion
    }
}
