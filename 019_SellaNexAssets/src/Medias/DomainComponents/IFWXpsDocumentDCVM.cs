using SellaNex.Helpers;
using SellaNex.Helpers.MediaInfos;
using SellaNex.IO;
using SellaNex.MVVM.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Features.Contracts;

namespace SellaNex.Assets.Medias.DomainComponents
{
    /// <summary>
    /// Domain Component for IFWXpsDocumentDC
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Xps Document", DefaultContractType = typeof(IIFWXpsDocumentContract))]
    public class IFWXpsDocumentDCVM : IFWPdfDocumentDCVM, IIFWXpsDocumentContract
    {
        #region Attributes

        /// <summary>
        /// Default thread priority
        /// </summary>
        public static DispatcherPriority s_DISPATCHER_PRIORITY = DispatcherPriority.Loaded;

        /// <summary>
        /// Default constructor
        /// Create a IFWXpsDocumentDCVM.
        /// </summary>
        public IFWXpsDocumentDCVM()
            : base()
        {
            // WPF XPS and imaging objects require a single-threaded apartment thread, so work for
            // this document runs on an STA thread.
            m_bUseSTAThread = true;
        }

        #endregion
        #region Operator
        
        /// <summary>
        /// Call to IFWMediaHelper.GetXpsDocumentInfos
        /// </summary>
        /// <param name="source">The Source of the xps document</param>
        /// <returns>The infos of the xps document</returns> 
        protected override IFWDocumentInfos GetDocumentInfos(Uri source)
        {
            // Returns the page information that the base document class uses for this XPS source.
            return IFWMediaHelper.GetXpsDocumentInfos(this.Source);
        }

        /// <summary>
        /// Begin rasterization asynchronous process for current Xps Document.
        /// </summary>
        /// <param name="sourceUri">The document source uri</param>
        /// <param name="dpi">Resolution of the created images</param>
        /// <param name="bitmapOutputFolder">Path of the folder where doc images are created</param>
        /// <returns>The cancellation token to break the process if necessary</returns>
        protected override IFWProcessCancellationToken RasterizeDocument(Uri sourceUri, int dpi, string bitmapOutputFolder)
        {
            // The final argument is passed as true in both the rasterize and the thumbnail calls.
            IFWProcessCancellationToken refToken = null;
            refToken = IFWMediaHelper.RasterizeXpsAsync(sourceUri, dpi, bitmapOutputFolder,
            result =>
            {
                // A run that is no longer the current one leaves the token and the state alone.
                if (refToken != null && !object.ReferenceEquals(refToken, m_refRasterizeCancellationToken))
                    return;
                // The token is cleared first, so that once the callback has run, no cancellation
                // is attempted on a finished process.
                m_refRasterizeCancellationToken = null;
                // If the process failed, jump to error state
                if (result.Status == IFWProcessStatus.Failed)
                    GoToErrorState("Error when loading (3) '" + result.DocumentUri + "'");
                // If the process completed but XpsToBitmap process failed,  jump to error state
                else if (result.Status == IFWProcessStatus.Exited && result.ExitCode != 0 && result.ExitCode != -1)
                {
                    // The log path is resolved to an absolute path so the message shows a location
                    // the user can open.
                    string strXpsToBitmapLogFile = Path.GetFullPath(Path.Combine(IFWFileHelper.GetPermanentTempDirectory("Logs"), "XpsToBitmap.log"));
                    GoToErrorState("Error when loading (6) '" + result.DocumentUri +"'\n"+ "XpsToBitmap process failed. Check " + strXpsToBitmapLogFile + " for more information.");
                }
            }, true);
            return refToken;
        }

        /// <summary>
        /// Begins rasterization asynchronous process for the first page of the current Xps Document.
        /// </summary>
        /// <param name="sourceUri">The document source uri</param>
        /// <param name="bitmapOutputFolder">The document page is extracted on this folder</param>
        protected override void RasterizeFirstPageForThumb(Uri sourceUri, string bitmapOutputFolder)
        {
            // Renders only page 1 into the output folder; that single image becomes the thumbnail.
            IFWMediaHelper.GetImageFromXps(this.Source, 1, bitmapOutputFolder,
            (result) =>
            {
                // Cleared on both success and failure, so the creating state never stays set after
                // a callback.
                this.IsThumbnailCreating = false;
                if (result.Succeed)
                {
                    this.IsThumbnailCreated = true;

                    this.Thumbnail = result.RenderedImage;
                    // Get size of thumbnail
                    Size size = IFWMediaHelper.GetImageSizeFromUri(result.RenderedImage);
                    // Raise the ThumbnailCreated event
                    RaiseThumbnailCreated(new IFWThumbnailGenerationInfos { ThumbnailSource = this.Source, Target = result.RenderedImage, ThumbnailHeight = size.Height, ThumbnailWidth = size.Width });

                }
                else // repeat the extraction
                {
                    ++m_nCreateThumbTriesCount;
                  
                    // The timer is created when none is left; the tick clears it, so a later
                    // failure creates one on its own thread.
                    if (m_refDispatcherTimer == null)
                    {
                        m_refDispatcherTimer = new DispatcherTimer();
                        m_refDispatcherTimer.Tick += new EventHandler(OnDispatcherTimerTick);
                        m_refDispatcherTimer.Interval = TimeSpan.FromSeconds(s_nINTERVAL_IN_SECONDS);
                    }
  
                    // Retries stop once m_nCreateThumbTriesCount reaches s_nTRIES_MAX_COUNT. The
                    // running flag keeps a second failure from restarting a timer that is already
                    // running.
                    if (m_nCreateThumbTriesCount < s_nTRIES_MAX_COUNT && !m_bIsTimerRunning)
                    {
                        System.Console.WriteLine("IFWDirectoryItemDocument::CreateThumb error start the timer");
                        var refFrame = new DispatcherFrame();
                        m_refDispatcherTimer.Tick += (s, args) => refFrame.Continue = false;
                        m_refDispatcherTimer.Start();
                        m_bIsTimerRunning = true;

                        // A dispatcher frame pumps messages on this thread so the timer's Tick can
                        // fire. The call returns at the next tick.
                        Dispatcher.PushFrame(refFrame);
                    }                       
                }
                    
            }, true);
        }  
        
        #endregion

    }
}
