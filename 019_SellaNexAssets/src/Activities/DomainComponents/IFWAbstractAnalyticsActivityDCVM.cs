/*
 * Routes an activity's session lifecycle and logging to the analytics service held by its services
 * locator. Assigning ServicesLocator stores it in the base class and then calls the abstract
 * InitializeAnalyticsService, so subclasses can set up analytics for the new locator. Start and
 * Stop open and close an analytics session around the base lifecycle, and Log and SimpleLog
 * forward calls to the same service. Every call first checks that a locator exists and that it has
 * the analytics service, and does nothing when either is missing.
 */
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;
using SellaNex.ServicesLocator.Interfaces.Analytics;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Activities.DomainComponents
{
    public abstract class IFWAbstractAnalyticsActivityDCVM : IFWActivityVM, Contracts.IIFWAnalyticsActivityContract
    {
        [IFWViewModelInterfaceMethod(Description="Initializes the analytics")]
        public abstract void    InitializeAnalyticsService();

        public override SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator
        {
            get
            {
                return base.ServicesLocator;
            }
            set
            {
                // The base setter runs first, so InitializeAnalyticsService sees the new locator
                // through the getter. It also runs when the locator is set to null.
                base.ServicesLocator = value;
                InitializeAnalyticsService();
            }
        }

        [IFWViewModelInterfaceMethod(Description="Starts a new session for analytics")]
        public override void    Start()
        {
            // The base activity starts before the session opens. Stop does the reverse and closes
            // the session before the base activity stops.
            base.Start();
            if ((this.ServicesLocator != null) && this.ServicesLocator.HasService<IIFWSimpleAnalyticsServices>())
            {
                this.ServicesLocator.Resolve<IIFWSimpleAnalyticsServices>().StartSession();
            }
        }
        [IFWViewModelInterfaceMethod(Description="Stops the current session for analytics")]
        public override void    Stop()
        {
            if ((this.ServicesLocator != null) && this.ServicesLocator.HasService<IIFWSimpleAnalyticsServices>())
            {
                this.ServicesLocator.Resolve<IIFWSimpleAnalyticsServices>().StopSession();
            }
            base.Stop();
        }

        [IFWViewModelInterfaceMethod(Description="Logs an action for the current session in the analytics")]
        public virtual void     Log(string strSpace, string strTarget, string strTrigger, string value)
        {
            // When no locator or no analytics service is present, the entry is dropped without any
            // error.
            if ((this.ServicesLocator != null) && this.ServicesLocator.HasService<IIFWSimpleAnalyticsServices>())
            {
                this.ServicesLocator.Resolve<IIFWSimpleAnalyticsServices>().Log(strSpace, strTarget, strTrigger, value);
            }
        }

        [IFWViewModelInterfaceMethod(Description="Logs an action for the current session in the analytics")]
        public virtual void     SimpleLog(string value)
        {
            if ((this.ServicesLocator != null) && this.ServicesLocator.HasService<IIFWSimpleAnalyticsServices>())
            {
                this.ServicesLocator.Resolve<IIFWSimpleAnalyticsServices>().SimpleLog(value);
            }
        }
    }
}
