/*
 * Design-time definition for the "Scheduler" external asset that replaces the generated
 * "cronExpression" property with one carrying help info. DeclareIgnoredGeneratedProperties hides
 * the generated property, and DeclareCustomProperties adds the replacement only when the wrapper
 * actually exposes "cronExpression".
 */
using System.Collections.Generic;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Parameters;
using System.Windows;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;

namespace SellaNex.Composer.Extension.Common.Time
{
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "Scheduler")]
    public class DesignScheduler : DesignPartExternalAssetDefinitionVM
    {
        //Constructors

        public DesignScheduler(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }


        //Methods

        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Starts from an empty list instead of the base result, so base custom properties are
            // not returned here.
            var refList = new List<DesignPropertyDefinitionVM>();

            // Null when the wrapper has no "cronExpression" property; the method then returns an
            // empty list.
            var refCronExpressionPropertyInfo = refCompositeDefinition.GetWrapperPropertyInfos(this.Part, "cronExpression");
            if (refCronExpressionPropertyInfo != null)
            {
                refList.Add(new DesignModelPropertyDefinitionVM(ServicesLocator, this.Part, refCronExpressionPropertyInfo) { HelpInfos = "https://help.example/kb/interface-assets/interface-asset-scheduler" });
            }
            return refList;
        }
        

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            var refGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            // Added unconditionally, so the generated property stays hidden even when no custom
            // one was declared.
            refGeneratedProperties.Add("cronExpression");

            return refGeneratedProperties;
        }
    }
}
