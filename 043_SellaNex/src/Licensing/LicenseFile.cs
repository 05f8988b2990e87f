using System;
using System.Text;
using System.Xml.Serialization;
using SellaNex.Helpers;

namespace SellaNex.Licensing
{
    /// <summary>
    /// This class represent the cached data on license file
    /// </summary>
    /// <remarks>
    /// IFW team :
    /// - do not remove serialized element
    /// - create a new instance in case of Binary format changed
    /// </remarks>
    [Serializable]
    sealed class LicenseFile
    {
        /// <summary>
        /// Format 2 is current but is still below TRIPLEDES_ENCRYPTION_VERSION (3), so new files
        /// get RC2 unless they are built with version 3 or higher. These numbers are independent of
        /// LicenseDataFile's 1 and 2.
        /// </summary>
        public const int CURRENT_VERSION = 2;
        public const int TRIPLEDES_ENCRYPTION_VERSION = 3;

        /// <summary>
        /// Create new instance of license file
        /// </summary>
        /// <param name="version">Binary format</param>
        public LicenseFile(int version)
        {
            this.version = version;
        }

        /// <summary>
        /// Output binary data new instance of license file header ( signature/checksum/.. )
        /// </summary>
        byte[] body;

        int version;
        public int Version
        {
            get { return version; }
            set { version = value; }
        }
        DateTime creationDate;
        public DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }
        int status;		// Status=0 => License not checked Status=1 => License not valid Status=2 => License valid
        public int Status
        {
            get { return status; }
            set { status = value; }
        }
        string data;		// additional data
        public string Data
        {
            get { return data; }
            set { data = value; }
        }
        byte[] hash;		// body hash
        public byte[] Hash
        {
            get { return hash; }
            set { hash = value; }
        }
        byte[] key;			// symmetric encrypted with as
        public byte[] Key
        {
            get { return key; }
            set { key = value; }
        }
        public byte[] Body
        {
            get { return body; }
            set { body = value; }
        }

        #region GetBytes

        /// <summary>
        /// Same scheme as LicenseDataFile.GetBytes but with this class's own threshold, so changing
        /// one threshold leaves the other class unaffected.
        /// </summary>
        internal byte[] GetBytes()
        {
            var buffer = SellaNex.IO.IFWBinaryHelper.GetBytes(this);

            if (Version >= TRIPLEDES_ENCRYPTION_VERSION)
            {
                return LicenceHelper.EncryptWithHeader<System.Security.Cryptography.TripleDESCryptoServiceProvider>(buffer);
            }
            else
            {
                return LicenceHelper.EncryptWithHeader<System.Security.Cryptography.RC2CryptoServiceProvider>(buffer);
            }
        }

        #endregion
    }
}
