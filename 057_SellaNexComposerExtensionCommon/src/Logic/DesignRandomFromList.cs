/*
 * Declares design-time triggers for the RandomFromList external asset part. The generated
 * outputChanged trigger is put on the ignore list, and the part declares its own triggers for that
 * event. When the composite exposes that event for this part, these are a plain change trigger
 * plus equality and inequality comparisons on the output.
 */
using System.Collections.Generic;

using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.Common.Logic
{
    /// <summary>
    /// The attribute binds this definition to the RandomFromList external asset.
    /// </summary>
    [DesignPartExternalAssetDefinition(ExternalAsset = "RandomFromList")]
    public class DesignRandomFromList : DesignPartExternalAssetDefinitionVM
    {
        public DesignRandomFromList(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base list is kept, and outputChanged is appended to it.
            var oIgnoredTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            oIgnoredTriggers.Add("outputChanged");

            return oIgnoredTriggers;
        }

        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<DesignTriggerDefinitionVM> oTriggers = new List<DesignTriggerDefinitionVM>();

            // Without wrapper event information for outputChanged, the empty list is returned.
            if (refCompositeDefinition.GetWrapperEventInfos(Part, "outputChanged") != null)
            {
                oTriggers.Add(
                    new DesignEventTriggerDefinitionVM(ServicesLocator, "outputChanged", Presentation.Model.Common.PartEnumType.AtomicBehaviour, "Output value changed", "The new output result.", "Random from list", ""));

                // Only Equal and NotEqual are offered for this part, and the compared value is
                // declared as string.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.Equal,
                    "Value equals", "Raised when the selected value equals the specified value.", "Value", "", typeof(string), "1", "Comparators"));
                
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.NotEqual,
                    "Value does not equal", "Raised when the selected value is not equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));
            }

            // The list holds three triggers when the event exists, and none otherwise.
            return oTriggers;
        }
    }
}
