/*
 * Checks that the services locator registers a service under one interface and resolves it through
 * its base interfaces too. Registering and removing a service also sets and clears the service's
 * locator reference. After removal, resolving by any of those interfaces throws.
 */
using System;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using Xunit;

namespace Program.Tests
{
    public class ServicesLocatorTests
    {
        public interface IBaseTestService : IIFWService { }
        public interface IDerivedTestService : IBaseTestService { }

        private class TestService : IDerivedTestService, IIFWServicesClient
        {
            /// <summary>
            /// Holds whatever the locator last assigned, so the test can see it set on Add and
            /// cleared on Remove.
            /// </summary>
            public IIFWServicesLocator Locator;
            public IIFWServicesLocator ServicesLocator { set { Locator = value; } }
        }

        [Fact]
        public void Service_IsResolvedByItsTypeAndInheritedInterface_UntilRemoved()
        {
            var locator = new IFWServicesLocator();
            var service = new TestService();
            IIFWService added = null;
            locator.ServiceAdded += (s, e) => added = e.Param;

            locator.Add<IDerivedTestService>(service);

            Assert.Same(service, added);
            Assert.Same(locator, service.Locator);
            Assert.Same(service, locator.Resolve<IDerivedTestService>());
            Assert.Same(service, locator.Resolve<IBaseTestService>());
            // Only the registered type counts as an exact service; a second service answering
            // the same interface is refused.
            Assert.False(locator.HasService<IBaseTestService>());
            Assert.Throws<ArgumentException>(() => locator.Add<IBaseTestService>(new TestService()));

            // The service was registered under the derived interface, so removing by the base
            // interface finds nothing.
            Assert.False(locator.Remove<IBaseTestService>());
            Assert.True(locator.Remove<IDerivedTestService>());

            // Removal hands the service a null locator.
            Assert.Null(service.Locator);
            Assert.Throws<ArgumentException>(() => locator.Resolve<IBaseTestService>());
            Assert.Throws<ArgumentException>(() => locator.Resolve<IDerivedTestService>());
        }
    }
}
