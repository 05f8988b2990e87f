using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;


namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Provides copy capabilities when importing Unity Application.
    /// </summary>
    public class AsyncUnityApplicationCopyTask : AbstractAsyncCopyTask
    {
        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncUnityApplicationCopyTask"/> class.
        /// </summary>
        /// <param name="projectResourceFolder">the directory of the copy</param>
        public AsyncUnityApplicationCopyTask(string projectResourceFolder) : base(projectResourceFolder)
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
            // A fresh list on every run means GetResourceDependencies only reflects the most
            // recent run.
            listResourceDependencies = new List<ResourceDependencyDefinition>();

            if (args != null)
            {
                string strSourcePath = args[0] as string;
                string strDestinationFolder = args[1] as string;

                if (strSourcePath != null)
                {
                    var uapplicationFi = new FileInfo(strSourcePath);
                    string strUnityApplicationname = Path.GetFileNameWithoutExtension(uapplicationFi.Name);

                    // When the destination folder is missing, nothing is copied and Result stays
                    // null, so completion handlers receive null arguments.
                    if (strDestinationFolder != null && Directory.Exists(strDestinationFolder))
                    {
                        // The application file, the exe and the data folder all take the unique
                        // folder's name so they stay matched. Example: if "Game" exists, the
                        // folder is "Game_1", holding Game_1.ifu, Game_1.exe and Game_1_Data.
                        var newDir = MakeUniqueFolder(strDestinationFolder, strUnityApplicationname);
                        strDestinationFolder = newDir.FullName;
                        strUnityApplicationname = newDir.Name;
                        Directory.CreateDirectory(strDestinationFolder);



                        string ifuCopypath = System.IO.Path.Combine(strDestinationFolder, strUnityApplicationname + uapplicationFi.Extension);

                        // Overwrite is allowed because the target folder was just chosen not to
                        // exist.
                        File.Copy(strSourcePath, ifuCopypath, true);

                        // Copy the exe next to the application file
                        string exe = System.IO.Path.GetDirectoryName(strSourcePath) + "\\" + System.IO.Path.GetFileNameWithoutExtension(uapplicationFi.Name) + ".exe";
                        // The exe must sit beside the source with the same base name. If it is
                        // absent, File.Copy throws and the run ends with an error.
                        string exeCopypath = System.IO.Path.Combine(strDestinationFolder, strUnityApplicationname + ".exe");
                        File.Copy(exe, exeCopypath, true);
                        // Only the exe and the data files are recorded as dependencies. The copied
                        // application file is reported through Result instead.
                        AddDependency(exeCopypath);

                        // Check if Data exist and copy it
                        if (uapplicationFi.DirectoryName != null)
                        {
                            // The data folder, "<base>_Data" beside the source, is optional.
                            // Without it only the application file and the exe are copied.
                            string strSourceDataFolder = System.IO.Path.Combine(uapplicationFi.DirectoryName,
                                                                           System.IO.Path.GetFileNameWithoutExtension(uapplicationFi.Name) + "_Data");

                            if (Directory.Exists(strSourceDataFolder))
                            {
                                string destDataFolder = System.IO.Path.Combine(strDestinationFolder, strUnityApplicationname + "_Data");
                                CopyFolder(strSourceDataFolder, destDataFolder);
                            }
                        }

                        // Path of the copied application file and the unique folder name, matching
                        // the two-element case in OnAsyncTaskCompleted.
                        e.Result = new string[] { ifuCopypath, newDir.Name };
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
        /// Gets correct target complete unique path of the unityApplication.
        /// </summary>
        /// <param name="strOldUnityApplicationname">The old path of the UnityApplication.</param>
        /// <param name="strNewUnityApplicationname">The new path of the UnityApplication.</param>
        /// <returns>complete unique path of the .ifu file</returns>
        protected override string GetRenamePathOverride(string strOldUnityApplicationname, string strNewUnityApplicationname)
        {
            // Stays empty when the source folder has no .ifu file.
            string pathCopiedFile = "";

            string strSourceDir = Path.GetDirectoryName(strOldUnityApplicationname);
            var dirSource = new DirectoryInfo(strSourceDir);
            string strNewUnityApplicationnameWithoutExt = Path.GetFileNameWithoutExtension(strNewUnityApplicationname);
            // The unique folder is chosen in the new location, using the new name without its
            // extension.
            var targetDir = MakeUniqueFolder(Path.GetDirectoryName(strNewUnityApplicationname),
                strNewUnityApplicationnameWithoutExt);
            string strDestinationFolder = targetDir.FullName;

            Directory.CreateDirectory(strDestinationFolder);

            // Find the name of the exe
            FileInfo[] files = dirSource.GetFiles();
            // The first .exe in the source folder names the data folder searched for below, not
            // the application file's own name.
            string exeName = "";
            foreach (FileInfo file in files)
            {
                if (file.Extension == ".exe")
                {
                    exeName = file.Name;
                    break;
                }
            }
            // Every .ifu and the first .exe are given the new base name; other executables keep
            // their own names. Copies do not overwrite, so a second .ifu throws IOException.
            foreach (FileInfo file in files)
            {
                // Check if it's a unity file, rename it and move it
                if (file.Extension == ".ifu")
                {
                    string ifupath = System.IO.Path.Combine(strDestinationFolder, strNewUnityApplicationnameWithoutExt + ".ifu");
                    pathCopiedFile = ifupath;
                    File.Copy(file.FullName, ifupath);
                }
                // Check if the exe is present and copy it
                else if (file.Extension == ".exe")
                {
                    string exepath = System.IO.Path.Combine(strDestinationFolder, file.Name == exeName ? strNewUnityApplicationnameWithoutExt + ".exe" : file.Name);
                    file.CopyTo(exepath, false);
                }
            }

            // Copy the application Data folder if it exist
            var sourceFileInfo = new FileInfo(strOldUnityApplicationname);
            if (sourceFileInfo.DirectoryName != null)
            {
                string dataPath = Path.Combine(sourceFileInfo.DirectoryName,
                                               Path.GetFileNameWithoutExtension(exeName) + "_Data");

                // Data files copied here are added to the list left by the last DoAsyncWork run,
                // because this path does not reset it.
                if (Directory.Exists(dataPath))
                {
                    string destDataFolder = System.IO.Path.Combine(strDestinationFolder, strNewUnityApplicationnameWithoutExt + "_Data");
                    CopyFolder(dataPath, destDataFolder);
                }
            }

            return pathCopiedFile;
        }

        /// <summary>
        /// Gets the resource dependencies of the Unity application.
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
        /// Returns the first free path among name, name_1, name_2 and so on, without creating it.
        /// Example: with "Game" and "Game_1" present, "Game_2" is returned.
        /// </summary>
        protected DirectoryInfo MakeUniqueFolder(string strDestinationFolder, string strFolderName)
        {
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
