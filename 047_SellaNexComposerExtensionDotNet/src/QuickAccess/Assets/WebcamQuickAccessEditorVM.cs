/*
 * Adds nothing: the subclass inherits the webcam section's Mirrored and Delay editors unchanged.
 */
using SellaNex.Composer.Extension.DotNet.Sections;

namespace SellaNex.Composer.Extension.DotNet.QuickAccess.Assets
{
    public class WebcamQuickAccessEditorVM : WebcamSectionEditorVM
    { }
}
