/*
 * Describes the Audio resource family with fixed values: its name, default media path, the
 * "Audios" local folder, accepted extensions, icon keys and template path. No content converter is
 * supplied. Copying uses a plain AsyncFileCopyTask built for the current project folder.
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

namespace SellaNex.Composer.Assets {
    [ResourceFamilyDefinition]
    public class AudioResourceFamily : DesignResourceFamily {
        public override string Name {
            get { return "Audio"; }
        }

        public override string DefaultMediaUri {
            get { return "DefaultAssets/DefaultAudio.mp3"; }
        }

        /// <summary>
        /// Null means audio resources get no converter object.
        /// </summary>
        public override IContentConverter CreateConverter() {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder) {
            return new AsyncFileCopyTask(currentProjectFolder);
        }

        public override string LocalDirectoryName {
            get { return "Audios"; }
        }

        public override string[] Extensions {
            get {
                // Extensions are given without a leading dot, and a fresh array is returned on
                // each get.
                string[] formats = { "wma", "mp3", "wav", "cda", "aif", "aifc", "aiff", "mid" };
                return formats;
            }
        }

        public override string MashUpFileName {
            get {
                // The template path is rebuilt from the assembly folder, giving "<assembly
                // folder>\Resources\DotNet\Resources\Audio\Audio.dax".
                string basefile = Path.GetDirectoryName(GetType().Assembly.Location);
                string pathResourceFolder = Path.Combine(basefile, "Resources", "DotNet", "Resources");

                string absolutePath = Path.Combine(pathResourceFolder, "Audio", "Audio.dax");

                return absolutePath;
            }
        }

        public override string Icon {
            get { return "BigIFWAudioFileIcon"; }
        }

        public override string IconOver {
            get { return "BigIFWAudioFileIconOver"; }
        }

        /// <summary>
        /// The thumbnail reuses the same key as Icon.
        /// </summary>
        public override string Thumbnail {
            get { return "BigIFWAudioFileIcon"; }
        }
    }
}
