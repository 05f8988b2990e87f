/*
 * Shows a layer as a collection node whose initial expanded state comes from a per-user setting
 * instead of the model's stored IsExpanded extension. The base constructor calls
 * ConfigureInitialState after filling Items and setting HasChildren, so this override already sees
 * the child count.
 */
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Settings;
using System;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    public class LayerNodeVM : CollectionNodeVM
    {
        public LayerNodeVM(LayerModel refModel, IIFWServicesLocator refServicesLocator, int level)
        :base(refModel, refServicesLocator,level)
        {
           
        }

        protected override void ConfigureInitialState()
        {
            // Without the service, IsExpanded is left as the constructor set it.
            if (ServicesLocator.HasService<IIFWUserSettingService>())
            {
                IIFWUserSettingService reUserSettingService = ServicesLocator.Resolve<IIFWUserSettingService>();

                // A composite named "Main Space" gives the key "MainSpace_Layer_IsExpanded";
                // layers whose composite names match once spaces are removed share one setting.
                string refCompositionNameId = Composite.Name.Replace(" ", string.Empty);
                string refName = refCompositionNameId + "_Layer" + "_IsExpanded";

                IFWValueSetting refSetting = reUserSettingService.FindSetting(refName) as IFWValueSetting;
                if (refSetting == null)
                {
                    // The setting is created with a default of true, so on first use any layer
                    // that has children opens expanded.
                    refSetting = new IFWValueSetting(refName, typeof(bool))
                    { DefaultValue = true };

                    reUserSettingService.Add(refSetting);
                }
                
                bool show= false;
                if ((bool)refSetting.Value)
                {
                    if (this.HasChildren)
                    {
                        show = true;
                    }
                    else
                    {
                        show = false;
                    }
                }
                else
                {
                    show = false;
                }
                IsExpanded = show;
            }
        }
    }
}
