/*
 * Defines the duration argument of a flip presentation action. It has a `double` value, the
 * `eDuration` role, and reports `CanBeFetched` as false.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignFlipPresentationDurationActionArgumentDefinitionVM : DesignActionArgumentDefinitionVM
    {
        public override bool CanBeFetched
        {
            get { return false; }
        }

        public DesignFlipPresentationDurationActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The same name, "Duration", is used by the navigate duration definition. The two are
            // told apart by their description and by the argument view model each one creates.
            this.Name = "Duration";
            this.Description = "Flip presentation duration";
            this.ValueType = new DesignExplicitTypeVM(typeof(double));
            this.ArgumentRole = DesignActionArgumentRoles.eDuration;
        }

        public override DesignActionArgumentVM CreateDesignActionArgument(DesignActionVM refAction)
        {
            // Creates the flip-specific argument view model, using the owning action's services
            // locator.
            return new DesignFlipPresentationDurationActionArgumentVM(refAction.ServicesLocator, refAction, this);
        }


        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
