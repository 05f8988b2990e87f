/*
 * Keeps a live set of external asset descriptors read from ".ifd" and ".ifi" files in one folder
 * or in one subfolder level below it. Setting FolderName tears down the previous FileSystemWatcher
 * and registrations, then scans the new folder. Each qualifying file is read through
 * IIFWExternalAssetDescriptorManager, added to the inherited Descriptors collection, and only
 * after that a watcher is started. Watcher events arrive on another thread and are sent to the
 * main thread through IIFWInvokationService before the two path/descriptor maps and Descriptors
 * are changed. Deploy copies a descriptor's whole folder into a target directory, and reuses an
 * existing copy when every file name is already there.
 */
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SellaNex.Composer.ExternalAssets.Repository
{
    public class FolderDescriptorsProvider : AbstractDescriptorsProvider
    {
        #region Member variables

        protected string m_refFolderName;

        #endregion

        #region Events

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<string> FolderNameChanged;

        #endregion

        #region Properties

        /// <summary>
        /// An unchanged value is ignored; otherwise HandleFolderNameChanged swaps registrations
        /// before PropertyChanged and FolderNameChanged are raised, so listeners already see the
        /// new Descriptors.
        /// </summary>
        public string FolderName
        {
            get
            {
                return m_refFolderName;
            }
            set
            {
                string refOldValue = m_refFolderName;

                if (m_refFolderName != value)
                {
                    m_refFolderName = value;

                    HandleFolderNameChanged(refOldValue, m_refFolderName);
                    NotifyPropertyChanged("FolderName");

                    RaiseFolderNameChanged(refOldValue, m_refFolderName);
                }
            }
        }

        #endregion

        #region Change handlers

        protected void RaiseFolderNameChanged(string refOldValue, string refNewValue)
        {
            if (FolderNameChanged != null)
            {
                FolderNameChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Created for the current folder only when it exists and the scan succeeded; null
        /// otherwise.
        /// </summary>
        protected System.IO.FileSystemWatcher m_refFolderWatcher;

        /// <summary>
        /// Matched against Path.GetExtension with the array's default case-sensitive comparison, so
        /// ".IFD" is not accepted.
        /// </summary>
        protected string[] m_arrExtensions = new string[] { ".ifd", ".ifi" };

        /// <summary>
        /// Both maps are updated together by RegisterFile and UnregisterFile. The first is keyed by
        /// the path as received, and the inverse map gives Deploy and GetDescriptorPath the source
        /// file of a descriptor.
        /// </summary>
        protected Dictionary<string, IIFWExternalAssetDescriptor> m_mapFileNameToDescriptors = new Dictionary<string, IIFWExternalAssetDescriptor>();
        protected Dictionary<IIFWExternalAssetDescriptor, string> m_mapDescriptorsToFileName = new Dictionary<IIFWExternalAssetDescriptor, string>();

        #endregion

        #region Constructor

        public FolderDescriptorsProvider(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, string strFolder)
            : base(refServicesLocator)
        {
            // Descriptors must exist before FolderName is set, because the folder scan adds to it.
            Descriptors = new SystemCore.IFWObservableCollection<IIFWExternalAssetDescriptor>();
            FolderName = strFolder;
        }

        #endregion

        #region Protected

        /// <summary>
        /// Validity is checked on the watcher's thread, but registration runs on the main thread;
        /// without an IIFWInvokationService the event is dropped.
        /// </summary>
        protected void OnFileCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<ServicesLocator.Interfaces.IIFWInvokationService>())
            {
                FileInfo finfo = new FileInfo(e.FullPath);
                if (IsValidDescriptor(e.FullPath))
                {
                    ServicesLocator.Resolve<ServicesLocator.Interfaces.IIFWInvokationService>().InvokeOnMainThread(
                    delegate
                    {
                        RegisterFile(e.FullPath);
                    });
                }
            }
        }

        /// <summary>
        /// Only paths already registered are removed; deleting a file that was never read does
        /// nothing.
        /// </summary>
        protected void OnFileDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<ServicesLocator.Interfaces.IIFWInvokationService>())
            {
                FileInfo finfo = new FileInfo(e.FullPath);

                ServicesLocator.Resolve<ServicesLocator.Interfaces.IIFWInvokationService>().InvokeOnMainThread(
                    delegate
                    {
                        if (m_mapFileNameToDescriptors.ContainsKey(e.FullPath))
                        {
                            UnregisterFile(e.FullPath);
                        }
                    });
            }
        }

        /// <summary>
        /// A change to a registered file is re-read by unregistering and then registering the path
        /// again, so Descriptors receives a new descriptor object; changes to unknown files are
        /// ignored.
        /// </summary>
        protected void OnFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            if (ServicesLocator == null || !ServicesLocator.HasService<ServicesLocator.Interfaces.IIFWInvokationService>())
                return;
            FileInfo finfo = new FileInfo(e.FullPath);

            ServicesLocator.Resolve<ServicesLocator.Interfaces.IIFWInvokationService>().InvokeOnMainThread(
                delegate
                {
                    if (m_mapFileNameToDescriptors.ContainsKey(e.FullPath))
                    {
                        UnregisterFile(e.FullPath);
                        RegisterFile(e.FullPath);
                    }
                });
        }


        /// <summary>
        /// A rename drops every file registered under the old path, then registers the descriptors
        /// found under the new path.
        /// </summary>
        protected void OnFileRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            if (ServicesLocator != null && ServicesLocator.HasService<ServicesLocator.Interfaces.IIFWInvokationService>())
            {
                ServicesLocator.Resolve<ServicesLocator.Interfaces.IIFWInvokationService>().InvokeOnMainThread(
                    delegate
                    {
                        // The trailing separator keeps a rename of folder "Pump" from touching
                        // files under a sibling such as "Pump2".
                        string strOldPrefix = e.OldFullPath + Path.DirectorySeparatorChar;
                        // The keys are copied first because UnregisterFile removes entries from
                        // the map being walked.
                        foreach (string strFileName in m_mapFileNameToDescriptors.Keys.ToList())
                        {
                            if (strFileName == e.OldFullPath || strFileName.StartsWith(strOldPrefix, StringComparison.Ordinal))
                            {
                                UnregisterFile(strFileName);
                            }
                        }

                        try
                        {
                            // A renamed folder is rescanned as a whole; a renamed file is
                            // registered only if its new name passes IsValidDescriptor.
                            if (Directory.Exists(e.FullPath))
                            {
                                foreach (string strFileName in Directory.GetFiles(e.FullPath, "*.*", System.IO.SearchOption.AllDirectories))
                                {
                                    if (IsValidDescriptor(strFileName))
                                    {
                                        RegisterFile(strFileName);
                                    }
                                }
                            }
                            else if (IsValidDescriptor(e.FullPath))
                            {
                                RegisterFile(e.FullPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot read folder " + e.FullPath, ex, IFWLogPriority.Medium);
                        }
                    });
            }
        }

        protected virtual void HandleFolderNameChanged(string refOldValue, string refNewValue)
        {
            // A null old value means no folder was set yet, so there is nothing to tear down.
            if (refOldValue != null)
            {
                #region Unregister

                if (m_refFolderWatcher != null)
                {
                    m_refFolderWatcher.Created -= OnFileCreated;
                    m_refFolderWatcher.Deleted -= OnFileDeleted;
                    m_refFolderWatcher.Changed -= OnFileChanged;
                    m_refFolderWatcher.Renamed -= OnFileRenamed;
                    m_refFolderWatcher.Dispose();
                    m_refFolderWatcher = null;
                }

                // Every registered file is unregistered, which also removes its descriptor from
                // Descriptors, before the new folder is scanned.
                List<string> listFiles = m_mapFileNameToDescriptors.Keys.ToList();

                foreach (string strFileName in listFiles)
                {
                    UnregisterFile(strFileName);
                }

                #endregion

            }

            // A null or missing folder leaves the provider empty with no watcher; Dispose relies
            // on this to clear everything.
            if (refNewValue != null && Directory.Exists(refNewValue))
            {
                #region Register

                //Search ifd and ifi fils in folders and register them
                try
                {
                    // Lists every subfolder's files; IsValidDescriptor then keeps only files at
                    // most one level below the root.
                    string[] arrFiles = Directory.GetFiles(refNewValue, "*.*", System.IO.SearchOption.AllDirectories);

                    foreach (string strFileName in arrFiles)
                    {
                        if (IsValidDescriptor(strFileName))
                        {
                            RegisterFile(strFileName);
                        }
                    }

                    // FolderName already holds refNewValue here, because the setter assigns the
                    // field before calling this handler.
                    m_refFolderWatcher = new System.IO.FileSystemWatcher(
                        FolderName,
                        "*.*");

                    m_refFolderWatcher.IncludeSubdirectories = true;
                    // Size is included so content rewrites raise Changed, which OnFileChanged
                    // turns into a re-read.
                    m_refFolderWatcher.NotifyFilter = System.IO.NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size;

                    m_refFolderWatcher.Created += OnFileCreated;
                    m_refFolderWatcher.Deleted += OnFileDeleted;
                    m_refFolderWatcher.Changed += OnFileChanged;
                    m_refFolderWatcher.Renamed += OnFileRenamed;

                    m_refFolderWatcher.EnableRaisingEvents = true;
                }
                catch (Exception e)
                {
                    // If the scan or the watcher setup throws, the error is logged and no watcher
                    // is left running, so later file changes in that folder are not seen.
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Cannot read folder " + refNewValue, e, IFWLogPriority.Medium);
                }

                #endregion
            }
        }

        /// <summary>
        /// Paths already in the map are skipped, so repeated Created or rename events add no
        /// duplicates. A null result from ReadDescriptor registers nothing, and a read failure is
        /// logged, not thrown.
        /// </summary>
        private void RegisterFile(string strFileName)
        {
            if (!m_mapFileNameToDescriptors.ContainsKey(strFileName))
            {
                try
                {
                    IIFWExternalAssetDescriptor refDescriptor = ServicesLocator.Resolve<IIFWExternalAssetDescriptorManager>().ReadDescriptor(new Uri(strFileName), false);
                    if (refDescriptor != null)
                    {
                        m_mapFileNameToDescriptors[strFileName] = refDescriptor;
                        m_mapDescriptorsToFileName[refDescriptor] = strFileName;

                        Descriptors.Add(refDescriptor);
                    }
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error reading descriptor " + strFileName, ex, IFWLogPriority.Medium);
                }
            }
        }
        /// <summary>
        /// Removes the path's descriptor from Descriptors and both maps; an unknown path is
        /// ignored.
        /// </summary>
        private void UnregisterFile(string strFileName)
        {
            if (m_mapFileNameToDescriptors.ContainsKey(strFileName))
            {
                IIFWExternalAssetDescriptor refDescriptor = m_mapFileNameToDescriptors[strFileName];
                if (refDescriptor != null)
                {
                    Descriptors.Remove(refDescriptor);
                    m_mapDescriptorsToFileName.Remove(refDescriptor);
                }

                m_mapFileNameToDescriptors.Remove(strFileName);
            }
        }

        /// <summary>
        /// Accepts a path when its extension is listed and the file lies in the folder itself or in
        /// one subfolder. Example: with FolderName C:\Assets, the path C:\Assets\Pump\pump.ifd
        /// leaves "Pump\pump.ifd", which splits into 2 parts and passes, while C:\Assets\A\B\x.ifd
        /// gives 3 parts and is rejected.
        /// </summary>
        private bool IsValidDescriptor(string strFileName)
        {
            #region Check extension

            string extension = Path.GetExtension(strFileName);
            if (m_arrExtensions.Contains(extension))
            {
                #region Check depth

                string fileFullPath = Path.GetFullPath(strFileName);
                string folderFullPath = Path.GetFullPath(FolderName);
                // Removing the folder's full path from the file's full path leaves the relative
                // part; its separators are then unified and trimmed at both ends before the
                // segments are counted.
                string sub = fileFullPath.Replace(folderFullPath, "");

                sub = sub.Replace('/', '\\');
                sub = sub.TrimStart('\\');
                sub = sub.TrimEnd('\\');

                string[] arrSub = sub.Split(new char[] { '\\', '/' });

                return arrSub.Length <= 2;
                #endregion
            }

            return false;

            #endregion

        }

        /// <summary>
        /// Returns the path of the deployed descriptor file, or null when this provider did not
        /// register the descriptor.
        /// </summary>
        public override string Deploy(IIFWExternalAssetDescriptor refDescriptor, string strTargetPath)
        {
            if (this.m_mapDescriptorsToFileName.ContainsKey(refDescriptor))
            {
                string descriptorFileName = m_mapDescriptorsToFileName[refDescriptor];
                string descriptorFolder = Path.GetDirectoryName(descriptorFileName);

                // The copy goes into a folder named after the descriptor, directly under
                // strTargetPath.
                string targetFolder
                    = strTargetPath + @"\" + refDescriptor.Name;

                string destinationFolder = targetFolder;
                bool idTotallyIdentical = true;
                int cpt = 1;

                // Each existing candidate folder is checked for a file at the matching relative
                // path of every source file, and only existence is compared. If all are present,
                // that copy is reused. Otherwise the next name is tried: for a descriptor named
                // "Pump" the candidates are "Pump", "Pump 1", "Pump 2" and so on, until one is
                // reused or does not exist.
                while (Directory.Exists(destinationFolder))
                {
                    idTotallyIdentical = true;

                    string[] arrSrcFiles = Directory.GetFiles(descriptorFolder,
                        "*",
                        System.IO.SearchOption.AllDirectories);


                    // check if asset is totally identical (same filenames, same filesizes) to an existing one in IFEM's assets folder
                    foreach (string srcfile in arrSrcFiles)
                    {
                        // Maps the source path into the candidate folder by replacing the
                        // descriptor folder's path with the candidate's.
                        string destinationfile = srcfile.Replace(descriptorFolder, destinationFolder);

                        if (!File.Exists(destinationfile))
                        {
                            idTotallyIdentical = false;
                            break;
                        }
                    }

                    // if asset is identical, return this asset
                    if (idTotallyIdentical)
                    {
                        return destinationFolder + @"\" + Path.GetFileName(descriptorFileName);
                    }

                    destinationFolder = targetFolder + " " + (cpt++).ToString();
                }

                // do the copy
                if (!Directory.Exists(destinationFolder))
                {
                    // Reached with a folder name that does not exist yet; the whole source tree is
                    // copied, and subfolders are created as needed.
                    Directory.CreateDirectory(destinationFolder);

                    string[] arrSrcFiles = Directory.GetFiles(descriptorFolder,
                        "*",
                        System.IO.SearchOption.AllDirectories);

                    foreach (string srcfile in arrSrcFiles)
                    {
                        string destinationfile = srcfile.Replace(descriptorFolder, destinationFolder);

                        string destinationDirectory = Path.GetDirectoryName(destinationfile);

                        if (!Directory.Exists(destinationDirectory))
                        {
                            Directory.CreateDirectory(destinationDirectory);
                        }

                        File.Copy(srcfile, destinationfile);
                    }

                    return destinationFolder + @"\" + Path.GetFileName(descriptorFileName);
                }
                else
                    return destinationFolder + @"\" + Path.GetFileName(descriptorFileName);

            }
            return null;
        }

        /// <summary>
        /// Returns the file the descriptor was read from, or null for a descriptor this provider
        /// does not hold.
        /// </summary>
        public override string GetDescriptorPath(IIFWExternalAssetDescriptor refDescriptor)
        {
            if (m_mapDescriptorsToFileName.ContainsKey(refDescriptor))
            {
                return m_mapDescriptorsToFileName[refDescriptor];
            }
            else
            {
                return null;
            }
        }

        public override void Dispose()
        {
            // Setting FolderName to null runs HandleFolderNameChanged, which disposes the watcher
            // and unregisters every file before the base class is disposed.
            FolderName = null;

            base.Dispose();
        }

        #endregion
    }
}
