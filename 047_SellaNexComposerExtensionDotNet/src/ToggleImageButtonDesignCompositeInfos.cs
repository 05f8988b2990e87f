/*
 * Design information for an image toggle button asset. It combines the image toggle trigger
 * section editor, the toggle trigger icon and its quick access editor through the generic base,
 * and passes false as the base's boolean argument.
 */
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Sections;
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extension.DotNet.QuickAccess.Assets;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    public class ToggleImageButtonDesignCompositeInfos 
        : DefaultDesignAssetVisualsInfos<ImageToggleButtonTriggerSectionEditorVM, ToggleTriggerIconDefinition, ToggleImageButtonQuickAccessEditorVM>
    {
        public ToggleImageButtonDesignCompositeInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, false) { }

        /// <summary>
        /// New triggers on an image toggle button default to this name, matching the plain toggle
        /// button.
        /// </summary>
        public override string GetDefaultNewTriggerName()
        {
            return "Is checked";
        }
    }
}
