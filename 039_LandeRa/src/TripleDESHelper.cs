using System;
using System.Security.Cryptography;
using System.Text;

namespace LandeRa
{
    public class TripleDESHelper
    {
        /// <summary>
        /// This function create the 3DES algorithm from a key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static TripleDES CreateTripleDES(string key)
        {
            // Use a hash function to obtain a 16 bytes key
            MD5 hash = new MD5CryptoServiceProvider();

            // Every overload derives the key the same way: MD5 of the string's UTF-16 bytes gives
            // 16 bytes, which makes a two-key 3DES key. Changing this breaks decryption of
            // existing data.
            TripleDES desAlg = new TripleDESCryptoServiceProvider();
            desAlg.Key = hash.ComputeHash(Encoding.Unicode.GetBytes(key));

            // A fixed IV of BlockSize / 8 = 8 bytes; encryption and decryption must use the same
            // one.
            desAlg.IV = new byte[desAlg.BlockSize / 8];
            return desAlg;
        }

        /// <summary>
        /// This function encrypt a string to base64 string
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Encryption(string plainText, string key)
        {
            TripleDES desAlg = CreateTripleDES(key);

            try
            {
                // The text is encoded as UTF-16, so Decryption must decode with Encoding.Unicode
                // too.
                byte[] dataToEncrypt = Encoding.Unicode.GetBytes(plainText);

                // Create a encryptor from the existing key bytes and initialization 
                // vector.
                using (ICryptoTransform encryptor = desAlg.CreateEncryptor())
                {
                    // Encrypt the data
                    byte[] endata = encryptor.TransformFinalBlock(dataToEncrypt, 0,
                                                                  dataToEncrypt.Length);

                    //Return the encrypted string.
                    return Convert.ToBase64String(endata);
                }
            }
            catch
            {
                // Any failure, including a null plainText, returns null instead of throwing.
                return null;
            }
            finally
            {
                // Clear the TripleDES object.
                desAlg.Dispose();
            }
        }

        /// <summary>
        /// This function decrypt a base64 string
        /// </summary>
        /// <param name="cypherText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Decryption(string cypherText, string key)

        {
            TripleDES desAlg = CreateTripleDES(key);
            try
            {
                // Invalid base64 and padding errors return null; a wrong key usually causes a
                // padding error.
                byte[] dataToDecrypt = Convert.FromBase64String(cypherText);

                // Create a decryptor from the existing key bytes and initialization 
                // vector.
                using (ICryptoTransform decryptor = desAlg.CreateDecryptor())
                {
                    // Decrypt 
                    byte[] desData = decryptor.TransformFinalBlock(dataToDecrypt, 0,
                                                                 dataToDecrypt.Length);
                    // Return result
                    return Encoding.Unicode.GetString(desData);
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                // Clear the TripleDES object.
                desAlg.Dispose();
            }
        }

        /// <summary>
        /// This function encrypt a byte array
        /// </summary>
        /// <param name="input"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static byte[] Encryption(byte[] input, string key)
        {
            // Same key derivation as the string overloads, so the output decrypts with
            // Decryption(byte[], string). A failure returns null.
            TripleDES desAlg = CreateTripleDES(key);

            try
            {
                // Create a encryptor from the existing key bytes and initialization 
                // vector.
                using (ICryptoTransform encryptor = desAlg.CreateEncryptor())
                {
                    // Encrypt the input array
                    return encryptor.TransformFinalBlock(input, 0, input.Length);
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                // Clear the TripleDES object.
                desAlg.Dispose();
            }
        }

        /// <summary>
        /// This function decrypt a byte array
        /// </summary>
        /// <param name="input"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static byte[] Decryption(byte[] input, string key)
        {
            // A null input or a padding error returns null.
            TripleDES desAlg = CreateTripleDES(key);
            try
            {
                // Create a decryptor from the existing key bytes and initialization 
                // vector.
                using (ICryptoTransform decryptor = desAlg.CreateDecryptor())
                {
                    // Decrypt the input array
                    return decryptor.TransformFinalBlock(input, 0, input.Length);
                }
            }
            catch
            {
                return null;
            }
            finally
            {
                // Clear the TripleDES object.
                desAlg.Dispose();
            }
        }
    }
}
