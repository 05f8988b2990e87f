/*
 * Design-time definition for the "SimpleCounter" external asset that swaps the generated
 * "CountChanged" trigger for a designed set. The set is a plain "Count changed" trigger and six
 * conditional triggers. Each conditional trigger compares the "Count" argument against a
 * String-typed value using equality, inequality or one of the four ordering operators.
 * DeclareIgnoredGeneratedTriggers hides the generated trigger, and DeclareCustomEventTrigger
 * supplies these in its place. Unlike the Variable definition, the ordering comparisons here pass
 * only the "Comparators" grouping, with no "Numbers" group.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using System.ComponentModel.Composition;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Composer.Extension.Common.SimpleCounter
{
    /// <summary>
    /// Binds this definition to the external asset named "SimpleCounter".
    /// </summary>
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "SimpleCounter")]
    public class DesignSimpleCounter : DesignPartExternalAssetDefinitionVM
    {
        #region Constructors
        public DesignSimpleCounter(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns a fresh list, so any custom triggers from the base class are not included.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<DesignTriggerDefinitionVM> refList = new List<DesignTriggerDefinitionVM>();
            // Null when the wrapper has no "CountChanged" event; the method then returns an empty
            // list.
            if (refCompositeDefinition.GetWrapperEventInfos(this.Part, "CountChanged") != null)
            {
                // The unconditional trigger is grouped under "Counter", while the conditional ones
                // use "Comparators".
                refList.Add(new DesignEventTriggerDefinitionVM(this.ServicesLocator, "CountChanged", PartEnumType.Original, "Count changed", "Raised when the Count has changed.", "Counter"));

                DesignConditionalEventTriggerDefinitionVM refConditionalEventTrigger = null;

                // Each call differs only in operator and display text; all compare "Count" with a
                // value labelled "Count", typed String, with "1" passed after the type.
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "CountChanged", PartEnumType.Original, "Count", ComparisonConditionOperator.Equal, "Count equals...", "Raised when the specified count is reached.", "Count", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "CountChanged", PartEnumType.Original, "Count", ComparisonConditionOperator.NotEqual, "Count not equals...", "Raised when the count is not equal to the specified value.", "Count", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "CountChanged", PartEnumType.Original, "Count", ComparisonConditionOperator.GreaterThan, "Count greater than...", "Raised when the count is greater than the specified value.", "Count", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "CountChanged", PartEnumType.Original, "Count", ComparisonConditionOperator.GreaterThanOrEqual, "Count greater than or equal...", "Raised when the count is greater than or equal the specified value.", "Count", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "CountChanged", PartEnumType.Original, "Count", ComparisonConditionOperator.LessThan, "Count less than...", "Raised when the count is less than the specified value.", "Count", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);
                refConditionalEventTrigger = new DesignConditionalEventTriggerDefinitionVM(this.ServicesLocator, "CountChanged", PartEnumType.Original, "Count", ComparisonConditionOperator.LessThanOrEqual, "Count less than or equal...", "Raised when the count is less than or equal the specified value.", "Count", "", typeof(String), "1", "Comparators");
                refList.Add(refConditionalEventTrigger);
                
            }
            // Seven triggers when the event exists, otherwise none.
            return refList;
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Extends the base ignore list so its entries are kept.
            List<string> refGeneratedTriggers = base.DeclareIgnoredGeneratedTriggers(refCompositeDefinition);

            // Always added, whether or not the event exists, so the generated "CountChanged"
            // trigger never appears.
            refGeneratedTriggers.Add("CountChanged");

            return refGeneratedTriggers;
        }
        #endregion
    }
}
