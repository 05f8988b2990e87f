/*
 * Checks the analytics agent's pieces in turn. A record's binary encoding and its typing of text
 * values are tested first. Then the named pipe server that receives length-prefixed records from a
 * player. Then the sender that gzips pending record files as JSON, posts them to an HTTP endpoint
 * and deletes them only once accepted. Last is export to and reload from IFL files. The HTTP tests
 * use a local HttpListener that keeps every decoded body for inspection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IxreLio;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests
{
    public class DataTransferAgentTests
    {
        static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static AnalyticsRecord SampleRecord()
        {
            // Values are given as text on purpose. The record stores them typed, so "42" comes
            // back as the int 42, "1.5" as a double and "true" as a bool.
            return new AnalyticsRecord(new Dictionary<string, object> { { "Event", "Click" }, { "Count", "42" }, { "Ratio", "1.5" }, { "Done", "true" } });
        }

        [Fact]
        public void Record_TurnsTextIntoTypedValues_AndSurvivesItsBinaryForm()
        {
            var record = SampleRecord();
            record["When"] = new DateTime(2020, 1, 2, 3, 4, 5);
            record["Length"] = TimeSpan.FromSeconds(7);
            // 3000000000 does not fit in an int, so the long must survive the binary form as a
            // long.
            record["Big"] = 3000000000L;

            var copy = new AnalyticsRecord();
            copy.InitializeFromBuffer(record.CreateBuffer());

            Assert.Equal("Click", copy["Event"]);
            Assert.Equal(42, copy["Count"]);
            Assert.Equal(1.5, copy["Ratio"]);
            Assert.Equal(true, copy["Done"]);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), copy["When"]);
            Assert.Equal(TimeSpan.FromSeconds(7), copy["Length"]);
            Assert.Equal(3000000000L, copy["Big"]);
        }

        [Fact]
        public void Record_WithANullValue_IsEncodedWithAnEmptyText()
        {
            var record = new AnalyticsRecord(new Dictionary<string, object> { { "Event", "Open" }, { "CreatorId", null } });

            var copy = new AnalyticsRecord();
            copy.InitializeFromBuffer(record.CreateBuffer());

            // A null value is written as empty text, so it decodes as "" rather than null.
            Assert.Equal("", copy["CreatorId"]);
        }

        [Fact]
        public void Record_WithAValueOfNoKnownType_CannotBeEncoded()
        {
            var record = new AnalyticsRecord { { "Price", 1.5m } };
            // xUnit's Assert.Throws matches the exact type, so CreateBuffer must throw
            // System.Exception itself, not a subclass, for a decimal.
            Assert.Throws<Exception>(() => record.CreateBuffer());
        }

        // A player sends records as 042's AnalyticsClientThreadHandler does: an int32 length, then the record.
        [Fact]
        public void PipeServer_ReceivesTheRecordsAClientSends_AndReportsItsDisconnection()
        {
            // The GUID makes the pipe name unique, so concurrent test runs cannot connect to each
            // other's server.
            var pipeName = "IxreLioPipe" + Guid.NewGuid().ToString("N");
            var server = new PipeServerThreadHandler(pipeName);
            var received = new List<AnalyticsRecord>();
            var disconnected = new ManualResetEventSlim();
            // Records arrive on the server thread, so the list is locked while being added to.
            server.DataRecordReceived += (s, e) => { lock (received) received.Add(e.Record); };
            server.ClientDisconnected += (s, e) => disconnected.Set();
            var thread = new Thread(server.Run) { IsBackground = true };
            thread.Start();
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(10000);
                    var writer = new BinaryWriter(client);
                    foreach (var record in new[] { SampleRecord(), new AnalyticsRecord { { "Event", "Close" } } })
                    {
                        var buffer = record.CreateBuffer();
                        // BinaryWriter writes the int as four little-endian bytes. That gives the
                        // length prefix the server reads before each record's bytes.
                        writer.Write(buffer.Length);
                        writer.Write(buffer);
                    }
                    // Leaving the using block closes the client end; the server reports that as
                    // ClientDisconnected, which the wait below depends on.
                    writer.Flush();
                }

                Assert.True(disconnected.Wait(10000));
                Assert.Equal(new object[] { "Click", "Close" }, received.Select(r => r["Event"]));
                // The received record holds the int 42, not the text "42", so typing survives the
                // pipe.
                Assert.Equal(42, received[0]["Count"]);
            }
            finally
            {
                server.Stop();
                thread.Abort();
            }
        }

        static string WriteRecordFile(string dir, string extension, params AnalyticsRecord[] records)
        {
            var store = new RecordsStore();
            store.Records.AddRange(records);
            // ToFileTime gives a tick count, so file names written later sort after earlier ones.
            var path = Path.Combine(dir, DateTime.Now.ToFileTime() + extension);
            File.WriteAllBytes(path, store.CreateBuffer());
            return path;
        }

        // An analytics server on 127.0.0.1 that answers each POST with the given status and keeps
        // the gzip-decoded bodies.
        static HttpListener StartServer(HttpStatusCode status, List<string> bodies, out string url)
        {
            // Port 0 lets the system pick a free port. The TcpListener is stopped at once so
            // HttpListener can bind the port it found.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // HttpListener requires a prefix that ends in '/'.
            url = "http://127.0.0.1:" + port + "/analytics/records/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is stopped or disposed, which ends the
                    // loop.
                    try { context = listener.GetContext(); } catch { return; }
                    try
                    {
                        // Only gzip-encoded bodies are kept, but every request still gets an
                        // answer from the finally block.
                        if (context.Request.Headers["Content-Encoding"] == "gzip")
                            using (var gzip = new GZipStream(context.Request.InputStream, CompressionMode.Decompress))
                            using (var reader = new StreamReader(gzip))
                                lock (bodies) bodies.Add(reader.ReadToEnd());
                    }
                    finally
                    {
                        // The status is set and the response closed even if decoding fails, so the
                        // sender never waits for an answer that does not come.
                        context.Response.StatusCode = (int)status;
                        context.Response.Close();
                    }
                }
            });
            return listener;
        }

        [Fact]
        public void Sender_UploadsPendingFilesAsGzippedJson_AndDeletesThem()
        {
            var dir = NewFolder();
            var file = WriteRecordFile(dir, ".bin", SampleRecord());
            var bodies = new List<string>();
            string url;
            using (StartServer(HttpStatusCode.OK, bodies, out url))
            {
                // The pipe server is only a constructor argument here; it is never run, so its
                // name does not matter.
                var manager = new RecordsManager(dir, new PipeServerThreadHandler("unused"));
                // A single synchronous pass over the pending files; no sending thread is started.
                new RecordsSendingThreadHandler(manager, url).TryToSendPendingRecordFiles();
            }

            Assert.False(File.Exists(file));
            // The upload is a JSON object whose "Records" array holds one object per record, with
            // fields under their record keys.
            var record = JObject.Parse(bodies.Single())["Records"].Single();
            Assert.Equal("Click", (string)record["Event"]);
            Assert.Equal(42, (int)record["Count"]);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Sender_KeepsTheFilesTheServerRefused()
        {
            var dir = NewFolder();
            // A ".tmp" file counts as pending as well: the single body asserted below shows it was
            // posted.
            var file = WriteRecordFile(dir, ".tmp", SampleRecord());
            var bodies = new List<string>();
            string url;
            using (StartServer(HttpStatusCode.InternalServerError, bodies, out url))
            {
                var manager = new RecordsManager(dir, new PipeServerThreadHandler("unused"));
                new RecordsSendingThreadHandler(manager, url).TryToSendPendingRecordFiles();
            }

            // The server did receive the upload, but its 500 status left the file in place.
            Assert.Single(bodies);
            Assert.True(File.Exists(file));
            Directory.Delete(dir, true);
        }

        // A file cut short, as by a crash while it was written, does not hold back the files after it.
        [Fact]
        public void Sender_GoesPastAnOlderFileThatCannotBeDecoded()
        {
            var dir = NewFolder();
            var store = new RecordsStore();
            store.Records.Add(SampleRecord());
            var whole = store.CreateBuffer();
            // The file is cut 3 bytes short and named one minute earlier, so it sorts before the
            // readable file written next.
            File.WriteAllBytes(Path.Combine(dir, DateTime.Now.AddMinutes(-1).ToFileTime() + ".bin"), whole.Take(whole.Length - 3).ToArray());
            var file = WriteRecordFile(dir, ".bin", new AnalyticsRecord { { "Event", "Close" } });
            var bodies = new List<string>();
            string url;
            using (StartServer(HttpStatusCode.OK, bodies, out url))
            {
                var sender = new RecordsSendingThreadHandler(new RecordsManager(dir, new PipeServerThreadHandler("unused")), url);
                var thread = new Thread(sender.Run) { IsBackground = true };
                thread.Start();
                // Polls every 100 ms for up to 10 seconds until the sending thread has deleted the
                // readable file.
                for (int i = 0; i < 100 && File.Exists(file); i++)
                    Thread.Sleep(100);
                sender.Stop();
                thread.Join();
            }

            Assert.False(File.Exists(file));
            // Only the readable file's "Close" record was posted; the truncated file produced no
            // body.
            Assert.Equal("Close", (string)JObject.Parse(bodies.Single())["Records"].Single()["Event"]);
            Directory.Delete(dir, true);
        }

        // The manual tool exports record files to IFL (JSON) files, which it later sends as they are.
        [Fact]
        public void IflExport_KeepsEveryRecordAndValue()
        {
            var dir = NewFolder();
            var store = new RecordsStore();
            store.InitializeFromBuffer(File.ReadAllBytes(WriteRecordFile(dir, ".bin", SampleRecord(), new AnalyticsRecord { { "Event", "Close" } })), false);
            var ifl = Path.Combine(dir, "export.ifl");

            store.SaveToIFL(ifl);
            var loaded = RecordsStore.LoadFromIFL(ifl);

            Assert.Equal(new object[] { "Click", "Close" }, loaded.Records.Select(r => r["Event"]));
            // After the JSON round trip the count is a long, 42L, because Json.NET reads JSON
            // integers as Int64; the binary form gave an int.
            Assert.Equal(42L, loaded.Records[0]["Count"]);
            Directory.Delete(dir, true);
        }
    }
}
