/*
 * Runs a presentation through the registered asset and resource optimizers, then removes generated
 * files and resources that the run did not produce, and collects statistics for a report.
 * OptimizePresentation follows a fixed order: reset the counters, let every asset optimizer
 * analyze all assets and then finalize, let every resource optimizer analyze all resources and
 * then finalize, then clean up. Optimizers report back through the Add* callbacks, which update
 * the shared counters and the list of file names to keep. When the locator offers a waiting
 * dialog, it is shown for the whole run and refreshed by UpdateWaitingState.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using SellaNex.Composer.Common.Services.Optimizer.Images;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Services.Optimizer
{
    public class PresentationOptimizerService : IPresentationOptimizerService, IIFWService, IIFWServicesClient
    {
        #region Fields

        /// <summary>
        /// When false, OptimizePresentation does nothing and GetStatsReport returns an empty
        /// string.
        /// </summary>
        protected bool m_refIsServiceActive = true;
        
        /* Implementation of optimizer services */
        protected List<IResourceOptimizer> m_lstResourceOptimizers;
        /// <summary>
        /// Both optimizer lists stay null until the first Add call, and OptimizePresentation treats
        /// null as having no optimizers.
        /// </summary>
        protected List<IAssetOptimizer> m_lstAssetOptimizers;
        /// <summary>
        /// Holds file names without folders, registered through AddOptimizedMedia during the
        /// current run. At the end of the run, any file in the generated resources folder whose
        /// name is not in this list is deleted.
        /// </summary>
        protected List<string> m_lstGeneratedFiles;
        
        /* Variables for state waiting managment */
        protected IWaitingDialogService m_refWaitingService;
        /// <summary>
        /// Holds the Environment.TickCount of the last dialog refresh, which throttles refreshes to
        /// one every 150 ms.
        /// </summary>
        protected long m_refLastWaitingStateUpdate;
        /// <summary>
        /// Set to the resource or asset optimizer whose FinalizeOptimization is running, so
        /// UpdateWaitingState can show its status. It is null outside those phases.
        /// </summary>
        protected IResourceOptimizer m_refWaitingResourceOptimizer;
        protected IAssetOptimizer m_refWaitingAssetOptimizer;
        /// <summary>
        /// True during the cleanup phase, when the dialog shows only the base message.
        /// </summary>
        protected bool m_bCleaningResources;

        /// <summary>
        /// Times the run from the counter reset to the end of cleanup, and GetStatsReport reports
        /// its elapsed time.
        /// </summary>
        protected Stopwatch m_refWatch = new Stopwatch();

        #endregion

        #region Properties

        /// <summary>
        /// Copied to each optimizer when it is added, so it must be set before AddResourceOptimizer
        /// or AddAssetOptimizer. A later change does not reach optimizers that are already
        /// registered.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        public bool IsServiceActive
        {
            get => m_refIsServiceActive;
            set => m_refIsServiceActive = value;
        }

        #endregion

        #region Properties to write in log optimization

        /// <summary>
        /// Number Media Analysed by type
        /// </summary>
        public Dictionary<string, int> AnalyzedResourcesCount { get; private set; }

        /// <summary>
        /// Number Assets Analysed by name
        /// </summary>
        public Dictionary<string, int> AnalyzedAssetsCount { get; private set; }

        /// <summary>
        /// Counts, per media type, the resources reported as candidates. UpdateWaitingState divides
        /// by the image count here to get its percentage.
        /// </summary>
        public Dictionary<string, int> OptimizableMediasCount { get; private set; }
        
        /// <summary>
        /// Counts, per media type, the files reported through AddOptimizedMedia.
        /// </summary>
        public Dictionary<string, int> OptimizedMediasCount { get; private set; }

        /// <summary>
        /// GeneratedFilesCount and TotalSizeOfGeneratedFiles are filled only by AddGeneratedFile.
        /// </summary>
        public int GeneratedFilesCount { get; private set; }

        public long TotalSizeOfGeneratedFiles { get; private set; }

        /// <summary>
        /// Holds the sum of the lengths of the files reported through AddOptimizedMedia.
        /// </summary>
        public long TotalSizeOfOptimizedFiles { get; private set; }

        #endregion

        /// <summary>
        /// Creates the list on first use and gives the optimizer this service's locator.
        /// </summary>
        public void AddResourceOptimizer(IResourceOptimizer optimizer)
        {
            if(m_lstResourceOptimizers == null)
                m_lstResourceOptimizers = new List<IResourceOptimizer>();
            m_lstResourceOptimizers.Add(optimizer);

            optimizer.ServicesLocator = ServicesLocator;
        }

        public void AddAssetOptimizer(IAssetOptimizer optimizer)
        {
            if(m_lstAssetOptimizers == null)
                m_lstAssetOptimizers = new List<IAssetOptimizer>();
            m_lstAssetOptimizers.Add(optimizer);

            optimizer.ServicesLocator = ServicesLocator;
        }

        /// <summary>
        /// Optimize a presentation, this function will call all registred resource and asset optimizer
        /// </summary>
        /// <param name="presentationModel">Presentation that will be optimized</param>
        public void OptimizePresentation(PresentationModel presentationModel)
        {
            if (!IsServiceActive)
                return;

            // A null model returns before the counters are reset, so the values from the previous
            // run stay in place.
            if (presentationModel == null)
                return;

            //Show waiting dialog service if is available
            m_refWaitingService = null;
            // The dialog is optional; when it is absent, UpdateWaitingState returns at once.
            if (ServicesLocator.HasService<IWaitingDialogService>())
            {
                m_refWaitingService = ServicesLocator.Resolve<IWaitingDialogService>();
                m_refWaitingService.Show();
                m_refWaitingService.SetState("Optimizing resources");
            }

            // The finally block closes the dialog even when an optimizer or a file operation
            // throws.
            try
            {
                //Defines internal state variables
                AnalyzedAssetsCount = new Dictionary<string, int>();
                // The counters are replaced with new dictionaries. The Add* callbacks dereference
                // them, so the callbacks must not be called before a run has started.
                AnalyzedResourcesCount = new Dictionary<string, int>();
                OptimizableMediasCount = new Dictionary<string, int>();
                OptimizedMediasCount = new Dictionary<string, int>();
                GeneratedFilesCount = 0;
                TotalSizeOfGeneratedFiles = 0;
                TotalSizeOfOptimizedFiles = 0;

                // Clearing these makes UpdateWaitingState show the "Analyzing media" text until a
                // finalize phase begins.
                m_refWaitingResourceOptimizer = null;
                m_refWaitingAssetOptimizer = null;
                m_bCleaningResources = false;

                m_refWatch.Reset();
                m_refWatch.Start();
                // Must exist before any optimizer runs, because AddOptimizedMedia locks on this
                // list and appends to it.
                m_lstGeneratedFiles = new List<string>();
                var folder =
                    ServicesLocator.Resolve<IPresentationService>().PresentationFolders
                        .GetAbsoluteGeneratedResourcesFolder();

                // Optimizers and the video poster callback write into this folder, so it is
                // created up front.
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                /* Analyze asset presentation to detect input parameters */
                var watch = new Stopwatch();
                var lstAssets = presentationModel.GetAssets(presentationModel);
                // Every asset optimizer analyzes all assets before any of them finalizes. For
                // example, the video optimizer only requests poster frames here and waits for them
                // in its finalize step.
                foreach (var assetOptimizer in m_lstAssetOptimizers ?? Enumerable.Empty<IAssetOptimizer>())
                {
                    watch.Restart();
                    foreach (var asset in lstAssets)
                        assetOptimizer.Optimize(asset, presentationModel);
                    watch.Stop();
                    IFWLoggerHelper.WriteGeneralEntry(null, "Analyzing asset time took " + watch.ElapsedMilliseconds + " ms for " + assetOptimizer.ToString());
                }

                // Asset finalization runs before resources are enumerated. This way, resources
                // added by asset optimizers, such as video poster resources, are already in the
                // collection and are included in the pruning below.
                foreach (var assetOptimizer in m_lstAssetOptimizers ?? Enumerable.Empty<IAssetOptimizer>())
                {
                    watch.Restart();
                    m_refWaitingAssetOptimizer = assetOptimizer;
                    assetOptimizer.FinalizeOptimization();
                    watch.Stop();
                    IFWLoggerHelper.WriteGeneralEntry(null, "Optimizing asset time took " + watch.ElapsedMilliseconds + " ms for " + assetOptimizer.ToString());
                }
                m_refWaitingAssetOptimizer = null;

                /* Analyze resource presentation to detect input parameters */
                var isResize = (presentationModel.Width == 1024 && presentationModel.Height == 768) ? true : false;


                // If there is an ImageOptimizer, the first one found gets DoubleSizeForRetina. It
                // is true only for a presentation of exactly 1024×768; any other size, for example
                // 1920×1080, sets it to false.
                if (m_lstResourceOptimizers != null && m_lstResourceOptimizers.Count > 0)
                {
                    var imageOptimizer =
                        m_lstResourceOptimizers.FirstOrDefault(optimizer => optimizer is ImageOptimizer) as
                            ImageOptimizer;

                    if (imageOptimizer != null)
                        imageOptimizer.DoubleSizeForRetina = isResize;
                    watch.Restart();
                }
                if (m_lstResourceOptimizers != null)
                {
                    // Each resource is passed to every resource optimizer, in registration order,
                    // before any optimizer finalizes.
                    foreach (var resource in presentationModel.Resources)
                        foreach (var resourceOptimizer in m_lstResourceOptimizers)
                            resourceOptimizer.Optimize(resource, presentationModel);         
                    
                    watch.Stop();
                    IFWLoggerHelper.WriteGeneralEntry(null, "Analyzing resource time = " + watch.ElapsedMilliseconds);
                }

                /* Optimize each resource */
                watch.Restart();
                // This refresh is forced so the dialog shows the finalize phase immediately,
                // bypassing the 150 ms throttle.
                UpdateWaitingState(true);
                if (m_lstResourceOptimizers != null)
                {
                    // Each optimizer is recorded as the waiting optimizer while it finalizes, so
                    // progress callbacks made during its FinalizeOptimization show its own status.
                    foreach (var resourceOptimizer in m_lstResourceOptimizers)
                    {
                        m_refWaitingResourceOptimizer = resourceOptimizer;
                        resourceOptimizer.FinalizeOptimization();
                    }
                    watch.Stop();
                    IFWLoggerHelper.WriteGeneralEntry(null, "Finalize resource optimization time = " + watch.ElapsedMilliseconds);
                }
                m_refWaitingResourceOptimizer = null;

                //Clean optimized file that is not used
                m_bCleaningResources = true;
                // This refresh is forced so the dialog drops the optimizer status before cleanup
                // starts.
                UpdateWaitingState(true);

                var optimizedFolder =
                    ServicesLocator.Resolve<IPresentationService>().PresentationFolders
                        .GetAbsoluteGeneratedResourcesFolder();
                // Only files directly inside the folder are checked. They are matched by exact
                // file name against the names registered through AddOptimizedMedia, so a file
                // reported only through AddGeneratedFile is still deleted.
                var lstDeletingFiles = Directory.GetFiles(optimizedFolder);
                foreach (var deletingFile in lstDeletingFiles)
                {
                    var fileName = Path.GetFileName(deletingFile);
                    if (!m_lstGeneratedFiles.Contains(fileName))
                    {
                        // A file that cannot be deleted is logged as a warning, and the loop
                        // continues with the next file.
                        try
                        {
                            File.Delete(deletingFile);
                        }
                        catch (Exception ex)
                        {
                            IFWLoggerHelper.WriteWarningEntry(ServicesLocator,
                                "Can't delete generated resource file '" + deletingFile + "'. Exception:" + ex);
                        }
                    }
                }

                //Delete Resource files that doesn't exist
                var resources = presentationModel.Resources.ToList();
                // The loop runs over a copy because RemoveResource below changes
                // presentationModel.Resources.
                foreach (var resource in resources)
                {
                    if (resource.AlternateValues != null)
                    {
                        var lstToRemove = new List<ResourceAlternateValueModel>();
                        foreach (var value in resource.AlternateValues)
                        {
                            // An alternate value is dropped only when it is a data URI with a
                            // relative path and the presentation service and its folders are
                            // available. Its file is looked up in the resources folder, not in the
                            // generated one.
                            if ((value.Value is DataUriValueModel) &&
                                !string.IsNullOrEmpty((value.Value as DataUriValueModel).DataRelativePath)
                                && ServicesLocator != null && ServicesLocator.HasService<IPresentationService>() &&
                                ServicesLocator.Resolve<IPresentationService>().PresentationFolders != null)
                            {
                                var path = Path.Combine(
                                    ServicesLocator.Resolve<IPresentationService>().PresentationFolders
                                        .GetAbsoluteResourcesFolder(),
                                    (value.Value as DataUriValueModel).DataRelativePath);
                                if (!File.Exists(path))
                                    lstToRemove.Add(value);
                            }
                        }

                        // Removals are collected first and applied afterwards, so AlternateValues
                        // is not changed while it is being enumerated.
                        foreach (var value in lstToRemove)
                            resource.RemoveAlternateValue(value);
                    }
                    //Remove not existing generated files
                    if (resource.Type == "generated")
                    {
                        // A generated resource with no default value, or with an explicit URI
                        // default, is always removed. Otherwise it is removed only when
                        // RuntimeData is a Uri whose local file is missing; it is kept when
                        // RuntimeData is not a Uri.
                        if (resource.DefaultValue == null || resource.DefaultValue is ExplicitUriValueModel)
                            presentationModel.RemoveResource(resource);
                        else
                        {
                            var defaultUri = resource.RuntimeData as Uri;
                            if (defaultUri != null)
                            {
                                var path = defaultUri.LocalPath;
                                if (!File.Exists(path))
                                    //unused data file : remove this resource
                                    presentationModel.RemoveResource(resource);
                            }
                        }
                    }
                }
                m_refWatch.Stop();
            }
            finally 
            {
                // Clearing the reference also makes later UpdateWaitingState calls return at once.
                if(m_refWaitingService != null)
                {
                    m_refWaitingService.Close();
                    m_refWaitingService = null;
                }
            }
        }

        #region IPresentationOptimizerService Members

        /// <summary>
        /// This method is called by Resource/Asset optimizer to store number of media analysed by type
        /// </summary>
        /// <param name="type">Type of Media</param>
        public void AddAnalyzedResource(string type, bool candidateToOptimization)
        {
            // Counts every report by type, and candidates are counted again in
            // OptimizableMediasCount. For example, two image reports with one candidate give
            // image=2 analyzed and image=1 optimizable.
            if (!AnalyzedResourcesCount.ContainsKey(type))
                AnalyzedResourcesCount[type] = 0;
            AnalyzedResourcesCount[type]++;

            if (candidateToOptimization)
            {
                if (!OptimizableMediasCount.ContainsKey(type))
                    OptimizableMediasCount[type] = 0;
                OptimizableMediasCount[type]++;
            }

            UpdateWaitingState();
        }

        public void AddOptimizedMedia(string path, string type)
        {
            // Locking on the generated-file list serializes the updates to the counter, the size
            // total and the list, for callers that may report concurrently.
            lock(m_lstGeneratedFiles)
            {
                if (!OptimizedMediasCount.ContainsKey(type))
                    OptimizedMediasCount[type] = 0;
                OptimizedMediasCount[type] ++;

                // The file must exist when it is reported, because its length is read here. Only
                // its file name is stored, and that is what keeps the file from being deleted
                // during cleanup.
                var file = new FileInfo(path);
                TotalSizeOfOptimizedFiles += file.Length;

                m_lstGeneratedFiles.Add(Path.GetFileName(path));
                UpdateWaitingState();
            }   
        }

        public void AddAnalyzedAsset(string type)
        {
            if (!AnalyzedAssetsCount.ContainsKey(type))
                AnalyzedAssetsCount[type] = 0;
            AnalyzedAssetsCount[type]++;

            UpdateWaitingState();
        }

        /// <summary>
        /// Counts and measures files written during the run. Unlike AddOptimizedMedia, it takes no
        /// lock and does not keep the file from being deleted during cleanup.
        /// </summary>
        public void AddGeneratedFile(string path)
        {
            GeneratedFilesCount++;

            var file = new FileInfo(path);
            TotalSizeOfGeneratedFiles += file.Length;
        }

        /// <summary>
        /// Builds semicolon-separated key=value pairs, appending an "s" to each type name. For
        /// example, 3 analyzed images with 2 optimized give "Analyzed images=3;Optimized
        /// images=2;". Both resource and asset types take their optimized counts from
        /// OptimizedMediasCount, and a type missing there reports 0.
        /// </summary>
        public string GetStatsReport()
        {
            if (!IsServiceActive)
                return String.Empty;

            var builder = new StringBuilder();
            builder.AppendFormat("OptimizationTime={0};", m_refWatch.ElapsedMilliseconds);
            foreach (var type in AnalyzedResourcesCount.Keys)
            {

                var nAnalyzed = AnalyzedResourcesCount[type];
                builder.AppendFormat("Analyzed {0}s={1};", type, nAnalyzed);

                var nOptimized = OptimizedMediasCount.ContainsKey(type) ? OptimizedMediasCount[type] : 0;
                builder.AppendFormat("Optimized {0}s={1};", type, nOptimized);
            }

            foreach (var type in AnalyzedAssetsCount.Keys)
            {

                var nAnalyzed = AnalyzedAssetsCount[type];
                builder.AppendFormat("Analyzed {0}s={1};", type, nAnalyzed);

                var nOptimized = OptimizedMediasCount.ContainsKey(type) ? OptimizedMediasCount[type] : 0;
                builder.AppendFormat("Optimized {0}s={1};", type, nOptimized);
            }

            builder.AppendFormat("TotalSizeOfOptimizedFiles={0};", TotalSizeOfOptimizedFiles);
            builder.AppendFormat("GeneratedFiles={0};", GeneratedFilesCount);
            builder.AppendFormat("TotalSizeOfGeneratedFiles={0};", TotalSizeOfGeneratedFiles);

            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Refreshes the dialog at most once every 150 ms unless forceUpdate is true.
        /// </summary>
        protected void UpdateWaitingState(bool forceUpdate = false)
        {
            //If no wait service avaible, nothing to update
            if (m_refWaitingService == null)
                return;

            if (forceUpdate || Environment.TickCount - m_refLastWaitingStateUpdate > 150)
            {
                var state = "Optimizing resources";
                if (!m_bCleaningResources)
                {
                    // While a resource optimizer finalizes, the image percentage is computed as
                    // optimized images divided by optimizable images. For example, 3 of 4 gives
                    // 75%, and zero candidates uses a divisor of 1, giving 0%.
                    if (m_refWaitingResourceOptimizer != null)
                    {
                        var strStatus = m_refWaitingResourceOptimizer.GetWaitingStatus();
                        if (!string.IsNullOrWhiteSpace(strStatus))
                            state += "\n" + strStatus;
                        
                        //Write a default status
                        m_refWaitingService.SetState(state);

                        //Write an image optimization status
                        var nOptimizedImages = 0;
                        OptimizedMediasCount.TryGetValue("image", out nOptimizedImages);

                        var nImages = 0;
                        OptimizableMediasCount.TryGetValue("image", out nImages);
                        nImages = Math.Max(nImages, 1);

                        var nImagePercentage = (int)((nOptimizedImages * 1.0 / nImages) * 100);
                        m_refWaitingService.SetState("Optimizing resources\nImages (" + nImagePercentage + "%)");
                    }
                    else if (m_refWaitingAssetOptimizer != null)
                    {
                        var strStatus = m_refWaitingAssetOptimizer.GetWaitingStatus();
                        if (!string.IsNullOrWhiteSpace(strStatus))
                            state += "\n" + strStatus;
                    }
                    else
                        state += "\nAnalyzing media...";
                }
                // The composed state is written last in every branch, and the time is recorded for
                // the throttle.
                m_refWaitingService.SetState(state);
                m_refLastWaitingStateUpdate = Environment.TickCount;
            }
        }
    }
}
