/*
 * Declares design-time triggers for the RandomNumeric external asset part. The outputChanged
 * trigger that would be generated is put on the ignore list, and DeclareCustomEventTrigger
 * declares its own triggers for that event. These are a plain Number changed trigger and six
 * comparisons of the output against a value entered by the designer. Both methods receive the same
 * composite definition. The custom list is empty when the composite has no outputChanged wrapper
 * event for this part.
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
    /// The attribute binds this definition to the RandomNumeric external asset.
    /// </summary>
    [DesignPartExternalAssetDefinition(ExternalAsset = "RandomNumeric")]
    public class DesignRandomNumeric : DesignPartExternalAssetDefinitionVM
    {
        public DesignRandomNumeric(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Starting from the base list keeps every trigger the base already ignores;
            // outputChanged is appended to them.
            var oIgnoredTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            oIgnoredTriggers.Add("outputChanged");

            return oIgnoredTriggers;
        }

        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<DesignTriggerDefinitionVM> oTriggers = new List<DesignTriggerDefinitionVM>();

            // Without wrapper event information for this part's outputChanged event, the empty
            // list created above is returned.
            if (refCompositeDefinition.GetWrapperEventInfos(Part, "outputChanged") != null)
            {
                // The plain trigger fires on any change of the generated number, with no
                // condition.
                oTriggers.Add(
                    new DesignEventTriggerDefinitionVM(ServicesLocator, "outputChanged", Presentation.Model.Common.PartEnumType.AtomicBehaviour, "Number changed", "The new output result.", "Number Generator", ""));

                // Each conditional trigger compares the output member with one operator. The
                // compared value is declared as string, even though the texts describe a number.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.Equal,
                    "Number equals", "Raised when the generated number equals the specified value.", "Value", "", typeof(string), "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.NotEqual,
                    "Number does not equal", "Raised when the generated number is not equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                // The ordering comparisons, this one and the three that follow, differ from the
                // equality pair only in the operator and the texts.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.GreaterThan,
                    "Number is greater than", "Raised when the generated number is greater than the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.GreaterThanOrEqual,
                    "Number is greater than or equal to", "Raised when the generated number is greater than or equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.LessThan,
                    "Number is less than", "Raised when the generated number is less than the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.LessThanOrEqual,
                    "Number is less than or equal to", "Raised when the generated number is less than or equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));
            }

            // The order follows the Add calls: the plain trigger, then Equal, NotEqual,
            // GreaterThan, GreaterThanOrEqual, LessThan and LessThanOrEqual, seven triggers in
            // all.
            return oTriggers;
        }
    }
}
