/*
 * Defines the internal "Unity application" resource family for .ifu packages, stored in the
 * project's UnityApplication folder and placed through the "Unity application" .dax template.
 * Copying is handled by AsyncUnityApplicationCopyTask instead of the plain AsyncFileCopyTask used
 * by the image, video and web families, and no content converter is supplied.
 */
using System.IO;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;

namespace SellaNex.Composer.Extension.DotNet
{
    [ResourceFamilyDefinition]
    internal class UnityApplicationResourceFamily : DesignResourceFamily
    {
        #region Methods

        #endregion

        #region Properties

        public override string Name
        {
            get { return "Unity application"; }
        }

        public override string DefaultMediaUri
        {
            get
            {
                // The default asset uses .ifu, the only entry in Extensions.
                return @"DefaultAssets/DefaultUnityApplication.ifu";
            }
        }

        public override IContentConverter CreateConverter()
        {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder)
        {
            return new AsyncUnityApplicationCopyTask(currentProjectFolder);
        }

        public override string LocalDirectoryName
        {
            get { return @"UnityApplication"; }
        }

        public override string[] Extensions
        {
            get { return new string[] { @"ifu" }; }
        }


        public override string MashUpFileName
        {
            get
            {
                // Resolves to <assembly folder>\Resources\DotNet\Resources\Unity application\Unity
                // application.dax, keeping the space in both names.
                string strDaxDir = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), @"Resources", @"DotNet", @"Resources");
                return Path.Combine(strDaxDir, "Unity application", "Unity application.dax");
            }
        }

        public override string Icon
        {
            get { return "BigIFWUnityApplicationFileIcon"; }
        }

        public override string IconOver
        {
            get { return "BigIFWUnityApplicationFileIconOver"; }
        }

        public override string Thumbnail
        {
            get { return "BigIFWUnityApplicationFileIcon"; }
        }

        #endregion
    }
}
