/*
 * Tests LocalConfigurationManager, which keeps the remote control port in a configuration file,
 * against the way the player reads that file: as a mapped exe configuration through the
 * IFWApplicationConfiguration section. The tests cover a new file, files that already hold other
 * settings or section declarations, and removal of the port. Both the manager and the player
 * report -1 when no port is set. Each test uses its own random temporary file and deletes it at
 * the end.
 */
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using PlayerConnectorConfig.Configuration;
using SellaNex.Common;
using Xunit;

namespace Program.Tests
{
    public class LocalConfigurationManagerTests
    {
        // The player reads its Local.config as 043's IFWApplicationConfiguration.GetConfig does.
        static int PortThePlayerReads(string configFile)
        {
            // Mapping the file as the exe configuration reads it as a standalone file, with no
            // user-level files merged in.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // GetSection finds the section only if the file declares it in configSections with a
            // type that loads. The cast and the property read depend on the manager having written
            // that declaration.
            return ((IFWApplicationConfiguration)config.GetSection(IFWApplicationConfiguration.s_strSECTION_NAME)).RemoteControlPort;
        }

        [Fact]
        public void SetPort_WritesALocalConfigThePlayerReads_AndChangesItInPlace()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            var manager = new LocalConfigurationManager(file);
            // A file that does not exist yet reads as no port, -1.
            Assert.Equal(-1, manager.GetRemoteActionsPort());

            manager.SetRemoteActionsPort(8080);
            // Setting the port a second time must update the existing attribute rather than add
            // another; the single-match check below confirms this.
            manager.SetRemoteActionsPort(9090);

            Assert.Equal(9090, manager.GetRemoteActionsPort());
            Assert.Equal(9090, PortThePlayerReads(file));
            Assert.Single(Regex.Matches(File.ReadAllText(file), "RemoteControlPort="));
            File.Delete(file);
        }

        /// <summary>
        /// The second case already declares an unrelated section, so the manager must add its own
        /// declaration next to it without dropping that one.
        /// </summary>
        [Theory]
        [InlineData("<configuration><appSettings><add key=\"a\" value=\"b\" /></appSettings></configuration>")]
        [InlineData("<configuration><configSections><section name=\"other\" type=\"System.Configuration.AppSettingsSection, System.Configuration, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a\" /></configSections><other /></configuration>")]
        public void SetPort_InAnExistingConfig_IsReadByThePlayer(string existing)
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(file, existing);

            new LocalConfigurationManager(file).SetRemoteActionsPort(8080);

            Assert.Equal(8080, PortThePlayerReads(file));
            File.Delete(file);
        }

        [Fact]
        public void RemovePort_TurnsTheConnectorOff()
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            var manager = new LocalConfigurationManager(file);
            manager.SetRemoteActionsPort(8080);

            manager.RemoveRemoteActionsPort();

            Assert.Equal(-1, manager.GetRemoteActionsPort());
            // After removal, the player's read also gives -1.
            Assert.Equal(-1, PortThePlayerReads(file));
            File.Delete(file);
        }
    }
}
