/*
 * Declares two field-only data classes and a helper that opens a local file for a WCF REST
 * response. GetStreamFromFile checks the URI, opens the file read-only and sets the response
 * content type from GetMimeType. The MIME type comes from the Windows registry entry for the
 * extension, or else from a small built-in table.
 */
using System;
using System.IO;
using System.ServiceModel.Web;
using System.Windows;
using IO = System.IO;


namespace SellaNex.Presentation.ViewModel.Services.RemoteControl
{
    /// <summary>
    /// Public fields only, no behaviour; any of the strings may be null.
    /// </summary>
    public class LicenseInfos
    {
        public String Id;
        public String Tier;
        public String User;
        public String LicenseUser;
    }

    public class ExperienceInfos
    {
        public String Id;
        /// <summary>
        /// Nullable so that a missing modification date can be carried.
        /// </summary>
        public DateTime? LastModificationDate;
        public Int32 ApiNumber;
    }

    public class FileSystem
    {
        public static Stream GetStreamFromFile(Uri refUri, WebOperationContext refWebOperationContext)
        {
            System.IO.Stream refStreamReturned = null;

            if (refUri != null
                &&
                refUri.IsAbsoluteUri
                &&
                refUri.IsFile
                &&
                 System.IO.File.Exists(refUri.LocalPath))
            {
                var fileInfo = new System.IO.FileInfo(refUri.LocalPath);
                var strExtension = fileInfo.Extension != null ? fileInfo.Extension.ToLowerInvariant() : null;

                if (!String.IsNullOrEmpty(strExtension))
                {
                    refStreamReturned = new System.IO.FileStream(refUri.LocalPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    refWebOperationContext.OutgoingResponse.ContentType = GetMimeType(strExtension);
                }
            }
            return refStreamReturned;
        }

        private static string GetMimeType(string strExtension)
        {
            string strRes = null;
            if (!string.IsNullOrEmpty(strExtension))
            {
                strExtension = strExtension.ToLower();

                // Reads the "Content Type" value under HKEY_CLASSES_ROOT for the extension, so
                // results depend on what the machine has registered.
                var refKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(strExtension);
                if (refKey != null)
                {
                    var refContentType = refKey.GetValue("Content Type");
                    if (refContentType != null)
                    {
                        strRes = refContentType.ToString();
                    }
                }
            }

            // Reached for a null, empty or unregistered extension, or one with no content type.
            // For example, an unregistered ".ifx" becomes text/xml, and an unlisted one becomes
            // application/unknown.
            if (string.IsNullOrEmpty(strRes))
            {
                switch (strExtension)
                {
                    case ".js":
                        strRes = "application/javascript";
                        break;
                    case ".ip3":
                        strRes = "text/xml";
                        break;
                    case ".ifx":
                        strRes = "text/xml";
                        break;
                    default:
                        strRes = "application/unknown";
                        break;
                }
            }
            return strRes;
        }
    }
}
