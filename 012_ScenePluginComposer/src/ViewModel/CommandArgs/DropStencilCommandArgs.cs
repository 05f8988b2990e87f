/*
 * Drop command arguments for a single dragged stencil of any type. The count is always one and
 * HasFolder is always false, whatever object was passed in.
 */
using SellaNex.Presentation.XmlModel.Interfaces;
using System.Windows;

namespace Scene.Plugin.Composer.ViewModel.CommandArgs
{
    class DropStencilCommandArgs : CommandArgsBase
    {
        public object DraggedStencil { get; set; }

        public override int DataCount
        {
            // Fixed at 1 even when DraggedStencil is null.
            get { return 1; }
        }

        public override bool HasFolder
        {
            get { return false; }
        }

        public DropStencilCommandArgs(Point ptPosition, object refStencil, INamedModel target = null)
        {
            Position = ptPosition;
            DraggedStencil = refStencil;
            Target = target;
        }
    }
}
