/*
 * Each test starts the sharing server as a child process, publishes the files under root/xp
 * through an ExperienceClient in Write mode, then downloads them or inspects the server's data
 * folder. The constructor writes the starting files, and WriteIfx writes Demo.ifx listing the
 * chosen resources; it is called again after a file changes so that lengths and dates follow.
 * Publish and Download each open a fresh client, make one transfer and close it in finally. A
 * download lands in the experience's short-id folder, and AssertSameFiles compares it with the
 * source folder by relative path and bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LandeRa;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Publishes and downloads experiences through stubs/SharingServer (started per test on a free
    /// 127.0.0.1 port), straight or through a private File storage.
    /// </summary>
    public class ExperienceClientTests : IDisposable
    {
        const string SecurityKey = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Unique per test instance, so parallel tests and servers never share a data folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "LandeRaTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fresh experience id for each test, so the server's xp/&lt;id&gt; folder starts empty.
        /// </summary>
        readonly string id = "1-" + Guid.NewGuid();
        readonly string folder;
        readonly string ifx;

        public ExperienceClientTests()
        {
            folder = Path.Combine(root, "xp");
            ifx = Path.Combine(folder, "Demo.ifx");
            // Every file written into folder, including Demo.ifx.json and Demo.ifx, is expected
            // back byte for byte wherever AssertSameFiles compares a download with folder.
            WriteFile("snapshot.png", "snap");
            WriteFile("img/a.png", "first a");
            WriteFile("img/b.png", "only b");
            WriteFile("Demo.ifx.json", "{}");
        }

        public void Dispose()
        {
            // An IOException during cleanup is swallowed so that cleanup does not fail the test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void Upload_Straight_DownloadsTheSameFiles()
        {
            using (var server = new SharingServer(root))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                AssertSameFiles(folder, Download(server));
            }
        }

        [Fact]
        public void Upload_ThroughPrivateFileStorage_DownloadsTheSameFiles()
        {
            using (var server = new SharingServer(root, Path.Combine(root, "store")))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                // With a private File storage, the published bytes end up under root/store.
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(root, "store"), "*", SearchOption.AllDirectories));
                AssertSameFiles(folder, Download(server));
            }
        }

        [Fact]
        public void SecondUpload_SendsOnlyTheChangedFile()
        {
            using (var server = new SharingServer(root))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                // Copies the server would have to receive again are removed from it.
                File.Delete(server.Stored(id, "img/b.png"));
                File.Delete(server.Stored(id, "snapshot.png"));

                // Only img/a.png changes, from "first a" (7 bytes) to "second version of a" (19
                // bytes), and the rewritten Demo.ifx carries the new length and date.
                WriteFile("img/a.png", "second version of a");
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);

                // a.png is updated on the server, while b.png and snapshot.png, deleted there
                // after the first publish, stay absent, which shows they were not sent again.
                Assert.Equal("second version of a", File.ReadAllText(server.Stored(id, "img/a.png")));
                Assert.False(File.Exists(server.Stored(id, "img/b.png")));
                Assert.False(File.Exists(server.Stored(id, "snapshot.png")));
            }
        }

        [Fact]
        public void SecondDownload_MergesOnlyTheDifference()
        {
            using (var server = new SharingServer(root))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                Download(server);

                WriteFile("img/a.png", "second version of a");
                // After the first download, a.png changes, b.png is removed and Demo.ifx no longer
                // lists it; the second download into the same target must overwrite a, drop b and
                // keep snapshot.
                File.Delete(Path.Combine(folder, "img/b.png"));
                WriteIfx("snapshot.png", "img/a.png");
                Publish(server);
                // An unchanged file is not fetched again: the server no longer has it.
                File.Delete(server.Stored(id, "snapshot.png"));

                AssertSameFiles(folder, Download(server));
            }
        }

        [Fact]
        public void Upload_WithCmsDictionary_SendsDictionaryValuesAndTheirFiles()
        {
            using (var server = new SharingServer(root))
            {
                WriteFile("cms/dictionary.xml", "<CMS Key=\"dico-1\"><Property Name=\"photo\" /></CMS>");
                string values = "<Resources><Value Type=\"uri\" Key=\"photo\" Length=\"5\">player://data/cms/files/photo.png</Value></Resources>";
                WriteFile("cms/v1.xml", values);
                WriteFile("Files/cms/files/photo.png", "photo");
                // The first argument starts with '<', so WriteIfx appends it inside Presentation
                // instead of listing it as a resource.
                WriteIfx("<CMS StructureDefinition=\"player://data/cms/dictionary.xml\" />", "snapshot.png", "img/a.png", "img/b.png");

                // "v1" names the values file cms/v1.xml that is published with the dictionary.
                Publish(server, "v1");

                // The server stores the dictionary under its Key attribute, the values under their
                // name, and each value file under values/<name>/<property key>, without its
                // extension.
                Assert.Equal(File.ReadAllText(Path.Combine(folder, "cms/dictionary.xml")), File.ReadAllText(server.Cms("dictionary/dico-1.xml")));
                Assert.Equal(values, File.ReadAllText(server.Cms("values/v1.xml")));
                Assert.Equal("photo", File.ReadAllText(server.Cms("values/v1/photo")));
                Assert.True(File.Exists(server.Stored(id, "img/a.png")));
            }
        }

        [Fact]
        public void Upload_WithMissingFile_IsRefusedWithTheMissingUris()
        {
            using (var server = new SharingServer(root))
            {
                // img/missing.png is never written, so WriteIfx lists it with the made-up length 5
                // and the current time.
                WriteIfx("snapshot.png", "img/a.png", "img/missing.png");

                var error = Assert.Throws<ExperienceException>(() => Publish(server));

                Assert.Equal("6307", error.ErrorCode);
                Assert.Contains("missing.png", error.ErrorMessage);
                Assert.Equal(new[] { new Uri("player://data/img/missing.png") }, (List<Uri>)error.ErrorData);
                // A refused upload leaves no folder for the experience on the server.
                Assert.False(Directory.Exists(Path.Combine(server.Data, "xp", id)));
            }
        }

        [Fact]
        public void GetConfiguration_ListsTheServerStorages()
        {
            using (var server = new SharingServer(root, Path.Combine(root, "store")))
            {
                // This call uses TelveFenMCHelper.SECURITY_KEY, not the SecurityKey constant the
                // other calls use.
                var configuration = NewClient(server).GetConfiguration(SellaNex.Presentation.Common.Helpers.TelveFenMCHelper.SECURITY_KEY, "device", "user", "licence", "Composer", "1.0");

                // Exactly one storage is private, and it is the File storage the server was
                // started with; there are two storages in total.
                var storage = configuration.Storages.Single(s => s.IsPrivate);
                Assert.Equal("File", storage.StorageType);
                Assert.Contains(Path.Combine(root, "store"), storage.Configuration);
                Assert.Equal(2, configuration.Storages.Count);
            }
        }

        [Fact]
        public void Download_OfAFileMissingFromThePrivateFileStorage_FailsWithItsName()
        {
            using (var server = new SharingServer(root, Path.Combine(root, "store")))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                // The stored copy of b.png is deleted, so the download reaches it and fails on it.
                File.Delete(Directory.GetFiles(Path.Combine(root, "store"), "b.png", SearchOption.AllDirectories).Single());

                var error = Assert.Throws<ExperienceException>(() => Download(server));

                Assert.Equal("6405", error.ErrorCode);
                Assert.Contains("b.png", error.ErrorMessage);
            }
        }

        [Fact]
        public void Upload_ToAPrivateStorageThatCannotBeMade_IsRefusedWith6308()
        {
            // No file storage is given, only a private storage type with a configuration from
            // which the server cannot make a storage.
            using (var server = new SharingServer(root, null, "AmazonS3", "<S3StorageConfiguration><AWSRegionName>Mars1</AWSRegionName></S3StorageConfiguration>"))
            {
                WriteIfx("snapshot.png", "img/a.png");

                var error = Assert.Throws<ExperienceException>(() => Publish(server));

                Assert.Equal("6308", error.ErrorCode);
            }
        }

        [Fact]
        public void LockAndDismiss_SignedWithTheirOwnKeys_AreAccepted()
        {
            using (var server = new SharingServer(root))
            {
                WriteIfx("snapshot.png", "img/a.png");
                Publish(server);

                // The keys 046 StartupPanelVM signs these calls with.
                Assert.True(NewClient(server).Lock("YOUR-EXPERIENCE-SERVICE-APP-ID", "device", "user", "licence", "Composer", "1.0", id, true));
                NewClient(server).Dismiss("YOUR-APPLICATION-ID", "device", "user", "licence", "Composer", "1.0", id);

                // After Lock and then Dismiss, the experience's folder is gone from the server.
                Assert.False(Directory.Exists(Path.Combine(server.Data, "xp", id)));
            }
        }

        [Fact]
        public void Downloader_RunsASecondDownloadWithProgress()
        {
            using (var server = new SharingServer(root))
            using (var downloader = new Downloader(100))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                string uri = server.Url + "/xp/v2/" + id + "/Demo.ifx";

                // The same Downloader runs twice into different targets; the second run must still
                // produce complete files.
                Assert.NotNull(downloader.Download(uri, Path.Combine(root, "first")));
                Assert.NotNull(downloader.Download(uri, Path.Combine(root, "second")));
                Assert.Equal("only b", File.ReadAllText(Path.Combine(root, "second", IfxHelper.GetShortId(id), "img/b.png")));
            }
        }

        [Fact]
        public void Downloader_WithAFileMissingOnTheServer_FailsAndKeepsNoDescriptor()
        {
            using (var server = new SharingServer(root))
            using (var downloader = new Downloader(100))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                File.Delete(server.Stored(id, "img/b.png"));
                string target = Path.Combine(root, "first");

                // Any exception is accepted; what matters is that the download fails.
                Assert.ThrowsAny<Exception>(() => downloader.Download(server.Url + "/xp/v2/" + id + "/Demo.ifx", target));

                // A failed download must not leave Demo.ifx at the target.
                Assert.False(File.Exists(Path.Combine(target, IfxHelper.GetShortId(id), "Demo.ifx")));
            }
        }

        [Fact]
        public void Download_FromThePrivateFileStorage_RetriesAFailedRead()
        {
            using (var server = new SharingServer(root, Path.Combine(root, "store")))
            {
                WriteIfx("snapshot.png", "img/a.png", "img/b.png");
                Publish(server);
                string stored = Directory.GetFiles(Path.Combine(root, "store"), "b.png", SearchOption.AllDirectories).Single();
                // Moving b.png aside makes the first read from the private storage fail.
                File.Move(stored, stored + ".away");
                // On each warning the logger moves b.png back if it is still away, so a retry made
                // after the warning finds the file.
                var logger = new RecordingLogger { Warned = m => { if (File.Exists(stored + ".away")) File.Move(stored + ".away", stored); } };

                AssertSameFiles(folder, Download(server, logger));
            }
        }

        [Fact]
        public void UploadFile_WithProgress_TellsTheProgressAndSends()
        {
            using (var server = new SharingServer(root))
            {
                long sent = 0;
                // The callback adds up the last-chunk byte counts, so sent is the total reported
                // as sent.
                bool done = new WebDownloaderClient().UploadFile(Path.Combine(folder, "img/b.png"), server.Url + "/xp/v2/" + id + "/img/b.png", (total, bytes, last) => sent += last);

                Assert.True(done);
                Assert.True(sent > 0);
                Assert.Equal("only b", File.ReadAllText(server.Stored(id, "img/b.png")));
            }
        }

        [Fact]
        public void Upload_AfterAnotherClientIsClosed_KeepsItsProgressTimer()
        {
            using (var server = new SharingServer(root))
            {
                WriteIfx("snapshot.png", "img/a.png");
                var logger = new RecordingLogger();
                var client = NewClient(server);
                client.Logger = logger;
                // Another client is opened and closed before this client uploads.
                NewClient(server).Close();

                client.Open(SecurityKey, "device", "user", "licence", "Composer", "1.0", id, -1, ExperienceClient.Mode.Write);
                string[] errors;
                try
                {
                    client.Upload(ifx);
                    // The errors are copied before Close, so only messages logged during the
                    // upload are checked.
                    errors = logger.Errors.ToArray();
                }
                finally
                {
                    client.Close();
                }

                Assert.DoesNotContain("Unmanaged error on notification", errors);
            }
        }

        [Fact]
        public void LoadFromPartialDownload_TakesAFileWithoutExtension()
        {
            WriteFile("LICENSE", "text");

            var files = ExperienceHelper.LoadFromPartialDownload(folder).Files;

            // LICENSE has no extension; it must be loaded from the folder and listed among the
            // files, not skipped.
            Assert.Equal("", files.Single(f => f.FileName == "LICENSE").Type);
        }

        [Fact]
        public void ExtractManifest_WithoutSnapshotPath_KeepsTheResources()
        {
            // The Presentation has no SnapshotPath, and its only resource must still be extracted.
            var experience = ManifestHelper.ExtractManifest("<Presentation Name=\"Demo\"><Resources><Resource Type=\"uri\" DefaultValue=\"player://data/img/a.png\" /></Resources></Presentation>");

            // The file name is the last segment of the resource Uri, "a.png".
            Assert.Equal("a.png", experience.Files.Single().FileName);
        }

        void WriteFile(string name, string content)
        {
            // Names may contain '/', as in "img/a.png"; the parent folders are created first.
            string path = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// Writes Demo.ifx as the composer does: each resource with its length and date (a
        /// missing file gets made-up ones), the snapshot among them; an argument starting with
        /// '&lt;' is extra XML for the presentation.
        /// </summary>
        void WriteIfx(params string[] items)
        {
            var xml = new StringBuilder();
            // "o" is the round-trip date format, and each call stamps the current UTC time, so a
            // rewritten Demo.ifx always carries a new modification date.
            xml.AppendFormat("<Presentation Id=\"{0}\" Name=\"Demo\" ApiNumber=\"6\" SnapshotPath=\"player://data/snapshot.png\" Width=\"1920\" Height=\"1080\" LastModificationDate=\"{1:o}\"><Resources>", id, DateTime.UtcNow);
            foreach (var name in items.Where(x => !x.StartsWith("<")))
            {
                var info = new FileInfo(Path.Combine(folder, name));
                // snapshot.png gets the Type snapshot and every other name gets uri. A file that
                // does not exist gets Length 5 and the current time.
                xml.AppendFormat("<Resource Type=\"{0}\" DefaultValue=\"player://data/{1}\" Length=\"{2}\" LastModificationDate=\"{3:o}\" />",
                    name == "snapshot.png" ? "snapshot" : "uri", name, info.Exists ? info.Length : 5, info.Exists ? info.LastWriteTimeUtc : DateTime.UtcNow);
            }
            xml.Append("</Resources><Spaces><Space /></Spaces>");
            // Extra XML is placed after Spaces, in the order the arguments were given.
            xml.Append(String.Concat(items.Where(x => x.StartsWith("<"))));
            xml.Append("</Presentation>");
            File.WriteAllText(ifx, xml.ToString(), Encoding.UTF8);
        }

        static ExperienceClient NewClient(SharingServer server)
        {
            // The CMS calls go to the same server under /cms, where the server stores the
            // dictionary and values files.
            return new ExperienceClient(100) { ServerUrl = server.Url, CMSServerUrl = server.Url + "/cms" };
        }

        /// <summary>
        /// When dictionary is null the plain Upload is used; otherwise the dictionary name is
        /// passed along with the descriptor.
        /// </summary>
        void Publish(SharingServer server, string dictionary = null)
        {
            var client = NewClient(server);
            client.Open(SecurityKey, "device", "user", "licence", "Composer", "1.0", id, -1, ExperienceClient.Mode.Write);
            try
            {
                if (dictionary == null)
                {
                    client.Upload(ifx);
                }
                else
                {
                    client.Upload(ifx, dictionary);
                }
            }
            finally
            {
                // Close runs even when Upload throws, so a test expecting an exception does not
                // leave a client open.
                client.Close();
            }
        }

        string Download(SharingServer server, RecordingLogger logger = null)
        {
            // Every Download in a test writes to root/download, so a second call merges into what
            // the first one left.
            string target = Path.Combine(root, "download");
            Directory.CreateDirectory(target);
            var client = NewClient(server);
            if (logger != null)
            {
                client.Logger = logger;
            }
            client.Open(SecurityKey, "device", "user", "licence", "Composer", "1.0", id, -1, ExperienceClient.Mode.Read);
            try
            {
                client.Download(server.Url + "/xp/v2/" + id + "/Demo.ifx", target, true, true);
            }
            finally
            {
                client.Close();
            }
            // The files land in a subfolder named after the short form of the id, and that
            // subfolder is what gets compared.
            return Path.Combine(target, IfxHelper.GetShortId(id));
        }

        static void AssertSameFiles(string expected, string actual)
        {
            // Each path is made relative by stripping dir and its separator, then sorted ordinally
            // so the comparison does not depend on culture.
            Func<string, string[]> list = dir => Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(dir.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            // The file lists must match exactly, so an extra or missing file fails before any
            // bytes are compared.
            Assert.Equal(list(expected), list(actual));
            foreach (var name in list(expected))
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(expected, name)), File.ReadAllBytes(Path.Combine(actual, name)));
            }
        }

        sealed class RecordingLogger : LandeRa.Log.ILogger
        {
            /// <summary>
            /// A concurrent queue lets messages be enqueued from any thread while the test reads
            /// them.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Errors = new System.Collections.Concurrent.ConcurrentQueue<string>();
            /// <summary>
            /// Called with the message on every warning, when it is set.
            /// </summary>
            public Action<string> Warned;
            public void Debug(string message) { }
            public void Info(string message) { }
            public void Warning(string message, Exception ex = null) { if (Warned != null) Warned(message); }
            public void Error(string message, Exception ex = null) { Errors.Enqueue(message); }
        }

        /// <summary>
        /// stubs/SharingServer/sharing_server.py on a free port, its data under root/server.
        /// </summary>
        sealed class SharingServer : IDisposable
        {
            readonly Process process;
            public readonly string Data;
            public readonly string Url;

            /// <summary>
            /// fileStorage adds a private File storage at that path. privateStorageType with its
            /// configuration starts the server with a private storage of another type instead.
            /// </summary>
            public SharingServer(string root, string fileStorage = null, string privateStorageType = null, string privateStorageConfiguration = null)
            {
                Data = Path.Combine(root, "server");
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries until an ancestor contains the server script. If
                // none does, dir becomes null and Path.Combine throws.
                while (!File.Exists(Path.Combine(dir, "stubs", "SharingServer", "sharing_server.py")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                // Port 0 lets the operating system choose a free port, and the server reports the
                // port it got.
                string arguments = String.Format("\"{0}\" --port 0 --data \"{1}\"", Path.Combine(dir, "stubs", "SharingServer", "sharing_server.py"), Data);
                if (fileStorage != null)
                {
                    arguments += " --file-storage \"" + fileStorage + "\"";
                }
                if (privateStorageType != null)
                {
                    // Double quotes in the configuration are escaped so that it stays one quoted
                    // argument.
                    arguments += " --private-storage " + privateStorageType + " \"" + privateStorageConfiguration.Replace("\"", "\\\"") + "\"";
                }
                process = Process.Start(new ProcessStartInfo("python3", arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                // Standard error is drained in the background so the server cannot block on a full
                // pipe.
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                // The first line of standard output must read "LISTENING <port>", and the URL is
                // built from that port.
                string line = process.StandardOutput.ReadLine();
                Assert.StartsWith("LISTENING ", line);
                Url = "http://127.0.0.1:" + line.Substring("LISTENING ".Length);
            }

            public string Stored(string experienceId, string name)
            {
                return Path.Combine(Data, "xp", experienceId, name);
            }

            public string Cms(string name)
            {
                return Path.Combine(Data, "cms", name);
            }

            public void Dispose()
            {
                // Kill, wait and then dispose, so the process has exited before the next test
                // starts its own server.
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }
    }
}
