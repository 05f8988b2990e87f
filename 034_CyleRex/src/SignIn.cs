/*
 * Builds and reads sign-in links that carry an encrypted token. GetSignInUrl puts the target url
 * and a user id into a query string, encrypts it with TripleDES using key material cut from the
 * caller's key string, and writes the ciphertext as uppercase hex. That hex becomes the token
 * parameter on the same host under the sign-in path. CheckSignInUrl reverses these steps: it reads
 * the token, decrypts it, parses it, hands back the inner url through its ref parameter and
 * returns the user id. Both sides must pass the same key string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Collections.Specialized;
using System.IO;

namespace CyleRex
{
    public class SignIn
    {
        #region Properties

        private const string AULOGIN_PATH = "/SignIn.ashx";

        #endregion

        #region Cryptography

        /// <summary>
        /// The key string must encode to at least 16 UTF-8 bytes, or the copy loop throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static string Encrypt(string key, string text)
        {
            byte[] bkey = Encoding.UTF8.GetBytes(key);

            // Bytes 16 to 23 of the 24-byte key stay zero.
            byte[] bytesKey = new byte[24];
            for (int i = 0; i < 16; i++)
                bytesKey[i] = bkey[i];

            byte[] bytesInitializationVector = new byte[8];
            // The IV is the first 8 bytes of the same key string.
            for (int i = 0; i < 8; i++)
                bytesInitializationVector[i] = bkey[i];

            String result = null;
            // The provider's defaults are CBC with PKCS7 padding, so the output is always whole
            // 8-byte blocks. For example, 20 bytes of text pad to 24 bytes, which become 48 hex
            // characters.
            using (var tdesCryptoProvider = new TripleDESCryptoServiceProvider())
            {
                tdesCryptoProvider.Key = bytesKey;
                tdesCryptoProvider.IV = bytesInitializationVector;

                var encryptor = tdesCryptoProvider.CreateEncryptor(tdesCryptoProvider.Key, tdesCryptoProvider.IV);

                byte[] bytes = Encoding.UTF8.GetBytes(text);
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // This writes the padded final block. It must run before ToArray, because
                        // the result is read while the CryptoStream is still open.
                        cryptoStream.FlushFinalBlock();
                        result = ToHexString(memoryStream.ToArray());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The key and IV are derived exactly as in Encrypt, which is required for the round trip.
        /// </summary>
        private static string Decrypt(string key, string text)
        {
            byte[] bkey = Encoding.UTF8.GetBytes(key);

            byte[] bytesKey = new byte[24];
            for (int i = 0; i < 16; i++)
                bytesKey[i] = bkey[i];

            byte[] bytesInitializationVector = new byte[8];
            for (int i = 0; i < 8; i++)
                bytesInitializationVector[i] = bkey[i];
            String result = null;

            using (var tdesCryptoProvider = new TripleDESCryptoServiceProvider())
            {
                tdesCryptoProvider.Key = bytesKey;
                tdesCryptoProvider.IV = bytesInitializationVector;

                var decryptor = tdesCryptoProvider.CreateDecryptor(tdesCryptoProvider.Key, tdesCryptoProvider.IV);

                byte[] bytes = FromHexString(text);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(bytes, 0, bytes.Length);
                        // With a wrong key or altered text, the padding check here usually throws
                        // a CryptographicException.
                        cryptoStream.FlushFinalBlock();
                        result = Encoding.UTF8.GetString(memoryStream.ToArray());
                    }
                }
            }
            return result;

        }

        private static string ToHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Each byte becomes two uppercase hex digits, for example 10 becomes "0A".
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        private static byte[] FromHexString(string hexString)
        {
            // An odd trailing character is ignored, and a non-hex pair makes Convert.ToByte throw
            // a FormatException.
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return bytes;
        }
        #endregion

        #region Direct access to page

        public static string GetSignInUrl(string key, string url, Guid userId)
        {
            // A relative or malformed url throws a UriFormatException, which this method does not
            // catch.
            Uri uri = new Uri(url);
            // UrlEncode keeps any & or = inside the target url from splitting the inner query.
            string query = string.Format("url={0}&uid={1}", HttpUtility.UrlEncode(url), userId);
            string token = Encrypt(key, query);

            UriBuilder builder = new UriBuilder(uri);
            // The original path and query are replaced, while the scheme, host and port are kept,
            // so the target url survives only inside the token.
            builder.Path = AULOGIN_PATH;
            builder.Query = string.Format("token={0}", token);
            return builder.ToString();
        }

        /// <summary>
        /// Any failure returns null, but url is overwritten before the uid is parsed. A token with
        /// a valid url and a bad or missing uid therefore still changes url.
        /// </summary>
        public static Guid? CheckSignInUrl(string key, ref string url)
        {
            try
            {
                Uri uri = new Uri(url);

                NameValueCollection parameters = HttpUtility.ParseQueryString(uri.Query);
                // A missing token gives null, which fails in FromHexString and is caught below.
                string token = parameters["token"];

                string decrypted = SignIn.Decrypt(key, token);
                // ParseQueryString decodes the values, undoing the UrlEncode applied in
                // GetSignInUrl.
                parameters = HttpUtility.ParseQueryString(decrypted);

                url = parameters["url"];

                return new Guid(parameters["uid"]);
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
