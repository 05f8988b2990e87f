/*
 * Defines the internal "3D Model" resource family, which accepts a XAML scene and a long list of
 * mesh and scene formats and stores imported files in the project's Object3D folder. Placed items
 * use the "3D object" .dax template. Copying goes through AsyncObject3DCopyTask rather than a
 * plain file copy, and no content converter is supplied.
 */
using System.IO;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;

namespace SellaNex.Composer.Extension.DotNet
{
    [ResourceFamilyDefinition]
    internal class Object3DResourceFamily : DesignResourceFamily
    {
        #region Methods

        #endregion

        #region Properties

        public override string Name
        {
            get { return "3D Model"; }
        }

        public override string DefaultMediaUri
        {
            get
            {
                return @"DefaultAssets/Default3DObject.xaml";
            }
        }

        public override IContentConverter CreateConverter()
        {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder)
        {
            return new AsyncObject3DCopyTask(currentProjectFolder);
        }

        public override string LocalDirectoryName
        {
            get { return @"Object3D"; }
        }

        public override string[] Extensions
        {
            // Extensions are listed without a leading dot. xaml is also the format of the default
            // asset DefaultAssets/Default3DObject.xaml.
            get { return new string[] { @"xaml", "obj", "dae", "3ds", "ply", "stl", "raw", "x", "fbx", "lwo", "lws", "lxo", "ase", "ifc", "xgl", "zgl", "dxf", "ac", "ms3d", "cob", "scn", "bvh", "csm", "irrmesh", "irr", "mdl", "md2", "md3", "pk3", "mdc", "md5", "smd", "vta", "m3", "3d", "b3d", "q3d", "q3s", "nff", "off", "ter", "hmp", "ndo" }; }
        }


        public override string MashUpFileName
        {
            get
            {
                // The template sits next to this assembly at <assembly
                // folder>\Resources\DotNet\Resources\3D object\3D object.dax, with the space kept
                // in both the folder and the file name.
                string strDaxDir = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), @"Resources", @"DotNet", @"Resources");
                return Path.Combine(strDaxDir, "3D object", "3D object.dax");
            }
        }

        public override string Icon
        {
            get { return "BigIFWObject3DFileIcon"; }
        }

        public override string IconOver
        {
            get { return "BigIFWObject3DFileIconOver"; }
        }

        public override string Thumbnail
        {
            get { return "BigIFWObject3DFileIcon"; }
        }

        #endregion
    }
}
