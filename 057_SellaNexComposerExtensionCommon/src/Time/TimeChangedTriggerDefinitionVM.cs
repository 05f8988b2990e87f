using System;
using System.Linq;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Conditions.Comparison;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Conditions;
using SellaNex.Presentation.Model.Conditions.List;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.Common.Time
{
    /// <summary>
    /// Define a TimeChanged trigger definition
    /// </summary>
    public class TimeChangedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        #region CONSTANTS

        /// <summary>The trigger name</summary>
        public const String c_strName = "Time changes";
        /// <summary>The trigger description</summary>
        public const String c_strDescription = "Raised when the Time has changed.";
        /// <summary>The trigger category</summary>
        public const String c_strCategory = "Time";
        /// <summary>The trigger sub-category</summary>
        public const String c_strSubCategory = "";

        #endregion

        #region CTOR

        /// <summary>
        /// Initialise a new instance of TimeChangedTriggerDefinitionVM
        /// </summary>
        /// <param name="refServicesLocator">Services locator</param>
        /// <param name="refEventInfo">Trigger associated event info</param>
        /// <param name="refDescriptor">Asset descriptor</param>
        public TimeChangedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfo, IFWExternalAssetDescriptor refDescriptor)
            : base(refServicesLocator, refEventInfo, PartEnumType.Context, false)
        {
            // The description is shared with no argument list, since this trigger carries no
            // conditions of its own.
            Name = c_strName;
            Description = c_strDescription;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;
            Icon = GetIconForIAEvent(refDescriptor);
        }

        #endregion

        #region IDesignTriggerDefinitionViewModel methods

        /// <summary>
        /// Create a TimeChanged trigger
        /// </summary>
        /// <returns>The trigger</returns>
        public override TriggerModel CreateTrigger()
        {
            // Builds a bare "TimeChanged" context event with no conditions, so it fires on every
            // clock change.
            EventTriggerModel refEventTrigger = new EventTriggerModel();
            refEventTrigger.EventName = "TimeChanged";
            refEventTrigger.EventType = PartEnumType.Context;

            return refEventTrigger;
        }

        /// <summary>
        /// Check if specified trigger is a TimeChanged trigger
        /// </summary>
        /// <param name="refTriggerModel">The trigger</param>
        /// <returns>True if the specified trigger is a TimeChanged trigger</returns>
        public override Boolean IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel objEvetTrigger = refTriggerModel as EventTriggerModel;
                // A trigger matches when it is a "TimeChanged" context event without any condition
                // carrying the auto-trigger tag. User-added untagged conditions are still allowed.
                // A trigger built by TimeReachedTriggerDefinitionVM uses the same event name but
                // has three tagged conditions, so it is excluded here. That keeps each stored
                // trigger claimed by only one definition.
                if (objEvetTrigger.EventName == "TimeChanged" &&
                    objEvetTrigger.EventType == PartEnumType.Context &&
                    objEvetTrigger.ConditionsList.Conditions.Count(item=> item.GetExtensionValue(DesignConditionalEventTriggerDefinitionVM.c_strAutoTriggerConditionToken) != null) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Create an editor
        /// </summary>
        /// <returns>The ad hoc editor</returns>
        public override ITriggerEditor CreateTriggerEditor()
        {
            // This trigger has no arguments to edit, so no dedicated editor is provided.
            return null;
        }
        #endregion
    }
}
