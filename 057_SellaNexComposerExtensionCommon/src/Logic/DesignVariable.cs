/*
 * Design-time definition for the "Variable" external asset that replaces the generated
 * "outputChanged" trigger with a designed set. The set has a plain "Value changed" trigger and
 * fourteen conditional triggers, each comparing the "output" argument with a String value. Equal
 * and NotEqual are grouped only under "Comparators". The four ordering operators are also grouped
 * under "Numbers". The eight text operators (contains, starts with, ends with, regular-expression
 * match and their negations) are also grouped under "Text". DeclareIgnoredGeneratedTriggers and
 * DeclareCustomEventTrigger act as a pair: one hides the generated trigger and the other supplies
 * the replacements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using System.ComponentModel.Composition;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using System.Windows.Controls;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Composer.PropertiesManagement;

namespace SellaNex.Composer.Extension.Common.Logic
{
    /// <summary>
    /// Binds this definition to the external asset named "Variable".
    /// </summary>
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "Variable")]
    public class DesignVariable : DesignPartExternalAssetDefinitionVM
    {
        //Constructors

        public DesignVariable(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        //Methods

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base list is extended, so triggers the base class already ignores stay ignored.
            List<string> refGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // Added even when the part has no "outputChanged" event; for such a part nothing is
            // generated for it and no custom triggers replace it.
            refGeneratedTriggers.Add("outputChanged");

            return refGeneratedTriggers;
        }

        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // A new list, not the base result, so this method returns only the triggers built
            // here.
            List<DesignTriggerDefinitionVM> refList = new List<DesignTriggerDefinitionVM>();
            // Every trigger below is built on "outputChanged", so all of them are skipped when the
            // wrapper has no such event.
            if (refCompositeDefinition.GetWrapperEventInfos(this.Part, "outputChanged") != null)
            {
                // The unconditional trigger fires on every value change and takes the "Global
                // Variable" grouping, unlike the conditional ones below.
                refList.Add(new DesignEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "Value changed", "The new variable value.", "Global Variable"));
                // One variable is reused for each conditional trigger; every instance is added to
                // the list before the variable is reassigned.
                DesignConditionalEventTriggerDefinitionVM refConditionalEventTrigger = null;

                // Each conditional trigger compares the "output" argument with a value labelled
                // "Value" that is typed as String, with "1" passed after the type. Only the
                // operator and the display texts differ from the calls that follow.
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.Equal, "Value equals", "Raised when the variable value equals the specified value.", "Value", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.NotEqual, "Value does not equal", "Raised when the variable value is not equal to the specified value.", "Value", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);

                // From here through LessThanOrEqual, a third grouping argument, "Numbers", is
                // passed after "Comparators".
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.GreaterThan, "Value is greater than", "Raised when the variable value is greater than the specified value.", "Value", "", typeof(String), "1", "Comparators", "Numbers");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.GreaterThanOrEqual, "Value is greater than or equal to", "Raised when the variable value is greater than or equal to the specified value.", "Value", "", typeof(String), "1", "Comparators", "Numbers");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.LessThan, "Value is less than", "Raised when the variable value is less than the specified value.", "Value", "", typeof(String), "1", "Comparators", "Numbers");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.LessThanOrEqual, "Value is less than or equal to", "Raised when the variable value is less than or equal to the specified value.", "Value", "", typeof(String), "1", "Comparators", "Numbers");
                refList.Add(refConditionalEventTrigger);

                // The text operators pass "Text" as the third grouping argument.
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.Contains, "Value contains", "Raised when the variable value contains the specified value.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.DoesNotContain, "Value does not contain", "Raised when the variable value does not contain the specified value.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.StartsWith, "Value starts with", "Raised when the variable value starts with the specified value.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.DoesNotStartWith, "Value does not start with", "Raised when the variable value does not start with the specified value.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.EndsWith, "Value ends with", "Raised when the variable value ends with the specified value.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.DoesNotEndWith, "Value does not end with", "Raised when the variable value does not end with the specified value.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);

                // Matches and DoesNotMatch treat the compared value as a regular expression,
                // according to their descriptions.
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.Matches, "Value matches", "Raised when the variable value matches the specified regular expression.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);

                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "outputChanged", PartEnumType.Original, "output", ComparisonConditionOperator.DoesNotMatch, "Value does not match", "Raised when the variable value does not match the specified regular expression.", "Value", "", typeof(String), "1", "Comparators", "Text");
                refList.Add(refConditionalEventTrigger);
            }
            // Holds fifteen triggers when the event exists; otherwise it is empty.
            return refList;
        }
    }
}
