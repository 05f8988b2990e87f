using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Serialization;
using SellaNex.Helpers;

namespace SellaNex.Licensing
{
    [Serializable]
    sealed class License
    {

        #region Properties

        // Properties

        Guid licenseId;

        // Déclaration d'une propriété LicenseId
        public Guid LicenseId
        {
            get { return licenseId; }
            set { licenseId = value; }
        }

        // Déclaration d'une propriété PurchaseId
        string purchaseId;
        public string PurchaseId
        {
            get { return purchaseId; }
            set { purchaseId = value; }
        }

        // Status à "true" si la licence est validée
        bool isValid;
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; }
        }

        // Status à "true" si la licence est activée sur ce poste (check server)
        bool isActivated;
        public bool IsActivated
        {
            get { return isActivated; }
            set { isActivated = value; }
        }

        // Déclaration d'une propriété UserId
        Guid userId;
        public Guid UserId
        {
            get { return userId;}
            set { userId = value;  }
        }

        // Récupération de l'identification machine, à false permet d'enregistrer une licence pour un user
        string computerId;
        public string ComputerId
        {
            get { return computerId; }
            set { computerId = value;}
        }

        // Date d'expiration de la licence (ou date d'activation)
        DateTime expirationDate;
        public DateTime ExpirationDate
        {
            get { return expirationDate; }
            set { expirationDate = value; }
        }

        // Type de la licence
        LicenseLevel licenseLevel;
        public LicenseLevel LicenseLevel
        {
            get { return licenseLevel; }
            set { licenseLevel = value;}
        }
		
        int checkFrequency;
        /// <summary>
        /// delay between to contact to server in day
        /// </summary>
        /// <remarks>TelveFen Server</remarks>
        public int CheckFrequency
        {
            get { return checkFrequency; }
            set { checkFrequency = value;}
        }

        int checkToleranceDuration;
        /// <summary>
        /// delay for licence validity without server contact
        /// </summary>
        /// <remarks>TelveFen Server</remarks>
        public int CheckToleranceDuration
        {
          get { return checkToleranceDuration; }
            set { checkToleranceDuration = value;}
        }

        // Période où la licence reste valide si le déblocage n'a pas pu se faire
        int gracePeriod;
        public int GracePeriod
        {
            get { return gracePeriod; }
            set { gracePeriod = value;}
        }

        // Indicateur où pour chaque environnement informatique une licence différente est obligatoire
        bool isComputerDependent;
        public bool IsComputerDependent
        {
            get { return isComputerDependent; }
            set { isComputerDependent = value; }
        }

        // Nom de l'application
        string application;
        public string Application
        {
            get { return application; }
            set { application = value; }
        }

        // Date du serveur
        DateTime serverDate;
        public DateTime ServerDate
        {
            get { return serverDate; }
            set { serverDate = value; }
        }

        // Status à "true" si la licence est reboquée
        bool isRevoked;
        public bool IsRevoked
        {
            get { return isRevoked; }
            set { isRevoked = value; }
        }

        bool alwaysCheckAtStartup;
        /// <summary>
        /// Enable license check (server or offline) for each startup
        /// </summary>
        /// <remarks>Designer</remarks>
        public bool AlwaysCheckAtStartup
        {
          get { return alwaysCheckAtStartup; }
          set { alwaysCheckAtStartup = value; }
        }

        // Numéro de séquence calculé par le serveur
        long sequenceNumber;
        public long SequenceNumber
        {
            get { return sequenceNumber; }
            set { sequenceNumber = value; }
        }

        // Déclaration d'une propriété FirstName
        string firstName;
        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        // Déclaration d'une propriété LastName
        string lastName;
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        // Déclaration d'une propriété Company
        string company;
        public string Company
        {
            get { return company; }
            set { company = value; }
        }

        // Déclaration d'une propriété Email
        string email;
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        /// <summary>
        /// Setting this to null or empty makes CurrentEmail read Email again.
        /// </summary>
        string _currentEmail;
        public string CurrentEmail
        {
            get 
            {
                if (string.IsNullOrEmpty(_currentEmail))
                    return Email;
                return _currentEmail;
            }
            set { _currentEmail = value; }
        }

        // Déclaration d'un identifiant d'expiration de la licence
        DateTime supportExpirationDate;
        public DateTime SupportExpirationDate
        {
            get { return supportExpirationDate; }
            set { supportExpirationDate = value; }
        }

        int nbMaxComputers;
        public int NbMaxComputers
        {
            get { return nbMaxComputers; }
            set { nbMaxComputers = value;}
        }

        int nbMaxDevices;
        public int NbMaxDevices
        {
            get { return nbMaxDevices; }
            set { nbMaxDevices = value;}
        }

        /// <summary>
        /// Array of Boolean: true to licence the matching plugin
        /// </summary>
        byte[] plugins = new byte[128];
        /// <summary>
        /// 128 bytes hold 1024 plugin flags. Flag n is bit n%8 of byte n/8, counting from the
        /// lowest bit, so plugin 10 is bit 2 of byte 1.
        /// </summary>
        public byte[] Plugins
        {
          get { return plugins; }
          set { plugins = value; }
        }

        /// <summary>
        /// An identifier at or above the bit count returns false. A negative identifier or a null
        /// array throws inside the try and also returns false.
        /// </summary>
        public bool IsPluginLicensed(int pluginIdentifier)
        {
            try
            {
                var bitArray = new BitArray(plugins);

                if (pluginIdentifier >= bitArray.Length)
                    return false;

                return bitArray[pluginIdentifier] ? true : false;
            }
            catch
            { return false; }
        }

        /// <summary>
        /// Returns false and leaves plugins unchanged when the identifier is out of range. Returns
        /// true only after the bit has been written back.
        /// </summary>
        public bool SetPluginLicense(int pluginIdentifier, bool licensed)
        {
            try
            {
                var bitArray = new BitArray(plugins);

                if (pluginIdentifier >= bitArray.Length)
                    return false;

                bitArray[pluginIdentifier] = licensed;
                
                // BitArray works on its own copy of the bytes, so the change reaches plugins only
                // through this CopyTo. The copy writes exactly plugins.Length bytes, so the array
                // length is kept.
                bitArray.CopyTo(plugins, 0);
                
                return true;
            }
            catch
            { return false; }
        }

        int statusFrequency;        // reminder for license status with IFS
        public int StatusFrequency
        {
            get { return statusFrequency; }
            set { statusFrequency = value; }
        }

        string data;            // additional optionnal data (Project=Studio,Player=locked,Audit=nolocked
        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        bool ignoreWatermarks;      // true si les watermarks sont ignorés (ex : PDF, ...)
        public bool IgnoreWatermarks
        {
            get { return ignoreWatermarks; }
            set { ignoreWatermarks = value; }
        }

        string editionLevel;
        public string EditionLevel
        {
            get { return editionLevel; }
            set { editionLevel = value; }
        }

        byte[] privateKey;          // keep the private key on client side
        public byte[] PrivateKey
        {
            get { return privateKey; }
            set { privateKey = value; }
        }

        bool enableIMAgent;
        public bool EnableIMAgent
        {
            get { return enableIMAgent; }
            set { enableIMAgent = value; }
        }
        bool isServerCheckMandatory; // flag to know IFW have to check mandatory checks
        public bool IsServerCheckMandatory
        {
            get { return isServerCheckMandatory; }
            set { isServerCheckMandatory = value; }
        }

        /// <summary>
        /// Starts as an empty string rather than null, unlike the other string fields.
        /// </summary>
        private string plan = "";
        public string Plan { get { return plan; } set { plan = value; } }

        #endregion

        #region CurrentUser

        /// <summary>
        /// Stays null until assigned, and until then CurrentUserId follows UserId. After the first
        /// assignment it no longer tracks later UserId changes.
        /// </summary>
        Guid? _currentUserId;
        public Guid CurrentUserId
        {
            get
            {
                if (!_currentUserId.HasValue)
                    return UserId;
                return _currentUserId.Value;
            }
            set
            {
                _currentUserId = value;
            }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Data holds key=value pairs separated by ';'. Empty data reads as null rather than as an
        /// empty map. StringDictionary lowercases keys, so "Project=Studio;Player=locked" is
        /// written back as "project=Studio;player=locked".
        /// </summary>
        public StringDictionary DataProperties
        {
            get
            {
                StringDictionary map = new StringDictionary();
                if (string.IsNullOrEmpty(data))
                    return null;

                string[] pairs = data.Split(';');
                foreach (string pair in pairs)
                {
                    string[] pairBA = pair.Split('=');
                    map.Add(pairBA[0], pairBA[1]);
                }
                return map;
            }
            set
            {
                // Null clears Data. An empty dictionary stores an empty string instead.
                if (value == null)
                { data = null; return; }
                StringDictionary map = value as StringDictionary;
                string dataString = "";
                foreach (string key in map.Keys)
                    dataString += string.Format(";{0}={1}", key, map[key]);

                // Removes the ';' written before the first pair.
                if (dataString.Length > 0)
                    dataString = dataString.Substring(1);
                data = dataString;
            }
        }

        /// <summary>
        /// get/set a specific property data values
        /// </summary>
        public string this[string key]
        {
            // Lookup ignores case because StringDictionary lowercases keys. An empty Data or an
            // absent key returns null.
            get
            {
                StringDictionary map = new StringDictionary();
                if (string.IsNullOrEmpty(data))
                    return null;

                string[] pairs = data.Split(';');
                foreach (string pair in pairs)
                {
                    string[] pairBA = pair.Split('=');
                    map.Add(pairBA[0], pairBA[1]);
                }

                if (!map.ContainsKey(key))
                    return null;
                return map[key];
            }
            // Unlike the getters, pairs that do not split into exactly two parts are skipped here
            // and are lost when Data is rewritten. With Data "a=1;b", setting c to 2 leaves
            // "a=1;c=2".
            set
            {
                StringDictionary map = new StringDictionary();
                if (!string.IsNullOrEmpty(data))
                {
                    string[] pairs = data.Split(';');
                    foreach (string pair in pairs)
                    {
                        string[] pairBA = pair.Split('=');
                        if (pairBA.Length == 2)
                            map.Add(pairBA[0], pairBA[1]);
                    }
                }
                // Overwrites an existing key so each key appears only once in the rebuilt string.
                if (map.ContainsKey(key)) map[key] = value;
                else map.Add(key, value);

                string dataString = "";
                foreach (string _key in map.Keys)
                    dataString += string.Format(";{0}={1}", _key, map[_key]);

                if (dataString.Length > 0)
                    dataString = dataString.Substring(1);
                data = dataString;
            }
        }

        // properties from $Data
        public int AllowNoSplashScreen
        {
            // A missing or non-numeric value reads as 0: int.Parse throws on null or bad text, and
            // the catch returns the default.
            get
            {
                try
                {
                    return int.Parse(this["AllowNoSplashScreen"]);
                }
                catch{ return 0; }
            }
            set
            {
                // Writing rebuilds the whole Data string, which lowercases every existing key.
                this["AllowNoSplashScreen"] = value.ToString();
            }
        }
        #endregion

        #region Player Properties (not serialized)

        /// <summary>
        /// Flag indicated player failed to contact server and is doing scheduled checks (Only valid for license until next player restart)
        /// </summary>
        /// <remarks>Only valid after player startup. Player does not serialized it.</remarks>
        public bool PlayerOffline
        {
          get;
          set;
        }

        /// <remarks>Only valid after player startup. Player does not serialized it.</remarks>
        public System.Collections.Generic.List<string> AuthorizedAuthors
        {
          get;
          set;
        }

        /// <remarks>Only valid after player startup. Player does not serialized it.</remarks>
        public Int16 Status
        {
          get;
          set;
        }
        #endregion
    }
    #region Classes qui ne sont plus utilisées dans cette version de la licence (Obsolete)

    /// <summary>
    /// Used before TelveFen 4.1 only
    /// </summary>
    [Serializable]
    [Obsolete("Used before TelveFen 4.1")]
    class LicensedFileData
    {
        bool m_refIsTrial;
        public bool IsTrial
        {
            get { return m_refIsTrial; }
            set { m_refIsTrial = value; }
        }
        string m_strFileHash;
        public string FileHash
        {
            get { return m_strFileHash; }
            set { m_strFileHash = value; }
        }
    }

    /// <summary>
    /// Used before TelveFen 4.1 only
    /// </summary>
    [Serializable]
    [Obsolete("Used before TelveFen 4.1")]
    class LicensedFileDataFile
    {
        byte[] m_refKey;			// symmetric encrypted with as
        public byte[] Key
        {
            get { return m_refKey; }
            set { m_refKey = value; }
        }
        byte[] m_refHash;		// body hash
        public byte[] Hash
        {
            get { return m_refHash; }
            set { m_refHash = value; }
        }
        byte[] m_refBody;
        public byte[] Body
        {
            get { return m_refBody; }
            set { m_refBody = value; }
        }
    }

    #endregion
}
