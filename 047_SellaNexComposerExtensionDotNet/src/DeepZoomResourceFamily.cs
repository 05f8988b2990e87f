/*
 * Describes the Deep Zoom image resource family by overriding DesignResourceFamily members with
 * fixed values: its name, default media path, local folder name, accepted extensions, icon keys
 * and template file path. No content converter is supplied, and copying goes through an
 * AsyncDeepZoomCopyTask built for the current project folder. The displayed name of a resource is
 * the name of the folder that holds its file, not the file name itself.
 */
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Helpers;
using SellaNex.Composer.Extension.DotNet;
using System.Windows;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Common;
using System.IO;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ContentConverters;

namespace SellaNex.Composer.Extension.DotNet {
    [ResourceFamilyDefinition]
    public class DeepZoomResourceFamily : DesignResourceFamily {

        public override string Name {
            get { return "Deep Zoom image"; }
        }

        public override string DefaultMediaUri {
            get { return "DefaultAssets/dzc_output.dzi"; }
        }

        /// <summary>
        /// Null means this family supplies no converter object.
        /// </summary>
        public override IContentConverter CreateConverter() {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder) {
            return new AsyncDeepZoomCopyTask(currentProjectFolder);
        }

        public override string LocalDirectoryName {
            get { return "DeepZoom"; }
        }

        /// <summary>
        /// Extensions are given without a leading dot, and each call builds a new array.
        /// </summary>
        public override string[] Extensions {
            get {
                var formats = new[] {
                    "xml",
                    "dzi"
                };

                return formats;
            }
        }

        public override string MashUpFileName {
            get {
                // The template path is rebuilt on every call from the folder of the assembly
                // holding this type. For example, it yields "<assembly
                // folder>\Resources\DotNet\Resources\Deep zoom\Deep zoom.dax".
                string basefile = Path.GetDirectoryName(GetType().Assembly.Location);
                string pathResourceFolder = Path.Combine(basefile, "Resources", "DotNet", "Resources");

                string absolutePath = Path.Combine(pathResourceFolder, "Deep zoom", "Deep zoom.dax");

                return absolutePath;
            }
        }

        public override string Icon {
            get { return "BigIFWDeepZoomFileIcon"; }
        }

        public override string IconOver {
            get { return "BigIFWDeepZoomFileIconOver"; }
        }

        public override string Thumbnail {
            get { return "BigIFWDeepZoomFileIcon"; }
        }

        /// <summary>
        /// The name comes from the parent directory. For example, "Assets/MyZoom/dzc_output.dzi"
        /// gives the parent "Assets/MyZoom" and then "MyZoom".
        /// </summary>
        public override string GetDisplayedName(string strUri) {
            string strParentDir = Path.GetDirectoryName(strUri);
            string strDirName = Path.GetFileName(strParentDir);

            return strDirName;
        }
    }
}
