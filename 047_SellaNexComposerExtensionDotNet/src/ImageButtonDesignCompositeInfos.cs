/*
 * Design infos for image button visuals. They pair the image button trigger section and
 * quick-access editors with trigger icons, and name new triggers "Is released".
 */
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Composer.Extension.DotNet.QuickAccess.Assets;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Defines the infos about image button visuals.
    /// </summary>
    public class ImageButtonDesignCompositeInfos
        : DefaultDesignAssetVisualsInfos<ImageButtonTriggerSectionEditorVM, TriggerIconDefinition, ImageButtonQuickAccessEditorVM>
    {
        public ImageButtonDesignCompositeInfos(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, false)
        {
        }

        /// <summary>
        /// This is the name offered for a newly added trigger on an image button.
        /// </summary>
        public override string GetDefaultNewTriggerName()
        {
            return "Is released";
        }
    }
}
