/*
 * Defines the "Video" resource family for seven video container formats, copied with an
 * AsyncFileCopyTask into the Videos folder and placed through the Video .dax template. Thumbnails
 * come from IFWMediaHelper in two steps. An image already made for the video is reused when the
 * helper finds one. Otherwise a frame is rendered, and a callback sets the thumbnail only if the
 * resource is still usable.
 */
using System;
using System.IO;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
using SellaNex.Helpers;
using SellaNex.Helpers.Video;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Assets
{
    [ResourceFamilyDefinition]
    public class VideoResourceFamily : DesignResourceFamily
    {
        #region Methods

        #endregion

        #region Properties

        public override string Name
        {
            get { return "Video"; }
        }

        public override string DefaultMediaUri
        {
            get
            {
                return @"DefaultAssets/DefaultVideo.mp4";
            }
        }

        public override IContentConverter CreateConverter()
        {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder)
        {
            return new AsyncFileCopyTask(currentProjectFolder);
        }

        public override string LocalDirectoryName
        {
            get { return @"Videos"; }
        }

        public override string[] Extensions
        {
            get 
            { 
                return new string[] { @"wmv", @"avi", @"mp4", @"webm", @"mkv", @"flv", @"mov" }; 
            }
        }


        public override string MashUpFileName
        {
            get
            {
                string strDaxDir = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), @"Resources", @"DotNet", @"Resources");
                // Resolves to <assembly folder>\Resources\DotNet\Resources\Video\Video.dax.
                return Path.Combine(strDaxDir, "Video", "Video.dax");
            }
        }

        public override string Icon
        {
            get { return "BigIFWVideoFileIcon"; }
        }

        public override string IconOver
        {
            get { return "BigIFWVideoFileIconOver"; }
        }

        public override string Thumbnail
        {
            get { return "BigIFWVideoFileIcon"; }
        }

        public override bool IsThumbnailable
        {
            get { return true; }
        }

        protected override void CreateThumbnailForResourceOverride(DesignResourceDefinition resource)
        {          
            //First we test if a thumbnail already exists for this resource
            Uri imgUri = IFWMediaHelper.GetExisitingImageFromVideo(resource.ServicesLocator, resource.Source);
            // When an existing image is found it becomes the thumbnail at once and no rendering is
            // started.
            if (imgUri != null)
            {
                resource.Thumbnail = imgUri;
                return;
            }
            
            Uri refSource = resource.Source;
            // A two-second limit handed to the renderer for producing the frame.
            TimeSpan timeProcessLimit = TimeSpan.FromSeconds(2);
         
            // The callback checks that rendering succeeded, that the resource has not been
            // disposed and that its status is still Available before writing the thumbnail.
            // Otherwise the resource keeps whatever thumbnail it had.
            IFWAsyncVideoBitmapRenderCallback renderCallback = (result) =>
            {
                if (result.Succeed && !resource.HasBeenDisposed && resource.Status == ResourceDefinitionStatus.Available)
                {
                    resource.Thumbnail = result.RenderedImage;                   
                }

            };

            // The rendered frame reaches the resource only through renderCallback; this method
            // itself sets nothing after starting the render.
            IFWMediaHelper.GetImageFromVideo(refSource, timeProcessLimit, renderCallback, true);
        }

        #endregion
    }
}
