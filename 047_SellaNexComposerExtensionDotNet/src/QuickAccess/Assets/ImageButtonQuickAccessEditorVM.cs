/*
 * Adds no members, so it edits the same Text, ReleasedImage and PressedImage editors as its base.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extension.DotNet.Sections;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    public class ImageButtonQuickAccessEditorVM : ImageButtonTriggerSectionEditorVM
    {
    }
}
