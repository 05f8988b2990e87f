/*
 * Wraps WebClient and HttpWebRequest to download, upload and delete over HTTP, adding a shared
 * session cookie and the caller's extra headers to every request. Each request method copies the
 * static AuthenticationCookie into a Cookie header, and the WebClient-based ones that read a
 * response store back any Set-Cookie holding an ASP.NET session id, so all instances share one
 * login. The progress-reporting UploadFile and DownloadFile start an asynchronous WebClient
 * transfer and then block on a ManualResetEvent until the completion handler records the error or
 * cancellation in instance fields. Because those fields and the callback belong to the instance,
 * one instance runs one such transfer at a time. Upload and UploadByChunk build
 * multipart/form-data bodies by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;
using System.Collections.Specialized;
using System.ComponentModel;
using LandeRa.Log;
using System.Web.Script.Serialization;

namespace LandeRa
{
    public class WebDownloaderClient : IDisposable
    {
        /// <summary>
        /// Request for the chunk that UploadByChunk is sending, kept so Cancel can abort it;
        /// UploadByChunk is the only method that sets it.
        /// </summary>
        HttpWebRequest currentAsyncWebClient;
        /// <summary>
        /// WebClient of the running DownloadFile, set only there and cleared by
        /// DownloadFileCompleted, so Cancel can call CancelAsync on it.
        /// </summary>
        WebClient currentAsyncDownloadWebClient;

        /// <summary>
        /// Falls back to DefaultLogger when no logger is passed, so Logger is not null after
        /// construction unless it is reassigned.
        /// </summary>
        public WebDownloaderClient(ILogger logger = null)
        {
            if (logger == null)
            {
                Logger = new DefaultLogger();
            }
            else
            {
                Logger = logger;
            }

            // Expect100Continue is a static ServicePointManager setting, so this affects every
            // HTTP request in the process, not just the requests from this client.
            ServicePointManager.Expect100Continue = true;
            ProgressNotify = true;
        }

        /// <summary>
        /// When true, download and upload actions return events when amounting
        /// of data has changed
        /// </summary>
        public bool ProgressNotify { get; set; }

        /// <summary>
        /// Logger interface used log errors and trace
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Extra headers copied onto each request. A key with several values is sent as one header
        /// with the values joined by commas, because the indexer returns them joined. Setting the
        /// collection to null makes every request method throw when it enumerates AllKeys.
        /// </summary>
        NameValueCollection _headers = new NameValueCollection();

        /// <summary>
        /// Add headers to request
        /// </summary>
        public NameValueCollection Headers
        {
            get { return _headers; }
            set { _headers = value; }
        }

        /// <summary>
        /// Static cookie for authentification support
        /// </summary>
        public static string AuthenticationCookie { get; set; }

        /// <summary>
        /// Shortcut that sends the values form-encoded with the POST method.
        /// </summary>
        public byte[] UploadValues(string url, NameValueCollection values)
        {
            return UploadValues(url, "POST", values);
        }

        /// <summary>
        /// Sends the values with the given method and returns the raw response body; a WebException
        /// from the server propagates to the caller.
        /// </summary>
        public byte[] UploadValues(string url, string method, NameValueCollection values)
        {
            using (WebClient wc = new WebClient())
            {
                if (!string.IsNullOrEmpty(AuthenticationCookie))
                {
                    wc.Headers.Add("Cookie", AuthenticationCookie);
                }

                foreach (string key in _headers.AllKeys)
                {
                    wc.Headers.Add(key, _headers[key]);
                }

                var res = wc.UploadValues(url, method, values);
                // Only a Set-Cookie containing ASP.NET_SessionId replaces the shared cookie. The
                // whole header value, attributes included, is stored and later sent back unchanged
                // as the Cookie header.
                if (!string.IsNullOrEmpty(wc.ResponseHeaders["Set-Cookie"]))
                {
                    string cookie = wc.ResponseHeaders["Set-Cookie"];
                    if (cookie.Contains("ASP.NET_SessionId"))
                    {
                        //Update cookie
                        AuthenticationCookie = cookie;
                    }
                }

                return res;
            }
        }

        public string DownloadString(string url)
        {
            using (WebClient wc = new WebClient())
            {
                // Sets UTF-8 as the client's text encoding for the returned string.
                wc.Encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(AuthenticationCookie))
                {
                    wc.Headers.Add("Cookie", AuthenticationCookie);
                }

                foreach (string key in _headers.AllKeys)
                {
                    wc.Headers.Add(key, _headers[key]);
                }

                var res = wc.DownloadString(url);
                if (!string.IsNullOrEmpty(wc.ResponseHeaders["Set-Cookie"]))
                {
                    string cookie = wc.ResponseHeaders["Set-Cookie"];
                    if (cookie.Contains("ASP.NET_SessionId"))
                    {
                        //Update cookie
                        AuthenticationCookie = cookie;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Same cookie and header handling as DownloadString, but returns the body bytes without
        /// decoding them.
        /// </summary>
        public byte[] DownloadData(string url)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(AuthenticationCookie))
                {
                    wc.Headers.Add("Cookie", AuthenticationCookie);
                }

                foreach (string key in _headers.AllKeys)
                {
                    wc.Headers.Add(key, _headers[key]);
                }

                var res = wc.DownloadData(url);
                if (!string.IsNullOrEmpty(wc.ResponseHeaders["Set-Cookie"]))
                {
                    string cookie = wc.ResponseHeaders["Set-Cookie"];
                    if (cookie.Contains("ASP.NET_SessionId"))
                    {
                        //Update cookie
                        AuthenticationCookie = cookie;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Sends an HTTP DELETE with an empty body. It returns true whenever the call completes; an
        /// error status comes back as a WebException instead of false.
        /// </summary>
        public bool DeleteFile(string url)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(AuthenticationCookie))
                {
                    wc.Headers.Add("Cookie", AuthenticationCookie);
                }

                foreach (string key in _headers.AllKeys)
                {
                    wc.Headers.Add(key, _headers[key]);
                }

                wc.UploadString(url, "DELETE", "");
                return true;
            }
        }

        /// <summary>
        /// Cancel the current Download or Upload
        /// </summary>
        public void Cancel()
        {
            // The two steps are wrapped separately, so a failure while aborting the upload request
            // does not stop the download from being cancelled; errors are swallowed.
            try
            {
                if (currentAsyncWebClient != null)
                {
                    Logger.Warning("WebDownloaderClient: Cancel Upload");
                    // Abort makes the pending GetRequestStream or GetResponse call in
                    // UploadByChunk throw a WebException.
                    currentAsyncWebClient.Abort();
                }
            }
            catch { }

            try
            {
                if (currentAsyncDownloadWebClient != null)
                {
                    Logger.Warning("WebDownloaderClient: Cancel Download");
                    // CancelAsync ends the download with Cancelled set, and DownloadFileCompleted
                    // records that.
                    currentAsyncDownloadWebClient.CancelAsync();
                }
            }
            catch { }
        }

        public bool UploadFile(string source, string url)
        {
            return UploadFile(source, "POST", url);
        }

        /// <summary>
        /// Synchronous upload of the file at source. It returns true or throws, never false.
        /// </summary>
        public bool UploadFile(string source, string method, string url)
        {
            using (WebClient wc = new WebClient())
            {
                if (!string.IsNullOrEmpty(AuthenticationCookie))
                {
                    wc.Headers.Add("Cookie", AuthenticationCookie);
                }

                foreach (string key in _headers.AllKeys)
                {
                    wc.Headers.Add(key, _headers[key]);
                }

                wc.UploadFile(new Uri(url), method, source);
            }
            return true;
        }

        /// <summary>
        /// State shared between the blocking transfer methods and their event handlers: the
        /// caller's progress callback, the outcome fields and the byte counts already reported. It
        /// belongs to the instance, so it can track only one transfer at a time.
        /// </summary>
        Action<long, long, long> _callBack;
        bool _canceled = false;
        Exception _error;
        long _byteReceived = 0;

        long _byteSent = 0;

        /// <summary>
        /// Starts an asynchronous WebClient upload and blocks the calling thread until
        /// UploadFileCompleted signals doneUpload. Clearing _error and _canceled first keeps the
        /// outcome of a previous transfer from leaking into this one.
        /// </summary>
        public bool UploadFile(string source, string url, Action<long, long, long> callBack)
        {
            _callBack = callBack;
            _error = null;
            _canceled = false;

            using (WebClient wc = new WebClient())
            {
                // Reset before starting, so WaitOne waits for this upload to finish instead of
                // returning at once from an earlier Set.
                doneUpload.Reset();
                _byteSent = 0;

                wc.UploadFileCompleted += UploadFileCompleted;
                wc.UploadProgressChanged += UploadProgressChanged;

                if (!string.IsNullOrEmpty(AuthenticationCookie))
                {
                    wc.Headers.Add("Cookie", AuthenticationCookie);
                }

                foreach (string key in _headers.AllKeys)
                {
                    wc.Headers.Add(key, _headers[key]);
                }

                wc.UploadFileAsync(new Uri(url), source);
            }
            doneUpload.WaitOne();

            // The error is checked before the cancel flag, so when both are set the method throws
            // instead of returning false.
            if (_error != null) throw _error;
            if (_canceled) return false;

            return true;
        }
        /// <summary>
        /// Signalled by the completion handlers to release the thread blocked in DownloadFile or
        /// UploadFile. These are manual-reset events, so each transfer resets its event before
        /// starting.
        /// </summary>
        ManualResetEvent doneDownload = new ManualResetEvent(false);
        ManualResetEvent doneUpload = new ManualResetEvent(false);


        /// <summary>
        /// Passes (total bytes, bytes sent so far, bytes since the last event) to the callback; for
        /// example, events at 300 and 800 bytes give deltas of 300 and 500. The callback is called
        /// without a null check, so it must be set while ProgressNotify is true.
        /// </summary>
        void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (ProgressNotify)
            {
                long relative = e.BytesSent - _byteSent;
                _byteSent = e.BytesSent;
                _callBack(e.TotalBytesToSend, e.BytesSent, relative);
            }
        }

        /// <summary>
        /// Stores the outcome before setting doneUpload, so the waiting thread reads this
        /// transfer's error and cancel flag when it wakes.
        /// </summary>
        void UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
            _error = e.Error;
            if (e.Cancelled)
            {
                _canceled = true;
            }
            _byteSent = 0;
            currentAsyncWebClient = null;
            doneUpload.Set();
        }

        /// <summary>
        /// Downloads a file.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="callBack">The call back.</param>
        /// <returns></returns>
        public bool DownloadFile(string url, string destination, Action<long, long, long> callBack)
        {
            // Same blocking pattern as the callback version of UploadFile: clear the outcome
            // fields, start an asynchronous download, then park the thread on doneDownload until
            // DownloadFileCompleted runs.
            _callBack = callBack;
            _error = null;
            _canceled = false;
            Logger.Warning("WebDownloaderClient: DownloadFile:" + url);
            using (WebClient wc = new WebClient())
            {
                // Published so Cancel can reach this client while the calling thread waits.
                currentAsyncDownloadWebClient = wc;
                doneDownload.Reset();
                _byteReceived = 0;

                wc.DownloadFileCompleted += DownloadFileCompleted;
                wc.DownloadProgressChanged += DownloadProgressChanged;

                if (!string.IsNullOrEmpty(AuthenticationCookie))
                {
                    wc.Headers.Add("Cookie", AuthenticationCookie);
                }

                foreach (string key in _headers.AllKeys)
                {
                    wc.Headers.Add(key, _headers[key]);
                }

                wc.DownloadFileAsync(new Uri(url), destination);
            }
            doneDownload.WaitOne();

            if (_error != null) throw _error;
            if (_canceled) return false;

            return true;
        }

        /// <summary>
        /// Same delta scheme as for uploads. TotalBytesToReceive is -1 when the response has no
        /// Content-Length, and that value is passed to the callback unchanged.
        /// </summary>
        void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (ProgressNotify)
            {
                long relative = e.BytesReceived - _byteReceived;
                _byteReceived = e.BytesReceived;
                _callBack(e.TotalBytesToReceive, e.BytesReceived, relative);
            }
        }

        /// <summary>
        /// Records the error and the cancellation, resets the byte counter for the next download,
        /// then releases DownloadFile.
        /// </summary>
        void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Logger.Warning("WebDownloaderClient: DownloadFile DownloadFileCompleted");
            _error = e.Error;
            if (e.Cancelled)
            {
                Logger.Warning("WebDownloaderClient: DownloadFileCompleted On Cancel");
                _canceled = true;
            }
            _byteReceived = 0;
            doneDownload.Set();
            currentAsyncDownloadWebClient = null;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Upload a file to a server
        /// </summary>
        /// <param name="filename">The file.</param>
        /// <param name="url">Url of the server</param>
        /// <param name="progress">A call back to monitor progression</param>
        public void Upload(string filename, string url, Action<long, long, long> progress)
        {
            // Each read takes 1,024,000 bytes. The whole file goes out in one request body; the
            // chunk size only sets how often progress is reported.
            int CHUNKSIZE = 1024 * 1000;

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);

            /// Set timeout
            webRequest.Timeout = 10 * 60 * 1000; // 10 min           

            webRequest.Method = "POST";

            if (!string.IsNullOrEmpty(AuthenticationCookie))
            {
                webRequest.Headers.Add("Cookie", AuthenticationCookie);
            }

            foreach (string key in _headers.AllKeys)
            {
                webRequest.Headers.Add(key, _headers[key]);
            }

            // The boundary is built from the current tick count in hex, so each request gets a
            // different one.
            string boundary = String.Format("---------------------{0}", DateTime.Now.Ticks.ToString("x"));

            webRequest.ContentType = String.Format("multipart/form-data; boundary={0}", boundary);
            webRequest.KeepAlive = true;

            using (Stream requestStream = webRequest.GetRequestStream())
            {
                // One form field named file, carrying only the file name without directories.
                // ASCII encoding turns any non-ASCII characters in the name into question marks.
                string header = String.Format("--{0}\r\n"
                                               + "Content-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\n"
                                               + "Content-Type: application/octet-stream\r\n\r\n",
                                               boundary,
                                               Path.GetFileName(filename));

                byte[] buffer = Encoding.ASCII.GetBytes(header);
                requestStream.Write(buffer, 0, buffer.Length);

                using (Stream fileStream = File.OpenRead(filename))
                {
                    byte[] sendBuffer = new byte[CHUNKSIZE];
                    long fSize = fileStream.Length;
                    long sendSize = 0;
                    int bytesRead;

                    // Example: a 2,500,000-byte file is read as 1,024,000, 1,024,000 and 452,000
                    // bytes, and progress receives (2500000, 1024000, 1024000), then (2500000,
                    // 2048000, 1024000), then (2500000, 2500000, 452000). Progress is reported
                    // before each chunk is written.
                    while ((bytesRead = fileStream.Read(sendBuffer, 0, sendBuffer.Length)) > 0)
                    {
                        sendSize += bytesRead;
                        progress(fSize, sendSize, bytesRead);
                        // Copies the bytes just read into an array of exactly that size before
                        // writing them.
                        byte[] data = new byte[bytesRead];
                        Buffer.BlockCopy(sendBuffer, 0, data, 0, bytesRead);
                        requestStream.Write(data, 0, data.Length);
                    }
                }
                // The closing boundary with trailing dashes ends the multipart body.
                byte[] footer = Encoding.ASCII.GetBytes(String.Format("\r\n--{0}--\r\n", boundary));
                requestStream.Write(footer, 0, footer.Length);
            }

            // GetResponse completes the request and turns an error status into a WebException; the
            // response body is discarded.
            using (var response = webRequest.GetResponse())
            {
            }
        }

        /// <summary>
        /// Upload a file chunk by chunk to a server
        /// </summary>
        /// <param name="filename">The file.</param>
        /// <param name="url">Url of the server</param>
        /// <param name="progress">A call back to monitor progression</param>
        public void UploadByChunk(string filename, string url, Action<long, long, long> progress)
        {
            // Each request carries up to 1,048,576 bytes. Only a file strictly larger than this is
            // split; a file of this size or smaller goes in one request with no Chunk header, and
            // an empty file sends nothing.
            int CHUNKSIZE = 1024 * 1024; // 1Mo at once
            int chunckIndex = 0;

            bool multipleupload = false;

            using (Stream fileStream = File.OpenRead(filename))
            {
                byte[] sendBuffer = new byte[CHUNKSIZE];
                int bytesRead;
                long fSize = fileStream.Length;
                long byteSent = 0;

                if (fSize > CHUNKSIZE)
                {
                    multipleupload = true;
                }

                // The loop also runs on zero-byte reads, and the exit is decided inside it. For
                // 2,500,000 bytes: chunks 0 and 1 carry 1,048,576 bytes each, the short third read
                // of 402,848 bytes is sent as last and clears multipleupload, and the next read of
                // 0 breaks. For exactly 2,097,152 bytes, the third read returns 0 while
                // multipleupload is still true, so an empty part is sent as last before the loop
                // breaks.
                while ((bytesRead = fileStream.Read(sendBuffer, 0, sendBuffer.Length)) >= 0)
                {
                    if (bytesRead <= 0 && !multipleupload)
                    {
                        break;
                    }

                    // Each chunk is a separate POST; the request is published so Cancel can abort
                    // it.
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                    this.currentAsyncWebClient = webRequest;
                    webRequest.Method = "POST";

                    if (!string.IsNullOrEmpty(AuthenticationCookie))
                    {
                        webRequest.Headers.Add("Cookie", AuthenticationCookie);
                    }

                    foreach (string key in _headers.AllKeys)
                    {
                        webRequest.Headers.Add(key, _headers[key]);
                    }

                    // A full buffer is labelled with its index. Any shorter read, including an
                    // empty one, is labelled last and ends multi-request mode.
                    if (multipleupload)
                    {
                        if (bytesRead == CHUNKSIZE)
                        {
                            webRequest.Headers.Add("Chunk", chunckIndex.ToString());
                        }
                        else
                        {
                            webRequest.Headers.Add("Chunk", "last");
                            multipleupload = false;
                        }
                        chunckIndex++;
                    }

                    string boundary = String.Format("---------------------{0}", DateTime.Now.Ticks.ToString("x"));

                    webRequest.ContentType = String.Format("multipart/form-data; boundary={0}", boundary);
                    webRequest.KeepAlive = true;
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        string header = String.Format("--{0}\r\n"
                                                       + "Content-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\n"
                                                       + "Content-Type: application/octet-stream\r\n\r\n",
                                                       boundary,
                                                       Path.GetFileName(filename));

                        byte[] buffer = Encoding.ASCII.GetBytes(header);
                        requestStream.Write(buffer, 0, buffer.Length);

                        byteSent += bytesRead;
                        // Progress is reported before the chunk's bytes are written, with the
                        // running total and this chunk's size.
                        progress(fSize, byteSent, bytesRead);
                        byte[] data = new byte[bytesRead];
                        Buffer.BlockCopy(sendBuffer, 0, data, 0, bytesRead);
                        requestStream.Write(data, 0, data.Length);

                        byte[] footer = Encoding.ASCII.GetBytes(String.Format("\r\n--{0}--\r\n", boundary));
                        requestStream.Write(footer, 0, footer.Length);
                    }

                    // Waits for the server's answer to each chunk before reading the next one, so
                    // the chunks arrive in order; an error status throws and stops the upload.
                    using (var response = webRequest.GetResponse())
                    {
                    }

                    // A zero-byte read gets here only in the empty last-part case, and the loop
                    // ends after that request.
                    if (bytesRead <= 0)
                    {
                        break;
                    }
                }
                // Cleared once every chunk has been sent, so a later Cancel has no request to
                // abort.
                this.currentAsyncWebClient = null;
            }
        }
    }
}
