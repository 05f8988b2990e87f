/*
 * Runs UtilityTransfert against a local moto S3 server. The fixture picks a free loopback port,
 * starts moto_server on it, waits until the port accepts connections, points AWS_ENDPOINT_URL_S3
 * at it and creates the shared bucket. Each test gets a UtilityTransfert from NewTransfert, which
 * finds the server through that variable. Dispose restores the variable's earlier value and stops
 * the process. The tests cover key normalization, progress events, prefix listings past one page,
 * deletion, presigned URLs and the default constructor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Amazon.S3;
using Amazon.S3.Model;
using MilaTix;
using MilaTix.S3;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// A moto S3 server on 127.0.0.1, reached by UtilityTransfert through the SDK's endpoint
    /// setting (AWS_ENDPOINT_URL_S3), with one bucket made for the tests.
    /// </summary>
    public class MotoS3Fixture : IDisposable
    {
        public const string Bucket = "milatix-tests";
        public readonly string Endpoint;
        readonly Process _moto;
        readonly string _previousEndpoint;

        public MotoS3Fixture()
        {
            // Binding to port 0 makes the OS choose a free port. The listener is stopped at once
            // so that moto_server can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Endpoint = "http://127.0.0.1:" + port;

            _moto = Process.Start(new ProcessStartInfo("moto_server", "-H 127.0.0.1 -p " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Both output streams are redirected and read asynchronously by empty handlers, so the
            // server's output is consumed and the pipes are drained.
            _moto.OutputDataReceived += (s, e) => { };
            _moto.ErrorDataReceived += (s, e) => { };
            _moto.BeginOutputReadLine();
            _moto.BeginErrorReadLine();
            // The bucket is created only once the server answers, because a request sent earlier
            // would fail to connect.
            WaitForPort(_moto, port);

            // The earlier value is kept so that Dispose can put it back after the tests of this
            // class.
            _previousEndpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Endpoint);

            // Path-style addressing puts the bucket name in the URL path. A host name such as
            // bucket.127.0.0.1 would not resolve to the local server.
            var config = new AmazonS3Config { ServiceURL = Endpoint, ForcePathStyle = true };
            using (var s3 = new AmazonS3Client("test", "test", config))
                s3.PutBucket(new PutBucketRequest { BucketName = Bucket });
        }

        /// <summary>
        /// Tries a TCP connect every 200 ms for up to 30 seconds. If the process has already
        /// exited, it fails at once with a hint about the Python package. After the deadline it
        /// rethrows the last SocketException.
        /// </summary>
        static void WaitForPort(Process moto, int port)
        {
            DateTime until = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return; }
                }
                catch (SocketException)
                {
                    if (moto.HasExited)
                        throw new InvalidOperationException("moto_server exited (it needs moto[server], flask-cors included)");
                    if (DateTime.Now > until) throw;
                    Thread.Sleep(200);
                }
            }
        }

        public UtilityTransfert NewTransfert()
        {
            // The region is given, but requests still go to the local server through the endpoint
            // variable.
            return new UtilityTransfert("test", "test", AWSRegion.EUWest1);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", _previousEndpoint);
            // Kill throws InvalidOperationException when the process has already exited, and that
            // case is ignored.
            try { _moto.Kill(); } catch (InvalidOperationException) { }
            _moto.Dispose();
        }
    }

    /// <summary>
    /// Both S3 test classes share the "S3" collection, so their tests never run at the same time.
    /// </summary>
    [Collection("S3")]
    public class UtilityTransfertTests : IClassFixture<MotoS3Fixture>
    {
        const string Bucket = MotoS3Fixture.Bucket;
        readonly MotoS3Fixture _moto;

        public UtilityTransfertTests(MotoS3Fixture moto)
        {
            _moto = moto;
        }

        [Fact]
        public void UploadedBytes_AreFoundAndDownloaded_UnderTheNormalizedKey()
        {
            var s3 = _moto.NewTransfert();
            byte[] data = Encoding.UTF8.GetBytes("hello moto");

            // The prefix "bytes\\sub//" is stored under the key "bytes/sub/a.txt". The backslash
            // becomes a slash and repeated or trailing slashes are dropped, as the lookups below
            // show.
            s3.Upload(Bucket, "bytes\\sub//", "a.txt", data);

            Assert.True(s3.Exists(Bucket, "bytes/sub", "a.txt"));
            // "a.tx" is a prefix of the real key, yet it is not found, so Exists matches whole
            // keys.
            Assert.False(s3.Exists(Bucket, "bytes/sub", "a.tx"));
            Assert.Equal(data, s3.Download(Bucket, "bytes/sub/", "a.txt"));
        }

        [Fact]
        public void FileTransfers_ReportProgressAddingUpToTheFileSize()
        {
            var s3 = _moto.NewTransfert();
            string source = Path.GetTempFileName(), target = Path.GetTempFileName(), copy = Path.GetTempFileName();
            try
            {
                // 300000 bytes cycling through 0 to 255, large enough that progress arrives in
                // several events whose lengths must add up to the file size.
                byte[] data = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(source, data);
                long written = 0, read = 0;
                s3.OnWriteProgress += (s, e) => written += e.LastWriteLength;
                s3.OnReadProgress += (s, e) => read += e.LastReadLength;

                s3.Upload(Bucket, "files", "big.bin", source);
                s3.Download(Bucket, "files", "big.bin", target);

                Assert.Equal(data.Length, written);
                Assert.Equal(data.Length, read);
                Assert.Equal(data, File.ReadAllBytes(target));
                // DownloadFile returns the number of bytes written, here 300000.
                Assert.Equal(data.Length, s3.DownloadFile(Bucket, "files", "big.bin", copy));
                Assert.Equal(data, File.ReadAllBytes(copy));
            }
            finally
            {
                File.Delete(source); File.Delete(target); File.Delete(copy);
            }
        }

        [Fact]
        public void Listing_IsByKeyPrefix_WithSizes()
        {
            var s3 = _moto.NewTransfert();
            s3.Upload(Bucket, "list/a", "1.txt", new byte[3]);
            s3.Upload(Bucket, "list/ab", "2.txt", new byte[5]);
            s3.Upload(Bucket, "other", "3.txt", new byte[7]);

            // "list/a" also matches "list/ab/2.txt" because listing is by plain key prefix, not by
            // folder.
            Assert.Equal(new[] { "list/a/1.txt", "list/ab/2.txt" }, s3.GetFiles(Bucket, "list/a").OrderBy(k => k));
            Assert.Equal(new long[] { 5 }, s3.GetFilesInfo(Bucket, "list/ab").Select(f => f.Size));
        }

        [Fact]
        public void Listings_AndUsedSpace_GoPastTheFirstPageOfAThousandKeys()
        {
            // A separate bucket holds only these 1001 one-byte objects, so UsedSpace must report
            // exactly 1001. That is one more than a single page of 1000 keys.
            const string pages = "milatix-pages";
            var config = new AmazonS3Config { ServiceURL = _moto.Endpoint, ForcePathStyle = true };
            using (var client = new AmazonS3Client("test", "test", config))
            {
                client.PutBucket(new PutBucketRequest { BucketName = pages });
                for (int i = 0; i < 1001; i++)
                    client.PutObject(new PutObjectRequest { BucketName = pages, Key = "p/" + i.ToString("D4"), ContentBody = "x" });
            }
            var s3 = _moto.NewTransfert();

            Assert.Equal(1001, s3.UsedSpace(pages));
            Assert.Equal(1001, s3.GetFiles(pages, "p/").Count);
            Assert.Equal(1001, s3.GetFilesInfo(pages, "p/").Count);
        }

        [Fact]
        public void Delete_RemovesOneObject_DeleteFolder_RemovesAllUnderThePrefix()
        {
            var s3 = _moto.NewTransfert();
            s3.Upload(Bucket, "gone/x", "1.txt", new byte[1]);
            s3.Upload(Bucket, "gone/x", "2.txt", new byte[1]);
            s3.Upload(Bucket, "gone/y", "3.txt", new byte[1]);
            s3.Upload(Bucket, "kept", "4.txt", new byte[1]);

            s3.Delete(Bucket, "gone/y", "3.txt");
            Assert.Equal(new[] { "gone/x/1.txt", "gone/x/2.txt" }, s3.GetFiles(Bucket, "gone").OrderBy(k => k));

            // Everything under "gone/" is removed, gone/x/1.txt and gone/x/2.txt, while
            // "kept/4.txt" stays.
            s3.DeleteFolder(Bucket, "gone/");
            Assert.Empty(s3.GetFiles(Bucket, "gone"));
            Assert.True(s3.Exists(Bucket, "kept", "4.txt"));
        }

        [Fact]
        public void PresignedUrl_DownloadsTheObjectOverHttp()
        {
            var s3 = _moto.NewTransfert();
            s3.Upload(Bucket, "shared", "link.txt", Encoding.UTF8.GetBytes("linked"));

            // The URL carries the local endpoint, so it uses http. A plain WebClient with no
            // credentials can fetch it.
            string url = s3.GetUrl(Bucket, "shared", "link.txt");

            Assert.StartsWith("http://", url);
            using (var web = new WebClient())
                Assert.Equal("linked", web.DownloadString(url));
        }

        [Fact]
        public void DefaultConstructor_WithoutRegionSetting_Throws()
        {
            // Assert.Throws matches the exact type, so a subclass of Exception would fail this
            // check. Without a region setting, the parameterless constructor must throw a plain
            // Exception with this message.
            var e = Assert.Throws<Exception>(() => new UtilityTransfert());
            Assert.Equal("bad AWSRegionName", e.Message);
        }
    }
}
