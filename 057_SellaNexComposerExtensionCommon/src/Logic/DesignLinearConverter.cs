/*
 * Declares design-time triggers for the LinearConverter external asset part. The trigger the base
 * would generate for the outputChanged event is put on the ignore list. DeclareCustomEventTrigger
 * then declares its own triggers for that event: one that fires on any change and six that compare
 * the output with a value entered by the designer. Both methods receive the same composite
 * definition. The custom list stays empty when the composite has no outputChanged wrapper event
 * for this part.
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
    /// The attribute binds this definition to the LinearConverter external asset.
    /// </summary>
    [DesignPartExternalAssetDefinition(ExternalAsset = "LinearConverter")]
    public class DesignLinearConverter : DesignPartExternalAssetDefinitionVM
    {
        public DesignLinearConverter(IIFWServicesLocator refServicesLocator)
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
            // list created above is returned unchanged.
            if (refCompositeDefinition.GetWrapperEventInfos(Part, "outputChanged") != null)
            {
                // The plain trigger is raised on every output change, with no condition attached.
                oTriggers.Add(
                    new DesignEventTriggerDefinitionVM(ServicesLocator, "outputChanged", Presentation.Model.Common.PartEnumType.AtomicBehaviour, "Output value changed", "New output value.", "Linear Converter", ""));

                // Each conditional trigger compares the output member using one operator. Only the
                // operator and the display texts differ among the six, and the compared value is
                // always declared as string.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.Equal,
                    "Output value equals", "Raised when the output equals the specified value.", "Value", "", typeof(string), "1", "Comparators"));
                
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.NotEqual,
                    "Output value does not equal", "Raised when the output is not equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));
                
                // The ordering comparisons, this one and the three that follow, take the same
                // string-typed value argument as the equality checks.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.GreaterThan,
                    "Output value is greater than", "Raised when the output is greater than the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.GreaterThanOrEqual,
                    "Output value is greater than or equal to", "Raised when the output is greater than or equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.LessThan,
                    "Output value is less than", "Raised when the output is less than the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.LessThanOrEqual,
                    "Output value is less than or equal to", "Raised when the output is less than or equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));
            }

            // The order follows the Add calls: the plain trigger, then Equal, NotEqual,
            // GreaterThan, GreaterThanOrEqual, LessThan and LessThanOrEqual, seven triggers in
            // all.
            return oTriggers;
        }
    }
}
