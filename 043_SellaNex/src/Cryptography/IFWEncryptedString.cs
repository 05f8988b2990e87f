/*
 * Holds a string encrypted with a fresh AES-256 key and IV per instance. The key and IV are in
 * turn encrypted with the RSA key from IFWLicenseService, and all three parts are kept as Base64
 * text. The constructor encrypts, GetValue decrypts on demand, and Serialize and Deserialize move
 * the three Base64 parts through an XML "Data" element. Only the data element is symmetric
 * ciphertext. ToString returns a fixed mask, so the clear text is never shown through string
 * conversion.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;
using SellaNex.Common;
using SellaNex.Licensing;

namespace SellaNex.Cryptography
{
    /// <summary>
    /// Wrapper class for string data encrypted with AES.
    /// </summary>
    [TypeConverter(typeof(IFWEncryptedStringTypeConverter))]
    public class IFWEncryptedString : IIFWEncryptedData, IIFWXmlSerializable
    {
        #region Fields

        /// <summary>
        /// Base64 AES ciphertext, or empty when the input was blank or the element was missing.
        /// </summary>
        private string _data;
        /// <summary>
        /// Base64 of the AES IV after RSA encryption, not the raw IV.
        /// </summary>
        private string _iv;
        /// <summary>
        /// Base64 of the AES key after RSA encryption, not the raw key.
        /// </summary>
        private string _key;

        /// <summary>
        /// Shared by all instances, because both mask fields are static.
        /// </summary>
        private static char _passwordReplacementChar = '*';
        private static string _hiddenStringValaue = "********";

        #endregion

        public static char PasswordReplacementChar
        {
            get { return _passwordReplacementChar; }
            // Setting the character rebuilds the mask as eight copies of it, so the mask's length
            // never reveals the secret's length.
            set
            {
                _passwordReplacementChar = value;
                _hiddenStringValaue = string.Empty;
                for (int i = 0; i < 8; ++i)
                {
                    _hiddenStringValaue += _passwordReplacementChar;
                }
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IFWEncryptedString()
        {
        }

        /// <summary>
        /// Constructor with data to encrypt.
        /// </summary>
        /// <param name="data">Data to encrypt.</param>
        public IFWEncryptedString(string data)
        {
            // Uses the license service's RSA instance, so only a process holding the matching
            // private key can later decrypt.
            EncryptData(data, 
                        IFWLicenseService.Instance.GetRSA(),
                        out _data, 
                        out _iv, 
                        out _key);
        }

        public object GetValue()
        {
            // Blank input is stored as three empty strings, so GetValue returns null for it
            // instead of attempting RSA decryption.
            if (string.IsNullOrWhiteSpace(_iv) || string.IsNullOrWhiteSpace(_key) || string.IsNullOrWhiteSpace(_data))
            {
                return null;
            }
            
            return DecryptData(IFWLicenseService.Instance.GetRSA());
        }

        public XElement Serialize()
        {
            // Element names here must match those read in Deserialize and the "<Data>" prefix test
            // in IFWEncryptedStringTypeConverter.
            var doc = new XElement("Data");
            doc.SetElementValue("IV", _iv);
            doc.SetElementValue("Key", _key);
            doc.SetElementValue("Data", _data);

            return doc;
        }

        public void Deserialize(XElement element)
        {
            XElement tmp;

            // A missing child becomes an empty string, which makes GetValue return null rather
            // than fail.
            tmp = element.Element("IV");
            if (tmp != null)
            {
                _iv = tmp.Value;
            }
            else
            {
                _iv = string.Empty;
            }

            tmp = element.Element("Key");
            if (tmp != null)
            {
                _key = tmp.Value;
            }
            else
            {
                _key = string.Empty;
            }

            tmp = element.Element("Data");
            if (tmp != null)
            {
                _data = tmp.Value;
            }
            else
            {
                _data = string.Empty;
            }
        }

        /// <summary>
        /// Gives a hidden string to return (For not returning the clear data).
        /// </summary>
        /// <returns>A hidden string with some invisible chars.</returns>
        public override string ToString()
        {
            return _hiddenStringValaue;
        }

        private void EncryptData(string data,
                                 RSACryptoServiceProvider algorithm,
                                 out string encryptedStringData,
                                 out string encryptedIV,
                                 out string encryptedKey)
        {
            // Whitespace-only text is treated like empty and not encrypted at all.
            if (string.IsNullOrWhiteSpace(data))
            {
                encryptedStringData = string.Empty;
                encryptedIV = string.Empty;
                encryptedKey = string.Empty;
                return;
            }

            using (var aesCrypto = new AesCryptoServiceProvider())
            {
                aesCrypto.Mode = CipherMode.CBC;
                aesCrypto.Padding = PaddingMode.PKCS7;

                // Each call generates a new random key and IV, so encrypting the same text twice
                // gives different ciphertext.
                aesCrypto.KeySize = 256;
                aesCrypto.BlockSize = 128;

                aesCrypto.GenerateKey();
                aesCrypto.GenerateIV();

                string buffer = data;
                var encryptor = aesCrypto.CreateEncryptor();
                // Create the streams used for encryption.
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(buffer);
                        }
                        // The buffer is read only after the StreamWriter is disposed, because
                        // disposing it also disposes the CryptoStream, which writes the final
                        // padded block.
                        var encrypted = msEncrypt.ToArray();
                        encryptedStringData = Convert.ToBase64String(encrypted);
                    }
                }
                // The second argument selects OAEP padding, and DecryptData must use the same
                // flag.
                encryptedIV = Convert.ToBase64String(algorithm.Encrypt(aesCrypto.IV, true));
                encryptedKey = Convert.ToBase64String(algorithm.Encrypt(aesCrypto.Key, true));
            }
        }

        private object DecryptData(RSACryptoServiceProvider algorithm)
        {
            Byte[] IV = null;
            Byte[] Key = null;

            try
            {
                // Any Base64 or RSA failure, such as a different RSA key, is reported as
                // InvalidDataException, and the original exception is dropped.
                IV = algorithm.Decrypt(Convert.FromBase64String(_iv), true);
                Key = algorithm.Decrypt(Convert.FromBase64String(_key), true);

            }
            catch(Exception)
            {
                throw new InvalidDataException("Unable to get cryptography parameters.");
            }

            string clearText;
            using (var aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                aesAlg.KeySize = 256;
                aesAlg.BlockSize = 128;

                aesAlg.IV = IV;
                aesAlg.Key = Key;

                Byte[] data = null;

                // An empty Base64 string decodes to a zero-length array and is rejected by the
                // check below.
                data = Convert.FromBase64String(_data);

                if (data == null || data.Length == 0)
                {
                    throw new InvalidDataException("Unable to get data.");
                }

                ICryptoTransform decryptor = aesAlg.CreateDecryptor();

                using (var ms = new MemoryStream(data))
                {
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // StreamReader decodes with UTF-8 by default, matching the default
                        // encoding of the StreamWriter used for encryption.
                        using (var sr = new StreamReader(cs))
                        {
                            clearText = sr.ReadToEnd();
                        }
                    }
                }
            }
            return clearText;
        }
    }
}
