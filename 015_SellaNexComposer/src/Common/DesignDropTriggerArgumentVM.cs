/*
 * Trigger argument for drop conditions. It behaves like its base class except that it supplies a
 * `DropTriggerArgumentEditor` for itself.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignDropTriggerArgumentVM : DesignConditionTriggerArgumentVM
    {
        public DesignDropTriggerArgumentVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refOwner, DesignTriggerArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        public override TriggerArgumentEditor CreateTriggerArgumentEditor()
        {
            // The editor gets this argument's services locator along with the argument itself.
            return new DropTriggerArgumentEditor(this.ServicesLocator, this);
        }
    }
}
