/*
 * Drop command arguments for a list of file-system paths, carrying the drop position and an
 * optional target. Drop handlers can read the number of paths and whether any path is a directory.
 */
using SellaNex.Presentation.XmlModel.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Scene.Plugin.Composer.ViewModel.CommandArgs
{
    class DropFilesCommandArgs : CommandArgsBase
    {
        public List<string> Files { get; set; }

        public override int DataCount
        {
            get
            {
                // A null list counts as zero items rather than throwing.
                if (Files != null)
                {
                    return Files.Count;
                }
                return 0;
            }
        }

        public override bool HasFolder
        {
            get { return ContainsAFolder(); }
        }

        public DropFilesCommandArgs(Point ptPosition, List<string> lstFiles, INamedModel target = null)
        {
            Position = ptPosition;
            Files = lstFiles;
            Target = target;
        }

        /// <summary>
        /// Reads the attributes of each path in order and stops at the first directory. A path that
        /// does not exist makes File.GetAttributes throw instead of returning false.
        /// </summary>
        private bool ContainsAFolder()
        {
            if (Files != null)
            {
                foreach (var file in Files)
                {
                    FileAttributes attr = File.GetAttributes(file);

                    if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                        return true;
                }
            }
            return false;
        }
    }
}
