/*
 * Runs the remote player client against a loopback HTTP listener that answers two SOAP calls in
 * order: a Get that returns a PLAY command, then a Set that posts that command's result. The
 * background server task records each request's SOAPAction header and body. Afterwards the test
 * checks the action names, the echoed command fields and the key element carried by each request,
 * which is computed from the shared secret and the other call arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using DradeVo;
using Xunit;

namespace Program.Tests
{
    public class RemotePlayerClientTests
    {
        const string Envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>{0}</s:Body></s:Envelope>";

        /// <summary>
        /// Base64 of the MD5 digest of the ASCII bytes, the same form as the value expected inside
        /// each request's key element.
        /// </summary>
        static string Hash(string s)
        {
            using (var md5 = MD5.Create())
                return Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(s)));
        }

        [Fact]
        public void PollsCommand_AndPostsItsResult_WithHashedKeys()
        {
            // Binding a TcpListener to port 0 lets the system pick a free port; the listener is
            // stopped at once so that HttpListener can take that port for its prefix.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var url = "http://127.0.0.1:" + port + "/player/";
            var received = new List<string>();
            var userId = Guid.NewGuid();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var server = Task.Run(() =>
                {
                    // Exactly two requests are served; if the client made fewer calls, the task
                    // would stay blocked in GetContext and the Wait below would time out.
                    for (int i = 0; i < 2; i++)
                    {
                        var ctx = listener.GetContext();
                        string body;
                        using (var r = new StreamReader(ctx.Request.InputStream))
                            body = r.ReadToEnd();
                        received.Add(ctx.Request.Headers["SOAPAction"] + " " + body);
                        // The first reply's GetResult carries the command fields in the
                        // data-contract namespace, and the client is expected to map PLAY there to
                        // PlayerCommand.Play.
                        string reply = i == 0
                            ? "<GetResponse xmlns=\"http://tempuri.org/\"><GetResult xmlns:a=\"http://schemas.datacontract.org/2004/07/DradeVo\"><a:Argument>exp1</a:Argument><a:Command>PLAY</a:Command><a:DeviceKey>dev</a:DeviceKey></GetResult></GetResponse>"
                            : "<SetResponse xmlns=\"http://tempuri.org/\"/>";
                        var bytes = Encoding.UTF8.GetBytes(string.Format(Envelope, reply));
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                });

                var client = new IFSRemotePlayerClient(new BasicHttpBinding(), new EndpointAddress(url));
                NetRequest request = client.Get("secret", "dev", userId, null, "app", "1.0");
                Assert.Equal(PlayerCommand.Play, request.Command);
                Assert.Equal("exp1", request.Argument);

                var response = new NetResponse(request) { IsCompleted = true, Status = true };
                client.Set("secret", "dev", response);
                // Waiting for the server task before reading received ensures that both requests
                // have been recorded.
                Assert.True(server.Wait(10000));
                client.Close();
            }

            Assert.StartsWith("\"Get\"", received[0]);
            // The Get key hashes the secret, device key, user id and the last two string
            // arguments, concatenated in that order; the Set key hashes only the secret and the
            // device key.
            Assert.Contains("<key>" + Hash("secretdev" + userId + "app1.0") + "</key>", received[0]);
            Assert.StartsWith("\"Set\"", received[1]);
            Assert.Contains("<key>" + Hash("secretdev") + "</key>", received[1]);
            Assert.Contains(":Command>PLAY</", received[1]);
            Assert.Contains(":IsCompleted>true</", received[1]);
        }
    }
}
