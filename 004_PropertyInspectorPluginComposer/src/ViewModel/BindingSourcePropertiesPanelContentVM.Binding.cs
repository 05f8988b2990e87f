using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.Model.Common;

namespace PropertyInspector.Plugin.Composer.ViewModel
{
    public partial class BindingSourcePropertiesPanelContentVM
    {
        #region Private helpers

        /// <summary>
        /// Once both a source and a target are known, the target's value becomes a binding to the
        /// source. The kind of binding follows the provider the source was picked from: trigger
        /// arguments, template context item, CMS resource, or composite property. The panel state
        /// is left unchanged, the callers decide whether to close it.
        /// </summary>
        /// <returns>True if a binding value was set on the target</returns>
        protected bool TryBindSourceAndTarget()
        {
            if(CurrentBindingSource != null && CurrentBindingTarget != null && CurrentBindingSource != CurrentBindingTarget
                && CurrentBindingSource.Definition is DesignPropertyDefinitionVM)
            {
                string strPath = (CurrentBindingSource.Definition as DesignPropertyDefinitionVM).BindingName;
                DesignValueVM refBindingValue = null;

                if(PropertiesProvider is TriggerArgumentsPropertiesProviderVM)
                {
                    refBindingValue = new DesignTriggerPropertyFetchingValueVM(strPath);
                }
                else if(PropertiesProvider is TemplateContextPropertiesProviderVM)
                {
                    // Context paths are relative to the context item of the template
                    DesignPropertyVM contextItem = (PropertiesProvider as TemplateContextPropertiesProviderVM).ContextItemProperty;
                    string strItemPath = contextItem != null ? (contextItem.Definition as DesignPropertyDefinitionVM).BindingName : null;
                    if(strPath != null && !string.IsNullOrEmpty(strItemPath) && strPath.StartsWith(strItemPath))
                    {
                        strPath = strPath.Substring(strItemPath.Length).TrimStart('/');
                    }
                    refBindingValue = new DesignContextPropertyFetchingValueVM(strPath);
                }
                else if(CurrentBindingSource is DesignCmsPropertyVM)
                {
                    refBindingValue = new DesignCmsResourceValueVM((CurrentBindingSource as DesignCmsPropertyVM).ResourceModel);
                }
                else
                {
                    CompositeModel sourceComposite = null;
                    if(PropertiesProvider is DesignLocalCompositeVM)
                    {
                        sourceComposite = (PropertiesProvider as DesignLocalCompositeVM).Model;
                    }
                    else if(CurrentBindingSource is DesignCompositePropertyVM)
                    {
                        sourceComposite = (CurrentBindingSource as DesignCompositePropertyVM).OwnerModel;
                    }
                    else if(SourceProviderSelector != null)
                    {
                        sourceComposite = SourceProviderSelector.TargetModel as CompositeModel;
                    }
                    if(sourceComposite != null)
                    {
                        refBindingValue = new DesignCompositeBindingValueVM(sourceComposite, strPath);
                    }
                }

                if(refBindingValue != null)
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Bind to property " + strPath);
                    CurrentBindingTarget.SetValue(refBindingValue);
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
