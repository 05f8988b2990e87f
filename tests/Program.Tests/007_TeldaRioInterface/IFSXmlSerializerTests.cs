/*
 * Tests the XML serializer helpers with a Dropbox storage configuration. A configuration goes out
 * as a UTF-8 string, a plain string or a file, and comes back through the matching deserializer.
 * The token's non-ASCII character must survive each form.
 */
using System.IO;
using TeldaRio.Dropbox;
using TeldaRio.Interface.Helpers;
using Xunit;

namespace Program.Tests
{
    public class IFSXmlSerializerTests
    {
        /// <summary>
        /// Builds the one sample configuration that every round trip starts from, so AssertSame can
        /// check the same three token values each time.
        /// </summary>
        static DropBoxStorageConfiguration MakeConfiguration()
        {
            return new DropBoxStorageConfiguration
            {
                OAuth2Token = new OAuthToken { Version = 2, Token = "tok-é", Type = "bearer" }
            };
        }

        static void AssertSame(DropBoxStorageConfiguration back)
        {
            Assert.Equal(2, back.OAuth2Token.Version);
            Assert.Equal("tok-é", back.OAuth2Token.Token);
            Assert.Equal("bearer", back.OAuth2Token.Type);
        }

        [Fact]
        public void ProviderConfiguration_RoundTripsThroughString()
        {
            // Providers send StringUTF8Serialize on a configuration change, return StringSerialize
            // from GetConfiguration, and read either back with StringDeserialize.
            var config = MakeConfiguration();

            // Both string forms feed the same StringDeserialize, so it must read the UTF-8 output
            // and the plain output alike.
            AssertSame(IFSXmlSerializer.StringDeserialize<DropBoxStorageConfiguration>(
                IFSXmlSerializer.StringUTF8Serialize(config)));
            AssertSame(IFSXmlSerializer.StringDeserialize<DropBoxStorageConfiguration>(
                IFSXmlSerializer.StringSerialize(config)));
        }

        [Fact]
        public void File_RoundTrips_AndMissingFileGivesDefault()
        {
            // GetTempFileName creates an empty file, so Serialize writes over an existing file
            // here and must report true.
            var file = Path.GetTempFileName();
            try
            {
                Assert.True(IFSXmlSerializer.Serialize(MakeConfiguration(), file));
                AssertSame(IFSXmlSerializer.Deserialize<DropBoxStorageConfiguration>(file));
            }
            finally
            {
                File.Delete(file);
            }
            // The file is deleted by now, so this checks that a missing file gives null rather
            // than an exception.
            Assert.Null(IFSXmlSerializer.Deserialize<DropBoxStorageConfiguration>(file));
        }
    }
}
