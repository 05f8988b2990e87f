/*
 * Lists the drop positions: none, above, or below a target.
 */
using System.Windows;
using System.Windows.Controls;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    public enum DropTargetTypes
    {
        eNoDropTarget,
        eDropAbove,
        eDropBelow
    }
}
