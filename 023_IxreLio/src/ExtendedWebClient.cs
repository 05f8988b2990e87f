using System;
using System.IO;
using System.IO.Compression;
using System.Net;

namespace IxreLio
{
    /// <summary>
    /// A WebClient that can upload a string gzip-compressed, with the Content-Encoding header
    /// telling the analytics server so.
    /// </summary>
    public class ExtendedWebClient : WebClient
    {
        /// <summary>
        /// Encodes the string with the client's Encoding, compresses it with gzip and uploads it.
        /// A failed request throws WebException, as UploadString does.
        /// </summary>
        public string UploadGZipString(string address, string method, string data)
        {
            byte[] arrBytes = Encoding.GetBytes(data);

            using (var refCompressed = new MemoryStream())
            {
                // The GZipStream is closed before ToArray so its trailer is in the buffer.
                using (var refGZip = new GZipStream(refCompressed, CompressionMode.Compress))
                {
                    refGZip.Write(arrBytes, 0, arrBytes.Length);
                }

                Headers[HttpRequestHeader.ContentEncoding] = "gzip";
                byte[] arrResponse = UploadData(address, method, refCompressed.ToArray());
                return Encoding.GetString(arrResponse);
            }
        }
    }
}
