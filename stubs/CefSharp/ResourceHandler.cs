// Stands in for CefSharp.ResourceHandler (CefSharp.dll), whose helpers turn a string into a response
// stream and a file extension into a MIME type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CefSharp
{
    public class ResourceHandler
    {
        public const string DefaultMimeType = "text/html";

        private static readonly Dictionary<string, string> s_refMimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "html", "text/html" },
            { "htm", "text/html" },
            { "js", "application/javascript" },
            { "css", "text/css" },
            { "json", "application/json" },
            { "txt", "text/plain" },
            { "svg", "image/svg+xml" },
            { "png", "image/png" },
            { "jpg", "image/jpeg" },
            { "swf", "application/x-shockwave-flash" }
        };

        public Stream Stream { get; private set; }
        public string MimeType { get; private set; }

        /// <summary>
        /// The text is written in UTF-8, after the UTF-8 preamble when includePreamble is true. A file
        /// extension, when given, decides the MIME type; else mimeType does.
        /// </summary>
        public static ResourceHandler FromString(string text, string fileExtension = null, bool includePreamble = true, string mimeType = DefaultMimeType)
        {
            Encoding refEncoding = Encoding.UTF8;
            MemoryStream refStream = new MemoryStream();
            if (includePreamble)
            {
                byte[] arrPreamble = refEncoding.GetPreamble();
                refStream.Write(arrPreamble, 0, arrPreamble.Length);
            }
            byte[] arrBytes = refEncoding.GetBytes(text ?? "");
            refStream.Write(arrBytes, 0, arrBytes.Length);
            refStream.Position = 0;

            return new ResourceHandler
            {
                Stream = refStream,
                MimeType = string.IsNullOrEmpty(fileExtension) ? mimeType : GetMimeType(fileExtension)
            };
        }

        /// <summary>
        /// Takes the extension with or without its dot; an unknown one gives application/octet-stream.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException("extension");
            }
            string strMimeType;
            return s_refMimeTypes.TryGetValue(extension.TrimStart('.'), out strMimeType) ? strMimeType : "application/octet-stream";
        }
    }
}
