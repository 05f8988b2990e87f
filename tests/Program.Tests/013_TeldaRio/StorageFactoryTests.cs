using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Amazon;
using Amazon.S3;
using TeldaRio;
using TeldaRio.AmazonS3;
using TeldaRio.Box;
using TeldaRio.File;
using TeldaRio.Ftp;
using TeldaRio.Interface;
using TeldaRio.Interface.Helpers;
using TeldaRio.Interface.Log;
using TeldaRio.TelveFenCloud;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Each storage provider as the program gets it, through StorageFactory, then Initialize.
    /// FTP and S3 are servers on this machine, found through FTP_HOST / FTP_USER / FTP_PASSWORD and
    /// AWS_ENDPOINT_URL_S3 (read by the AWS SDK itself), which .ci/run sets; Box and Dropbox are
    /// the local stand-ins of their SDKs. In the "S3" collection, so that no other test moves
    /// AWS_ENDPOINT_URL_S3 meanwhile.
    /// </summary>
    [Collection("S3")]
    public class StorageFactoryTests
    {
        static readonly IStorageProviderLogger Log = new DefaultLogger();

        static string Env(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        static IStorageProvider Open(string type, string configuration)
        {
            var provider = StorageFactory.GetStorageProviderStatic(1, type, configuration, Log);
            provider.Initialize();
            return provider;
        }

        /// <summary>
        /// CheckProviderConfiguration as the program runs it: a wrong setting shows as false or as
        /// a StorageProviderException, from Initialize or from the check.
        /// </summary>
        static bool ConfigurationPasses(string type, string configuration)
        {
            try
            {
                using (var provider = Open(type, configuration))
                    return provider.CheckProviderConfiguration();
            }
            catch (StorageProviderException)
            {
                return false;
            }
        }

        /// <summary>
        /// A file written (bytes, then a local file) is read back the same (bytes, then to a file)
        /// with progress told, exists, is deleted and then no longer exists; DeleteFolder removes a
        /// folder of two files.
        /// </summary>
        static void CheckFiles(string type, string configuration)
        {
            using (var provider = Open(type, configuration))
            {
                int reads = 0, writes = 0;
                provider.OnReadProgress += (s, e) => reads++;
                provider.OnWriteProgress += (s, e) => writes++;
                var xp = "XP_" + Guid.NewGuid().ToString("N");
                var data = new byte[30000];
                new Random(7).NextBytes(data);
                var local = Path.GetTempFileName();
                File.WriteAllBytes(local, data);

                Assert.Equal(data.Length, provider.Write(xp, "a.bin", data));
                Assert.Equal(data, provider.Read(xp, "a.bin"));
                Assert.True(provider.Exists(xp, "a.bin"));
                Assert.Equal(data.Length, provider.Write(xp, "media/b.bin", local));
                Assert.Equal(data.Length, provider.Read(xp, "media/b.bin", local + ".back"));
                Assert.Equal(data, File.ReadAllBytes(local + ".back"));
                Assert.True(reads > 0 && writes > 0);

                Assert.True(provider.Delete(xp, "a.bin"));
                Assert.False(provider.Exists(xp, "a.bin"));

                provider.Write(xp, "media/c.bin", data);
                Assert.True(provider.DeleteFolder(xp, "media"));
                Assert.False(provider.Exists(xp, "media/b.bin"));
                Assert.False(provider.Exists(xp, "media/c.bin"));
                provider.DeleteFolder(xp, null);
            }
        }

        static void CheckProvider(string type, string good, string wrong)
        {
            CheckFiles(type, good);
            Assert.True(ConfigurationPasses(type, good));
            Assert.False(ConfigurationPasses(type, wrong));
        }

        [Fact]
        public void UnknownTypeGivesNull()
        {
            Assert.Null(StorageFactory.GetStorageProviderStatic(1, "Floppy", "<x/>", Log));
        }

        [Fact]
        public void FileProvider()
        {
            var dir = Path.Combine(Path.GetTempPath(), "TeldaRioFile_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var aFile = Path.GetTempFileName();
            CheckProvider("File",
                IFSXmlSerializer.StringSerialize(new FileStorageConfiguration { BaseDirectory = dir }),
                IFSXmlSerializer.StringSerialize(new FileStorageConfiguration { BaseDirectory = Path.Combine(aFile, "store") }));
        }

        [Fact]
        public void DynamicLoaderFindsProviderInItsFolder()
        {
            // The loader looks in Providers\<type>\TeldaRio.<type>.dll beside TeldaRio.dll.
            var dir = Path.GetDirectoryName(new Uri(typeof(StorageFactory).Assembly.CodeBase).LocalPath);
            var providerDir = Path.Combine(dir, "Providers", "File");
            Directory.CreateDirectory(providerDir);
            File.Copy(new Uri(typeof(FileStorageProvider).Assembly.CodeBase).LocalPath, Path.Combine(providerDir, "TeldaRio.File.dll"), true);
            var store = Path.Combine(Path.GetTempPath(), "TeldaRioFile_" + Guid.NewGuid().ToString("N"));

            var provider = StorageFactory._GetStorageProvider(1, "File",
                IFSXmlSerializer.StringSerialize(new FileStorageConfiguration { BaseDirectory = store }), Log);

            Assert.Equal("FileStorageProvider", provider.Name);
            Assert.Equal(1, provider.Write("xp", "a.bin", new byte[] { 5 }));
            Assert.True(File.Exists(Path.Combine(store, "xp", "a.bin")));
            Assert.Null(StorageFactory._GetStorageProvider(1, "Floppy", "<x/>", Log));
        }

        [Fact]
        public void FtpProvider()
        {
            var config = new FtpStorageConfiguration
            {
                Host = Env("FTP_HOST", "127.0.0.1:2121"),
                User = Env("FTP_USER", "user"),
                Password = Env("FTP_PASSWORD", "pass"),
                UsePassive = true
            };
            var good = IFSXmlSerializer.StringSerialize(config);
            config.Password += "-wrong";
            CheckProvider("Ftp", good, IFSXmlSerializer.StringSerialize(config));
        }

        /// <summary>
        /// The S3 endpoint on this machine (moto), through the SDK's own AWS_ENDPOINT_URL_S3; the
        /// bucket is made here, as the storage's owner would.
        /// </summary>
        static string S3Bucket()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3")))
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:5000");
            var bucket = "teldario-" + Guid.NewGuid().ToString("N");
            using (var client = new AmazonS3Client("test", "test", RegionEndpoint.USEast1))
                client.PutBucket(bucket);
            return bucket;
        }

        [Fact]
        public void AmazonS3Provider()
        {
            var config = new S3StorageConfiguration { AWSAccessKey = "test", AWSSecretKey = "test", AWSRegionName = "USStandard", AWSBucket = S3Bucket() };
            var good = IFSXmlSerializer.StringSerialize(config);
            config.AWSBucket += "-missing";
            CheckProvider("AmazonS3", good, IFSXmlSerializer.StringSerialize(config));
        }

        [Fact]
        public void TelveFenCloudProviderWithTemporaryCredentials()
        {
            var bucket = S3Bucket();
            var config = new TelveFenCloudStorageConfiguration
            {
                AWSAccessKey = "test", AWSSecretKey = "test", AWSToken = "session-token",
                AWSRegionName = "USStandard", AWSBucket = bucket, AWSBucketRealName = bucket
            };
            var good = IFSXmlSerializer.StringSerialize(config);
            config.AWSBucket += "-missing";
            CheckProvider("TelveFenCloud", good, IFSXmlSerializer.StringSerialize(config));
        }

        [Fact]
        public void BoxProviderAfterUserApproval()
        {
            // The user approves the application at the authorization page; the code it gives is
            // traded for an OAuth session kept in the configuration.
            var pending = BoxStorageProvider.GenerateProviderForAuthentication(new Uri("http://127.0.0.1/callback"), Log);
            Assert.Contains("response_type=code", pending.AuthorizationUrl);
            var approved = new BoxStorageProvider(1, pending.GetConfiguration(), Log, "code-" + Guid.NewGuid().ToString("N"));
            approved.Initialize();
            var good = approved.GetConfiguration();

            CheckProvider("Box", good, Regex.Replace(good, "<AccessToken>[^<]*</AccessToken>", "<AccessToken>forged</AccessToken>"));
        }

        [Fact]
        public void DropboxProviderAfterUserApproval()
        {
            // Unapproved, the provider asks for a request token and gives the page to approve it
            // at; once approved, Initialize trades it for an access token.
            var pending = StorageFactory.GetStorageProviderStatic(1, "Dropbox", null, Log);
            Assert.Contains("oauth_token=", pending.AuthorizationUrl);
            var approved = Open("Dropbox", pending.GetConfiguration());
            var good = approved.GetConfiguration();
            Assert.Contains("<AccessToken>", good);

            CheckProvider("Dropbox", good, Regex.Replace(good, "<Token>[^<]*</Token>", "<Token>forged</Token>"));
        }
    }
}
