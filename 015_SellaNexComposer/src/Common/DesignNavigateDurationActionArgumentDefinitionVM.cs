/*
 * Defines the transition duration argument of a navigate action. It has a `double` value, the
 * `eDuration` role, and reports `CanBeFetched` as false.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DesignNavigateDurationActionArgumentDefinitionVM : DesignActionArgumentDefinitionVM
    {
        public override bool CanBeFetched
        {
            get { return false; }
        }

        public DesignNavigateDurationActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            this.Name = "Duration";
            this.Description = "Transition duration";
            this.ValueType = new DesignExplicitTypeVM(typeof(double));
            this.ArgumentRole = DesignActionArgumentRoles.eDuration;
            // Unlike the flip duration definition, this one sets a default value of 0.3, stored as
            // a `double`.
            this.DefaultValue = 0.3;
        }

        public override DesignActionArgumentVM CreateDesignActionArgument(DesignActionVM refAction)
        {
            // Creates the navigate-specific argument view model, using the owning action's
            // services locator.
            return new DesignNavigateDurationActionArgumentVM(refAction.ServicesLocator, refAction, this);
        }


        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
