/*
 * Declares design-time triggers for the TextManipulation external asset part. The generated
 * outputChanged trigger is put on the ignore list, and DeclareCustomEventTrigger declares its own
 * triggers for that event when the composite exposes it for this part. These are a plain change
 * trigger and fourteen conditional triggers on the output. The conditional triggers cover
 * equality, numeric ordering, and text operators for containment, prefix, suffix and
 * regular-expression matching. Unlike the other parts, the ordering and text comparisons pass an
 * extra trailing argument, Numbers or Text. The equality pair passes no such argument.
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
    /// The attribute binds this definition to the TextManipulation external asset.
    /// </summary>
    [DesignPartExternalAssetDefinition(ExternalAsset = "TextManipulation")]
    public class DesignTextManipulation : DesignPartExternalAssetDefinitionVM
    {
        public DesignTextManipulation(IIFWServicesLocator refServicesLocator)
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
            // list created above is returned, so none of the fifteen triggers below is declared.
            if (refCompositeDefinition.GetWrapperEventInfos(Part, "outputChanged") != null)
            {
                // The plain trigger fires on every output change, with no condition.
                oTriggers.Add(new DesignEventTriggerDefinitionVM(ServicesLocator, "outputChanged", Presentation.Model.Common.PartEnumType.AtomicBehaviour, "Output value changed", "The new output result.", "Text manipulation", ""));

                // Equal and NotEqual end at the Comparators argument, without the trailing Numbers
                // or Text argument the later comparisons carry.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.Equal,
                "Output value equals", "Raised when the output value equals the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.NotEqual,
                    "Output value does not equal", "Raised when the output value is not equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators"));

                // The four ordering comparisons add Numbers as a trailing argument. Their compared
                // value is still declared as string, like every other trigger here.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.GreaterThan,
                    "Output value is greater than", "Raised when the output value is greater than the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Numbers"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.GreaterThanOrEqual,
                    "Output value is greater than or equal to", "Raised when the output value is greater than or equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Numbers"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.LessThan,
                    "Output value is less than", "Raised when the output value is less than the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Numbers"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.LessThanOrEqual,
                    "Output value is less than or equal to", "Raised when the output value is less than or equal to the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Numbers"));

                // The eight text comparisons from here on add Text as a trailing argument. They
                // come in positive and negated pairs: Contains and DoesNotContain here.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.Contains,
                    "Output value contains", "Raised when the output value contains the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Text"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.DoesNotContain,
                    "Output value does not contain", "Raised when the output value does not contain the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Text"));

                // StartsWith and DoesNotStartWith form the prefix pair.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.StartsWith,
                    "Output value starts with", "Raised when the output value starts with the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Text"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.DoesNotStartWith,
                    "Output value does not start with", "Raised when the output value does not start with the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Text"));

                // EndsWith and DoesNotEndWith form the suffix pair.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.EndsWith,
                    "Output value ends with", "Raised when the output value ends with the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Text"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.DoesNotEndWith,
                    "Output value does not end with", "Raised when the output value does not end with the specified value.", "Value", "", typeof(string) , "1", "Comparators", "Text"));

                // Per their descriptions, Matches and DoesNotMatch take a regular expression as
                // the value, although it is declared as a plain string like the rest.
                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.Matches,
                    "Output value matches", "Raised when the output value matches the specified regular expression.", "Value", "", typeof(string) , "1", "Comparators", "Text"));

                oTriggers.Add(new DesignConditionalEventTriggerDefinitionVM(ServicesLocator, "outputChanged",
                    Presentation.Model.Common.PartEnumType.AtomicBehaviour, "output", ComparisonConditionOperator.DoesNotMatch,
                    "Output value does not match", "Raised when the output value does not match the specified regular expression.", "Value", "", typeof(string) , "1", "Comparators", "Text"));
            }

            // The list holds fifteen triggers in the order added when the event exists: the plain
            // trigger, two equality checks, four numeric ones and eight text ones. Otherwise it is
            // empty.
            return oTriggers;
        }
    }
}
