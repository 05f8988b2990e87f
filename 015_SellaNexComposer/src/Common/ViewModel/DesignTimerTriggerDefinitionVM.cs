/*
 * Describes the "Timer has elapsed" trigger. It recognises TimerTriggerModel instances and creates
 * new ones with an interval of "10" and NumberOfTicks 1. It supplies a TimerTriggerEditorVM for
 * editing and summarises a configured trigger by its interval in seconds. The constructor
 * registers a single duration argument, as the inactivity definition does.
 */
using System;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Common.ViewModel
{
    public class DesignTimerTriggerDefinitionVM : DesignTriggerDefinitionVM
    {
        public const string c_strName = "Timer has elapsed";
        public const string c_strDescription = "Raised after elapsed time specified below.\nNOTE: Timers only work when their associated asset is or becomes visible.";
        public const string c_strCategory = "Timers";
        public const string c_strSubCategory = "";

        public DesignTimerTriggerDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, c_strName, c_strDescription, c_strCategory, c_strSubCategory)
        {
            ServicesLocator = refServicesLocator;
            Icon = "TimerIcon";
            // The only argument, named "Duration" with the String type descriptor, so the interval
            // is entered as text.
            DesignTriggerArgumentDefinitionVM argValue = new DesignDurationTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(String)), "Duration", "Duration in seconds", "");
            Arguments.Add(argValue);
        }

        #region Methods
        public override bool IsMatchingTrigger(SellaNex.Presentation.Model.Triggers.TriggerModel refTriggerModel)
        {
            // Matches on type alone, so any TimerTriggerModel belongs to this definition whatever
            // its interval or tick count.
            return refTriggerModel is TimerTriggerModel;
        }

        public override TriggerModel CreateTrigger()
        {
            // The interval is stored as the string "10" in a value model, and NumberOfTicks starts
            // at 1.
            TimerTriggerModel model = new TimerTriggerModel()
            {
                NumberOfTicks = 1,
                Interval = new ValuePropertyValueModel() { ExplicitValue = "10" }
            };


            return model;
        }
        #endregion

        #region ITriggerDefinition
        public override ITriggerEditor CreateTriggerEditor()
        {
            return new TimerTriggerEditorVM(ServicesLocator);
        }

        public override string GetInfos(DesignTriggerVM refAssociatedTriggerVM)
        {
            // Direct cast, so the associated trigger's Model must be a TimerTriggerModel. A null
            // trigger or a different model type throws.
            TimerTriggerModel model = (TimerTriggerModel)refAssociatedTriggerVM.Model;
            string toReturn = "";
            // A value-model interval with Data "10" gives "10 sec", and null Data gives "0 sec".
            // Any other interval kind leaves the result empty. Unlike the inactivity summary, no
            // repeat suffix is appended.
            if (model.Interval != null && model.Interval is ValuePropertyValueModel)
            {
                if (model.Interval.Data != null)
                {
                    toReturn = model.Interval.Data.ToString() + " sec";
                }
                else
                {
                    toReturn = "0 sec";
                }
            }


            return toReturn;

        }
        #endregion
    }
}
