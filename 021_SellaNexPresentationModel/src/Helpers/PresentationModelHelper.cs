/*
 * Prepares a presentation model for saving and opens signed experience files.
 * PrepareExperienceForSaving runs six passes in a fixed order, each in its own try/catch:
 * duplicate removal, snapshot cleanup, directory refresh, font embedding, external asset scanning
 * and removal of unused built-in styles. The passes change the model's resource and dependency
 * collections and files under the runtime data folder. Two static fields carry state between
 * helpers: the font list filled by the model walk and read by the embedding step, and the
 * relative-path lookup map built before each matching loop. Each pass resets its field before
 * using it, so only one preparation should run at a time. Open checks the file's location, format
 * version, signature and author before it parses the model.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.Common;
using SellaNex.Cryptography;
using SellaNex.Licensing;
using SellaNex.Network;
using System;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Xml;
using ResourcePropertyValueModel = SellaNex.Presentation.Model.Properties.ResourcePropertyValueModel;
using ExplicitUriValueModel = SellaNex.Presentation.Model.Uris.ExplicitUriValueModel;
using LocalUriValueModel = SellaNex.Presentation.Model.Uris.LocalUriValueModel;

namespace SellaNex.Presentation.Model.Helpers
{
    /// <summary>
    /// Presentation model helper class
    /// </summary>
    public static class PresentationModelHelper
    {
        /// <summary>
        /// 'Contents' root folder
        /// </summary>
        private static string m_strFontsRootFolder = "Contents";

        /// <summary>
        /// 'InterfaceAssets' root folder
        /// </summary>
        private static string m_strExternalAssetsRootFolder = "InterfaceAssets";

        /// <summary>
        /// Folders root folder
        /// </summary>
        private static string m_strDirectoriesRootFolder = "Collection";

        /// <summary>
        /// List of used fonts to be embedded
        /// </summary>
        private static List<IFWFontInfo> lstUsedFontsToBeAdded = new List<IFWFontInfo>();

        /// <summary>
        /// Map which contains dependency uris
        /// </summary>
        private static Dictionary<string,ResourceDependencyModel> s_mapUriToResourceDependencies = new Dictionary<string, ResourceDependencyModel>();

        /// <summary>
        /// Authorized ia extensions
        /// </summary>
        public static List<string> AUTHORIZED_IA_EXTENSIONS = new List<string>()
        {
            ".ifd",".ifa",".dax",
                // Images
                ".jpg",".jpeg",".png",".bmp",".gif",
                // Autre
                ".swf",
                // Video
                ".wmv",".avi",".mp4",".webm",".mkv",".flv",".mov",
                // Documents
                ".xps",".pdf",".ppt",".pptx", ".xls", ".xlsx", ".doc", ".docx",
                // Audio
                ".mp3",".wav",".cda",".aif",".aifc",".aiff",".mid",".wma",
                ".xml", ".dzi", ".xaml", ".ps1", ".json", ".dll", ".pdb", ".config"
        };

        /// <summary>
        /// Authorized dependency file extensions
        /// </summary>
        private static string[] AutorizedFileExtensionsInDirectory = new string[]
        {
                // Images
                ".jpg",".jpeg",".png",".bmp",".gif",
                // Autre
                ".swf",
                // Video
                ".wmv",".avi",".mp4",".webm",".mkv",".flv",".mov",
                // Documents
                ".xps", ".pdf",
                // Audio
                ".mp3",".wav",".cda",".aif",".aifc",".aiff",".mid",".wma"
        };

        /// <summary>
        /// Prepare presentation for saving
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refPresentationModel">Presentation to prepare</param>
        public static void PrepareExperienceForSaving(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel)
        {
            // Starts each save from an empty shared font list. EmbedUsedFontResources resets it
            // again before it walks the model, so no font found in an earlier save can leak into
            // this one.
            lstUsedFontsToBeAdded = new List<IFWFontInfo>();
            try
            {
                // Duplicate removal comes first, so the snapshot, directory and font passes only
                // see resources that survived it. Each pass sits in its own try/catch: an
                // exception in one pass is logged at low priority and the next pass still runs, so
                // a partly prepared model can reach the save.
                CleanUpDuplicatedFiles(refServicesLocator, refPresentationModel);
            }
            catch (Exception ex)
            {
                // Only the exception message goes to the log, without the stack trace; the same
                // pattern is used for every pass below.
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                    "An error has occured while trying to clean up duplicated resources " + ex.Message,
                    IFWLogPriority.Low);
            }
            try
            {
                // Removes snapshot resources whose local file is gone, before any later pass works
                // on the resource list.
                CleanUpSceneSnapshots(refServicesLocator, refPresentationModel);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                    "An error has occured while trying to clean up scene snapshot resources " + ex.Message,
                    IFWLogPriority.Low);
            }
            try
            {
                // Syncs the dependencies of resources that point into the "Collection" folder with
                // the files that are on disk now.
                RefreshDynamicFolderDependencies(refServicesLocator, refPresentationModel);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                    "An error has occured while parsing the directory resources " + ex.Message,
                    IFWLogPriority.Low);
            }
            try
            {
                // Rebuilds the font resources from the fonts the model actually uses and copies
                // their files into the "Contents" folder.
                EmbedUsedFontResources(refServicesLocator, refPresentationModel);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                    "An error has occured while trying to embed font resources " + ex.Message,
                    IFWLogPriority.Low);
            }
            try
            {
                // Adds dependency entries for the files that sit next to each external asset or
                // converter descriptor.
                EmbedExternalAssetsFiles(refServicesLocator, refPresentationModel);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                    "An error has occured while trying to embed files for external assets " + ex.Message,
                    IFWLogPriority.Low);
            }
            try
            {
                // Runs last. It resolves IExperienceStylesService from the locator, so a locator
                // without that service makes this pass fail and only be logged.
                RemoveTelveFenUnusedStyles(refServicesLocator, refPresentationModel);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                    "An error has occured while trying to remove unused TelveFen styles " + ex.Message,
                    IFWLogPriority.Low);
            }
        }

        /// <summary>
        /// Cleans up duplicated resources
        /// </summary>
        /// <param name="refServicesLocator">services locator</param>
        /// <param name="refPresentationModel">PresentationModel</param>
        private static void CleanUpDuplicatedFiles(IIFWServicesLocator refServicesLocator,
            PresentationModel refPresentationModel)
        {
            // A null model is ignored. External asset dependencies are de-duplicated first, then
            // whole resources, then each remaining resource's own dependencies.
            if (refPresentationModel != null)
            {
                #region external assets

                if (refPresentationModel.ExternalAssets != null)
                {
                    if (refPresentationModel.ExternalAssets.Any())
                    {
                        foreach (var extAsset in refPresentationModel.ExternalAssets)
                        {
                            // Duplicates are only looked for inside one asset's dependency list.
                            // Two assets that hold the same file each keep their own entry.
                            var lstExtAssetsDependenciesToBeRemoved = GetDuplicatedDependencies(extAsset.Dependencies);
                            if (lstExtAssetsDependenciesToBeRemoved.Any())
                            {
                                foreach (var item in lstExtAssetsDependenciesToBeRemoved)
                                {
                                    // The returned list can name the same dependency more than
                                    // once. With three equal entries A, B, C it holds A, A, B. The
                                    // Contains guard turns the second A into a no-op, and C, the
                                    // last copy, is kept.
                                    if (extAsset.Dependencies.Contains(item))
                                    {
                                        extAsset.Dependencies.Remove(item);
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region resources and resources dependencies

                // Whole duplicate resources go through the model's RemoveResource rather than a
                // plain collection Remove. The Contains test skips an item that is no longer in
                // the collection.
                var lstResourcesDuplicatedToBeRemoved = GetDuplicatedResources(refPresentationModel.Resources);
                if (lstResourcesDuplicatedToBeRemoved.Any())
                {
                    foreach (var item in lstResourcesDuplicatedToBeRemoved)
                    {
                        if (refPresentationModel.Resources.Contains(item))
                        {
                            refPresentationModel.RemoveResource(item);
                        }
                    }
                }
                // with regular resources
                foreach (var resource in refPresentationModel.Resources)
                {
                    // Runs after resource removal, so dependency lists of resources that were just
                    // dropped are not visited. Each resource is compared only against its own
                    // dependencies.
                    var lstResDependenciesToBeRemoved = GetDuplicatedDependencies(resource.Dependencies);
                    if (lstResDependenciesToBeRemoved.Any())
                    {
                        foreach (var item in lstResDependenciesToBeRemoved)
                        {
                            if (resource.Dependencies.Contains(item))
                            {
                                resource.Dependencies.Remove(item);
                            }
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Gets all duplicated resources
        /// </summary>
        /// <param name="lstResources">resources</param>
        /// <returns>All duplicated resources</returns>
        private static List<ResourceModel> GetDuplicatedResources(IFWObservableCollectionEx<ResourceModel> lstResources)
        {
            // Compares every pair (i, j) with j after i, so n resources give n*(n-1)/2 checks. A
            // pair is a duplicate only when both have the same Length and LastModificationDate,
            // both DefaultValues are DataUriValueModel, and the string forms of their Data are
            // non-empty and equal, ignoring case in the current culture.
            List<ResourceModel> lstResourcesToBeRemoved = new List<ResourceModel>();
            if (lstResources != null && lstResources.Any())
            {
                // Stopping at Count - 1 leaves every i at least one later j. A null, empty or
                // one-item collection returns an empty list.
                for (int i = 0; i < lstResources.Count - 1; i++)
                {
                    var file1 = lstResources[i];
                    for (int j = i + 1; j < lstResources.Count; j++)
                    {
                        var file2 = lstResources[j];
                        // Skips pairs that compare equal, such as the same instance listed twice,
                        // so a resource is never matched against itself.
                        if (file1 != file2)
                        {
                            if (file1.Length == file2.Length && file1.LastModificationDate == file2.LastModificationDate)
                            {
                                if (file1.DefaultValue != null && file1.DefaultValue is DataUriValueModel &&
                                    file2.DefaultValue != null && file2.DefaultValue is DataUriValueModel)
                                {

                                    // Data is compared through ToString, so a Uri and its text
                                    // form give the same key. Null Data becomes an empty string,
                                    // and the IsNullOrEmpty test below then rejects the pair.
                                    var strFile1DataRelativePath = (file1.DefaultValue as DataUriValueModel).Data != null
                                        ? (file1.DefaultValue as DataUriValueModel).Data.ToString()
                                        : string.Empty;
                                    var strFile2DataRelativePath = (file2.DefaultValue as DataUriValueModel).Data != null
                                        ? (file2.DefaultValue as DataUriValueModel).Data.ToString()
                                        : string.Empty;
                                    if (!string.IsNullOrEmpty(strFile1DataRelativePath) && !string.IsNullOrEmpty(strFile2DataRelativePath)
                                        && strFile1DataRelativePath.Equals(strFile2DataRelativePath, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Only an unreferenced copy is removed. If both are
                                        // unreferenced, the earlier one (file1) goes and file2
                                        // stays. If file1 is referenced and file2 is not, file2
                                        // goes. If both are referenced, neither is removed.
                                        if (!file1.HasReferencers() && !lstResourcesToBeRemoved.Contains(file1))
                                        {
                                            lstResourcesToBeRemoved.Add(file1);
                                        }
                                        else if(!file2.HasReferencers() && !lstResourcesToBeRemoved.Contains(file2))
                                        {
                                            lstResourcesToBeRemoved.Add(file2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The caller removes these items; this method only reads the collection and never
            // changes it.
            return lstResourcesToBeRemoved;
        }

        /// <summary>
        /// Gets the duplicated dependencies.
        /// </summary>
        /// <param name="lstDependencies">The assets dependencies.</param>
        /// <returns>The duplicated dependencies.</returns>
        private static List<ResourceDependencyModel> GetDuplicatedDependencies(IFWObservableCollectionEx<ResourceDependencyModel> lstDependencies)
        {
            // Uses the same pairwise test as GetDuplicatedResources on the URI property, but
            // without a referencer check. In every matching pair the earlier entry is listed, so
            // in each group of equal dependencies only the last one survives removal.
            List<ResourceDependencyModel> lstDependenciesToBeRemoved = new List<ResourceDependencyModel>();
            if (lstDependencies != null && lstDependencies.Any())
            {
                for (int i = 0; i < lstDependencies.Count - 1; i++)
                {
                    var file1 = lstDependencies[i];
                    for (int j = i + 1; j < lstDependencies.Count; j++)
                    {
                        var file2 = lstDependencies[j];
                        if (file1 != file2)
                        {
                            if (file1.Length == file2.Length && file1.LastModificationDate == file2.LastModificationDate)
                            {
                                if (file1.URI != null && file1.URI is DataUriValueModel &&
                                    file2.URI != null && file2.URI is DataUriValueModel)
                                {
                                    var strFile1DataRelativePath = (file1.URI as DataUriValueModel).Data != null
                                        ? (file1.URI as DataUriValueModel).Data.ToString()
                                        : string.Empty;
                                    var strFile2DataRelativePath = (file2.URI as DataUriValueModel).Data != null
                                        ? (file2.URI as DataUriValueModel).Data.ToString()
                                        : string.Empty;
                                    if (!string.IsNullOrEmpty(strFile1DataRelativePath) && !string.IsNullOrEmpty(strFile2DataRelativePath)
                                        && strFile1DataRelativePath.Equals(strFile2DataRelativePath, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // No Contains check here, so an entry that matches several
                                        // later entries is added once per match. The caller's
                                        // Contains guard absorbs the repeats.
                                        lstDependenciesToBeRemoved.Add(file1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // An empty list means there is nothing to remove; the input collection is never
            // changed here.
            return lstDependenciesToBeRemoved;
        }

        /// <summary>
        /// Clean up scene snapshots (remove if the file doesn't exist)
        /// </summary>
        /// <param name="refServicesLocator">The services locator</param>
        /// <param name="refPresentationModel">The presentation</param>
        private static void CleanUpSceneSnapshots(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel)
        {
            // Works only when the model has at least one resource. Resources are matched by the
            // exact, case-sensitive Type "snapshot".
            if (refPresentationModel != null && refPresentationModel.Resources != null && refPresentationModel.Resources.Any())
            {
                var lstResourcesToRemove = new List<ResourceModel>();
                // Where is lazy, so matches are collected into lstResourcesToRemove and removed
                // only after the loop. This way Resources is not changed while the query is still
                // walking it.
                var snapResources = refPresentationModel.Resources.Where(resource => resource.Type == "snapshot");
                if (snapResources != null && snapResources.Any())
                {
                    foreach (var snapResource in snapResources)
                    {
                        string path = String.Empty;
                        // The local file path comes from whichever of the three URI forms the
                        // default value uses: the explicit Uri, or Data when it holds a Uri. Any
                        // other form leaves the path empty.
                        if (snapResource.DefaultValue is ExplicitUriValueModel && ((ExplicitUriValueModel)snapResource.DefaultValue).ExplicitUri != null)
                            path = ((ExplicitUriValueModel)snapResource.DefaultValue).ExplicitUri.LocalPath;
                        else if (snapResource.DefaultValue is DataUriValueModel && ((DataUriValueModel)snapResource.DefaultValue).Data is Uri)
                            path = ((Uri)((DataUriValueModel)snapResource.DefaultValue).Data).LocalPath;
                        else if (snapResource.DefaultValue is LocalUriValueModel && ((LocalUriValueModel)snapResource.DefaultValue).Data is Uri)
                            path = ((Uri)((LocalUriValueModel)snapResource.DefaultValue).Data).LocalPath;
                        // A snapshot is dropped only when a path was resolved and no file exists
                        // there. A resource whose path cannot be resolved is kept.
                        if (!string.IsNullOrEmpty(path) && !File.Exists(path))
                        {
                            lstResourcesToRemove.Add(snapResource);
                        }
                    }
                }
                if (lstResourcesToRemove.Any())
                {
                    foreach (var item in lstResourcesToRemove)
                    {
                        if (refPresentationModel.Resources.Contains(item))
                        {
                            refPresentationModel.RemoveResource(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refresh folder dependencies of the model
        /// </summary>
        /// <param name="refServicesLocator">The services locator</param>
        /// <param name="refPresentationModel">The presentation model</param>
        private static void RefreshDynamicFolderDependencies(IIFWServicesLocator refServicesLocator,
            PresentationModel refPresentationModel)
        {
            // Treats as a directory resource every resource whose DefaultValue is a
            // DataUriValueModel with a DataRelativePath that contains "Collection" anywhere,
            // matched case-sensitively. For each one it prunes dependencies by extension, adds new
            // or changed files, then drops entries that match no file.
            if (refPresentationModel != null)
            {
                var directoriesResources = refPresentationModel.Resources;

                foreach (var directoryResource in directoriesResources)
                {
                    // retrieve the file directory path in local
                    if (directoryResource != null && directoryResource.DefaultValue != null && directoryResource.DefaultValue is DataUriValueModel)
                    {
                        var defaultValue = directoryResource.DefaultValue as DataUriValueModel;

                        if (defaultValue.DataRelativePath != null && defaultValue.DataRelativePath.Contains(m_strDirectoriesRootFolder))
                        {
                            // Remove unauthorised dependencies
                            var lstAuthorisedFileExtensions = AutorizedFileExtensionsInDirectory;
                            // Pruning runs even when the folder is missing on disk, so the
                            // extension whitelist always applies to directory dependencies.
                            RemoveUnauthorisedDependencies(refServicesLocator, refPresentationModel, directoryResource.Dependencies,
                                lstAuthorisedFileExtensions);

                            // The absolute folder is the runtime local path, then the model's
                            // DataPath, then the resource's relative path, for example
                            // <runtime>/<DataPath>/Collection/Photos.
                            var directory = Path.Combine(refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath, refPresentationModel.DataPath, defaultValue.DataRelativePath);
                            if (Directory.Exists(directory))
                            {
                                var refDirectory = new DirectoryInfo(directory);

                                // GetFiles() with no arguments lists only the folder's top level,
                                // so files in subfolders never become dependencies.
                                var files = refDirectory.GetFiles();
                                if (files != null)
                                {
                                    List<FileInfo> filesToAdd = new List<FileInfo>();

                                    // Fills the static lookup map from this resource's current
                                    // dependencies. GetMatchingDependency below reads that map, so
                                    // the map must be built before the loop and is replaced for
                                    // the next resource.
                                    InitializeDependenciesUriMatching(directoryResource.Dependencies);

                                    // Add missing files
                                    foreach (var fileInfo in files)
                                    {
                                        // The lookup key is the file path from its first
                                        // "Collection" onward, with forward slashes and lower
                                        // case. For example ...\Collection\Pics\A.PNG gives
                                        // collection/pics/a.png.
                                        var refDependency = GetMatchingDependency(fileInfo.FullName, m_strDirectoriesRootFolder);

                                        if (refDependency != null)
                                        {
                                            // A file whose entry has the same length and UTC write
                                            // time is skipped. A new file, or one edited since
                                            // (say 2048 bytes now against 1024 stored), is queued
                                            // to be added again; its stale entry then fails to
                                            // match a file in the removal pass below.
                                            if (refDependency.Length == fileInfo.Length && refDependency.LastModificationDate == fileInfo.LastWriteTimeUtc)
                                                continue;
                                        }

                                        filesToAdd.Add(fileInfo);
                                    }

                                    foreach (var file in filesToAdd)
                                    {
                                        if (file != null)
                                        {
                                            var extension = Path.GetExtension(file.FullName);
                                            // The extension is lowercased before the whitelist
                                            // check, so "Clip.MP4" is accepted and "notes.txt" is
                                            // never added.
                                            if (lstAuthorisedFileExtensions.Contains(extension.ToLowerInvariant()))
                                            {
                                                // New entries store length, UTC write time and a
                                                // "Collection/..." relative URI. The removal pass
                                                // compares against these same values.
                                                directoryResource.Dependencies.Add(
                                                    new ResourceDependencyModel
                                                    {
                                                        Length = file.Length,
                                                        URI = GetFolderURIFromPath(file.FullName),
                                                        ServicesLocator = refServicesLocator,
                                                        LastModificationDate = file.LastWriteTimeUtc
                                                    });
                                            }
                                        }
                                    }

                                    // Remove extra files
                                    var lstDependenciesToBeRemoved = new List<ResourceDependencyModel>();
                                    // Works on a copy of the file list. Each dependency must match
                                    // a file still in the copy by length, UTC write time and exact
                                    // relative path. The matched file is then taken out, so two
                                    // entries for the same file cannot both survive: the second
                                    // finds nothing and is removed.
                                    var allFiles = files.ToList();
                                    foreach (var dependency in directoryResource.Dependencies)
                                    {
                                        var refMatcingDependency = allFiles.Where(
                                            item =>
                                            item.Length == dependency.Length && item.LastWriteTimeUtc == dependency.LastModificationDate
                                            && MatchesUri(dependency, item.FullName, m_strDirectoriesRootFolder)).FirstOrDefault();

                                        // Entries added just above match their files here as well,
                                        // so they stay. Only entries for deleted, changed or
                                        // doubled files are removed.
                                        if (refMatcingDependency == null)
                                            lstDependenciesToBeRemoved.Add(dependency);
                                        else
                                            allFiles.Remove(refMatcingDependency);
                                    }
                                    // Removal is done after the loop so the dependencies
                                    // collection is not changed while it is being enumerated.
                                    foreach (var dependency in lstDependenciesToBeRemoved)
                                    {
                                        directoryResource.Dependencies.Remove(dependency);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the unauthorised dependencies.
        /// </summary>
        /// <param name="refServicesLocator">The reference services locator.</param>
        /// <param name="refPresentationModel">The reference presentation model.</param>
        /// <param name="lstDependencies">The assets dependencies.</param>
        /// <param name="lstAuthorisedExtensions">The 'lstAuthorisedExtensions'.</param>
        private static void RemoveUnauthorisedDependencies(IIFWServicesLocator refServicesLocator,
            PresentationModel refPresentationModel, IFWObservableCollectionEx<ResourceDependencyModel> lstDependencies, string[] lstAuthorisedExtensions)
        {
            // Removes every dependency whose URI data is a Uri with an extension missing from the
            // list. Entries whose data is not a Uri are kept. Comparison is on the lowercased
            // extension, so "Photo.JPG" passes a list that holds ".jpg".
            if (lstDependencies != null && lstDependencies.Count() > 0)
            {
                // Items to remove are collected in a separate collection and removed after the
                // scan, so the source is not changed while it is enumerated.
                var lstDependenciesToBeRemoved = new IFWObservableCollectionEx<ResourceDependencyModel>();

                foreach (var dependency in lstDependencies)
                {
                    if (dependency != null)
                    {
                        Uri dependencyUri = (dependency.URI.Data as Uri);
                        if (dependencyUri != null)
                        {
                            var strDependencyExtension = Path.GetExtension(dependencyUri.LocalPath);

                            if (!lstAuthorisedExtensions.Contains(strDependencyExtension.ToLowerInvariant()))
                            {
                                lstDependenciesToBeRemoved.Add(dependency);
                            }
                        }
                    }
                }

                // remove unauthorized dependencies
                foreach (var dependency in lstDependenciesToBeRemoved)
                {
                    lstDependencies.Remove(dependency);
                }
            }
        }

        /// <summary>
        /// Embed all used fonts in current experience resources
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refPresentationModel">Presentation to prepare</param>
        private static void EmbedUsedFontResources(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel)
        {
            // The shared list is rebuilt from scratch by walking the model. Afterwards it holds
            // each used font exactly once; the loop below removes fonts that already have a
            // resource, and whatever remains gets a new font resource.
            lstUsedFontsToBeAdded = new List<IFWFontInfo>();

            var lstResourcesToBeRemoved = new List<ResourceModel>();

            if (refPresentationModel != null && refPresentationModel.Resources != null)
            {
                // populate embed fonts list
                PopulateUsedFontsResourcesList(refServicesLocator, refPresentationModel);
                
                // Font files are written to <runtime>/<DataPath>/Contents. The folder is created
                // only when a font actually has to be embedded.
                var strFontResourcesPath = Path.Combine(refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath, refPresentationModel.DataPath, m_strFontsRootFolder);

                // ToList takes a snapshot, so resources removed later in this method do not
                // disturb this loop.
                var lstFontsResources = refPresentationModel.Resources.Where(resource => resource != null && resource.Type == "font").ToList();
                if (lstFontsResources != null && lstFontsResources.Count > 0)
                {
                    // remove existing fonts
                    foreach (var fontResource in lstFontsResources)
                    {
                        if (fontResource.DefaultValue is ValuePropertyValueModel && ((ValuePropertyValueModel)fontResource.DefaultValue).Data != null)
                        {
                            string strFontKey = ((ValuePropertyValueModel)fontResource.DefaultValue).Data.ToString();

                            if (!string.IsNullOrEmpty(strFontKey))
                            {
                                var refFontInfo = IFWFontHelper.GetFontInfo(strFontKey);
                                // Keys of the form "./#Name" are looked up again without their
                                // first three characters, so "./#Foo" is retried as "Foo".
                                if (refFontInfo == null && strFontKey.StartsWith("./#"))
                                {
                                    refFontInfo = IFWFontHelper.GetFontInfo(strFontKey.Remove(0, 3));
                                }
                                // Current experience fonts resources = fonts globally used by experience
                                if (refFontInfo != null)
                                {
                                    // Font already existing in current experience with good dependencies
                                    if (!lstUsedFontsToBeAdded.Contains(refFontInfo))
                                    {
                                        // Final font to be removed
                                        lstResourcesToBeRemoved.Add(fontResource);
                                    }
                                    // Font already existing in current experience with bad dependencies or wrong dependencies count
                                    else
                                    {
                                        // Taking the font out of the used list stops it from being
                                        // embedded a second time as a new resource at the end of
                                        // this method.
                                        lstUsedFontsToBeAdded.Remove(refFontInfo);

                                        // Rebuild dependencies for this font
                                        if (fontResource.Dependencies == null || (fontResource.Dependencies != null && fontResource.Dependencies.Count != refFontInfo.FontFiles.Length))
                                        {
                                            if (!Directory.Exists(strFontResourcesPath))
                                            {
                                                Directory.CreateDirectory(strFontResourcesPath);
                                            }
                                            if (fontResource.Dependencies != null)
                                            {
                                                fontResource.Dependencies.Clear();
                                            }
                                            // Copies the font's files into the Contents folder.
                                            // Each returned file becomes one dependency whose
                                            // Infos hold the FontStyle, FontWeight and FontStretch
                                            // texts that EmbedFont reported for it.
                                            var lstFilesInformation = IFWFontHelper.EmbedFont(refFontInfo, strFontResourcesPath);

                                            if (lstFilesInformation != null && lstFilesInformation.Count() > 0)
                                            {
                                                foreach (var fileInfo in lstFilesInformation)
                                                {
                                                    var refFileInfo = new FileInfo(fileInfo.Path);
                                                    var fileInfos = new Dictionary<string, string>();
                                                    fileInfos.Add("FontStyle", fileInfo.GetFontStyles());
                                                    fileInfos.Add("FontWeight", fileInfo.GetFontWeights());
                                                    fileInfos.Add("FontStretch", fileInfo.GetFontStretchs());
                                                    var refDependency = new ResourceDependencyModel
                                                    {
                                                        Length = refFileInfo.Length,
                                                        URI = GetFontURIFromPath(refFileInfo.FullName),
                                                        ServicesLocator = refServicesLocator,
                                                        LastModificationDate = refFileInfo.LastWriteTimeUtc,
                                                        Infos = fileInfos
                                                    };

                                                    fontResource.Dependencies.Add(refDependency);

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // remove useless files in Contents folder
                if (lstResourcesToBeRemoved.Count > 0)
                {
                    // For each resource to remove, its dependency files are deleted only when they
                    // exist, lie inside the Contents folder and no other font resource points at
                    // them. The resource itself is removed from the model whatever happens to its
                    // files.
                    foreach (var fontResource in lstResourcesToBeRemoved)
                    {
                        if (fontResource.Dependencies != null && fontResource.Dependencies.Count > 0)
                        {
                            foreach (var dependency in fontResource.Dependencies)
                            {
                                var strPathToTest = string.Empty;
                                if (dependency.URI is ExplicitUriValueModel &&
                                    ((ExplicitUriValueModel)dependency.URI).ExplicitUri != null)
                                {
                                    strPathToTest = ((ExplicitUriValueModel)dependency.URI).ExplicitUri.LocalPath;
                                }
                                else if (dependency.URI is DataUriValueModel &&
                                    ((DataUriValueModel)dependency.URI).Data is Uri)
                                {
                                    strPathToTest = ((Uri)((DataUriValueModel)dependency.URI).Data).LocalPath;
                                }
                                else if (dependency.URI is LocalUriValueModel &&
                                    ((LocalUriValueModel)dependency.URI).Data is Uri)
                                {
                                    strPathToTest = ((Uri)((LocalUriValueModel)dependency.URI).Data).LocalPath;
                                }

                                if (!string.IsNullOrEmpty(strPathToTest) && File.Exists(strPathToTest))
                                {
                                    // Files outside the Contents folder belong elsewhere and are
                                    // never deleted by this step.
                                    if (!IFWFileHelper.IsPathIncluded(strFontResourcesPath, strPathToTest))
                                    {
                                        continue;
                                    }
                                    // if file exists and is in ../Contents folder
                                    if (File.Exists(strPathToTest))
                                    {
                                        // check that the file dependency is only present one time in experience model
                                        if (IsFontDependencyReferencedMultipleTimes(strPathToTest, fontResource, refPresentationModel))
                                        {
                                            // Shared files are kept. When two removed resources R1
                                            // and R2 share a file, R1 sees R2 still in the model
                                            // and skips it; R2 runs after R1 has been removed,
                                            // finds no other reference and deletes the file.
                                            continue;
                                        }
                                        try
                                        {
                                            // Attributes are reset to Normal first, so a read-only
                                            // font file can still be deleted. A failed delete is
                                            // only logged, and the resource is still removed.
                                            File.SetAttributes(strPathToTest, FileAttributes.Normal);
                                            File.Delete(strPathToTest);
                                        }
                                        catch (Exception ex)
                                        {
                                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                                                "Unable to remove dependency file " + strPathToTest + ". " + ex,
                                                IFWLogPriority.Medium);
                                        }
                                    }
                                }
                            }
                        }

                        // remove final font from model
                        refPresentationModel.RemoveResource(fontResource);
                    }
                }

                // add final fonts to be embedded
                if (lstUsedFontsToBeAdded != null && lstUsedFontsToBeAdded.Count > 0)
                {
                    // Each font still in the list has no resource yet. It gets one named after its
                    // FontFamily, with one dependency per embedded file. If EmbedFont returns no
                    // files, no resource is created.
                    if (!Directory.Exists(strFontResourcesPath))
                    {
                        Directory.CreateDirectory(strFontResourcesPath);
                    }

                    foreach (var fontInfo in lstUsedFontsToBeAdded)
                    {
                        var lstFilesInformation = IFWFontHelper.EmbedFont(fontInfo, strFontResourcesPath);

                        if (lstFilesInformation != null && lstFilesInformation.Count() > 0)
                        {
                            var refNewFontResource = refPresentationModel.AddFontResource(fontInfo.FontFamily.ToString(), "");
                            foreach (var fileInfo in lstFilesInformation)
                            {
                                var refFileInfo = new FileInfo(fileInfo.Path);
                                var fileInfos = new Dictionary<string, string>();
                                fileInfos.Add("FontStyle", fileInfo.GetFontStyles());
                                fileInfos.Add("FontWeight", fileInfo.GetFontWeights());
                                fileInfos.Add("FontStretch", fileInfo.GetFontStretchs());
                                var refDependency = new ResourceDependencyModel
                                {
                                    Length = refFileInfo.Length,
                                    URI = GetFontURIFromPath(refFileInfo.FullName),
                                    ServicesLocator = refServicesLocator,
                                    LastModificationDate = refFileInfo.LastWriteTimeUtc,
                                    Infos = fileInfos
                                };

                                refNewFontResource.Dependencies.Add(refDependency);
                            }
                        }
                    }
                }

                // Embed missing ifc dependencies

                EmbedMissingFontDependencies(strFontResourcesPath, refPresentationModel);
            }
        }

        /// <summary>
        /// Embed missing ifc dependencies
        /// </summary>
        /// <param name="strFontResourcesPath">The font resources path</param>
        /// <param name="refPresentationModel">The presentation model</param>
        private static void EmbedMissingFontDependencies(string strFontResourcesPath, PresentationModel refPresentationModel)
        {
            // For every font dependency whose file is missing, re-embeds the font from the
            // resource's key. It then renames a dependency ending in ".ifc" to ".iffc", for
            // example Contents/Foo.ifc becomes Contents/Foo.iffc. Only the resource's URI is
            // changed here; nothing on disk is renamed.
            var lstFontsResources = refPresentationModel.Resources.Where(resource => resource.Type == "font").ToList();

            foreach (var fontResource in lstFontsResources)
            {
                foreach (var dependency in fontResource.Dependencies)
                {
                    var strPath = string.Empty;
                    if (dependency.URI is ExplicitUriValueModel &&
                        ((ExplicitUriValueModel)dependency.URI).ExplicitUri != null)
                    {
                        strPath = ((ExplicitUriValueModel)dependency.URI).ExplicitUri.LocalPath;
                    }
                    else if (dependency.URI is DataUriValueModel &&
                        ((DataUriValueModel)dependency.URI).Data is Uri)
                    {
                        strPath = ((Uri)((DataUriValueModel)dependency.URI).Data).LocalPath;
                    }
                    else if (dependency.URI is LocalUriValueModel &&
                        ((LocalUriValueModel)dependency.URI).Data is Uri)
                    {
                        strPath = ((Uri)((LocalUriValueModel)dependency.URI).Data).LocalPath;
                    }

                    // the file is not present in the experience
                    if (!File.Exists(strPath))
                    {
                        if (fontResource.DefaultValue is ValuePropertyValueModel && ((ValuePropertyValueModel)fontResource.DefaultValue).Data != null)
                        {
                            string strFontKey = ((ValuePropertyValueModel)fontResource.DefaultValue).Data.ToString();

                            if (!string.IsNullOrEmpty(strFontKey))
                            {
                                var refFontInfo = IFWFontHelper.GetFontInfo(strFontKey);
                                if (refFontInfo == null && strFontKey.StartsWith("./#"))
                                {
                                    refFontInfo = IFWFontHelper.GetFontInfo(strFontKey.Remove(0, 3));
                                }
                                // Current experience fonts resources = fonts globally used by experience
                                if (refFontInfo != null)
                                {
                                    if (!Directory.Exists(strFontResourcesPath))
                                    {
                                        Directory.CreateDirectory(strFontResourcesPath);
                                    }
                                    IFWFontHelper.EmbedFont(refFontInfo, strFontResourcesPath);
                                }
                            }
                        }

                        // convert ifc dependency uri to iffc dependency uri if needed
                        if (strPath.EndsWith(".ifc"))
                        {
                            strPath = Path.Combine(Path.GetDirectoryName(strPath),
                              Path.GetFileNameWithoutExtension(strPath) + ".iffc");

                            // GetFontURIFromPath keeps the part from "Contents" onward, so the new
                            // URI stays relative to the data folder.
                            dependency.URI = GetFontURIFromPath(strPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified font dependency path is referenced multiple times in the presentation model
        /// </summary>
        /// <param name="strDependencyPath">The font dependency path</param>
        /// <param name="refResourceModelToBeRemoved">The resource refModel to be removed</param>
        /// <param name="refPresentationModel">The presentation refModel</param>
        /// <returns>true if the specified font dependency path is referenced multiple times in the presentation model;
        /// otherwise, false</returns>
        private static bool IsFontDependencyReferencedMultipleTimes(string strDependencyPath, ResourceModel refResourceModelToBeRemoved, PresentationModel refPresentationModel)
        {
            // Counts dependencies of other font resources whose resolved path equals the given
            // path, ignoring case. The resource being removed is excluded, so the answer is true
            // as soon as any other resource shares the file, even just once.
            var iNbReferences = 0;
            foreach (var fontResource in refPresentationModel.Resources.Where(resource => resource.Type == "font").ToList())
            {
                foreach (var dependency in fontResource.Dependencies)
                {
                    var strDependencyFilePath = string.Empty;
                    if (dependency.URI is ExplicitUriValueModel &&
                        ((ExplicitUriValueModel)dependency.URI).ExplicitUri != null)
                    {
                        strDependencyFilePath = ((ExplicitUriValueModel)dependency.URI).ExplicitUri.LocalPath;
                    }
                    else if (dependency.URI is DataUriValueModel &&
                        ((DataUriValueModel)dependency.URI).Data is Uri)
                    {
                        strDependencyFilePath = ((Uri)((DataUriValueModel)dependency.URI).Data).LocalPath;
                    }
                    else if (dependency.URI is LocalUriValueModel &&
                        ((LocalUriValueModel)dependency.URI).Data is Uri)
                    {
                        strDependencyFilePath = ((Uri)((LocalUriValueModel)dependency.URI).Data).LocalPath;
                    }

                    if (!string.IsNullOrEmpty(strDependencyFilePath) &&
                        strDependencyFilePath.Equals(strDependencyPath, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (fontResource != refResourceModelToBeRemoved)
                        {
                            iNbReferences++;
                        }
                    }
                }
            }
            if (iNbReferences > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Populates the used fonts resources list
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refComposite">Model to test</param>
        private static void PopulateUsedFontsResourcesList(IIFWServicesLocator refServicesLocator, CompositeModel refComposite)
        {
            // Walks the model tree depth first: presentation to spaces, space to layers,
            // collection to the visuals of its visual providers, and assets. Trigger fonts are
            // collected for spaces, collections and assets, but not for the presentation itself.
            // Fonts are added to the shared list only if they are not already in it.
            if (refComposite is PresentationModel)
            {
                var refPresentation = refComposite as PresentationModel;
                if (refPresentation.Spaces != null)
                {
                    foreach (var spaceModel in refPresentation.Spaces)
                    {
                        PopulateUsedFontsResourcesList(refServicesLocator, spaceModel);
                    }
                }
            }
            else if (refComposite is SpaceModel)
            {
                var refSpace = refComposite as SpaceModel;

                //get fonts from triggers
                GetFontsFromAttachments(refServicesLocator, refSpace);

                if (refSpace.Layers != null)
                {
                    foreach (var layerModel in refSpace.Layers)
                    {
                        PopulateUsedFontsResourcesList(refServicesLocator, layerModel);
                    }
                }
            }
            else if (refComposite is CollectionModel)
            {
                var refCollection = refComposite as CollectionModel;

                //get fonts from triggers
                GetFontsFromAttachments(refServicesLocator, refCollection);
                if (refCollection.Providers != null)
                {
                    foreach (var provider in refCollection.Providers)
                    {
                        if (provider is VisualCollectionItemProviderModel)
                        {
                            PopulateUsedFontsResourcesList(refServicesLocator,
                                ((VisualCollectionItemProviderModel)provider).Visual);
                        }
                    }
                }
            }
            else if (refComposite is AssetModel)
            {
                var refAsset = refComposite as AssetModel;

                //get fonts from triggers
                GetFontsFromAttachments(refServicesLocator, refAsset);
                // test visual fonts
                if (refAsset.Properties != null)
                {
                    // Only properties named exactly "Font" or "InstructionFont" with the Visual
                    // part type are read. Their text is converted to IFWTypeface, and its Font is
                    // what gets embedded.
                    var lstFonts =
                        refAsset.Properties.Where(
                            property =>
                                (property.Name == "Font" || property.Name == "InstructionFont") &&
                                property.Type == PartEnumType.Visual);

                    foreach (var item in lstFonts)
                    {
                        var refVisualValue = item.Value as ValuePropertyValueModel;
                        if (refVisualValue != null && refVisualValue.Data != null)
                        {
                            var strVisualValue = refVisualValue.Data.ToString();
                            if (!string.IsNullOrEmpty(strVisualValue))
                            {
                                try
                                {
                                    var refTypeFace = IFWReflection.ConvertToType(typeof(IFWTypeface), strVisualValue) as IFWTypeface;
                                    if (refTypeFace != null && refTypeFace.Font != null &&
                                        !lstUsedFontsToBeAdded.Contains(refTypeFace.Font))
                                    {
                                        lstUsedFontsToBeAdded.Add(refTypeFace.Font);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A value that cannot be converted is logged and skipped, so
                                    // one bad property does not stop the walk.
                                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "Can't get used typeface from model '" + strVisualValue + "'", ex, IFWLogPriority.Medium);
                                }
                            }
                        }
                    }
                    // test fontfamilies media editor fonts
                    if (refAsset.Visual == "DefaultRichText")
                    {
                        // Rich-text assets keep extra families in the FontFamiliesList domain
                        // property as a comma-separated text.
                        var fontFamiliesProperty = refAsset.Properties.FirstOrDefault(property => property.Name == "FontFamiliesList" && property.Type == PartEnumType.Domain);
                        if (fontFamiliesProperty != null && fontFamiliesProperty.Value is ValuePropertyValueModel &&
                             ((ValuePropertyValueModel)fontFamiliesProperty.Value).Data != null)
                        {
                            var strFontFamilies = ((ValuePropertyValueModel)fontFamiliesProperty.Value).Data.ToString();
                            if (!string.IsNullOrEmpty(strFontFamilies))
                            {
                                // Items are not trimmed after Split, so "A, B" looks up "A" and "
                                // B". A leading "./#" is cut off before the lookup, and unknown
                                // names are skipped.
                                var lstFontFamilies = strFontFamilies.Split(',');
                                foreach (var item in lstFontFamilies)
                                {
                                    var strFontKey = item.ToString();
                                    if (strFontKey.StartsWith("./#"))
                                    {
                                        strFontKey = strFontKey.Substring(3);
                                    }
                                    var refFontInfo = IFWFontHelper.GetFontInfo(strFontKey);
                                    // Current experience fonts resources = fonts globally used by experience
                                    if (refFontInfo != null &&
                                        !lstUsedFontsToBeAdded.Contains(refFontInfo))
                                    {
                                        lstUsedFontsToBeAdded.Add(refFontInfo);
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get fonts from triggers
        /// </summary>
        /// <param name="refServicesLocator">The services locator</param>
        /// <param name="refCompositeModel">The model</param>
        private static void GetFontsFromAttachments(IIFWServicesLocator refServicesLocator, CompositeModel refCompositeModel)
        {
            // Scans trigger attachments for InvokeServiceModel actions named "SetFont" or
            // "SetFontAction". Every parameter holding a plain value is tried as a typeface, and
            // the fonts found are added to the shared list.
            if (refCompositeModel != null && refCompositeModel.Attachments != null && refCompositeModel.Attachments.Count > 0)
            {
                foreach (AttachmentModel triggerModel in refCompositeModel.Attachments)
                {
                    if (triggerModel is TriggerModel)
                    {
                        var refTrigger = triggerModel as TriggerModel;
                        if (refTrigger.Actions != null && refTrigger.Actions.Count > 0)
                        {
                            foreach (var refAction in refTrigger.Actions)
                            {
                                // SetFont
                                if (refAction is InvokeServiceModel)
                                {
                                    var refInvokeService = refAction as InvokeServiceModel;
                                    if ( (refInvokeService.Name == "SetFont" || 
                                          refInvokeService.Name == "SetFontAction") && refInvokeService.Parameters != null && refInvokeService.Parameters.Count > 0)
                               {
                                        foreach (var refParameter in refInvokeService.Parameters)
                                        {
                                            if (refParameter != null && refParameter.Parameter is ValueParameterModel)
                                            {
                                                var valueParameter = refParameter.Parameter as ValueParameterModel;
                                                if (valueParameter != null && valueParameter.Value is ValuePropertyValueModel && 
                                                    ((ValuePropertyValueModel)valueParameter.Value).Data != null)
                                                {
                                                    var strValue = ((ValuePropertyValueModel)valueParameter.Value).Data.ToString();
                                                    if (!string.IsNullOrEmpty(strValue))
                                                    {
                                                        try
                                                        {
                                                            // Each parameter is tried, not only one dedicated to
                                                            // the font. Values that do not yield a typeface with
                                                            // a Font add nothing, and conversion errors are
                                                            // logged.
                                                            var refTypeFace = IFWReflection.ConvertToType(typeof(IFWTypeface), strValue) as IFWTypeface;
                                                            if (refTypeFace != null && refTypeFace.Font != null &&
                                                                !lstUsedFontsToBeAdded.Contains(refTypeFace.Font))
                                                            {
                                                                lstUsedFontsToBeAdded.Add(refTypeFace.Font);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "Can't get used typeface from model '" + strValue + "'", ex, IFWLogPriority.Medium);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Embed all external assets files in current experience
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refPresentationModel">Presentation to prepare</param>
        private static void EmbedExternalAssetsFiles(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel)
        {
            // Handles external assets and converters in one list. For each one with a Uri
            // descriptor path, it drops dependencies whose local file is gone, then adds an entry
            // for every allowed file under the descriptor's folder that has none yet.
            if (refPresentationModel != null)
            {
                List<ExternalAssetModel> visualsExtAssetList = new List<ExternalAssetModel>();

                if (refPresentationModel.ExternalAssets != null)
                    visualsExtAssetList.AddRange(refPresentationModel.ExternalAssets);
                if (refPresentationModel.Converters != null)
                    visualsExtAssetList.AddRange(refPresentationModel.Converters);

                foreach (var extAsset in visualsExtAssetList)
                {
                    if (extAsset != null)
                    {
                        if (extAsset.DescriptorPath != null && extAsset.DescriptorPath.Data is Uri)
                        {
                            var refUri = extAsset.DescriptorPath.Data as Uri;
                            // The descriptor's own folder is the root that is scanned, so files
                            // next to the descriptor file become its dependencies.
                            var rootDirectoryPath = Path.GetDirectoryName(refUri.LocalPath);

                            var dependencies = extAsset.Dependencies;
                            if (dependencies == null)
                            {
                                // A missing collection is replaced by a new one, which is written
                                // back to the asset at the end.
                                dependencies = new IFWObservableCollectionEx<ResourceDependencyModel>();
                            }
                            else
                            {
                                var dependenciesToRemove = new List<ResourceDependencyModel>();
                                foreach (var dependency in dependencies)
                                {
                                    if (dependency != null)
                                    {
                                        // Remove unreferenced dependencies
                                        if (dependency.URI != null && dependency.URI is DataUriValueModel &&
                                            ((DataUriValueModel)dependency.URI).Data is Uri)
                                        {
                                            var uriDependencyToTest = ((Uri)((DataUriValueModel)dependency.URI).Data).LocalPath;
                                            // Only DataUriValueModel entries with a Uri are
                                            // checked for existence. Entries with other URI forms
                                            // are kept unchanged.
                                            if (!string.IsNullOrEmpty(uriDependencyToTest) && !File.Exists(uriDependencyToTest))
                                            {
                                                dependenciesToRemove.Add(dependency);
                                            }
                                        }

                                    }
                                }
                                foreach (var dependency in dependenciesToRemove)
                                {
                                    dependencies.Remove(dependency);
                                }
                            }

                            var lstPath = IFWFileHelper.GetFiles(rootDirectoryPath, true);
                            if (lstPath != null)
                            {
                                // Builds the lookup map from this asset's remaining dependencies
                                // before matching. Keys are relative paths from "InterfaceAssets",
                                // lowercased.
                                InitializeDependenciesUriMatching(dependencies);
                                foreach (var path in lstPath)
                                {
                                    // Is authorized IA file ?
                                    var srtExtension = Path.GetExtension(path);

                                    // The extension must be non-empty and in the public list after
                                    // lowercasing, so a file with no extension is never added.
                                    if (!string.IsNullOrEmpty(srtExtension) && AUTHORIZED_IA_EXTENSIONS.Contains(srtExtension.ToLowerInvariant()))
                                    {
                                        // Skips the asset's own "<name>_backup.xlsx" file and any
                                        // file whose name starts with "~$".
                                        if (!IsExcelBackupFile(path, refUri) && !IsIgnoredFile(path))
                                        {
                                            var fileUri = new Uri(path);

                                            if (fileUri != null)
                                            {
                                                // Missing dependencies
                                                var refDependency = GetMatchingDependency(fileUri.LocalPath, m_strExternalAssetsRootFolder);

                                                if (refDependency == null)
                                                {
                                                    // New entries carry only a URI. Unlike directory
                                                    // dependencies they get no length or modification
                                                    // date, and existing entries are never refreshed
                                                    // here.
                                                    dependencies.Add(new ResourceDependencyModel
                                                    {
                                                        URI = GetExternalAssetURIFromPath(path)
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Writing back is what attaches the newly created collection when the
                            // asset had none.
                            extAsset.Dependencies = dependencies;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determine if the specified file path is an Excel backup XLSX file (generated by some external asset)
        /// </summary>
        /// <param name="strFilePath">The file path</param>
        /// <param name="refExternalAssetUri">The external asset file directory uri</param>
        /// <returns>true if the file is an Excel backup XLSX file</returns>
        private static bool IsExcelBackupFile(string strFilePath, Uri refExternalAssetUri)
        {
            // The backup name comes from the descriptor's file name without its extension. A
            // descriptor "Chart.ifa" gives "Chart_backup.xlsx", and a file named
            // "chart_BACKUP.xlsx" also matches because case is ignored.
            var strExternalAssetFileName = Path.GetFileNameWithoutExtension(refExternalAssetUri.LocalPath);

            if (!string.IsNullOrEmpty(strExternalAssetFileName))
            {
                // backup.xlsx file name
                var strBackupFileName = strExternalAssetFileName + "_backup.xlsx";

                var strTestedFileName = Path.GetFileName(strFilePath);

                if (!string.IsNullOrEmpty(strTestedFileName) && strTestedFileName.Equals(strBackupFileName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the file is ignored.
        /// A file is ignored if its path or its name starts with '~$'
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <returns>
        /// True if the file is ignored.
        /// </returns>
        private static bool IsIgnoredFile(string path)
        {
            // The test applies both to the whole path and to its last segment.
            // "C:\a\~$Report.docx" is ignored through its file name "~$Report.docx".
            if(path.StartsWith("~$"))
            {
                return true;
            }
            var directory = Path.GetFileName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                if (directory.StartsWith("~$"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes TelveFen unused styles.
        /// </summary>
        /// <param name="refServicesLocator">The IIFW services locator.</param>
        /// <param name="refPresentationModel">The PresentationModel.</param>
        private static void RemoveTelveFenUnusedStyles(IIFWServicesLocator refServicesLocator, PresentationModel refPresentationModel)
        {
            // Only styles whose IsCustom is false are candidates. If the service returns none, the
            // pass logs an error and removes nothing.
            var styleService = refServicesLocator.Resolve<IExperienceStylesService>();

            var telveFenStyles = styleService.GetStyles().Where(style => !style.IsCustom).ToList();
            if(telveFenStyles == null || telveFenStyles.Count == 0)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                    "An error has occured while trying to remove unused TelveFen styles : The TelveFen styles could not be retrieved.",
                    IFWLogPriority.Low);
                return;
            }

            // 1. Find and fill unused TelveFen styles
            var unusedStyles = new List<ExperienceStyleModel>();
            // A style is unused when it has an associated resource and no node of the presentation
            // tree reports it as its current style.
            foreach(var style in telveFenStyles)
            {
                if(style.AssociatedResource != null)
                {
                    if(!IsStyleUsed(style,refPresentationModel,styleService) && !unusedStyles.Contains(style))
                    {
                        unusedStyles.Add(style);
                    }
                }
            }
            if(unusedStyles.Count > 0)
            {
                foreach (var unusedStyle in unusedStyles)
                {
                    var refAssociatedResource = unusedStyle.AssociatedResource;

                    List<ResourceModel> lstIcons = new List<ResourceModel>();

                    // get associated icon images
                    var icons = styleService.GetStylableIconProperties();
                    // Collects the distinct icon resources that the style points to through each
                    // stylable icon property that holds a ResourcePropertyValueModel.
                    foreach (var iconProperty in icons)
                    {
                        var value = unusedStyle.GetPropertyValue(iconProperty.PropertyName, iconProperty.PropertyType);
                        if (value is ResourcePropertyValueModel)
                        {
                            var refIconResource = (value as ResourcePropertyValueModel).Resource;

                            if (refIconResource != null)
                            {
                                if (!lstIcons.Contains(refIconResource))
                                {
                                    lstIcons.Add(refIconResource);
                                }
                            }
                        }
                    }
                    // remove unsued icons
                    foreach (var item in lstIcons)
                    {
                        // The icon is looked up in the model by Key, so the removal below acts on
                        // the model's own instance.
                        var refExistingIconResource =
                            refPresentationModel.Resources.Where(resource => resource.Key.Equals(item.Key))
                                .FirstOrDefault();
                        if (refExistingIconResource != null)
                        {
                            // is icon used
                            var lstReferencerComposites = refExistingIconResource.GetCompositeReferencers();
                            var iconStyleReferencersCount = refExistingIconResource.GetExperienceStyleReferencersCount();
                            // An icon is removed only when exactly one style and no composite
                            // refers to it. An icon shared with another style or used by a visual
                            // is kept.
                            if (iconStyleReferencersCount == 1)
                            {
                                if (lstReferencerComposites == null || lstReferencerComposites.Count == 0)
                                {
                                    // remove unused icons files
                                    if (refExistingIconResource.DefaultValue is DataUriValueModel)
                                    {
                                        var refDefaultUri = refExistingIconResource.DefaultValue as DataUriValueModel;
                                        if (refDefaultUri.DataRelativePath != null)
                                        {
                                            // The icon file path is <runtime>/<DataPath>/<relative
                                            // path>. The file goes to the recycle bin instead of
                                            // being deleted; if that fails it is logged and the
                                            // resource is still removed.
                                            var strIconFilepath = Path.Combine(refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath, refPresentationModel.DataPath, refDefaultUri.DataRelativePath);

                                            try
                                            {
                                                IFWFileHelper.MoveFileToRecycleBin(strIconFilepath);
                                            }
                                            catch (Exception ex)
                                            {
                                                IFWLoggerHelper.WriteErrorEntry(refServicesLocator,
                                                                "Can't move file to recycle bin='" + strIconFilepath +
                                                                "') ", ex, IFWLogPriority.Medium);
                                            }
                                        }
                                    }
                                    refPresentationModel.RemoveResource(refExistingIconResource);
                                }
                            }
                        }
                    }
                    // remove unsued TelveFen style
                    refPresentationModel.RemoveResource(refAssociatedResource);

                    // Cleanup the style
                    unusedStyle.CleanUp();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified TelveFen style is used in the specified visual.
        /// </summary>
        /// <param name="refTelveFenStyle">The TelveFen style.</param>
        /// <param name="refVisualModel">The visual.</param>
        /// <param name="refExperienceStylesService">The experience styles service.</param>
        /// <returns>
        ///   <c>true</c> if the specified TelveFen style is used; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsStyleUsed(ExperienceStyleModel refTelveFenStyle, VisualModel refVisualModel, IExperienceStylesService refExperienceStylesService)
        {
            // Walks the same tree shape as the font walk: presentation, spaces, layers, the
            // visuals of collection providers, and assets. It returns true at the first node whose
            // current style compares equal to the given style with ==. Any other VisualModel type
            // returns false.
            if (refVisualModel is PresentationModel)
            {
                var refColl = refVisualModel as PresentationModel;
                var refLocalStyle = refExperienceStylesService.GetCurrentStyle(refColl);
                if (refLocalStyle != null && refLocalStyle == refTelveFenStyle)
                {
                    return true;
                }
                if (refColl.Spaces != null)
                {
                    foreach (var spaceModel in refColl.Spaces)
                    {
                        if (IsStyleUsed(refTelveFenStyle, spaceModel, refExperienceStylesService))
                        {
                            return true;
                        }
                    }
                }
            }
            else if (refVisualModel is SpaceModel)
            {
                var refColl = refVisualModel as SpaceModel;
                var refLocalStyle = refExperienceStylesService.GetCurrentStyle(refColl);
                if (refLocalStyle != null && refLocalStyle == refTelveFenStyle)
                {
                    return true;
                }
                if (refColl.Layers != null)
                {
                    foreach (var layerModel in refColl.Layers)
                    {
                        if (IsStyleUsed(refTelveFenStyle, layerModel, refExperienceStylesService))
                        {
                            return true;
                        }
                    }
                }
            }
            else if (refVisualModel is CollectionModel)
            {
                var refColl = refVisualModel as CollectionModel;
                var refLocalStyle = refExperienceStylesService.GetCurrentStyle(refColl);
                if (refLocalStyle != null && refLocalStyle == refTelveFenStyle)
                {
                    return true;
                }
                if (refColl.Providers != null)
                {
                    foreach (var provider in refColl.Providers)
                    {
                        if (provider is VisualCollectionItemProviderModel)
                        {
                            if (IsStyleUsed(refTelveFenStyle, ((VisualCollectionItemProviderModel)provider).Visual, refExperienceStylesService))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else if (refVisualModel is AssetModel)
            {
                var refColl = refVisualModel as AssetModel;
                var refLocalStyle = refExperienceStylesService.GetCurrentStyle(refColl);
                if (refLocalStyle != null && refLocalStyle == refTelveFenStyle)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the folder Uri from path.
        /// </summary>
        /// <param name="refPath">The path.</param>
        /// <returns>
        /// The Uri.
        /// </returns>
        private static PropertyValueModel GetFolderURIFromPath(string refPath)
        {
            // Returns the path from the first "Collection" onward with forward slashes, for
            // example D:\p\Data\Collection\x.png gives Collection/x.png. The first occurrence is
            // used even inside a longer folder name. A path without "Collection" gives an empty
            // relative path.
            string strExternalFolderPath = "";
            if (refPath.Contains(m_strDirectoriesRootFolder))
            {
                strExternalFolderPath = refPath.Substring(refPath.IndexOf(m_strDirectoriesRootFolder));
            }

            // export uri
            var refUri = new DataUriValueModel
            {
                DataRelativePath = strExternalFolderPath.Replace("\\", "/")
            };

            return refUri;
        }

        /// <summary>
        /// Gets the font Uri from path.
        /// </summary>
        /// <param name="refPath">The path.</param>
        /// <returns>
        /// The Uri.
        /// </returns>
        private static PropertyValueModel GetFontURIFromPath(string refPath)
        {
            // Same rule for fonts, using the first "Contents" in the path:
            // ...\Data\Contents\Foo.ttf becomes Contents/Foo.ttf.
            string strExternalAssetPath = "";
            if (refPath.Contains(m_strFontsRootFolder))
            {
                strExternalAssetPath = refPath.Substring(refPath.IndexOf(m_strFontsRootFolder));
            }

            // export uri
            var refUri = new DataUriValueModel
            {
                DataRelativePath = strExternalAssetPath.Replace("\\", "/")
            };

            return refUri;
        }

        /// <summary>
        /// Gets the external asset Uri from path.
        /// </summary>
        /// <param name="refPath">The path.</param>
        /// <returns>
        /// The Uri.
        /// </returns>
        private static PropertyValueModel GetExternalAssetURIFromPath(string refPath)
        {
            // Same rule for external assets, using the first "InterfaceAssets":
            // ...\InterfaceAssets\Map\a.png becomes InterfaceAssets/Map/a.png.
            string strExternalAssetPath = "";
            if (refPath.Contains(m_strExternalAssetsRootFolder))
            {
                strExternalAssetPath = refPath.Substring(refPath.IndexOf(m_strExternalAssetsRootFolder));
            }

            // export uri
            var refUri = new DataUriValueModel
            {
                DataRelativePath = strExternalAssetPath.Replace("\\", "/")
            };

            return refUri;
        }

        /// <summary>
        /// Initializes the dependencies uri matching.
        /// </summary>
        /// <param name="lstDependencies">The assets dependencies.</param>
        private static void InitializeDependenciesUriMatching(IEnumerable<ResourceDependencyModel> lstDependencies)
        {
            // Replaces the shared map on every call, so lookups always refer to the last list
            // passed in. Keys are lowercased relative paths, and when two dependencies share a key
            // the later one wins.
            s_mapUriToResourceDependencies = new Dictionary<string, ResourceDependencyModel>();

            foreach (var dependency in lstDependencies)
            {
                if (dependency.URI is DataUriValueModel)
                {
                    var dataRelativePath = (dependency.URI as DataUriValueModel).DataRelativePath;
                    if (dataRelativePath != null)
                    {
                        s_mapUriToResourceDependencies[dataRelativePath.ToLower()] = dependency;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the matching dependency.
        /// </summary>
        /// <param name="strFile">The file.</param>
        /// <param name="strDependencyRootFolder">The String dependency root folder.</param>
        /// <returns>
        /// The matching dependency.
        /// </returns>
        private static ResourceDependencyModel GetMatchingDependency(string strFile, string strDependencyRootFolder)
        {
            string strFilePath = "";
            // Builds the key the same way as the URI helpers (cut at the root folder, forward
            // slashes) and lowercases it, so the lookup ignores case while MatchesUri below does
            // not.
            var index = strFile.IndexOf(strDependencyRootFolder);
            if (index != -1)
            {
                strFilePath = strFile.Substring(index);
            }
            strFilePath = strFilePath.Replace("\\", "/").ToLower();

            if (s_mapUriToResourceDependencies.ContainsKey(strFilePath))
            {
                return s_mapUriToResourceDependencies[strFilePath];
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified item matches the uri.
        /// </summary>
        /// <param name="refItem">The item.</param>
        /// <param name="strPath">The string path.</param>
        /// <param name="strRootFolder">The string root folder.</param>
        /// <returns>
        /// True if the item matches the uri.
        /// </returns>
        private static bool MatchesUri(ResourceDependencyModel refItem, string strPath, string strRootFolder)
        {
            // Only DataUriValueModel entries can match. The relative path built from strPath must
            // equal DataRelativePath exactly, including case.
            if (refItem.URI is DataUriValueModel)
            {
                string strExternalAssetPath = "";
                if (strPath.Contains(strRootFolder))
                {
                    strExternalAssetPath = strPath.Substring(strPath.IndexOf(strRootFolder));
                }

                strExternalAssetPath = strExternalAssetPath.Replace("\\", "/");

                return (refItem.URI as DataUriValueModel).DataRelativePath == strExternalAssetPath;
            }

            return false;
        }

        /// <summary>
        /// Gets the direct ancestor of specified type from the visual tree.
        /// </summary>
        /// <typeparam name="T">The type filter</typeparam>
        /// <param name="refModel">The model.</param>
        /// <returns>
        /// The ancestor model.
        /// </returns>
        public static T GetAncestor<T>(AbstractModel refModel) where T : AbstractModel
        {
            // Starts at the parent, never at the model itself, and climbs until a parent of type T
            // is found. It returns null when the top of the chain is reached without a match.
            if (refModel.Parent != null)
            {
                if (refModel.Parent is T)
                {
                    return refModel.Parent as T;
                }
                else
                {
                    return GetAncestor<T>(refModel.Parent as AbstractModel);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Opens an experience (IFD or IFA) file.
        /// </summary>
        /// <param name="path">Path <see cref="string"/> to project</param>
        /// <param name="servicesLocator">
        /// The services locator (can be null when the second parameter is null too)
        /// </param>
        /// <param name="beforeParsingDelegate">
        /// Method to call just before parsing the experience (can be null).<br/>
        /// Used to check and report experience unzipping error before display the
        /// error report message.
        /// </param>
        /// <returns>The <see cref="OpenProjectReturnCode"/> declared status code</returns>
        public static OpenProjectResult Open(string path, IIFWServicesLocator servicesLocator,
            PresentationBeforeParsingDelegate beforeParsingDelegate = null)
        {
            var model = (PresentationModel)null;
            var data = (IFWSignatureData)null;
            // The path is resolved before the checks. A file under <system temp>\Temp returns
            // IsSuccess = true together with eInvalidLocation, so callers must check ReturnCode
            // and not only IsSuccess.
            var strFilePath = IFWFileHelper.GetRealAbsolutePath(path);
            // For Desk, when invoking the Open method, test if the file to be opened is located in the temp directory
            var strTempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Temp");
            // Check if selected file is within temporary directory ==> send back code 25
            if (strFilePath.Contains(strTempDirectory))
            {
                return new OpenProjectResult
                {
                    IsSuccess = true,
                    FilePath = strFilePath,
                    ReturnCode = OpenProjectReturnCode.eInvalidLocation
                };
            }
            IFWSignedXml signedDocument = null;
            try
            {
                // Loading the signed XML is the first read of the file; any failure here is
                // reported as eErrorXMLParsing.
                signedDocument = new IFWSignedXml(strFilePath);
            }
            catch (Exception ex)
            {
                return new OpenProjectResult
                {
                    IsSuccess = false,
                    FilePath = strFilePath,
                    Exception = ex,
                    ReturnCode = OpenProjectReturnCode.eErrorXMLParsing
                };
            }
            // The signed document is disposed on every return path below, including the early
            // ones.
            using(signedDocument)
            {
                try
                {
                    var bValidApiNumber = false;
                    try
                    {
                        // The format version check also reports its exceptions as
                        // eErrorXMLParsing. A false result means an unsupported version.
                        bValidApiNumber = ApiNumberHelper.IsValidApiNumber(signedDocument);
                    }
                    catch (Exception ex)
                    {
                        return new OpenProjectResult
                        {
                            IsSuccess = false,
                            FilePath = strFilePath,
                            Exception = ex,
                            ReturnCode = OpenProjectReturnCode.eErrorXMLParsing
                        };
                    }

                    if (!bValidApiNumber)
                    {
                        return new OpenProjectResult
                        {
                            IsSuccess = false,
                            FilePath = strFilePath,
                            ReturnCode = OpenProjectReturnCode.eInvalidVersion
                        };
                    }

                    // Check signed document
                    var bSigned = IFWLicenseService.Instance.CheckSignedDocument(signedDocument,
                        out data);

                    // Null signature
                    if (data == null)
                    {
                        // A missing signature block is rejected whatever bSigned says; bSigned is
                        // passed on only to the delegate.
                        return new OpenProjectResult
                        {
                            IsSuccess = false,
                            FilePath = strFilePath,
                            ReturnCode = OpenProjectReturnCode.eNullSignature
                        };
                    }

                    // Test author identifier
                    if (!IFWLicenseService.Instance.CanReadDocumentFromAuthor(data.AuthorID))
                    {
                        // Report unauthorized author ID
                        if (servicesLocator != null && servicesLocator.HasService<IIFSClientService>())
                        {
                            try
                            {
                                // The refusal is reported through the client service when one is
                                // registered. A failed report is only logged, and the open is
                                // still refused.
                                servicesLocator.Resolve<IIFSClientService>().SendReport(
                                        "OPEN_UNAUTHORIZED_AUTHOR", 0, data.AuthorID);
                            }
                            catch (Exception)
                            {
                                IFWLoggerHelper.WriteErrorEntry(servicesLocator,
                                    "Unable to send report error 732.",
                                    IFWLogPriority.Medium);
                            }
                        }

                        return new OpenProjectResult
                        {
                            IsSuccess = false,
                            FilePath = strFilePath,
                            SignatureData = data,
                            ReturnCode = OpenProjectReturnCode.eUnauthorizedAuthorID
                        };
                    }

                    if (beforeParsingDelegate != null)
                    {
                        // A delegate result that is a success but carries a code other than
                        // eSuccess is returned as it is. A failure is rewrapped with this file
                        // path and the signature data.
                        var openingResult = beforeParsingDelegate.Invoke(signedDocument, data, bSigned);
                        if (openingResult.IsSuccess)
                        {
                            if (openingResult.ReturnCode != OpenProjectReturnCode.eSuccess)
                            {
                                return openingResult;
                            }
                        }
                        else
                        {
                            return new OpenProjectResult
                            {
                                IsSuccess = false,
                                FilePath = strFilePath,
                                Exception = openingResult.Exception,
                                PresentationModel = openingResult.PresentationModel,
                                SignatureData = data,
                                ReturnCode = openingResult.ReturnCode
                            };
                        }
                    }

                    // From here on, logs and results use the path that the signed document
                    // exposes.
                    strFilePath = signedDocument.FilePath;

                    try
                    {
                        // Parser l'experience
                        IFWLoggerHelper.WriteGeneralEntry(servicesLocator, "Parsing '" + strFilePath + "' TelveFen Experience file...", IFWLogPriority.Low);
                        // Schema validation errors map to eErrorInvalidModel and other XML errors
                        // to eErrorERXParsing. Any other exception reaches the outer catch and
                        // becomes eErrorReadFile.
                        model = ConfigurationParser.Parse(servicesLocator, signedDocument, false);
                    }
                    catch (XmlSchemaValidationException validationException)
                    {                        
                        return new OpenProjectResult
                        {
                            IsSuccess = false,
                            FilePath = strFilePath,
                            Exception = validationException,
                            ReturnCode = OpenProjectReturnCode.eErrorInvalidModel
                        };
                    }
                    catch (XmlException ex)
                    {                       
                        return new OpenProjectResult
                        {
                            IsSuccess = false,
                            FilePath = strFilePath,
                            Exception = ex,
                            ReturnCode = OpenProjectReturnCode.eErrorERXParsing
                        };
                    }

                    // Test Assets/Directories folder path length
                    string strAbsoluteDataFolderPathFromIFE = Path.GetFullPath(Path.GetDirectoryName(path) + "\\" + model.DataPath);

                    // The data folder is resolved from the original path argument plus the model's
                    // DataPath. It is checked only when it exists; a missing folder does not stop
                    // the open.
                    if (Directory.Exists(strAbsoluteDataFolderPathFromIFE))
                    {
                        try
                        {
                            // To check directory last modification or creation date properties
                            IFWFileHelper.CheckIsDirectoryRootValid(strAbsoluteDataFolderPathFromIFE, false);
                        }
                        catch (Exception ex)
                        {
                            // This log call is given a null locator, unlike the others in this
                            // method.
                            IFWLoggerHelper.WriteErrorEntry(null, "Error checking directory", ex, IFWLogPriority.Medium);
                            return new OpenProjectResult
                            {
                                IsSuccess = false,
                                FilePath = strFilePath,
                                ReturnCode = OpenProjectReturnCode.eErrorCheckDirectoryProperties,
                                Exception = ex
                            };
                        }
                    }

                }
                catch (Exception ex)
                {                    
                    // Catches anything not handled above, logs it at high priority and returns
                    // eErrorReadFile with the exception.
                    IFWLoggerHelper.WriteErrorEntry(servicesLocator,
                        "Error while openning project '" + strFilePath + "'.", ex, IFWLogPriority.High);

                    return new OpenProjectResult
                    {
                        IsSuccess = false,
                        FilePath = strFilePath,
                        Exception = ex,
                        ReturnCode = OpenProjectReturnCode.eErrorReadFile
                    };
                }
            }

            // Success carries both the parsed model and the signature data read from the file.
            return new OpenProjectResult
            {
                IsSuccess = true,
                FilePath = strFilePath,
                ReturnCode = OpenProjectReturnCode.eSuccess,
                SignatureData = data,
                PresentationModel = model
            };
        }

        /// <summary>
        /// Converts the reference value.
        /// </summary>
        /// <param name="refValue">The reference value.</param>
        /// <param name="refFormats">The reference formats.</param>
        public static string ConvertValueToString(object refValue, out ValuePropertyValueFormats refFormats)
        {
            // Null gives null with ePlain. IIFWXmlSerializable values are serialized as XML and
            // flagged eXml. Enums give their member name. Everything else goes through its
            // TypeConverter with the invariant culture, so 3.5 becomes "3.5" whatever the user's
            // locale is.
            string result = null;

            refFormats = ValuePropertyValueFormats.ePlain;

            if (refValue != null)
            {
                var refType = refValue.GetType();
                if (refType != null)
                {
                    if (refValue is string)
                        result = refValue as string;
                    // A string never takes the XML branch, so its text is set again by the
                    // converter branch below, which returns the same string.
                    if (refValue is IIFWXmlSerializable)
                    {
                        result = (refValue as IIFWXmlSerializable).Serialize().ToString();
                        refFormats = ValuePropertyValueFormats.eXml;
                    }
                    else
                    {
                        var converter = TypeDescriptor.GetConverter(refType);

                        if (converter != null)
                        {
                            try
                            {
                                // Enum values are unboxed as int before their member name is
                                // looked up.
                                if (refType.IsEnum)
                                    result = Enum.GetName(refType, (int)refValue);
                                else
                                    result = converter.ConvertToString(null, CultureInfo.InvariantCulture, refValue);
                            }
                            catch (Exception ex)
                            {
                                // A conversion failure is passed on to the caller, not turned into
                                // a default text.
                                throw ex;
                            }
                        }
                        else if (refValue != null)
                            result = refValue.ToString();
                    }
                }
            }

            return result;
        }
    }
}
