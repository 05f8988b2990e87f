using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;


namespace SellaNex.Composer.Extension.DotNet
{    
    /// <summary>
    /// Base definition for circular panel parts, adding drag-and-drop triggers and hiding generated
    /// size properties.
    /// </summary>
    public abstract class DesignGenericCircularPanelVM : DesignPartContainerDefinitionVM
    {
        public DesignGenericCircularPanelVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {

        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<string> ignoredProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            // The base may return null, so a list is created to hold the additions.
            if (ignoredProperties == null)
            {
                ignoredProperties = new List<string>();
            }

            // Width and Height are excluded from the generated properties of circular panels.
            ignoredProperties.Add("Width");
            ignoredProperties.Add("Height");

            return ignoredProperties;
        }

        /// <summary>
        /// This function is called during the designcomposite initialization process.
        /// Sub class can override this method to declare more trigger.
        /// </summary>
        /// <param name="refComposite">The compoment definition.</param>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            var triggers = base.DeclareCustomEventTrigger(refComposite);

            // These four triggers are declared here and their generated versions are ignored
            // below, so each appears once.
            triggers.Add(new DesignDroppedOverTriggerDefinitionVM(this.ServicesLocator));
            triggers.Add(new DesignDragEnterTriggerDefinitionVM(this.ServicesLocator));
            triggers.Add(new DesignDragLeaveTriggerDefinitionVM(this.ServicesLocator));
            triggers.Add(new DesignDragStartedTriggerDefinitionVM(this.ServicesLocator));
            
            return triggers;
        }

        /// <summary>
        /// This function is call during the composite addition process, 
        /// before the default triggers creation by the model addition method.
        /// </summary>
        /// <param name="refComposite"></param>
        /// <returns>Name of ignored trigger, model and view are automatically updated by the framewrok</returns>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            // Names must match the triggers declared above, or a generated duplicate is created.
            List<string> ignoredTriggers = base.DeclareIgnoredGeneratedTriggers(refComposite);

            ignoredTriggers.Add("DroppedOver");
            ignoredTriggers.Add("DragEnter");
            ignoredTriggers.Add("DragLeave");
            ignoredTriggers.Add("DragStarted");

            return ignoredTriggers;
        }


    }
}
