/*
 * Static helpers that read and write a CMS server's dictionaries over HTTP with WebClient.
 * Dictionary keys live at {cmsServer}/dictionary/{id}, whole value sets at
 * {cmsServer}/values/{id}, and single values at {cmsServer}/values/{id}/{escaped key}. Each
 * request creates and disposes its own WebClient, writes a line to the console first, and on an
 * exception logs it and returns null or false. String uploads are JSON-serialized first, while
 * byte uploads send the data as is. No state is kept between calls.
 */
using System;
using System.Net;

namespace LandeRa
{
    public class CmsHelper
    {
        public static string DownloadDictionaryKey(string cmsServer, string dictionaryId)
        {
            try
            {
                Console.WriteLine("DownloadDictionaryKey dictionaryId=" + dictionaryId);
                using (WebClient wc = new WebClient())
                {
                    // dictionaryId goes into the path unescaped, unlike the key in the per-value
                    // methods.
                    string url = string.Format("{0}/dictionary/{1}", cmsServer, dictionaryId);
                    // WebClient throws WebException on an error status, so an error response ends
                    // in the catch and gives null, not the error body.
                    return wc.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadDictionaryKey dictionaryId=" + dictionaryId + " " + ex);
                return null;
            }
        }

        /// <summary>
        /// PUTs the JSON-serialized content to /dictionary/{dictionaryId} and returns the response
        /// body, or null on failure.
        /// </summary>
        public static string UploadDictionaryKey(string cmsServer, string dictionaryId, string content)
        {
            try
            {
                Console.WriteLine("UploadDictionaryKey dictionaryId=" + dictionaryId);
                using (WebClient wc = new WebClient())
                {
                    
                    string url = string.Format("{0}/dictionary/{1}", cmsServer, dictionaryId);
                    System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // Serializing a string produces a JSON string literal, so abc is sent as "abc"
                    // with quotes and inner quotes escaped. Content that already holds JSON text
                    // is therefore sent as one quoted string.
                    string jsonStr = js.Serialize(content);
                    return wc.UploadString(url, "PUT", jsonStr);
                 }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UploadDictionaryKey dictionaryId=" + dictionaryId + " " + ex);
                return null;
            }
        }

        /// <summary>
        /// Same request pattern as DownloadDictionaryKey, aimed at the /values/{dictionaryId}
        /// resource.
        /// </summary>
        public static string DownloadDictionaryValues(string cmsServer, string dictionaryId)
        {
            try
            {
                Console.WriteLine("DownloadDictionaryValues dictionaryId=" + dictionaryId);
                using (WebClient wc = new WebClient())
                {
                    string url = string.Format("{0}/values/{1}", cmsServer, dictionaryId);
                    return wc.DownloadString(url);
                }

               
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadDictionaryValues dictionaryId=" + dictionaryId + " " + ex);
                return null;
            }
        }
       
        /// <summary>
        /// Same JSON string-literal PUT as UploadDictionaryKey, aimed at /values/{dictionaryId}.
        /// </summary>
        public static string UploadDictionaryValues(string cmsServer, string dictionaryId, string content)
        {
            try
            {
                Console.WriteLine("UploadDictionaryValues dictionaryId=" + dictionaryId);
                using (WebClient wc = new WebClient())
                {
                    string url = string.Format("{0}/values/{1}", cmsServer, dictionaryId);
                    System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                    string jsonStr = js.Serialize(content);
                    return wc.UploadString(url, "PUT", jsonStr);
                }


            }
            catch (Exception ex)
            {
                Console.WriteLine("UploadDictionaryValues dictionaryId=" + dictionaryId + " " + ex);
                return null;
            }
        }
        /// <summary>
        /// The file is read before the byte overload's try block runs, so a missing or unreadable
        /// file throws here rather than returning false.
        /// </summary>
        public static bool UploadDictionaryValue(string cmsServer, string dictionaryId, string key, string filename)
        {
            return UploadDictionaryValue(cmsServer, dictionaryId, key, System.IO.File.ReadAllBytes(filename));
        }
        /// <summary>
        /// Sends the raw bytes with PUT to {cmsServer}/values/{dictionaryId}/{key}; false on any
        /// failure.
        /// </summary>
        public static bool UploadDictionaryValue(string cmsServer, string dictionaryId, string key, byte[] data)
        {
            try
            {
                Console.WriteLine("UploadDictionaryValue dictionaryId=" + dictionaryId + " key=" + key);
                using (WebClient wc = new WebClient())
                {
                    // EscapeDataString keeps a key with slashes or spaces as one path segment: the
                    // key a/b c becomes a%2Fb%20c.
                    string url = string.Format("{0}/values/{1}/{2}", cmsServer, dictionaryId, Uri.EscapeDataString(key));
                    // The response body is discarded. Finishing without an exception is the only
                    // thing that counts as success.
                    wc.UploadData(url, "PUT", data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UploadDictionaryValue dictionaryId=" + dictionaryId + " key=" + key + " " + ex);
                return false;
            }
        }
        /// <summary>
        /// Writes whatever the byte overload returns and always reports true; a failed download, a
        /// missing file or a bad path throws instead of returning false.
        /// </summary>
        public static bool DownloadDictionaryValue(string cmsServer, string dictionaryId, string key, string filename)
        {
            System.IO.File.WriteAllBytes(filename, DownloadDictionaryValue(cmsServer, dictionaryId, key));
            return true;
        }

        /// <summary>
        /// Returns the bytes of GET {cmsServer}/values/{dictionaryId}/{key}, or null on any failure.
        /// </summary>
        public static byte[] DownloadDictionaryValue(string cmsServer, string dictionaryId, string key)
        {
            try
            {
                Console.WriteLine("DownloadDictionaryValue dictionaryId=" + dictionaryId + " key=" + key);
                using (WebClient wc = new WebClient())
                {
                    string url = string.Format("{0}/values/{1}/{2}", cmsServer, dictionaryId, Uri.EscapeDataString(key));
                    // An error status raises WebException, which is caught below and turned into
                    // null, so the file overload then gets null data.
                    return wc.DownloadData(url);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadDictionaryValue dictionaryId=" + dictionaryId + " key=" + key + " " + ex);
                return null;
            }
        }


    }


}
