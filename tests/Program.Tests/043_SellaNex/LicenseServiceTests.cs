/*
 * Tests the licence service's answers in three cases: no licence file, a file that is not a
 * licence, and a server that refuses a key. Each test uses its own temporary folder. For the
 * server case, the test writes a configuration file there, starts a separate application domain
 * that reads it, and drives the service in that domain through ConfiguredApplication, while
 * RefusingIFSServer records the SOAP calls it receives. The service is reached through a static
 * Instance, so each test calls Initialize before using it.
 */
using System;
using System.IO;
using System.Text;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.Network;
using SellaNex.ServicesLocator;
using Xunit;

namespace Program.Tests
{
    public class LicenseServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so every test gets its own random folder and no
        /// files are shared.
        /// </summary>
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LicenseServiceTests()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_strFolder, true);
        }

        private static IFWLicenseService StartLicenseService()
        {
            // Instance is read only after Initialize. An empty locator is enough for checks that
            // only read a local file.
            IFWLicenseService.Initialize(new IFWServicesLocator());
            return IFWLicenseService.Instance;
        }

        [Fact]
        public void CheckLicense_WithoutLicenseFile_AnswersNoLicense()
        {
            var service = StartLicenseService();

            // The folder was just created empty, so no licence file exists at this path.
            var result = service.CheckLicense(Path.Combine(m_strFolder, "license.ipl"));

            Assert.Equal(LicenseCheckCodes.Error_301, result.ReturnCode);
            // The answer is also kept as the service's current status, and activation stays
            // DISABLED.
            Assert.Equal(LicenseCheckCodes.Error_301, service.CurrentLicenseCheckStatus.ReturnCode);
            Assert.Equal(LicenseActivationStatus.DISABLED, service.LicenseActivationStatus);
        }

        [Fact]
        public void CheckLicense_WithLicenseFileThatIsNotValid_AnswersUnreadableLicense()
        {
            var service = StartLicenseService();
            string path = Path.Combine(m_strFolder, "license.ipl");
            File.WriteAllBytes(path, Encoding.UTF8.GetBytes("not a licence"));

            var result = service.CheckLicense(path);

            Assert.Equal(LicenseCheckCodes.Error_304, result.ReturnCode);
            // A file that cannot be read as a licence gives no licence identity, so LicenseId
            // stays Guid.Empty.
            Assert.Equal(Guid.Empty, service.LicenseId);
        }

        /// <summary>
        /// Starts the services in an application domain whose configuration file is given, as
        /// the application starts with its own.
        /// </summary>
        public class ConfiguredApplication : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the other domain, so GetConfig reads that domain's configuration file. It
            /// builds the client from the configured server section and registers it where the
            /// licence service finds it. It returns strings, which cross the domain boundary by
            /// value: the result code, the error message and the status left after the call.
            /// </summary>
            public string[] GetLicenseFromKey(Guid licenseKey)
            {
                var locator = new IFWServicesLocator();
                var configuration = IFWApplicationConfiguration.GetConfig();
                var ifsService = new IFSClientService(locator, configuration.TelveFenServerConfiguration);
                ifsService.DeviceId = IFWUIDHelper.GetDeviceID();
                locator.Add<IIFSClientService>(ifsService);
                IFWLicenseService.Initialize(locator);

                var result = IFWLicenseService.Instance.GetLicenseFromKey(licenseKey);
                return new[] { result.ReturnCode.ToString(), result.ErrorMessage, IFWLicenseService.Instance.CurrentLicenseCheckStatus.ReturnCode.ToString() };
            }
        }

        [Fact]
        public void GetLicenseFromKey_WhenTheServerRefuses_AnswersItsRefusal()
        {
            // The finally below runs inside this using, so the domain is unloaded before the
            // server is disposed.
            using (var server = new RefusingIFSServer())
            {
                // The TelveFenServer section names the application; the client endpoint points
                // the licence calls at the server.
                string configPath = Path.Combine(m_strFolder, "app.config");
                File.WriteAllText(configPath,
                    "<configuration>" +
                    "<configSections><sectionGroup name=\"SellaNex\">" +
                    "<section name=\"IFWApplicationConfiguration\" type=\"SellaNex.Common.IFWApplicationConfiguration,IFWBase\" />" +
                    "</sectionGroup></configSections>" +
                    "<SellaNex><IFWApplicationConfiguration><TelveFenServer key=\"tests\" ApplicationName=\"UnitTests\" /></IFWApplicationConfiguration></SellaNex>" +
                    "<system.serviceModel><client>" +
                    "<endpoint name=\"LICENSE\" address=\"" + server.Address + "\" binding=\"basicHttpBinding\" contract=\"CyleRex.IIFSServicesClient\" />" +
                    "</client></system.serviceModel>" +
                    "</configuration>");
                // ApplicationBase points at this test's folder so the assemblies resolve there,
                // and ConfigurationFile makes the new domain use the written file as its
                // application configuration.
                var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configPath };
                var domain = AppDomain.CreateDomain("ConfiguredApplication", null, setup);
                try
                {
                    // Mono's WCF finds the contract named in the configuration by going through the
                    // loaded assemblies in load order, and cannot list the types of those built on
                    // WPF: the client library is loaded first.
                    domain.Load(typeof(CyleRex.IFSClient).Assembly.GetName());
                    // ConfiguredApplication derives from MarshalByRefObject, so this returns a
                    // proxy and its calls run in the new domain.
                    var application = (ConfiguredApplication)domain.CreateInstanceAndUnwrap(typeof(ConfiguredApplication).Assembly.FullName, typeof(ConfiguredApplication).FullName);

                    // Any key will do, since the server refuses every call.
                    var result = application.GetLicenseFromKey(Guid.NewGuid());

                    // Exactly one SOAP call reached the server, and it was the activation
                    // operation.
                    Assert.Equal(new[] { "LicenseActivationV4" }, server.Operations);
                    Assert.Equal(LicenseCheckCodes.Error_Other.ToString(), result[0]);
                    // The message the server put in its NetLicense comes back as the result's
                    // ErrorMessage.
                    Assert.Equal(RefusingIFSServer.RefusalMessage, result[1]);
                    // Nothing was granted: the current status is still the one before any check
                    Assert.Equal(LicenseCheckCodes.Error_301.ToString(), result[2]);
                }
                finally
                {
                    // Unloading discards the domain, including its copy of the licence service and
                    // its configuration, so none of it reaches other tests.
                    AppDomain.Unload(domain);
                }
            }
        }
    }
}
