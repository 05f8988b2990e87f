/*
 * Serves a custom-scheme request for a YouTube player page. A request for /Youtube.js is answered
 * at once with an embedded script; any other path gets a generated HTML page, built on a
 * background task, that loads that script and holds the youtubePlayer element. ProcessRequestAsync
 * fills the stream and MIME type before calling callback.Continue, and GetResponse then reports
 * them.
 */
using CefSharp;
using SellaNex.Helpers;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace SellaNex.WebBrowser.CefSharp
{
    public class YoutubeSchemeHandler : IResourceHandler
    {
        private string mimeType;
        private MemoryStream stream;

        public bool ProcessRequestAsync(IRequest request, ICallback callback)
        {
            Uri uri = new Uri(request.Url);
            string path = uri.AbsolutePath;

            if (String.Equals(path, "/Youtube.js", StringComparison.OrdinalIgnoreCase))
            {
                string js = IFWResourceHelper.GetEmbeddedResource("Controls/Javascript/Youtube.js");
                ResourceHandler resHandler = ResourceHandler.FromString(js, null, true, "text/html");
                // The cast throws InvalidCastException if the stream from FromString is not a
                // MemoryStream; the MIME type passed there is replaced by the one looked up for
                // js.
                stream = (MemoryStream)resHandler.Stream;
                mimeType = ResourceHandler.GetMimeType("js");

                callback.Continue();

                return true;
            }

            Task.Run(() =>
            {
                try
                {
                    // Build html svg on the fly
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("<html>");
                    sb.AppendLine("<head><script src=\"telvefen://youtube/Youtube.js\"></script></head>");
                    sb.AppendLine("<body style=\"margin: 0\" scroll=\"no\">");
                    // padding-bottom 56.25% with zero height sizes the container to 9/16 of its
                    // width, a 16:9 frame.
                    sb.AppendLine("<div class=\"embed-container\" style=\"margin: auto; position: absolute; top:0; left: 0; bottom: 0; right:0; padding-bottom: 56.25%; height:0; overflow: hidden; max-width: 100%;\">");
                    sb.AppendLine("<div id=\"youtubePlayer\" class=\"container\" style=\"position: absolute; width: 100%; height: 100%; top:0; left: 0;\"></div>");
                    sb.AppendLine("</div>");
                    sb.AppendLine("</body>");
                    sb.AppendLine("</html>");

                    byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());
                    stream = new MemoryStream(buffer);
                    mimeType = "text/html";

                    // Continue is called only after stream and mimeType are set, since GetResponse
                    // reads both.
                    callback.Continue();
                }
                finally
                {
                    callback.Dispose();
                }
            });

            return true;

        }

        public Stream GetResponse(IResponse response, out long responseLength, out string redirectUrl)
        {
            responseLength = stream.Length;
            redirectUrl = null;

            response.StatusCode = 200;
            response.StatusText = "OK";
            response.MimeType = mimeType;

            return stream;
        }

    }
}
