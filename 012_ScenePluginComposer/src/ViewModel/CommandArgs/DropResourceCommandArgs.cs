/*
 * Drop command arguments for dragged design resources, with the drop position and an optional
 * target. The count comes from the resource list, and folder detection checks whether any
 * resource's source maps to an existing local directory.
 */
using SellaNex.Presentation.XmlModel.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using SellaNex.Composer.Common;

namespace Scene.Plugin.Composer.ViewModel.CommandArgs
{
    class DropResourceCommandArgs : CommandArgsBase
    {
        public List<DesignResourceDefinition> DraggedResources { get; set; }

        public override int DataCount
        {
            get
            {
                // A null resource list counts as zero items.
                if (DraggedResources != null)
                {
                    return DraggedResources.Count;
                }
                return 0;
            }
        }

        public override bool HasFolder
        {
            get { return ContainsAFolder(); }
        }

        public DropResourceCommandArgs(Point ptPosition, List<DesignResourceDefinition> refResource, INamedModel target = null)
        {
            Position = ptPosition;
            DraggedResources = refResource;
            Target = target;
        }

        /// <summary>
        /// Resources with a null Source are skipped. A source whose local path is missing or is a
        /// file is not a folder. DirectoryInfo.Exists returns false in those cases instead of
        /// throwing, so the scan simply continues.
        /// </summary>
        private bool ContainsAFolder()
        {
            if (DraggedResources != null)
            {
                foreach (var resource in DraggedResources)
                {
                    if (resource.Source != null && new DirectoryInfo(resource.Source.LocalPath).Exists)
                        return true;
                }
            }
            return false;
        }
    }  
}
