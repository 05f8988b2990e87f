/*
 * Abstract base for trigger argument definitions: it keeps the services locator passed to its
 * constructor and requires each subclass to build its own DesignTriggerArgumentVM for a trigger.
 * The value-type hook and Dispose only delegate to the base class.
 */
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Composer.Common;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public abstract class DesignTriggerArgumentDefinitionVM : DesignNamedValueDefinitionVM
    {
        #region DesignTriggerVM

        /// <summary>
        /// Factory called for a specific trigger; each concrete definition decides which argument
        /// view model type it builds.
        /// </summary>
        public abstract DesignTriggerArgumentVM CreateDesignTriggerArgument(DesignTriggerVM refTrigger);

        #endregion

        #region ServicesLocator
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        protected DesignTriggerArgumentDefinitionVM(IIFWServicesLocator refServicesLocator) :
            base()
        {
            // Assigned here so that derived constructor bodies, which run afterwards, can already
            // use it.
            ServicesLocator = refServicesLocator;
        }

        #endregion

        #region Handling of model changes

        protected override void HandleValueTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            base.HandleValueTypeChanged(refOldValue, refNewValue);
        }

        #endregion

        #region IFWDisposable

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
