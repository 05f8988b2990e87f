/*
 * Design infos for button visuals. They plug the button trigger section, trigger icons and button
 * quick-access editor into the default asset visual infos, and name new triggers "Is released".
 */
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Extension.DotNet.QuickAccess.Assets;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Defines the infos about IFWButtonDomainComponent visuals.
    /// </summary>
    public class ButtonDesignCompositeInfos
        : DefaultDesignAssetVisualsInfos<ButtonTriggerSectionEditorVM, TriggerIconDefinition, ButtonQuickAccessEditorVM>
    {
        public ButtonDesignCompositeInfos(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, false)
        {
        }

        /// <summary>
        /// This is the name offered for a newly added trigger on a button.
        /// </summary>
        public override string GetDefaultNewTriggerName()
        {
            return "Is released";
        }
    }
}
