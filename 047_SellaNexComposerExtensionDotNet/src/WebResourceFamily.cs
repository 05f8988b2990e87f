/*
 * Defines the "Web page" resource family for .html and .htm files, copied with an
 * AsyncFileCopyTask into the project's Web folder and placed through the "Web browser" .dax
 * template. It supplies no content converter.
 */
using System.IO;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
namespace SellaNex.Composer.Extension.DotNet
{
    [ResourceFamilyDefinition]
    public class WebResourceFamily : DesignResourceFamily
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
            get { return @"Web"; }
            }

        public override string[] Extensions
            {
            get { return new string[] { @"html", @"htm" }; }
            }

        public override string MashUpFileName
            {
            get
                {
                string strDaxDir = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), @"Resources", @"DotNet", @"Resources");
                // Resolves to <assembly folder>\Resources\DotNet\Resources\Web browser\Web
                // browser.dax.
                return Path.Combine(strDaxDir, "Web browser", "Web browser.dax");
                }
            }

        /// <summary>
        /// Icon and IconOver return the same key, so the icon does not change on hover.
        /// </summary>
        public override string Icon
        {
            get { return "SmallIFWFlashIcon"; }
        }

        public override string IconOver
        {
            get { return "SmallIFWFlashIcon"; }
        }

        public override string Thumbnail
        {
            get { return "BigIFWFlashIcon"; }
        }

        public override string Name
        {
            get { return "Web page"; }
        }

        public override string DefaultMediaUri
        {
            get
            {
                // The default media is an absolute web address, not a path under DefaultAssets as
                // in the other families.
                return @"http://www.vendor.example";
            }
        }
        #endregion
    }
}
