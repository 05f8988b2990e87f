/*
 * Sends HTTP GET and POST requests in the background and reports each outcome to an optional
 * callback as an IFWHttpResponse. The public entry points decide where the parameter list goes,
 * either the query string or a form body, and pass the method, URL, body and content type to Send.
 * Send builds and configures the request on the caller's thread, then writes the body and reads
 * the response on a thread-pool thread, so the callback runs there. Headers and parameters build
 * up on the instance and nothing here clears them, so every later request sends them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SellaNex.Network
{
    /// <summary>
    /// IIFWRestClient over HttpWebRequest. Each request runs on a pool thread; the callback gets
    /// Completed for a 2xx answer, else Error with the reason. Parameters go in the query string of a
    /// GET; a POST sends them as a form body unless RequestBody is set, then they go in the query string.
    /// </summary>
    public class IFWRestClient : IIFWRestClient
    {
        /// <summary>
        /// Both lists are read synchronously inside POSTAsync, GETAsync and Send. Edits made after
        /// one of those calls returns do not affect the request it started.
        /// </summary>
        private readonly List<HttpHeader> m_lstHeaders = new List<HttpHeader>();
        private readonly List<HttpParameter> m_lstParameters = new List<HttpParameter>();

        public IFWRestClient()
        {
            // HttpWebRequest counts in milliseconds, so 100000 is 100 seconds. Send applies it to
            // the response wait and to each stream read or write.
            Timeout = 100000;
        }

        public string RequestBody { get; set; }
        public string RequestContentType { get; set; }
        public int Timeout { get; set; }
        public string UserAgent { get; set; }
        public IList<HttpHeader> Headers { get { return m_lstHeaders; } }
        public IList<HttpParameter> Parameters { get { return m_lstParameters; } }
        public IWebProxy Proxy { get; set; }

        public void AddParameter(string name, string value)
        {
            m_lstParameters.Add(new HttpParameter { Name = name, Value = value });
        }

        public void POSTAsync(string Url, Action<IFWHttpResponse> callback = null)
        {
            string strBody = RequestBody;
            string strContentType = RequestContentType;
            string strUrl = Url;
            // With no explicit body, the parameters become the form body and RequestContentType is
            // ignored. With a body, it is sent as given and the parameters move to the URL.
            // Example: parameters a=1 and b="x y" with no body give the body a=1&b=x%20y.
            if (strBody == null)
            {
                strBody = EncodeParameters();
                strContentType = "application/x-www-form-urlencoded";
            }
            else
            {
                strUrl = AppendQuery(Url);
            }
            // text/plain is used only when RequestBody is set and RequestContentType is null,
            // because the form branch always sets its own type.
            Send("POST", strUrl, strBody, strContentType ?? "text/plain", callback);
        }

        public void GETAsync(string Url, Action<IFWHttpResponse> callback = null)
        {
            // A GET passes no body, so Send never opens a request stream or sets a content type
            // for it.
            Send("GET", AppendQuery(Url), null, null, callback);
        }

        private string EncodeParameters()
        {
            // A null name or value becomes an empty string, so a parameter with a null value is
            // still sent as "name=".
            return string.Join("&", m_lstParameters.Select(p => Uri.EscapeDataString(p.Name ?? "") + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        private string AppendQuery(string strUrl)
        {
            if (m_lstParameters.Count == 0)
                return strUrl;
            return strUrl + (strUrl.Contains("?") ? "&" : "?") + EncodeParameters();
        }

        private void Send(string strMethod, string strUrl, string strBody, string strContentType, Action<IFWHttpResponse> callback)
        {
            // The request is built here, so a malformed address throws to the caller.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
            request.Method = strMethod;
            request.Timeout = Timeout;
            request.ReadWriteTimeout = Timeout;
            if (UserAgent != null)
                request.UserAgent = UserAgent;
            if (Proxy != null)
                request.Proxy = Proxy;
            // Headers are set through the indexer, so a later entry with the same name replaces an
            // earlier one.
            foreach (HttpHeader header in m_lstHeaders)
                request.Headers[header.Name] = header.Value;

            // Everything below runs on a pool thread, and exceptions from the request are turned
            // into an Error response instead of reaching the caller.
            ThreadPool.QueueUserWorkItem(state =>
            {
                IFWHttpResponse response = new IFWHttpResponse();
                try
                {
                    if (strBody != null)
                    {
                        // ContentLength counts UTF-8 bytes rather than characters, so it matches
                        // what is written to the stream.
                        byte[] body = Encoding.UTF8.GetBytes(strBody);
                        request.ContentType = strContentType;
                        request.ContentLength = body.Length;
                        using (Stream stream = request.GetRequestStream())
                            stream.Write(body, 0, body.Length);
                    }
                    // HttpWebRequest throws a WebException for 4xx and 5xx statuses, so those
                    // normally reach the catch and report the exception message rather than the
                    // status description.
                    using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                    {
                        int nStatus = (int)webResponse.StatusCode;
                        // Example: 204 gives Completed. A status outside 200–299 that does not
                        // throw gives Error with the server's status description.
                        response.ResponseStatus = nStatus >= 200 && nStatus < 300 ? ResponseStatus.Completed : ResponseStatus.Error;
                        if (response.ResponseStatus == ResponseStatus.Error)
                            response.ErrorMessage = webResponse.StatusDescription;
                    }
                }
                catch (Exception ex)
                {
                    response.ResponseStatus = ResponseStatus.Error;
                    response.ErrorMessage = ex.Message;
                }
                // The callback runs after the try, so exceptions it throws itself are not turned
                // into a response.
                if (callback != null)
                    callback(response);
            });
        }
    }
}
