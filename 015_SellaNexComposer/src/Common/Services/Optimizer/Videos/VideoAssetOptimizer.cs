/*
 * Creates a poster image for each local video asset whose poster mode is a video frame, and binds
 * it to the asset as a generated presentation resource. Optimize filters and counts the video
 * assets, then requests a frame asynchronously from IFWMediaHelper.GetImageFromVideo. The callback
 * copies the image into the generated resources folder, finds or creates the matching resource,
 * adds a poster property and reports the file to the optimizer service. A shared counter tracks
 * unfinished requests, and FinalizeOptimization blocks until the counter reaches zero or a time
 * budget runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SellaNex.Composer.Common.Services.Optimizer;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Helpers;
using SellaNex.Helpers.Video;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System.IO;

namespace SellaNex.Composer.Common.Services.Optimizer.Videos
{
    public class VideoAssetOptimizer : IAssetOptimizer, IIFWServicesClient
    {
        #region Constants

        /// <summary>
        /// This is the wait budget for each pending video; FinalizeOptimization caps the total at
        /// MAX_TOTAL_TIMEOUT.
        /// </summary>
        private const int TIMEOUT_BY_VIDEO = 10000; //timeout to wait for a video generated bitmap (in ms)
        private const int MAX_TOTAL_TIMEOUT = 3600000; //max total timeout (1 hour)
        /// <summary>
        /// Names the property this optimizer adds to an asset. Optimize removes any existing one
        /// first, so repeated runs do not pile up copies.
        /// </summary>
        private const string GENERATED_POSTER_PROPERTY = "GeneratedPosterFrameUri";

        #endregion

        #region IAssetOptimizer Members

        public IIFWServicesLocator ServicesLocator { get; set; }

        public void Optimize(AssetModel asset, PresentationModel presentationModel)
        {
            // do nothing if the asset is not a video
            if (asset.Domain == null ||  asset.Domain.Data == null || !asset.Domain.Data.Equals("Video"))
                return;


            // The service is resolved on the first video asset. Until then, GetWaitingStatus
            // returns null.
            if (m_refOptimizerService == null)
                m_refOptimizerService = ServicesLocator.Resolve<IPresentationOptimizerService>();

            var videoSourceProperty = asset.Properties.FirstOrDefault(
                    model => model.Type == PartEnumType.Input && model.Name == "Source");
            var posterModeProperty = asset.Properties.FirstOrDefault(
                    model => model.Type == PartEnumType.Parameter && model.Name == "IdleImageType");
            var videoPositionProperty = asset.Properties.FirstOrDefault(
                    model => model.Type == PartEnumType.Parameter && model.Name == "StartupVideoPosition");
            var generatedPosterProperty = asset.Properties.FirstOrDefault(
                    model => model.Type == PartEnumType.Parameter && model.Name == GENERATED_POSTER_PROPERTY);
            // The old poster property is removed even when no new poster is produced below, for
            // example for a remote video or a different poster mode.
            if (generatedPosterProperty != null) asset.Properties.Remove(generatedPosterProperty);

            // Only a Source input whose RuntimeData is a Uri pointing to an existing local file is
            // processed.
            if (videoSourceProperty == null || videoSourceProperty.RuntimeData == null)
                return;

            var videoUri = videoSourceProperty.RuntimeData as Uri;
            if (videoUri == null)
                return;

            // Do not optimize remote video
            if (!File.Exists(videoUri.LocalPath))
                return;
            
            // log optimizer
            m_refOptimizerService.AddAnalyzedAsset("video");

            // A missing IdleImageType defaults to VideoFrame. With any other mode, the asset is
            // counted as analyzed but never as optimized.
            string posterMode = "VideoFrame";
            if (posterModeProperty != null && posterModeProperty.RuntimeData != null)
            {
                // get video poster mode
                posterMode = posterModeProperty.RuntimeData.ToString();
            }

            if (posterMode == "VideoFrame")
            {
                // get poster frame
                TimeSpan position = new TimeSpan(0, 0, 2);
                TimeSpan parsedPosition;
                // StartupVideoPosition replaces the default 2-second position when it parses as a
                // TimeSpan. For example, "00:00:05" picks 5 seconds, while a value that does not
                // parse keeps 2 seconds.
                if (videoPositionProperty != null && videoPositionProperty.RuntimeData != null &&
                    TimeSpan.TryParse(videoPositionProperty.RuntimeData.ToString(), out parsedPosition))
                {
                    position = parsedPosition;
                }

                // The counter is incremented before the request and decremented in the callback's
                // finally block. So every outcome (success, failure or exception) releases the
                // wait in FinalizeOptimization.
                Interlocked.Increment(ref m_nVideoProccessingCount);
                // Captured so the callback can tell a newly written image from one that already
                // existed.
                DateTime requestTime = DateTime.UtcNow;
                // get image from video
                IFWMediaHelper.GetImageFromVideo(
                    videoUri,
                    position,
                    (result => {
                        try
                        {
                            if (result.Succeed)
                            {
                                var presentationService = ServicesLocator.Resolve<IPresentationService>();
                            
                                //Copy local file in editor folder
                                var newPath = Path.Combine(presentationService.PresentationFolders.GetAbsoluteGeneratedResourcesFolder(), Path.GetFileName(result.RenderedImage.LocalPath));

                                bool bAdd = false;
                                lock(m_lstCopiedFiles)
                                {
                                    // Each rendered source path is copied into the current
                                    // generated folder every time, and recorded once in m_lstCopiedFiles.
                                    // No copy is made when the rendered image is already in
                                    // the generated folder, which avoids copying a file onto
                                    // itself.
                                    if (result.RenderedImage.LocalPath != newPath)
                                        File.Copy(result.RenderedImage.LocalPath, newPath, true);
                                    if(!m_lstCopiedFiles.Contains(result.RenderedImage.LocalPath))
                                    {
                                        m_lstCopiedFiles.Add(result.RenderedImage.LocalPath);
                                    }
                                }

                                #region Resource to add in project
                                ResourceModel posterResource = null;

                                // The relative path identifies the poster resource, so renders
                                // that produce the same file name share one resource.
                                var strPosterPath = presentationService.PresentationFolders.GetRelativePathToData(newPath);
                                // The lookup and the insert run under one lock, so two callbacks
                                // for the same path cannot both create a resource.
                                lock(m_lstCopiedFiles)
                                {
                                posterResource = presentationModel.Resources.FirstOrDefault(model => model.Type == "generated" &&
                                         (model.DefaultValue is DataUriValueModel) &&
                                         ((DataUriValueModel) model.DefaultValue).DataRelativePath == strPosterPath);

                                //if resource doesnt exist, create it
                                if (posterResource == null)
                                {
                                    posterResource = new ResourceModel();
                                    // A new resource gets a random key and the "generated" type
                                    // that PresentationOptimizerService examines during cleanup.
                                    posterResource.Key = Guid.NewGuid().ToString();
                                    posterResource.Type = "generated";
                                    posterResource.ServicesLocator = ServicesLocator;
                                    posterResource.DefaultValue = new DataUriValueModel {DataRelativePath = strPosterPath};
                                    presentationModel.Resources.Add(posterResource);
                                }
                                }

                                //Update resource values
                                var fileInfo = new FileInfo(newPath);
                                posterResource.Length = fileInfo.Length;
                                var lastWrite = fileInfo.LastWriteTimeUtc;
                                posterResource.LastModificationDate = lastWrite;

                                // generate asset property containing poster
                                var posterFrameProperty = new ResourcePropertyValueModel
                                {
                                    Resource = posterResource
                                };

                                // bind added property to property in asset
                                var property = new PropertyModel {Name = GENERATED_POSTER_PROPERTY, Type = PartEnumType.Parameter};
                                asset.Properties.Insert(0, property);
                                property.Value = posterFrameProperty;
                                #endregion

                                // Only a file written after the request counts as generated.
                                // AddOptimizedMedia is always called, so the file name is kept
                                // during the service's cleanup.
                                if(lastWrite > requestTime)
                                    m_refOptimizerService.AddGeneratedFile(newPath);
                                m_refOptimizerService.AddOptimizedMedia(newPath, "video");
                            }
                            else
                            {
                                // A failed result is logged with the helper's exception, and no
                                // resource or property is added.
                                IFWLoggerHelper.WriteErrorEntry(null,
                                    "Error while generating poster frame for video '" + asset.Name + "'.",
                                    result.Exception);
                            }
                        }
                        catch(Exception ex)
                        {
                            IFWLoggerHelper.WriteErrorEntry(null,
                                "Error while generating poster frame for video '" + asset.Name + "'.",
                                ex);
                        }
                        finally
                        {
                            Interlocked.Decrement(ref m_nVideoProccessingCount);
                        }
                        
                    }),
                    false
                );
            }
        }

        /// <summary>
        /// The deadline is now plus 10 s per pending request, capped at one hour; for example, 3
        /// pending give 30 s, and 400 would give 4,000 s, capped at 3,600 s. With none pending, the
        /// loop is skipped. The loop checks every 250 ms and returns at the deadline even if
        /// requests are still pending.
        /// </summary>
        public void FinalizeOptimization()
        {
            //Wait some time
            var nTimeOut = Environment.TickCount + Math.Min(TIMEOUT_BY_VIDEO   * Interlocked.Read(ref m_nVideoProccessingCount), MAX_TOTAL_TIMEOUT);
            while (Interlocked.Read(ref m_nVideoProccessingCount) > 0 && Environment.TickCount < nTimeOut)
            {
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Returns the share of analyzed video assets that reached AddOptimizedMedia. For example,
        /// 1 of 4 gives 25%, and zero analyzed uses a divisor of 1, giving 0%.
        /// </summary>
        public string GetWaitingStatus()
        {
            if(m_refOptimizerService == null)
                return null;

            //write a video optimization status
            var nOptimized = 0;
            m_refOptimizerService.OptimizedMediasCount.TryGetValue("video", out nOptimized);

            var nAnalyzed = 0;
            m_refOptimizerService.AnalyzedAssetsCount.TryGetValue("video", out nAnalyzed);
            nAnalyzed = Math.Max(nAnalyzed, 1);

            var nOptimizedPercentage = (int)((nOptimized * 1.0 / nAnalyzed) * 100);
            return "Video posters (" + nOptimizedPercentage + "%)";
        }
        #endregion

        #region Fields
        /// <summary>
        /// Declared as long so it can be read with Interlocked.Read. It counts the poster requests
        /// whose callback has not finished yet.
        /// </summary>
        protected long m_nVideoProccessingCount;
        protected IPresentationOptimizerService m_refOptimizerService;
        /// <summary>
        /// Holds the source paths of rendered images copied so far. Its lock also guards the
        /// resource lookup and insert in the callback.
        /// </summary>
        protected List<string> m_lstCopiedFiles = new List<string>();
        #endregion
    }
}
