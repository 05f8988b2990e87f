/*
 * Defines the "Default" container for the "Helix 3D" group in the designer, with Helix icons. It
 * adds the dropped-over, drag-enter, drag-leave and drag-started triggers to the base custom
 * triggers. It also hides the generated triggers whose event names match these four, so each drag
 * event is offered once, through its custom trigger.
 */
using SellaNex.Composer.Common.ViewModel;
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.SystemCore.Reflection;
using PropertyPanelRational = SellaNex.Composer.Common.Rational.PropertyPanelRational;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartContainerDefinition(Container = "Helix 3D/Default")]
    public class DesignSimpleHelix3DVM : DesignPartContainerDefinitionVM
    {
        #region constructors

        /// <summary>
        /// The icon set is assigned here, so every instance shows the Helix icons.
        /// </summary>
        public DesignSimpleHelix3DVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            IconsSet = new HelixIconDefinition();
        }

        #endregion

        #region methods

        #region overridden methods

        public override string Name
        {
            get
            {
                return "Default";
            }
        }

        public override string Description
        {
            get
            {
                // The description is empty.
                return "";
            }
        }

        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            // Keeps the base triggers and appends the four drag/drop triggers. These need only the
            // services locator, not event info from the composite.
            List<DesignTriggerDefinitionVM> lstCustomEventTrigger = base.DeclareCustomEventTrigger(refComposite);

            lstCustomEventTrigger.Add(new DesignDroppedOverTriggerDefinitionVM(ServicesLocator));
            lstCustomEventTrigger.Add(new DesignDragEnterTriggerDefinitionVM(ServicesLocator));
            lstCustomEventTrigger.Add(new DesignDragLeaveTriggerDefinitionVM(ServicesLocator));
            lstCustomEventTrigger.Add(new DesignDragStartedTriggerDefinitionVM(ServicesLocator));

            return lstCustomEventTrigger;
        }

        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            // The names added come from each trigger class's c_strEventName, so the hidden
            // generated triggers always match the custom ones declared above.
            List<string> result = base.DeclareIgnoredGeneratedTriggers(refComposite);
            result.Add(DesignDroppedOverTriggerDefinitionVM.c_strEventName);
            result.Add(DesignDragEnterTriggerDefinitionVM.c_strEventName);
            result.Add(DesignDragLeaveTriggerDefinitionVM.c_strEventName);
            result.Add(DesignDragStartedTriggerDefinitionVM.c_strEventName);
            return result;
        }

        #endregion
        #endregion
    }
}
