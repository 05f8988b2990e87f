/*
 * Defines the action argument that delays an action's start. It has a `double` value, the `eDelay`
 * role, and reports `CanBeFetched` as true.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignDelayActionArgumentDefinitionVM : DesignActionArgumentDefinitionVM
    {
        public override bool CanBeFetched
        {
            get { return true; }
        }

        public DesignDelayActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The name and description are fixed display text. No default value is set here.
            this.Name = "Start time";
            this.Description = "Action execution delay";
            this.ValueType = new DesignExplicitTypeVM(typeof(double));
            this.ArgumentRole = DesignActionArgumentRoles.eDelay;
        }

        public override DesignActionArgumentVM CreateDesignActionArgument(DesignActionVM refAction)
        {
            // Pairs this definition with a delay argument view model, using the services locator
            // of the action that owns it.
            return new DesignDelayActionArgumentVM(refAction.ServicesLocator, refAction, this);
        }


        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
