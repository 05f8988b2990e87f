using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LandeRa.Helpers;

namespace LandeRa
{
    /// <summary>
    /// Experience file helpers: the play-only form (.ifx2, the experience XML encrypted with
    /// TripleDESHelper), the short id that names download folders, and the archive that packs
    /// small files.
    /// </summary>
    public class IfxHelper
    {
        /// <summary>
        /// Files up to this length travel packed, one archive per folder, instead of one by one.
        /// </summary>
        public const long ZIP_FILE_MAX_LENGTH = 64 * 1024;

        /// <summary>
        /// A plain experience is XML text, so after a byte order mark and blanks it starts with
        /// '&lt;'; anything else is the encrypted play-only form.
        /// </summary>
        public static bool IsIfx2(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            return !ConvertHelper.ConvertBytesToString(data).TrimStart().StartsWith("<");
        }

        public static bool IsIfx2(string filename)
        {
            return IsIfx2(File.ReadAllBytes(filename));
        }

        public static string Ifx2ToIfx(byte[] data)
        {
            return ConvertHelper.ConvertBytesToString(TripleDESHelper.Decryption(data, Constants.KEY));
        }

        public static byte[] IfxToIfx2(string ifxContent)
        {
            return TripleDESHelper.Encryption(Encoding.UTF8.GetBytes(ifxContent), Constants.KEY);
        }

        /// <summary>
        /// Shortens an experience id to 16 characters (hex of the first half of its MD5), which
        /// keeps download paths short; the same id always gives the same short id.
        /// </summary>
        public static string GetShortId(string experienceId)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(experienceId));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Name of the archive that carries a small file: every small file of one folder goes to
        /// the same archive. Null for a larger file or one of unknown length.
        /// </summary>
        public static string GetZipFileName(string uri, long length)
        {
            if (String.IsNullOrEmpty(uri) || length < 0 || length > ZIP_FILE_MAX_LENGTH)
            {
                return null;
            }
            int slash = uri.LastIndexOf('/');
            string folder = slash < 0 ? String.Empty : uri.Substring(0, slash);
            return GetShortId(folder) + ".zip";
        }
    }
}
