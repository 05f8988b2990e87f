/*
 * Turns PDF and XPS document assets into page bitmaps at a requested DPI and records those bitmaps
 * as dependencies of the matching presentation resource. Optimize filters the asset, resolves its
 * source file and resource, and picks a DPI. It then starts one asynchronous rasterization per
 * resource and DPI pair. The completion callback attaches the bitmaps and reports progress to the
 * optimizer service. A lock-guarded pending count per URI keeps the URI-to-resource entry until
 * every started rasterization has released it. FinalizeOptimization blocks until that map is
 * empty, then resets the run state.
 */
namespace SellaNex.Composer.Common.Services.Optimizer.Document
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.Presentation.Model.Resources;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Maths;
    using SellaNex.Presentation.Model.Uris;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Helpers;

    public class DocumentAssetOptimizer : IAssetOptimizer, IIFWServicesClient
    {
        #region members
        protected IPresentationOptimizerService m_refOptimizerService = null;
        protected DateTime? m_refStartOptimizationTime = null;
        protected Dictionary<Uri, ResourceModel> m_refResourcesByUri = new Dictionary<Uri, ResourceModel>();
        protected Dictionary<ResourceModel, List<int>> m_refRequestedDPIByResources = new Dictionary<ResourceModel, List<int>>();
        private Dictionary<Uri, int> m_refPendingCountByUri = new Dictionary<Uri, int>();

        #endregion

        #region IIFWServicesClient Members

        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion

        public void Optimize(AssetModel asset, PresentationModel presentationModel)
        {
            // The asset is handled if its domain data is exactly "PDF Document" or "XPS Document",
            // or if its visual is one of the three document visuals. Only when both tests fail
            // does it return.
            if (!(asset.Domain != null && asset.Domain.Data != null && (asset.Domain.Data.Equals("PDF Document") || asset.Domain.Data.Equals("XPS Document")))
                && asset.Visual != "Book Document" && asset.Visual != "Horizontal Document" && asset.Visual != "Vertical Document")
            {
                return;
            }

            if (m_refOptimizerService == null)
            {
                // Resolved lazily on the first document asset and reused for every later call.
                m_refOptimizerService = ServicesLocator.Resolve<IPresentationOptimizerService>();
            }

            if (m_refStartOptimizationTime == null)
            {
                // Set only on the first call since the last FinalizeOptimization, so every asset
                // in one run shares the same start time for the generated-file check in the
                // callback.
                m_refStartOptimizationTime = DateTime.UtcNow;
            }

            // Counted before any validation, so assets rejected below still raise the analyzed
            // count used as the denominator in GetWaitingStatus.
            m_refOptimizerService.AddAnalyzedAsset("document");

            // get the source property
            PropertyModel refSourceProperty = asset.Properties.FirstOrDefault(model => model.Type == PartEnumType.Instance && model.Name == "Source");
            if (refSourceProperty == null || refSourceProperty.RuntimeData == null)
            {
                return;
            }

            // get the runtime value
            Uri refUriSource = refSourceProperty.RuntimeData as Uri;
            if (refUriSource == null)
            {
                return;
            }
            if(!System.IO.File.Exists(refUriSource.LocalPath))
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "File not found : can't generate pages for '" + refUriSource + "' (asset: '" + asset.GetFullPath() + "')", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                return;
            }

            ResourceModel refResource = null;
            var refPresentationService = ServicesLocator.Resolve<IPresentationService>();
            refPresentationService.PresentationFolders.GetRelativePathToData(refUriSource);

            refResource = presentationModel.Resources.FirstOrDefault(model => model.RuntimeData == refUriSource);
            if (refResource == null)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Unable to find document resource for file " + refUriSource, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                return;
            }

            // search if this document has already been requested with this dpi
            List<int> refRequestedDPIList = null;
            // The first time a resource is seen in a run, its existing dependencies are cleared so
            // the callbacks rebuild them; later DPIs for the same resource only append.
            if (!m_refRequestedDPIByResources.TryGetValue(refResource, out refRequestedDPIList))
            {
                refRequestedDPIList = new List<int>();
                m_refRequestedDPIByResources[refResource] = refRequestedDPIList;
                refResource.Dependencies.Clear();
            }

            // get the dpi
            var refDPIProperty = asset.Properties.FirstOrDefault(model => model.Type == PartEnumType.Instance && model.Name == "DPIToUse");
            // Default DPI. The property value is truncated to an int and kept only if at least 72:
            // 150.7 gives 150, while 71.9 gives 71 and falls back to 96, as does a missing or
            // unconvertible value.
            int iDPI = 96;
            double fDPIValue;
            if (refDPIProperty != null && IFWMathHelper.TryConvertToDouble(refDPIProperty.RuntimeData, out fDPIValue) && ((int)fDPIValue) >= 72)
            {
                iDPI = ((int)fDPIValue);
            }

            // convert the document
            if (!refRequestedDPIList.Contains(iDPI))
            {
                refRequestedDPIList.Add(iDPI);

                // Counts started rasterizations per URI: two DPIs for the same file raise the
                // count to 2, and the URI entry survives until both callbacks have released it.
                lock (m_refPendingCountByUri)
                {
                    int iPendingCount;
                    m_refPendingCountByUri.TryGetValue(refUriSource, out iPendingCount);
                    m_refPendingCountByUri[refUriSource] = iPendingCount + 1;
                    m_refResourcesByUri[refUriSource] = refResource;
                }
                // Every document's bitmaps go to the Documents/Images folder under the
                // presentation's resources folder.
                string strImagesPath = Path.Combine(ServicesLocator.Resolve<IPresentationService>().PresentationFolders.GetAbsoluteResourcesFolder(), "Documents", "Images");

                // Runs when the rasterizer finishes. With null Bitmaps no dependencies are added,
                // but the document is still reported as optimized and its pending slot is
                // released.
                Action<IFWRasterizeDocumentResult> callback = (result) =>
                {
                    if (result.Bitmaps != null)
                    {
                        ResourceModel refPageableResource = null;
                        // The resource is looked up through the shared map rather than captured.
                        // This works because the pending count keeps the entry present until this
                        // callback releases it.
                        if (m_refResourcesByUri.TryGetValue(result.DocumentUri, out refPageableResource))
                        {
                            foreach (var strBitmapFilePath in result.Bitmaps)
                            {
                                string strBitmapRelativePath = refPresentationService.PresentationFolders.GetRelativePathToData(strBitmapFilePath);

                                ResourceDependencyModel refGeneratedDependency = new ResourceDependencyModel();
                                refGeneratedDependency.ServicesLocator = this.ServicesLocator;
                                refGeneratedDependency.URI = new DataUriValueModel() { DataRelativePath = strBitmapRelativePath };
                                refPageableResource.Dependencies.Add(refGeneratedDependency);

                                // get the file info
                                FileInfo refFileInfo = new FileInfo(strBitmapFilePath);
                                refGeneratedDependency.Length = refFileInfo.Length;
                                DateTime lastModificationDate = refFileInfo.LastWriteTimeUtc;
                                refGeneratedDependency.LastModificationDate = lastModificationDate;
                                // Only bitmaps written since the run started are reported as
                                // generated files; files with an earlier last write time are
                                // recorded as dependencies but not reported.
                                if (lastModificationDate > m_refStartOptimizationTime)
                                {
                                    m_refOptimizerService.AddGeneratedFile(strBitmapFilePath);
                                }
                            }
                        }
                    }

                    // add the document
                    m_refOptimizerService.AddOptimizedMedia(result.DocumentUri.LocalPath, "document");

                    // Must run on every completion, or FinalizeOptimization keeps waiting on this
                    // URI.
                    ReleasePending(result.DocumentUri);
                };

                // The domain text is compared lowercased. If a domain is present but names neither
                // format, no extension check is made and the request is released below.
                if(asset.Domain != null && asset.Domain.Data != null)
                {
                    if(asset.Domain.Data.ToString().ToLower().Equals("pdf document"))
                    {
                        IFWMediaHelper.RasterizePdfAsync(refUriSource, iDPI, strImagesPath, callback);
                        return;
                    }
                    else if (asset.Domain.Data.ToString().ToLower().Equals("xps document"))
                    {
                        IFWMediaHelper.RasterizeXpsAsync(refUriSource, iDPI, strImagesPath, callback);
                        return;
                    }
                }
                else
                {
                    // The extension fallback is used only when the asset has no domain data.
                    var extension = Path.GetExtension(refUriSource.LocalPath);
                    if (extension.Equals(".pdf", StringComparison.CurrentCultureIgnoreCase))
                    {
                        IFWMediaHelper.RasterizePdfAsync(refUriSource, iDPI, strImagesPath, callback);
                        return;
                    }
                    if (extension.Equals(".xps", StringComparison.CurrentCultureIgnoreCase))
                    {
                        IFWMediaHelper.RasterizeXpsAsync(refUriSource, iDPI, strImagesPath, callback);
                        return;
                    }
                }

                // No rasterizer was started for this request, so it is no longer pending.
                ReleasePending(refUriSource);
            }
        }

        /// <summary>
        /// Decrements the URI's pending count. At 1, or when absent, it removes the URI from both
        /// maps, and that removal is what FinalizeOptimization waits for.
        /// </summary>
        private void ReleasePending(Uri refUri)
        {
            lock (m_refPendingCountByUri)
            {
                int iPendingCount;
                if (m_refPendingCountByUri.TryGetValue(refUri, out iPendingCount) && iPendingCount > 1)
                {
                    m_refPendingCountByUri[refUri] = iPendingCount - 1;
                }
                else
                {
                    m_refPendingCountByUri.Remove(refUri);
                    m_refResourcesByUri.Remove(refUri);
                }
            }
        }

        /// <summary>
        /// Blocks the caller until every started rasterization has called back. It then resets the
        /// start time and the DPI cache, so the next run clears dependencies again.
        /// </summary>
        public void FinalizeOptimization()
        {
            // wait for the documents to disappear
            var refPresentationService = ServicesLocator.Resolve<IPresentationService>();

            // Polled every 250 ms with no timeout; it ends only when the last pending URI has been
            // released.
            while (m_refResourcesByUri.Count > 0)
            {
                System.Threading.Thread.Sleep(250);
            }

            m_refStartOptimizationTime = null;

            m_refResourcesByUri.Clear();
            m_refRequestedDPIByResources.Clear();
        }

        /// <summary>
        /// Returns a string containing the waiting status
        /// </summary>
        /// <returns>The waiting status</returns>
        public string GetWaitingStatus()
        {
            // Stays null until the first document asset resolves the service, so no status is
            // shown before that.
            if (m_refOptimizerService != null)
            {
                int iOptimizedMediasCount = 0;
                m_refOptimizerService.OptimizedMediasCount.TryGetValue("document", out iOptimizedMediasCount);
                int iAnalyzedAssetsCount = 0;
                m_refOptimizerService.AnalyzedAssetsCount.TryGetValue("document", out iAnalyzedAssetsCount);
                // The floor of 1 avoids division by zero. For example, 3 optimized of 4 analyzed
                // gives 75, shown as "PDF documents (75%)".
                iAnalyzedAssetsCount = Math.Max(iAnalyzedAssetsCount, 1);
                int iPercentage = ((int)(iOptimizedMediasCount * 1.0 / iAnalyzedAssetsCount * 100));
                return "PDF documents (" + iPercentage + "%)";
            }
            return null;
        }
    }
}
