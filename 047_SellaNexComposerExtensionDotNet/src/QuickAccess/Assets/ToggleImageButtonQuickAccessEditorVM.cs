/*
 * Adds nothing to the image toggle-button trigger section; it inherits every editor unchanged.
 */
namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    public class ToggleImageButtonQuickAccessEditorVM : Sections.ImageToggleButtonTriggerSectionEditorVM
    {

    }
}
