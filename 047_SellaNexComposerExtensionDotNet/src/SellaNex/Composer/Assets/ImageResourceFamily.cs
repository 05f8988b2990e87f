/*
 * Defines the "Image" resource family for common raster formats, copying imported files with an
 * AsyncFileCopyTask into the project's Images folder and placing them through the Image .dax
 * template. The family reports itself as a bitmap and as thumbnailable. Its thumbnail step points
 * the resource's Thumbnail at the resource's own Source, so no separate image is rendered.
 */
using System.IO;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
using SellaNex.Helpers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Common;
using System.Windows.Controls;
namespace SellaNex.Composer.Assets
{
    [ResourceFamilyDefinition]
    public class ImageResourceFamily : DesignResourceFamily
    {
        #region Methods

        public override IContentConverter CreateConverter()
        {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder)
        {
            return new AsyncFileCopyTask(currentProjectFolder);
        }

        #endregion

        #region Properties

        public override string LocalDirectoryName
        {
            get { return @"Images"; }
        }

        public override string[] Extensions
        {
            get { return new string[] { @"jpg", "jpeg", "png", "bmp", "gif"}; }
        }

        public override string MashUpFileName
        {
            get
            {
                // The template is resolved from this assembly's folder: <assembly
                // folder>\Resources\DotNet\Resources\Image\Image.dax. The Photoshop and vectorial
                // image families point at the same file.
                string strDaxDir = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "Resources", "DotNet", "Resources");
                return Path.Combine(strDaxDir, "Image", "Image.dax");
            }
        }
        public override string Name
        {
            get { return "Image"; }
        }

        public override string DefaultMediaUri
        {
            get
            {
                return @"DefaultAssets/DefaultImage.png";
            }
        }

        public override string Icon
        {
            get { return "BigIFWImageFileIcon"; }
        }

        public override string IconOver
        {
            get { return "BigIFWImageFileIconOver"; }
        }

        public override string Thumbnail
        {
            get { return "BigIFWImageFileIcon"; }
        }

        #endregion
        /// <summary>
        /// True marks these resources as raster images; VectorialImageResourceFamily returns false
        /// for the same template.
        /// </summary>
        public override bool IsBitmap
        {
            get { return true; }
        }
        public override bool IsThumbnailable
        {
            get { return true; }
        }
        /// <summary>
        /// The source URI doubles as the thumbnail, so the thumbnail is set as soon as this runs
        /// and shows the file itself.
        /// </summary>
        protected override void CreateThumbnailForResourceOverride(DesignResourceDefinition resource)
        {
            resource.Thumbnail = resource.Source;
        }
    }
}
