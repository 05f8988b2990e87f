/*
 * Defines the designer entry for a trigger raised on user activity after a delay, with one
 * duration argument named Delay. It recognises and creates UserActivityTriggerModel instances,
 * opens a dedicated editor, and summarises a trigger by its delay for display.
 */
using System.ComponentModel.Composition;
using SellaNex.ServicesLocator;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignUserActivityTriggerDefinitionVM : DesignTriggerDefinitionVM
    {
        public const string c_strName = "User activity detected";
        public const string c_strDescription = "Raised when a user action occurs after time specified below.";
        public const string c_strCategory = "Touch and Gestures";
        public const string c_strSubCategory = "User activity";

        public DesignUserActivityTriggerDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, c_strName, c_strDescription, c_strCategory, c_strSubCategory)
        {
            // Set after the base constructor, which may already have looked up a category icon, so
            // this fixed icon replaces it.
            Icon = "GestureTriggerActionIcon";

            DesignTriggerArgumentDefinitionVM delayArg = new DesignDurationTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(string)), "Delay", "Delay in seconds", "");
            // Added after the base constructor hooked the collection's handlers, so the argument
            // receives its reference tag.
            Arguments.Add(delayArg);
        }


        public override bool IsMatchingTrigger(TriggerModel refTriggerModel)
        {
            return refTriggerModel is UserActivityTriggerModel;
        }

        public override TriggerModel CreateTrigger()
        {
            // New triggers start with an explicit delay of "10" stored as text.
            UserActivityTriggerModel trigger = new UserActivityTriggerModel()
            {
                DelayInSeconds = new Presentation.Model.Properties.ValuePropertyValueModel()
                {
                    ExplicitValue = "10"
                }
            };

            return trigger;
        }

        public override ITriggerEditor CreateTriggerEditor()
        {
            return new UserActivityTriggerEditorVM(ServicesLocator);
        }


        public override string GetInfos(DesignTriggerVM refAssociatedTriggerVM)
        {
            UserActivityTriggerModel trigger = (UserActivityTriggerModel)refAssociatedTriggerVM.Model;
            string strDelay = "";

            // Only a plain value delay is summarised; example: data 10 gives "(10 sec delay)",
            // null data gives "(no delay)", and a missing or other kind of delay gives an empty
            // string.
            if (trigger.DelayInSeconds != null && trigger.DelayInSeconds is Presentation.Model.Properties.ValuePropertyValueModel)
            {
                if (trigger.DelayInSeconds.Data != null)
                    strDelay = "(" + trigger.DelayInSeconds.Data.ToString() + " sec delay)";
                else
                    strDelay = "(no delay)";
            }

            return strDelay;
        }
    }
}
