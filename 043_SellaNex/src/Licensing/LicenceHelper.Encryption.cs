/*
 * Encrypts and decrypts byte arrays with a symmetric algorithm chosen by the type T, either with a
 * key the caller supplies or, in the header form, with a fresh key from MakeKey that is stored in
 * front of the result. EncryptWithHeader and DecryptWithHeader must use the same T, and
 * GetKeySize<T>() must equal the length of the key MakeKey<T>() returns, or the header check
 * rejects the data. Both forms go through Encrypt or Decrypt, which set up a new algorithm
 * instance with InitCryptoService and pass the bytes through Transform.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SellaNex.Licensing
{
    /// <summary>
    /// Symmetric encryption of the licence files. A file written "with header" carries its own
    /// key in front of the encrypted data: one byte giving the key length, then the key.
    /// </summary>
    internal partial class LicenceHelper
    {
        internal static byte[] EncryptWithHeader<T>(byte[] data) where T : SymmetricAlgorithm, new()
        {
            byte[] key = MakeKey<T>();
            byte[] encrypted = Encrypt<T>(data, key);

            // Example: a 32-byte key and 48 encrypted bytes give 81 bytes, with [0] = 32, the key
            // at [1..32] and the ciphertext from [33] on.
            byte[] result = new byte[1 + key.Length + encrypted.Length];
            // The cast keeps only the low 8 bits, so the length read back matches the real one
            // only for keys shorter than 256 bytes.
            result[0] = (byte)key.Length;
            Buffer.BlockCopy(key, 0, result, 1, key.Length);
            Buffer.BlockCopy(encrypted, 0, result, 1 + key.Length, encrypted.Length);
            return result;
        }

        /// <summary>
        /// Throws a CryptographicException when the data was not written by EncryptWithHeader with
        /// the same algorithm.
        /// </summary>
        internal static byte[] DecryptWithHeader<T>(byte[] data) where T : SymmetricAlgorithm, new()
        {
            int keySize = GetKeySize<T>();
            // Rejects null, a length byte other than the expected key size, and data that ends at
            // or before the end of the key, so Decrypt always gets at least one byte.
            if (data == null || data.Length <= 1 + keySize || data[0] != keySize)
            {
                throw new CryptographicException("The data has no " + typeof(T).Name + " header.");
            }

            byte[] key = new byte[keySize];
            Buffer.BlockCopy(data, 1, key, 0, keySize);

            // Everything after the length byte and the key is ciphertext.
            byte[] encrypted = new byte[data.Length - 1 - keySize];
            Buffer.BlockCopy(data, 1 + keySize, encrypted, 0, encrypted.Length);
            return Decrypt<T>(encrypted, key);
        }

        internal static byte[] Encrypt<T>(byte[] data, byte[] key) where T : SymmetricAlgorithm, new()
        {
            using (T algorithm = new T())
            {
                InitCryptoService(algorithm, key);
                using (ICryptoTransform encryptor = algorithm.CreateEncryptor())
                {
                    return Transform(encryptor, data);
                }
            }
        }

        internal static byte[] Decrypt<T>(byte[] data, byte[] key) where T : SymmetricAlgorithm, new()
        {
            using (T algorithm = new T())
            {
                InitCryptoService(algorithm, key);
                using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
                {
                    return Transform(decryptor, data);
                }
            }
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the last, padded block; without it the final bytes
                    // would be missing from the output.
                    cryptoStream.FlushFinalBlock();
                }
                // Disposing the CryptoStream also closes output, but MemoryStream.ToArray still
                // returns the bytes of a closed stream.
                return output.ToArray();
            }
        }
    }
}
