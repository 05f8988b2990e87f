using SellaNex.Assets.Activities.Contracts;
using SellaNex.Assets.Attributes;
using SellaNex.Attributes;
using SellaNex.ServicesLocator.Analytics;
using SellaNex.ServicesLocator.Interfaces.Analytics;

namespace SellaNex.Assets.Activities.DomainComponents
{
    /// <summary>
    /// Registered as the default implementation of the analytics activity contract and hidden from
    /// browsing.
    /// </summary>
    [IFWDomainComponentDefinition(Name = "Default analytics activity", DefaultContractType = typeof(IIFWAnalyticsActivityContract))]
    [IFWComposer(DisplayedName = "Default analytics activity", IsBrowsable = false, Description = "IFWDefaultAnalyticsActivityDCVM")]
    public class IFWDefaultAnalyticsActivityDCVM : IFWAbstractAnalyticsActivityDCVM
    {
        #region Methods
        /// <summary>
        /// Registers a simple analytics service when none is available yet
        /// </summary>
        public override void InitializeAnalyticsService()
        {
            if (ServicesLocator == null)
                return;

            // Only registers when absent, so a simple analytics service added earlier by another
            // component is kept and shared rather than replaced.
            if (!ServicesLocator.HasService<IIFWSimpleAnalyticsServices>()) // no simple analytics service
            {
                IIFWSimpleAnalyticsServices analyticsService = new IFWSimpleAnalyticsService();
                ServicesLocator.Add<IIFWSimpleAnalyticsServices>(analyticsService);
            }
        }

        /// <summary>
        /// Stops the current analytics session
        /// </summary>
        public override void Dispose()
        {
            // As in initialization, nothing is done when ServicesLocator is null. Any registered
            // simple service has its session stopped, even one this component did not add.
            if (ServicesLocator != null && ServicesLocator.HasService<IIFWSimpleAnalyticsServices>()) // stop analytic session
                ServicesLocator.Resolve<IIFWSimpleAnalyticsServices>().StopSession();
        }
        #endregion
    }
}
