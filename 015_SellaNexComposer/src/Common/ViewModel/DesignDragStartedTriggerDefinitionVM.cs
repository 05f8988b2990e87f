/*
 * Describes the "Drag is initiated" trigger, which unlike the other drag definitions declares no
 * arguments. It recognises and creates starting-gesture EventTriggerModel instances named
 * "DragStarted" and provides neither an editor nor a summary.
 */
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common.ViewModel
{
    public class DesignDragStartedTriggerDefinitionVM : DesignTriggerDefinitionVM
    {
        public const string c_strEventName = "DragStarted";
        public const string c_strName = "Drag is initiated";
        public const string c_strDescription = "Raised when a drag is initiated with the item.";
        public const string c_strSubCategory = "Drag";
        public const string c_strCategory = "Drag & drop";

        #region Constructors
        public DesignDragStartedTriggerDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, c_strName, c_strDescription, c_strCategory, c_strSubCategory)
        {
            // No argument is added here, so triggers built from this definition carry no target.
            ServicesLocator = refServicesLocator;
        }
        #endregion

        #region Methods
        public override bool IsMatchingTrigger(SellaNex.Presentation.Model.Triggers.TriggerModel refTriggerModel)
        {
            // Matching on the name keeps this definition from claiming the "DragEnter",
            // "DragLeave" or "DroppedOver" models, which share the EventTriggerModel type.
            return (refTriggerModel is EventTriggerModel) && (refTriggerModel as EventTriggerModel).EventName == c_strEventName;
        }

        public override TriggerModel CreateTrigger()
        {
            EventTriggerModel triggerModel = new EventTriggerModel() 
            {
                EventName = c_strEventName,
                EventType = PartEnumType.StartingGesture
            };
            return triggerModel;
        }
        #endregion

        #region ITriggerDefinition
        public override ITriggerEditor CreateTriggerEditor()
        {
            // Returns null, since this trigger has no editor of its own.
            return null;
        }

        /// <summary>
        /// Returns null rather than "(None)", so callers receive no summary text at all for this
        /// trigger.
        /// </summary>
        public override string GetInfos(DesignTriggerVM refAssociatedTriggerVM)
        {
            // no argument
            return null;
        }
        #endregion
    }
}
