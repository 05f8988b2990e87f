using System;
using System.Security.Cryptography;
using System.Text;

namespace LandeRa.Helpers
{
    /// <summary>
    /// Turns the signed string of a request into the key sent to the sharing server: MD5 of its
    /// ASCII bytes, in Base64. The server rebuilds the same string and compares.
    /// </summary>
    public class KeyHelper
    {
        internal static string MakePublicKey(string privateKey)
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                return Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(privateKey)));
            }
        }
    }
}
