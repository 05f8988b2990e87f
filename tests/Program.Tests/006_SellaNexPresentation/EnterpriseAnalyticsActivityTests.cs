/*
 * Checks that the analytics activity forwards pause and resume, the start and stop of sessions,
 * and scene navigation tracking to the analytics service it finds through the services locator.
 * xUnit builds a new instance of the class for each test, so every test starts with a fresh
 * locator, service and activity.
 */
using System;
using SellaNex.Presentation.DomainComponents.Activities;
using SellaNex.Presentation.Services;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    public class EnterpriseAnalyticsActivityTests
    {
        readonly IFWServicesLocator locator = new IFWServicesLocator();
        readonly EnterpriseAnalyticsService service;
        readonly IFWEnterpriseAnalyticsActivityDCVM activity = new IFWEnterpriseAnalyticsActivityDCVM();

        public EnterpriseAnalyticsActivityTests()
        {
            // The service is registered before the activity is given the locator, so the activity
            // can find the service through it.
            service = new EnterpriseAnalyticsService(locator);
            locator.Add<IEnterpriseAnalyticsServices>(service);
            activity.ServicesLocator = locator;
        }

        [Fact]
        public void PausingTheActivityPausesTheAnalyticsUntilResumed()
        {
            activity.Pause();
            Assert.True(service.Paused);
            Assert.False(activity.Enabled);

            activity.Resume();
            Assert.False(service.Paused);
            Assert.True(activity.Enabled);
        }

        [Fact]
        public void ASessionWithoutIdGetsANewOneAndStoppingClearsIt()
        {
            // An empty id makes the service start a session with a newly generated GUID. A
            // non-empty id is used as given.
            activity.StartSession("");
            Guid id;
            Assert.True(Guid.TryParse(service.SessionId, out id));

            activity.StartSession("visitor-7");
            Assert.Equal("visitor-7", service.SessionId);

            // Stopping the session leaves the service with no session id, which is null rather
            // than empty.
            activity.StopSession();
            Assert.Null(service.SessionId);
        }

        [Fact]
        public void SceneNavigationTrackingFollowsTheActivity()
        {
            activity.IncludeSceneNavigationEvents();
            Assert.True(service.EnableSceneNavigationDataTracking);

            activity.ExcludeSceneNavigationEvents();
            Assert.False(service.EnableSceneNavigationDataTracking);
        }
    }
}
