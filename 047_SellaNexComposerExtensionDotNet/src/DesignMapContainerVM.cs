/*
 * Declares the default map container design definition, named "Default" with an empty description.
 * It adds four drag and drop trigger definitions to the base triggers and lists the same four
 * names as ignored generated triggers. The panel layout it returns comes from a static field
 * declared in this class.
 */
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartContainerDefinition(Container = "Map/Default")]
    public class DesignMapContainerVM : DesignPartContainerDefinitionVM
    {
        protected static PropertiesStructureDefinition s_refStructure;

        public override string Name
        {
            get { return "Default"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public DesignMapContainerVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Extends the base trigger list with the dropped-over, drag-enter, drag-leave and
        /// drag-started definitions. The same four names are added in
        /// DeclareIgnoredGeneratedTriggers, so keep both overrides in step.
        /// </summary>
        public override List<DesignTriggerDefinitionVM> DeclareCustomEventTrigger(DesignCompositeDefinitionVM refComposite)
        {
            List<DesignTriggerDefinitionVM> lstTriggers = base.DeclareCustomEventTrigger(refComposite);
            lstTriggers.Add(new DesignDroppedOverTriggerDefinitionVM(ServicesLocator));
            lstTriggers.Add(new DesignDragEnterTriggerDefinitionVM(ServicesLocator));
            lstTriggers.Add(new DesignDragLeaveTriggerDefinitionVM(ServicesLocator));
            lstTriggers.Add(new DesignDragStartedTriggerDefinitionVM(ServicesLocator));
            return lstTriggers;
        }

        /// <summary>
        /// Appends the names of the four triggers declared in DeclareCustomEventTrigger to the base
        /// list of ignored generated triggers.
        /// </summary>
        public override List<string> DeclareIgnoredGeneratedTriggers(DesignCompositeDefinitionVM refComposite)
        {
            List<string> ignoredTriggers = base.DeclareIgnoredGeneratedTriggers(refComposite);
            ignoredTriggers.Add("DroppedOver");
            ignoredTriggers.Add("DragEnter");
            ignoredTriggers.Add("DragLeave");
            ignoredTriggers.Add("DragStarted");
            return ignoredTriggers;
        }

        /// <summary>
        /// Returns this class's own static field, which is separate from the fields of the same
        /// name declared in other definition classes.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }
    }
}
