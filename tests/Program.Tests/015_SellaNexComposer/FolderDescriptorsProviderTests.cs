/*
 * Checks that a descriptor file appearing in a watched folder ends up in the provider's
 * Descriptors list. Each test gets its own temporary folder, created in the constructor and
 * deleted in Dispose. The test registers the file watcher, descriptor manager and invocation
 * services in a locator before it builds the provider. It then writes a descriptor file and raises
 * the Created notification by hand.
 */
using System;
using System.IO;
using SellaNex.Assets.ExternalAssets.Descriptor;
using SellaNex.Composer.ExternalAssets.Repository;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.FileWatcher;
using SellaNex.ServicesLocator.Services;
using Xunit;

namespace Program.Tests
{
    public class FolderDescriptorsProviderTests : IDisposable
    {
        /// <summary>
        /// The folder name combines a fixed prefix with a GUID in "N" format (32 hex digits, no
        /// hyphens), so every test instance gets a distinct folder under the temp path.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "015-" + Guid.NewGuid().ToString("N"));

        // The watcher is stopped so that only the Created event raised here reaches the provider.
        private class Provider : FolderDescriptorsProvider
        {
            public Provider(IIFWServicesLocator refServicesLocator, string strFolder) : base(refServicesLocator, strFolder)
            {
                m_refFolderWatcher.EnableRaisingEvents = false;
            }

            public void Created(string strFolder, string strName)
            {
                // Calls the provider's protected handler directly, with the same arguments the
                // watcher would pass for a new file named strName in strFolder.
                OnFileCreated(this, new FileSystemEventArgs(WatcherChangeTypes.Created, strFolder, strName));
            }
        }

        public FolderDescriptorsProviderTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void ADescriptorCreatedInTheFolder_IsListed()
        {
            var locator = new IFWServicesLocator();
            locator.Add<IIFWFileWatchersService>(new IFWDefaultFileWatchersService());
            locator.Add<IIFWExternalAssetDescriptorManager>(new IFWExternalAssetDescriptorManager { ServicesLocator = locator });
            locator.Add<IIFWInvokationService>(new IFWDefaultInvokationService());
            // All three services are registered before the provider is constructed, because the
            // locator is handed to its base constructor.
            var provider = new Provider(locator, m_Folder);
            Assert.Empty(provider.Descriptors);

            // The file is fully written before the event is raised, so it already holds the name,
            // version and protocol when the provider handles the notification.
            File.WriteAllText(Path.Combine(m_Folder, "data.ifd"), "{ \"name\": \"data\", \"version\": \"1.0\", \"protocol\": \"file_json\" }");
            provider.Created(m_Folder, "data.ifd");

            Assert.Single(provider.Descriptors);
        }
    }
}
