using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    /// <summary>
    /// Base class for reference summaries view-model
    /// </summary>
    public class DesignSummaryVM : IFWViewModel
    {
        #region Properties

        /// <summary>
        /// Gets the services locator used to query services
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion

        /// <summary>
        /// Gets the selection service
        /// </summary>
        protected ISelectionService m_refSelectionService = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">The services locator used to query services</param>
        public DesignSummaryVM(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
            // This is resolved once, right after ServicesLocator is set. Derived constructors run
            // after this one, so they can already rely on m_refSelectionService being assigned.
            m_refSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
        }
    }
}
