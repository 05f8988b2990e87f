/*
 * An HTTP server on the loopback address. It answers each SOAP request with a serialized
 * NetLicense that is marked not valid and carries RefusalMessage, and answers any other request
 * with 403. The constructor finds a free port, starts an HttpListener on it and runs Serve on a
 * background thread. Serve records each SOAP action in order, and Operations lets the test read
 * them from its own thread. Dispose stops the listener, which ends Serve's loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using CyleRex;

namespace Program.Tests
{
    /// <summary>
    /// Stands in for the vendor's licence and sign-in server (IFS) on 127.0.0.1: it refuses every
    /// call. A SOAP call gets the server's refusal, a licence that is not valid; any other request
    /// gets 403 Forbidden.
    /// </summary>
    internal sealed class RefusingIFSServer : IDisposable
    {
        public const string RefusalMessage = "This server grants no licence.";

        private readonly HttpListener m_refListener = new HttpListener();
        /// <summary>
        /// Written by the serving thread and read by the test thread, so every access takes a lock
        /// on it.
        /// </summary>
        private readonly List<string> m_lstOperations = new List<string>();

        public RefusingIFSServer()
        {
            // Port 0 makes the system choose a free port. The probe is stopped at once so that
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // HttpListener prefixes must end with a slash. The test writes this same string into
            // the client endpoint, so requests arrive on this prefix.
            Address = "http://127.0.0.1:" + port + "/";
            m_refListener.Prefixes.Add(Address);
            m_refListener.Start();
            // A background thread does not keep the test process alive if Dispose is never
            // reached.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get; private set; }

        /// <summary>
        /// The SOAP actions called so far.
        /// </summary>
        public string[] Operations
        {
            // Returns a copy taken under the lock, so the caller's array never changes as more
            // calls arrive.
            get { lock (m_lstOperations) return m_lstOperations.ToArray(); }
        }

        private void Serve()
        {
            while (m_refListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once the listener is stopped or closed, and that ends the
                    // thread.
                    context = m_refListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // SOAP 1.1 clients, including basicHttpBinding, send the action in this header, in
                // quotes.
                string soapAction = context.Request.Headers["SOAPAction"];
                if (soapAction == null)
                {
                    // A request without the header gets 403 and is not recorded.
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    context.Response.Close();
                    continue;
                }

                // With the quotes removed, the action gives the name of the response wrapper
                // element, the name of the result element and the entry in Operations.
                string operation = soapAction.Trim('"');
                lock (m_lstOperations)
                    m_lstOperations.Add(operation);

                var refusal = new NetLicense { IsValid = false, Version = 1, Title = "Refused", Message = RefusalMessage };
                byte[] body;
                using (var stream = new MemoryStream())
                {
                    // A UTF-8 encoding with no byte order mark, so the body starts with the XML
                    // itself, matching the charset in the content type.
                    using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    {
                        writer.WriteStartElement("s", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                        writer.WriteStartElement("s", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                        // Document/literal shape: an OperationResponse wrapper holding an
                        // OperationResult element, both in the namespace the serializer is given.
                        writer.WriteStartElement(operation + "Response", "http://tempuri.org/");
                        new DataContractSerializer(typeof(NetLicense), operation + "Result", "http://tempuri.org/").WriteObject(writer, refusal);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    // Read only after the writer is disposed, so everything it buffered has been
                    // flushed into the stream.
                    body = stream.ToArray();
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stop makes the blocked GetContext throw, which ends Serve. Close then releases the
            // listener.
            m_refListener.Stop();
            m_refListener.Close();
        }
    }
}
