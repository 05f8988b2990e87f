using System;
using System.Windows;
using System.Windows.Controls;

namespace Scene.Plugin.Composer.ViewModel.CommandArgs
{
    /// <summary>
    /// Shared data for drag and drop commands: what is dragged, where it is dropped and onto which
    /// target.
    /// </summary>
    internal abstract class CommandArgsBase
    {
        /**
         * Number of items being dragged.
         */
        public abstract int DataCount { get; }
            
        /**
         * Boolean value, true if at least one FolderAsset is dragged.
         */
        public abstract bool HasFolder { get; }

        public Point Position { get; set; }

        /// <summary>
        /// Null means no named target was given for the drop.
        /// </summary>
        public SellaNex.Presentation.XmlModel.Interfaces.INamedModel Target { get; set; }
        public FrameworkElement TargetFrameworkElement { get; set; }
    }
}
