/*
 * Describes the "Is dragged over" trigger. It recognises and creates EventTriggerModel instances
 * whose EventName is "DragEnter" and marks new ones as starting gestures. It offers no dedicated
 * editor and summarises a configured trigger by the name of the source bound to its first
 * argument. The constructor registers one String-typed "Target" argument compared with Equal.
 */
using System;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Conditions.Comparison;

namespace SellaNex.Composer.Common.ViewModel
{
    public class DesignDragEnterTriggerDefinitionVM : DesignTriggerDefinitionVM
    {
        public const string c_strEventName = "DragEnter";
        public const string c_strName = "Is dragged over";
        public const string c_strDescription = "Raised when the finger/pen dragging the item passes over and inside the target’s edge.";
        public const string c_strSubCategory = "Drag";
        public const string c_strCategory = "Drag & drop";

        #region Constructors
        public DesignDragEnterTriggerDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, c_strName, c_strDescription, c_strCategory, c_strSubCategory)
        {
            ServicesLocator = refServicesLocator;
            // Declares the single argument ("Target", "DropTarget") with an Equal comparison
            // operator. GetInfos reads the associated trigger's first argument.
            DesignDropTriggerArgumentDefinitionVM refArgVM = new DesignDropTriggerArgumentDefinitionVM(ServicesLocator, IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(String)), "Target", "DropTarget", ComparisonConditionOperator.Equal, "");
            Arguments.Add(refArgVM);
        }
        #endregion

        #region Methods
        public override bool IsMatchingTrigger(SellaNex.Presentation.Model.Triggers.TriggerModel refTriggerModel)
        {
            // Both the type and the exact, case-sensitive event name must match. The other drag
            // definitions also produce EventTriggerModel and differ only in EventName.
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

        public override string GetInfos(DesignTriggerVM refAssociatedTriggerVM)
        {
            // A null trigger, a null argument list or an empty list all fall through to "(None)".
            if (refAssociatedTriggerVM != null && refAssociatedTriggerVM.Arguments != null && refAssociatedTriggerVM.Arguments.Count > 0)
            {
                DesignTriggerArgumentVM arg = refAssociatedTriggerVM.Arguments[0];

                // Only a composite binding that has a Source yields a name. Any other value type,
                // or a binding without a Source, also ends in "(None)".
                if (arg.Value is DesignCompositeBindingValueVM &&
                    (arg.Value as DesignCompositeBindingValueVM).Source != null)
                {
                    return (arg.Value as DesignCompositeBindingValueVM).Source.Name;
                }
            }

            return "(None)";
        }
        #endregion
    }
}
