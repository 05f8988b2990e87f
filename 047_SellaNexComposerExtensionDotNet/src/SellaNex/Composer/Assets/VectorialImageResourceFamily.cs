/*
 * Defines the "Vectorial Image" resource family. Files are copied with an AsyncFileCopyTask into
 * the project's VectorialImages folder, the default asset is an .emf file, and the Image .dax
 * template is shared with the raster image family. IsBitmap returns false.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
using System.IO;

namespace SellaNex.Composer.Assets
{
    [ResourceFamilyDefinition]
    public class VectorialImageResourceFamily : DesignResourceFamily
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
        public override string LocalDirectoryName
        {
            get { return @"VectorialImages"; }
        }

        public override string[] Extensions
        {
            // Returns null instead of an array, so this family lists no file extensions of its
            // own.
            get { return null; } 
        }

        public override string MashUpFileName
        { 
            get
            { 
                // Resolves to <assembly folder>\Resources\DotNet\Resources\Image\Image.dax, the
                // same template the raster images use.
                string strDaxDir = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), @"Resources", @"DotNet", @"Resources");
                return Path.Combine(strDaxDir, "Image", "Image.dax"); 
            }
        }
        public override string Name
        {
            get { return "Vectorial Image"; }
        }

        public override string DefaultMediaUri
        {
            get
            {
                return @"DefaultAssets/DefaultVectorialImage.emf";
            }
        }

        public override string Icon
        {
            get { return "BigIFWVectorialImageFileIcon"; }
        }

        public override string IconOver
        {
            get { return "BigIFWVectorialImageFileIconOver"; }
        }

        public override string Thumbnail
        {
            get { return "BigIFWVectorialImageFileIcon"; }
        }
        /// <summary>
        /// False is what distinguishes these resources from ImageResourceFamily, which shares the
        /// template but reports true.
        /// </summary>
        public override bool IsBitmap
        {
            get { return false; }
        }
    }
}
