/*
 * Describes a resource family for whole folders rather than single files. A path matches when the
 * file system reports it as a directory. Copying uses an AsyncFolderCopyTask that is handed the
 * extensionfilter wildcard list. The family has no default media and no converter, returns a
 * single empty string from Extensions, and returns an empty ExtensionsFilter.
 */
using System;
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
    public class DirectoryResourceFamily : DesignResourceFamily {
        /// <summary>
        /// These are patterns in "*.ext" wildcard form, unlike the dotless entries other families
        /// return from Extensions. The list covers image, video, document and audio types.
        /// </summary>
        public string[] extensionfilter = new[] {
            "*.jpg",
            "*.jpeg",
            "*.png",
            "*.bmp",
            "*.gif",
            "*.swf",
            "*.wmv",
            "*.avi",
            "*.mp4",
            "*.webm",
            "*.mkv",
            "*.flv",
            "*.mov",
            "*.xps",
            "*.pdf",
            "*.mp3",
            "*.wav",
            "*.cda",
            "*.aif",
            "*.aifc",
            "*.aiff",
            "*.mid",
            "*.wma",
        };

        public override string Name {
            get {
                return "Directory";
            }
        }

        public override string DefaultMediaUri {
            get {
                // Null is returned because a folder family has no default asset to fall back on.
                return null;
            }
        }

        public override IContentConverter CreateConverter() {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder) {
            // The filter is set on each new task before it is returned, so every copy task created
            // here gets the same wildcard list.
            var task = new AsyncFolderCopyTask(currentProjectFolder);
            task.ExtensionsFilter = extensionfilter;

            return task;
        }

        public override string LocalDirectoryName {
            get {
                return "Collection";
            }
        }

        public override string[] Extensions {
            get {
                // This returns an array holding one empty string, not an empty array.
                return new[] { "" };
            }
        }

        public override string MashUpFileName {
            get {
                string basefile = Path.GetDirectoryName(GetType().Assembly.Location);
                string pathResourceFolder = Path.Combine(basefile, "Resources", "DotNet", "Resources");

                string absolutePath = Path.Combine(pathResourceFolder, "Directory", "Directory.dax");

                return absolutePath;
            }
        }

        /// <summary>
        /// The Directory attribute flag decides the match. An existing folder gives true and an
        /// existing file gives false. A missing path, a malformed path or an access error makes
        /// GetAttributes throw, and the catch turns that into false.
        /// </summary>
        public override bool IsMatch(string strFileName) {
            try {
                bool fIsDirectory = (File.GetAttributes(strFileName) & FileAttributes.Directory) == FileAttributes.Directory;

                return fIsDirectory;
            } catch (Exception) { }

            return false;
        }

        public override string Icon {
            get { return "BigIFWDirectoryIcon"; }
        }

        public override string IconOver {
            get { return "BigIFWDirectoryIconOver"; }
        }

        public override string Thumbnail {
            get {
                return "BigIFWDirectoryIcon";
            }
        }

        /// <summary>
        /// An empty string is returned in place of the base filter.
        /// </summary>
        public override string ExtensionsFilter {
            get { return string.Empty; }
        }
    }
}
