using SellaNex.Composer.Contracts.Services;
using System;
using System.Collections.Generic;
using SellaNex.Composer.Utilities;
using SellaNex.IO;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Abstract class for async copy between folder.
    /// </summary>
    public abstract class AbstractAsyncCopyTask : AbstractAsyncTask, IAsyncCopyTask
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractAsyncCopyTask"/> class.
        /// </summary>
        /// <param name="projectResourceFolder">The source folder that contains the resource to copy.</param>
        public AbstractAsyncCopyTask(string projectResourceFolder)
        {
            // Root folder that every destination passed to Copy and GetRenamePath must lie under.
            this.CurrentProjectResourceFolder = projectResourceFolder;
        }

        #region IAsyncCopyTask Members
        /// <summary>
        /// Gets or sets the current project resource folder.
        /// </summary>
        /// <value>
        /// The source folder that contains the resource to copy.
        /// </value>
        public string CurrentProjectResourceFolder
        { get; set; }

        /// <summary>
        /// Copy a file.
        /// </summary>
        /// <param name="strFilename">Source path of the file.</param>
        /// <param name="destinationFolder">Folder of the destination of the file.</param>
        public virtual void Copy(string strFilename, string destinationFolder)
        {
            // An empty source is also rejected with ArgumentNullException. An empty destination
            // passes here and is left to the IsPathIncluded check.
            if (String.IsNullOrEmpty(strFilename))
                throw new ArgumentNullException("strFilename");
            if (destinationFolder == null)
                throw new ArgumentNullException("destinationFolder");

            // Validation runs on the caller's thread before the worker starts, so a bad
            // destination throws to the caller instead of arriving as a completion error.
            bool isValide = IFWFileHelper.IsPathIncluded(CurrentProjectResourceFolder, destinationFolder);

            if (!isValide)
                throw new InvalidOperationException("Can't copy a file outside project directory. (Source='" + strFilename + "', DesitnationFolder='" + destinationFolder + "')");

            // DoAsyncWork reads these arguments by index, so the order is always source first,
            // then destination folder.
            backgroundWorker.RunWorkerAsync(new object[] { strFilename, destinationFolder });
        }

        /// <summary>
        /// Gets correct target complete unique path of the source.
        /// </summary>
        /// <param name="strOldPath">The old path of the source.</param>
        /// <param name="strNewPath">The new path of the source.</param>
        /// <returns>complete unique path</returns>
        public string GetRenamePath(string strOldPath, string strNewPath)
        {
            if (String.IsNullOrEmpty(strOldPath))
                throw new ArgumentNullException("strOldPath");
            if (strNewPath == null)
                throw new ArgumentNullException("strNewPath");

            bool isValide = IFWFileHelper.IsPathIncluded(CurrentProjectResourceFolder, strNewPath);

            if (!isValide)
                throw new InvalidOperationException("Can't copy a file outside project directory. (Source='" + strOldPath + "', Desitnation='" + strNewPath + "')");

            // The override copies synchronously on the caller's thread, so no progress or
            // completion events are raised for it.
            return GetRenamePathOverride(strOldPath, strNewPath);
        }


        /// <summary>
        /// extension allowed for the resource copy
        /// </summary>
        public string[] ExtensionsFilter
        {
            // The folder task uses each entry as a Directory.GetFiles search pattern, such as
            // "*.png". It must be set before that task runs.
            get;
            set;
        }

        /// <summary>
        /// Gets a unique path of the source.
        /// </summary>
        /// <param name="strOldPath">The old path of the source.</param>
        /// <param name="strNewPath">The new path of the source.</param>
        abstract protected string GetRenamePathOverride(string strOldPath, string strNewPath);
        #endregion

        /// <summary>
        /// Gets the resource dependencies.
        /// </summary>
        /// <returns>The list of resource dependencies.</returns>
        public abstract List<ResourceDependencyDefinition> GetResourceDependencies();

        /// <summary>
        /// Determines whether this instance imports a copy which has subdirectories.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has subdirectories; otherwise, <c>false</c>.
        /// </returns>
        public abstract bool HasSubdirectory();
    }
}
