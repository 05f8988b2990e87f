/*
 * Computes MD5 digests of strings, byte arrays, streams and files and checks them against expected
 * hex values. Strings are encoded with Encoding.Default before hashing. Files are hashed through
 * the stream overload. The string path produces lowercase hex and the stream path produces
 * uppercase hex, so both Verify methods compare ignoring case.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SellaNex.Helpers
{
    public static class IFWHashHelper
    {
        public static string GetHash(string input)
        {
            // Text becomes bytes through Encoding.Default, so the digest of non-ASCII characters
            // follows that encoding.
            var result = GetHash(Encoding.Default.GetBytes(input));
            var sb = new StringBuilder();

            for (var i = 0; i < result.Length; i++)
            {
                // Each byte becomes two lowercase hex digits (0x0A gives "0a"), so a 16-byte MD5
                // digest yields 32 characters.
                sb.Append(result[i].ToString("x2"));
            }

            return sb.ToString();
        }

        public static byte[] GetHash(byte[] input)
        {
            return GetMd5Hash(input);
        }

        public static string GetHash(Stream stream)
        {
            return GetMd5Hash(stream);
        }

        public static string GetHashFile(string fileName)
        {
            // The using block closes the file once hashing ends, even if hashing throws.
            using (var fs = File.OpenRead(fileName))
            {
                return GetHash(fs);
            }
        }

        public static bool VerifyHashFile(string fileName, string hash)
        {
            var hashOfInput = GetHashFile(fileName);

            // Ignoring case lets the uppercase hex from GetHashFile match a lowercase expected
            // value.
            var comparer = StringComparer.OrdinalIgnoreCase;

            return 0 == comparer.Compare(hashOfInput, hash);
        }

        /// <summary>
        /// Computes the hash and compares with the given hash value
        /// </summary>
        /// <param name="input">Input to compute hash</param>
        /// <param name="hash">The hash value to check with</param>
        public static bool VerifyHash(string input, string hash)
        {
            // Compute the hash for the input
            var hashOfInput = GetHash(input);

            var comparer = StringComparer.OrdinalIgnoreCase;

            return 0 == comparer.Compare(hashOfInput, hash);
        }

        private static byte[] GetMd5Hash(byte[] input)
        {
            var mh = MD5.Create();

            return mh.ComputeHash(input);
        }

        private static string GetMd5Hash(Stream stream)
        {
            var md5 = new MD5CryptoServiceProvider();
            var data = md5.ComputeHash(stream);

            // BitConverter writes uppercase pairs joined by dashes, such as "0A-FF", and removing
            // the dashes leaves "0AFF".
            var sBuilder = BitConverter.ToString(data).Replace("-", "");
            return sBuilder;
        }

        private static byte[] GetSha1Hash(byte[] input)
        {
            var provider = new SHA1CryptoServiceProvider();

            return provider.ComputeHash(input);
        }

        private static string GetSha1Hash(Stream stream)
        {
            var provider = new SHA1CryptoServiceProvider();
            var data = provider.ComputeHash(stream);

            var sBuilder = BitConverter.ToString(data).Replace("-", "");
            return sBuilder;
        }

    }
}
