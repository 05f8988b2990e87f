using System;
using System.Xml.Serialization;
using SellaNex.Helpers;

namespace SellaNex.Licensing
{
    #region LicenseDataFile (IFW specific)

    /// <summary>
    /// This class that is serialized and deserialize. 
    /// IFW specific stuff
    /// </summary>
    [Serializable]
    sealed class LicenseDataFile
    {
        public const int CURRENT_VERSION = 1;
        /// <summary>
        /// Versions at or above 2 are encrypted with TripleDES and lower ones with RC2.
        /// CURRENT_VERSION is 1, so an instance built with it is still encrypted with RC2.
        /// </summary>
        public const int TRIPLEDES_ENCRYPTION_VERSION = 2;

        /// <summary>
        /// The version given here alone decides which cipher GetBytes uses.
        /// </summary>
        public LicenseDataFile(int version)
        {
            this.version = version;
        }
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
        /// All serialized fields, Version included, are encrypted as one block. The cipher choice
        /// depends only on Version, so code that decrypts must select the cipher by the same
        /// threshold.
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

    #endregion

    #region LicenseData

    /// <summary>
    /// Contains data that does not need to be unencrypted (most of which is dependent on Date)
    /// IFW specific
    /// </summary>
    [Serializable]
    sealed class LicenseData
    {
        /// <summary>
        /// Plain backing fields with pass-through properties; nothing here validates or orders the
        /// dates.
        /// </summary>
        DateTime limitDate;             // date limite d'encryptage / utilisation
        public DateTime LimitDate
        {
            get { return limitDate; }
            set { limitDate = value; }
        }
        DateTime lastLaunchDate;       // date du dernier lancement au cas où date reflagged
        public DateTime LastLaunchDate
        {
            get { return lastLaunchDate; }
            set { lastLaunchDate = value; }
        }
        string appVersion;             // actual version of TelveFen used to generate the license
        public string AppVersion
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        string maxInstalledVersion;     // Max TelveFen version of the application installed. (Used to auto renew license when a new platform is installed)
        public string MaxInstalledVersion
        {
            get { return maxInstalledVersion; }
            set { maxInstalledVersion = value; }
        }
    }

    #endregion
}
