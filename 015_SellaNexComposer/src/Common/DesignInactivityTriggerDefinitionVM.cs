/*
 * Describes the "Has been inactive" timer trigger. It recognises InactivityTriggerModel instances
 * and creates new ones with a timeout of "20" that do not repeat. It supplies an
 * InactivityTriggerEditorVM for editing, and it turns a configured trigger into a short text
 * summary of timeout and repeat mode. The constructor registers a single duration argument.
 */
using System;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Composer.Common
{
    public class DesignInactivityTriggerDefinitionVM : DesignTriggerDefinitionVM
    {
        public const string c_strName = "Has been inactive";
        public const string c_strDescription = "Raised when no user action occurs during time specified below.\nNOTE: Timers only work when their associated asset is or becomes visible.";
        public const string c_strCategory = "Timers";
        public const string c_strSubCategory = "";
        public DesignInactivityTriggerDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, c_strName, c_strDescription, c_strCategory, c_strSubCategory)
        {
            Icon = "TimerIcon";
            // The only argument, named "Duration" and described with the String type descriptor,
            // so the duration is carried as text.
            DesignTriggerArgumentDefinitionVM argValue = new DesignDurationTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(String)), "Duration", "Duration in seconds", "");
            Arguments.Add(argValue);
        }

        #region Methods
        public override bool IsMatchingTrigger(SellaNex.Presentation.Model.Triggers.TriggerModel refTriggerModel)
        {
            // Matches on model type alone, so every InactivityTriggerModel maps to this definition
            // whatever its settings.
            return refTriggerModel is InactivityTriggerModel;
        }

        public override TriggerModel CreateTrigger()
        {
            // The timeout is held as the string "20" inside a value model, and RepeatTimer false
            // means a new trigger does not repeat.
            InactivityTriggerModel model = new InactivityTriggerModel()
            {
                TimeoutInSeconds = new ValuePropertyValueModel() { ExplicitValue = "20" },
                RepeatTimer = false
            };


            return model;
        }
        #endregion

        #region ITriggerDefinition
        public override ITriggerEditor CreateTriggerEditor()
        {
            return new InactivityTriggerEditorVM(ServicesLocator);
        }

        public override string GetInfos(DesignTriggerVM refAssociatedTriggerVM)
        {
            // Direct cast, so the associated trigger's Model must be an InactivityTriggerModel
            // (the type IsMatchingTrigger accepts). Any other type throws InvalidCastException.
            InactivityTriggerModel model = (InactivityTriggerModel)refAssociatedTriggerVM.Model;
            string toReturn = "";
            // Only a value-model timeout is described. Data "20" with RepeatTimer false gives "20
            // sec no repeat", null Data gives "0 sec …", and any other timeout kind leaves the
            // text empty, giving " no repeat".
            if (model.TimeoutInSeconds != null && model.TimeoutInSeconds is ValuePropertyValueModel)
            {
                if (model.TimeoutInSeconds.Data != null)
                {
                    toReturn = model.TimeoutInSeconds.Data.ToString() + " sec";
                }
                else
                {
                    toReturn = "0 sec";
                }
            }

            if (!model.RepeatTimer)
            {
                toReturn += " no repeat";
            }
            else
            {
                toReturn += " repeat";
            }
            return toReturn;

        }
        #endregion
    }
}
