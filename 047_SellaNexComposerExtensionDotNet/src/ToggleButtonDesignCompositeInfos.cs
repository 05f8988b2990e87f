/*
 * Design information for a toggle button asset. It binds its trigger section editor, toggle
 * trigger icon and quick access editor through the generic base, and passes false as the base's
 * boolean argument, where the video infos pass true.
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
    public class ToggleButtonDesignCompositeInfos 
        : DefaultDesignAssetVisualsInfos<ToggleButtonTriggerSectionEditorVM, ToggleTriggerIconDefinition, ToggleButtonQuickAccessEditorVM>
    {
        public ToggleButtonDesignCompositeInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, false) { }

        /// <summary>
        /// Triggers newly created on a toggle button get this name by default.
        /// </summary>
        public override string GetDefaultNewTriggerName()
        {
            return "Is checked";
        }
    }
}
