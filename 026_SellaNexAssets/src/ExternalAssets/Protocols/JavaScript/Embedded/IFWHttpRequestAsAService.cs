/*
 * Lets scripts send HTTP requests without blocking: send only starts a background thread, and
 * DoSend builds the request, writes headers and body, and reads the whole response as text. The
 * result reaches the script through Call, which looks the callback up by key and invokes it while
 * holding the lock on the context, the same lock the window timers take. Any exception is logged
 * and reported to the "error" callback, so none escapes the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Noesis.Javascript;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript.Embedded
{
    /// <summary>
    /// The "httpRequest" service of the scripts: sends an HTTP request on a separate thread and
    /// hands the response text to the "success" callback, or the error message to "error".
    /// </summary>
    public class IFWHttpRequestAsAService
    {
        /// <summary>
        /// The name under which the script sees this service.
        /// </summary>
        public static string NAME = "httpRequest";

        private readonly IFWJavaScriptContext m_refContext;

        public IFWHttpRequestAsAService(IFWJavaScriptContext context)
        {
            m_refContext = context;
        }

        public void send(string method, string url, string body, Dictionary<string, object> headers, Dictionary<string, object> callbacks)
        {
            // A background thread does not keep the process alive while a request is still
            // pending.
            var thread = new Thread(() => DoSend(method, url, body, headers, callbacks));
            thread.IsBackground = true;
            thread.Start();
        }

        private void DoSend(string method, string url, string body, Dictionary<string, object> headers, Dictionary<string, object> callbacks)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                // A missing method means GET; others are upper-cased, so "post" is sent as "POST".
                request.Method = string.IsNullOrEmpty(method) ? "GET" : method.ToUpperInvariant();
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // HttpWebRequest does not accept Content-Type through its Headers
                        // collection, so that header goes to the ContentType property.
                        if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            request.ContentType = Convert.ToString(header.Value);
                        else
                            request.Headers[header.Key] = Convert.ToString(header.Value);
                    }
                }
                // A null body writes no request stream; an empty string writes zero bytes.
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                // GetResponse throws WebException for error status codes, so such responses reach
                // the "error" callback rather than "success".
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Call(callbacks, "success", reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error sending HTTP request to " + url, e, IFWLogPriority.Medium);
                // A blank exception message is replaced, so the script always gets some text.
                Call(callbacks, "error", String.IsNullOrEmpty(e.Message) ? "Unknown error" : e.Message);
            }
        }

        private void Call(Dictionary<string, object> callbacks, string key, string message)
        {
            // A missing dictionary or key means the script did not ask for this result, and it is
            // dropped.
            if (callbacks == null || !callbacks.ContainsKey(key))
                return;
            JavascriptFunction callback = callbacks[key] as JavascriptFunction;
            // No call into a disposed context; the lock keeps this thread from running script code
            // while another thread does.
            if (callback != null && !m_refContext.HasBeenDisposed)
            {
                lock (m_refContext)
                {
                    callback.Call(message);
                }
            }
        }
    }
}
