/*
 * Describes dropping one external asset item: the drop position, the dragged asset and an optional
 * target model, always reporting one item and no folder.
 */
using System.Windows;
using SellaNex.Composer.ExternalAssets.InstancesList;

namespace Scene.Plugin.Composer.ViewModel.CommandArgs
{
    internal class DropExternalAssetCommandArgs : CommandArgsBase
    {
        public AbstractInterfaceAssetItemVM DraggedExternalAsset { get; set; }

        public override int DataCount { get { return 1; } }

        public override bool HasFolder
        {
            get { return false; }
        }

        /// <summary>
        /// TargetFrameworkElement is not set by this constructor, and target defaults to null.
        /// </summary>
        public DropExternalAssetCommandArgs(Point ptPosition, AbstractInterfaceAssetItemVM refExternalAssetVM, SellaNex.Presentation.XmlModel.Interfaces.INamedModel target = null)
        {
            Position = ptPosition;
            DraggedExternalAsset = refExternalAssetVM;
            Target = target;
        }

    }
}
