/*
 * Copies a source folder's files into a new, uniquely named folder under a destination, on a
 * background worker. The inherited Copy checks that the destination lies inside the project
 * resource folder and passes the source path and destination as a two-item array, which
 * DoAsyncWork unpacks. Files are picked by the ExtensionsFilter patterns, copied flat into the new
 * folder, reported as byte-based progress and recorded through AddDependency. The result string is
 * the created folder path. GetRenamePathOverride instead copies only the top-level files,
 * synchronously, into a new or uniquely renamed folder.
 */
using SellaNex.Composer.Contracts.Services;
using System.ComponentModel;
using System;
using System.IO;
using System.Collections.Generic;
using SellaNex.Composer.Utilities;


namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Provides copy capabilities when importing a content.
    /// </summary>
    public class AsyncFolderCopyTask : AbstractAsyncCopyTask
    {
        protected bool overwrite;

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncFolderCopyTask"/> class.
        /// </summary>
        /// <param name="projectResourceFolder">The source directory of the copy</param>
        public AsyncFolderCopyTask(string projectResourceFolder) : base(projectResourceFolder)
        {

        }

        /// <summary>
        /// Do the copy between folders.
        /// </summary>
        /// <param name="sender">badckground worker object.</param>
        /// <param name="e">contains arguments to do the copy.</param>
        override protected void DoAsyncWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as object[];
            // Replaced on every run so GetResourceDependencies reports only the files of the
            // latest copy.
            listResourceDependencies = new List<ResourceDependencyDefinition>();
            if (args != null)
            {
                string strSourcePath = args[0] as string;
                string strDestinationFolder = args[1] as string;
                var copiedFiles = new List<FileInfo>();

                if (strSourcePath != null)
                {
                    var sourceDirInfo = new DirectoryInfo(strSourcePath);

                    if (strDestinationFolder != null)
                    {
                        // The new folder takes the source folder's own name, e.g. source
                        // C:\In\Pics and destination C:\Res give C:\Res\Pics.
                        string strNewFolderPath = Path.Combine(strDestinationFolder, sourceDirInfo.Name);


                        if (!Directory.Exists(strNewFolderPath))
                        {
                            Directory.CreateDirectory(strNewFolderPath);
                        }
                        else
                        {
                            // If that folder exists, MakeUnique tries Pics_1, Pics_2 and so on,
                            // and the first free name is created.
                            strNewFolderPath = MakeUnique(strNewFolderPath).FullName;
                            Directory.CreateDirectory(strNewFolderPath);
                        }

                        var directory = new DirectoryInfo(strSourcePath);

                        Int64 totalSize = 0;

                        // ExtensionsFilter must be set before the run; each entry is a wildcard
                        // search pattern such as *.png applied to the whole source tree. All
                        // matches are gathered first so the total byte count is known before
                        // copying starts.
                        foreach (var regexExt in this.ExtensionsFilter)
                        {
                            var files = directory.GetFiles(regexExt, SearchOption.AllDirectories);

                            foreach (FileInfo file in files)
                            {
                                if ((file.Attributes & FileAttributes.Directory) == 0)
                                {
                                    copiedFiles.Add(file);
                                    totalSize += file.Length;
                                }
                            }
                        }

                        Int64 sizeProgress = 0;

                        foreach (FileInfo file in copiedFiles)
                        {
                            try
                            {
                                // Progress is the share of bytes already copied, reported before
                                // each file: with 400 bytes in total and 100 copied, 100*100/400
                                // gives 25. A zero total reports 0 rather than dividing by zero.
                                int progress = totalSize > 0 ? Convert.ToInt32(sizeProgress * 100 / totalSize) : 0;
                                ReportProgress(progress);

                                // Subfolder structure is not kept: every file lands directly in
                                // the new folder, and a name already used there becomes
                                // name_1.ext, name_2.ext and so on.
                                var pathCopieddFi = MakeUniqueFile(Path.Combine(strNewFolderPath, file.Name));

                                string pathCopiedFile = pathCopieddFi.FullName;
                                File.Copy(file.FullName, pathCopiedFile, true);

                                AddDependency(pathCopiedFile);
                            }
                            catch (Exception ex)
                            {
                                // A failing file is logged and skipped so the remaining files are
                                // still copied and the task still completes.
                                Logger.Error("Exception catched when coping the file " + file.Name + " Exception =" + ex.Message);
                            }

                            // Counted even when the copy failed so later progress values stay
                            // measured against the same total.
                            sizeProgress += file.Length;
                        }

                        // A plain string result is what OnAsyncTaskCompleted passes on as the
                        // completed path.
                        e.Result = strNewFolderPath;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first free file path: if a.png is already present it tries a_1.png, then
        /// a_2.png.
        /// </summary>
        protected FileInfo MakeUniqueFile(string path)
        {
            string directory = Path.GetDirectoryName(path);
            string filein = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            int indice = 1;
            while (true)
            {
                if (!File.Exists(path))
                {
                    return new FileInfo(path);
                }
                if (directory != null)
                {
                    path = Path.Combine(directory, filein + "_" + indice + extension);
                }
                indice++;
            }
        }

        /// <summary>
        /// Folder form of the same scheme, keeping the parent path and appending _1, _2 to the last
        /// folder name.
        /// </summary>
        protected DirectoryInfo MakeUnique(string path)
        {

            string strFolderName = new DirectoryInfo(path).Name;

            string strFatherPath = Directory.GetParent(path).FullName;

            int indice = 1;
            while (true)
            {
                if (!Directory.Exists(path))
                {
                    return new DirectoryInfo(path);
                }
                path = Path.Combine(strFatherPath, strFolderName + "_" + indice);
                indice++;
            }
        }

        #endregion

        /// <summary>
        /// Gets correct target complete unique path of the folder.
        /// </summary>
        /// <param name="strOldFoldername">The old path of the folder.</param>
        /// <param name="strNewFoldername">The new path of the folder.</param>
        /// <returns>complete unique path</returns>
        protected override string GetRenamePathOverride(string strOldFoldername, string strNewFoldername)
        {
            DirectoryInfo sourceDir = new DirectoryInfo(strOldFoldername);

            // Unlike DoAsyncWork, this ignores ExtensionsFilter, copies no subfolders and records
            // no dependencies.
            if (!Directory.Exists(strNewFoldername))
            {
                Directory.CreateDirectory(strNewFoldername);
            }
            else
            {
                strNewFoldername = MakeUnique(strNewFoldername).FullName;
                Directory.CreateDirectory(strNewFoldername);
            }

            FileInfo[] files = sourceDir.GetFiles();
            foreach (FileInfo file in files)
            {
                string strNewFilePath = MakeUniqueFile(System.IO.Path.Combine(strNewFoldername, file.Name)).FullName;
                file.CopyTo(strNewFilePath, false);
            }

            // The returned value is the folder actually created, which can differ from the
            // requested name.
            return strNewFoldername;
        }

        /// <summary>
        /// Gets the resource dependencies of the folder.
        /// </summary>
        /// <returns>The  list of the dependencies.</returns>
        public override List<ResourceDependencyDefinition> GetResourceDependencies()
        {
            return listResourceDependencies;
        }

        /// <summary>
        /// Determines whether this instance has subdirectories.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has subdirectories; otherwise, <c>false</c>.
        /// </returns>
        public override bool HasSubdirectory()
        {
            return false;
        }
    }


}
