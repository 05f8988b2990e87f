using System.IO;
using System.Threading;
using CefSharp;
using SellaNex.WebBrowser.CefSharp;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The telvefen://youtube/ pages that IFWYoutubeControl loads, as CEF asks YoutubeSchemeHandler
    /// for them: ProcessRequestAsync, then GetResponse once the callback is continued.
    /// </summary>
    public class TelveFenSchemeTests
    {
        /// <summary>
        /// Only the Url varies; every request is a GET with no post data and no charset.
        /// </summary>
        class Request : IRequest
        {
            public string Url { get; set; }
            public string Method { get { return "GET"; } }
            public IPostData PostData { get { return null; } }
            public string GetCharSet() { return null; }
        }

        class Callback : ICallback
        {
            /// <summary>
            /// Set by Continue, so Get can wait for the handler to signal readiness from another
            /// thread.
            /// </summary>
            public readonly ManualResetEventSlim Continued = new ManualResetEventSlim();
            public void Continue() { Continued.Set(); }
            public void Dispose() { }
        }

        class Response : IResponse
        {
            public int StatusCode { get; set; }
            public string StatusText { get; set; }
            public string MimeType { get; set; }
        }

        /// <summary>
        /// If the handler does not call Continue within 5 seconds, the test fails before
        /// GetResponse is called. The status code is asserted before the body is read.
        /// </summary>
        static string Get(string url, out Response response)
        {
            var handler = new YoutubeSchemeHandler();
            var callback = new Callback();
            Assert.True(handler.ProcessRequestAsync(new Request { Url = url }, callback));
            Assert.True(callback.Continued.Wait(5000));

            response = new Response();
            long length;
            string redirectUrl;
            using (var reader = new StreamReader(handler.GetResponse(response, out length, out redirectUrl)))
            {
                Assert.Equal(200, response.StatusCode);
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void YoutubeJs_IsTheEmbeddedPlayerScript_WhateverTheCase()
        {
            Response response;
            // The path is given as ".JS" in capitals while the page refers to "Youtube.js", so the
            // script must be found without regard to case.
            string js = Get("telvefen://youtube/youtube.JS", out response);

            Assert.Equal("application/javascript", response.MimeType);
            Assert.Contains("YoutubeAsset", js);
            Assert.Contains("youtubeJSHandler", js);
        }

        [Fact]
        public void AnyOtherPath_IsThePlayerPage_LoadingTheScript()
        {
            Response response;
            string html = Get("telvefen://youtube/youtube.html", out response);

            Assert.Equal("text/html", response.MimeType);
            // Any path other than the script returns the player page, which loads the script
            // through the same scheme.
            Assert.Contains("<script src=\"telvefen://youtube/Youtube.js\"></script>", html);
            Assert.Contains("id=\"youtubePlayer\"", html);
        }
    }
}
