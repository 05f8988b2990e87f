/*
 * Trigger definition "Time changes", which fires on every "timeChanged" event with no conditions.
 * The constructor fills in the display texts and takes the icon from the asset descriptor.
 * CreateTrigger produces a bare event trigger, and IsMatchingTrigger claims an existing model only
 * if it has that same event name and no conditions at all. As a result, a model with a condition
 * added is not claimed by this definition.
 */
using System;
using System.Linq;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extension.Common.Time
{
    public class SimpleTimeChangedTriggerDefinitionVM : DesignEventTriggerDefinitionVM
    {
        #region Constants

        public const String c_strName = "Time changes";
        public const String c_strDescription = "Raised when the Time has changed.";
        public const String c_strCategory = "Time";
        public const String c_strSubCategory = "";

        #endregion

        #region Constructor

        public SimpleTimeChangedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator, IFWEventInfo refEventInfo, IFWExternalAssetDescriptor refDescriptor)
            : base(refServicesLocator, refEventInfo, PartEnumType.Original)
        {
            Name = c_strName;
            Description = c_strDescription;
            Category = c_strCategory;
            SubCategory = c_strSubCategory;
            Icon = base.GetIconForIAEvent(refDescriptor);
        }
        #endregion

        #region Methods
        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel refTrigger = new EventTriggerModel();
            // Lowercase "t", distinct from the "TimeChanged" event used by the Seconds trigger; no
            // conditions are added.
            refTrigger.EventName = "timeChanged";
            refTrigger.EventType = PartEnumType.Original;
            return refTrigger;
        }

        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            if (refTriggerModel is EventTriggerModel)
            {
                EventTriggerModel refTrigger = refTriggerModel as EventTriggerModel;

                // Requiring exactly zero conditions keeps this definition from claiming
                // conditioned triggers on the same event.
                if (refTrigger.EventName == "timeChanged" && refTrigger.EventType == PartEnumType.Original && refTrigger.ConditionsList.Conditions.Count() == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public override ITriggerEditor CreateTriggerEditor()
        {
            // No dedicated editor is provided; null is returned.
            return null;
        }
        #endregion
    }
}
