using SellaNex.Composer.Contracts.Services;
using System.ComponentModel;
using System;
using System.IO;
using System.Collections.Generic;


namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Provides copy capabilities when importing DeepZoom.
    /// </summary>
    public class AsyncDeepZoomCopyTask : AbstractAsyncCopyTask
    {
        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncDeepZoomCopyTask"/> class.
        /// </summary>
        /// <param name="projectResourceFolder">the directory of the copy</param>
        public AsyncDeepZoomCopyTask(string projectResourceFolder) : base(projectResourceFolder)
        {
            
        }

        /// <summary>
        /// Do the copy between folders of the deepzoom and all its subfolder.
        /// </summary>
        /// <param name="sender">badckground worker object.</param>
        /// <param name="e">contains arguments to do the copy.</param>
        override protected void DoAsyncWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as object[];
            // A fresh list on every run means GetResourceDependencies only reflects the most
            // recent run.
            listResourceDependencies = new List<ResourceDependencyDefinition>();
            if (args != null)
            {
                string strSourcePath = args[0] as string;
                string strDestinationFolder = args[1] as string;

                if (strSourcePath != null)
                {
                    var dispatcherFi = new FileInfo(strSourcePath);
                    string strDeepZoomname = Path.GetFileNameWithoutExtension(dispatcherFi.Name);

                    if (strDestinationFolder != null && Directory.Exists(strDestinationFolder))
                    {
                        // The dispatch file and both subfolders take the unique folder's name.
                        // Example: if "Map" exists, the result is Map_1/Map_1.dzi with Map_1_files
                        // and Map_1_images.
                        var newDir = MakeUniqueFolder(strDestinationFolder, strDeepZoomname);
                        strDestinationFolder = newDir.FullName;
                        strDeepZoomname = newDir.Name;
                        Directory.CreateDirectory(strDestinationFolder);

                        // The source extension is kept, so an .xml dispatch file stays .xml.
                        string dispatchCopypath = System.IO.Path.Combine(strDestinationFolder, strDeepZoomname + dispatcherFi.Extension);

                        // Copy the dispatch file
                        File.Copy(strSourcePath, dispatchCopypath, true);


                        // Check if folders with content are present and copy them
                        if (dispatcherFi.DirectoryName != null)
                        {
                            // Tiles are expected in "<base>_files" beside the dispatch file. The
                            // folder is optional and its contents are recorded as dependencies.
                            string strSourceSubFolder = System.IO.Path.Combine(dispatcherFi.DirectoryName, 
                                System.IO.Path.GetFileNameWithoutExtension(dispatcherFi.Name) + "_files");

                            if (Directory.Exists(strSourceSubFolder))
                            {
                                string destSubFolder = System.IO.Path.Combine(strDestinationFolder, strDeepZoomname + "_files");
                                CopyFolder(strSourceSubFolder, destSubFolder);
                            }

                            // An optional "<base>_images" folder is copied the same way.
                            string strSourceImagesSubFolder = System.IO.Path.Combine(dispatcherFi.DirectoryName,
                                System.IO.Path.GetFileNameWithoutExtension(dispatcherFi.Name) + "_images");

                            if (Directory.Exists(strSourceImagesSubFolder))
                            {
                                string destSubFolder = System.IO.Path.Combine(strDestinationFolder, strDeepZoomname + "_images");
                                CopyFolder(strSourceImagesSubFolder, destSubFolder);
                            }
                        }

                        // Path of the copied dispatch file and the unique folder name, matching
                        // the two-element case in OnAsyncTaskCompleted. The dispatch file itself
                        // is not recorded as a dependency.
                        e.Result = new string[] { dispatchCopypath, newDir.Name };
                    }
                }
            }
        }

        /// <summary>
        /// Copy a the tree of a folder and its subfolder.
        /// </summary>
        /// <param name="sourceFolder">Source folder to be copied</param>
        /// <param name="destFolder">Folder in which sourcefolder is copied</param>
        public void CopyFolder(string sourceFolder, string destFolder)
        {
            // File.Copy does not overwrite here, so an existing file at the destination throws
            // IOException. Every copied file is recorded as a dependency, and subfolders are
            // copied recursively.
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                File.Copy(file, dest);
                AddDependency(dest);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        #endregion

        /// <summary>
        /// Gets correct target complete unique path of the Deepzoom.
        /// </summary>
        /// <param name="strOldDeepzoomname">The old path of the deepzoom.</param>
        /// <param name="strNewDeepzoomname">The new path of the deepzoom.</param>
        /// <returns>complete unique path of the image dzi file</returns>
        protected override string GetRenamePathOverride(string strOldDeepzoomname, string strNewDeepzoomname)
        {
            // Stays empty when the source folder has no .xml or .dzi file.
            string pathCopiedFile = "";

            string strSourceDir = Path.GetDirectoryName(strOldDeepzoomname);
            DirectoryInfo dirSource = new DirectoryInfo(strSourceDir);

            // The unique folder is chosen in the new location, using the new name without its
            // extension.
            var dirDest = MakeUniqueFolder(Path.GetDirectoryName(strNewDeepzoomname), Path.GetFileNameWithoutExtension(strNewDeepzoomname));

            string strDestinationFolder = dirDest.FullName;

            Directory.CreateDirectory(strDestinationFolder);


            FileInfo[] files = dirSource.GetFiles();
            // Every top-level file of the source folder is copied, not only the dispatch file.
            foreach (FileInfo file in files)
            {
                // Check if it is a dzi file, rename it and move it
                if (file.Extension == ".xml" || file.Extension == ".dzi")
                {
                    // The file keeps its source name; only the containing folder takes the new
                    // name. With several .xml or .dzi files, the last one enumerated is returned.
                    string dzipath = System.IO.Path.Combine(strDestinationFolder, file.Name);
                    pathCopiedFile = dzipath;
                    File.Copy(file.FullName, dzipath);
                }
                // Else just copy the file without renaming
                else
                {
                    string dzifile = System.IO.Path.Combine(strDestinationFolder, file.Name);
                    file.CopyTo(dzifile,false);
                }

            }

            // Check if folders with content are present and copy them
            FileInfo sourceFileInfo = new FileInfo(strOldDeepzoomname);
            if ( sourceFileInfo.DirectoryName != null)
            {
                string sourceSubfolder = Path.Combine(sourceFileInfo.DirectoryName, 
                    Path.GetFileNameWithoutExtension(sourceFileInfo.Name) + "_files");

                if (Directory.Exists(sourceSubfolder))
                {
                    // Subfolders keep their source names, unlike DoAsyncWork, which renames them
                    // after the new folder.
                    CopyFolder(sourceSubfolder, Path.Combine(strDestinationFolder, Path.GetFileName(sourceSubfolder)));
                }

                string sourceSubfolder2 = Path.Combine(sourceFileInfo.DirectoryName,
                    Path.GetFileNameWithoutExtension(sourceFileInfo.Name) + "_images");

                if (Directory.Exists(sourceSubfolder2))
                {
                    CopyFolder(sourceSubfolder2, Path.Combine(strDestinationFolder, Path.GetFileName(sourceSubfolder2)));
                }
            }

            // Tile files copied here are added to the list left by the last DoAsyncWork run,
            // because this path does not reset it.
            return pathCopiedFile;

        }


        /// <summary>
        /// Gets the resource dependencies of the DeepZoom.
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
            // Always true for this task.
            return true;
        }

        /// <summary>
        /// Make a Folder unique if it's already exist.
        /// </summary>
        /// <param name="strDestinationFolder">path of the folder to rename</param>
        /// <param name="strFolderName">name of the folder to rename</param>
        /// <returns>a unique folder path</returns>
        protected DirectoryInfo MakeUniqueFolder(string strDestinationFolder, string strFolderName)
        {
            // Returns the first free path among name, name_1, name_2 and so on, without creating
            // it.
            string path = System.IO.Path.Combine(strDestinationFolder, strFolderName);

            int indice = 1;
            while (true)
            {
                if (!Directory.Exists(path))
                {
                    return new DirectoryInfo(path);
                }
                path = System.IO.Path.Combine(strDestinationFolder, strFolderName + "_" + indice);
                indice++;
            }
        }

    }
}
