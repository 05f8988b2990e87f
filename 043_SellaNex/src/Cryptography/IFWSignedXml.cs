using System;
using System.Linq;
using LandeRa;
using SellaNex.IO;
using SellaNex.Licensing;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Text;
using System.Xml.Linq;
using SellaNex.Helpers;
using System.IO;
using Newtonsoft.Json.Linq;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Cryptography
{
    /// <summary>
    /// Represent an XMLSignature associating Presentation
    /// license data and signed with a Private RSA Key.
    /// </summary>
    public sealed class IFWSignedXml :
        IIFWSignedDocument, IDisposable
    {
        public string FilePath { get; private set; }
        public XDocument Document { get; private set; }

        private XmlElement m_refSignatureElement;
        private SignedXml m_refInternalSignedXml;

        /// <summary>
        /// Written as the "1/" prefix of new document identifiers. ComputeDocumentIdentifier only
        /// handles versions 0 and 1, so any other value makes signing store an empty id.
        /// </summary>
        const int DocumentIdentifierVersion = 1;

        /// <summary>
        /// Instantiate the ifw signed xml class by providing
        /// the destination file path.
        /// </summary>
        /// <param name="path">The ifw file path</param>
        public IFWSignedXml(string path)
        {
            LoadFile(path);
        }

        /// <summary>
        /// Check weither or not the Signature is valid.
        /// </summary>
        /// <param name="algorithm">The algorithm used to checkthe signature</param>
        /// <param name="data">The extracted signature data</param>
        /// <returns></returns>
        public bool CheckSignature(RSACryptoServiceProvider algorithm, out IFWSignatureData data)
        {
            // data stays null on every path that returns before assigning it. A true result means
            // the signature or hash checked out, not that data was filled.
            data = null;

            //Old signature verification with ips file
            if (m_refSignatureElement == null)
            {
                // first version of signature
                IFWSignedFile signedFile = null;
                // Files without a Signature element are checked the legacy way: a hash of the
                // unsigned stream is compared with the FileHash in the licensed file data.
                try
                {
                    signedFile = new IFWSignedFile(FilePath);
                    LicensedFileDataFile licFile = null;
                    // get signature in ifw file
                    if (signedFile.Signature != null)
                    {
                        //read licensed file data
                        licFile = LicenceHelper.ReadLicensedFileDataFile(signedFile.Signature);
                    }
                    else
                    {
                        //Check in previous default ips location - win 7 compatibility issue
                        var folderPath = Path.GetDirectoryName(FilePath);
                        // The extension is stripped twice, so "C:\p\Demo.x.ifw" gives "Demo" and
                        // the ips file is looked for at
                        // "C:\p\Demo_Files\DefaultAssets\PresentationData.ips". A single-extension
                        // name with a dot, such as "My.Deck.ifw", also becomes "My".
                        var fileName = Path.GetFileNameWithoutExtension(FilePath);
                        fileName = Path.GetFileNameWithoutExtension(fileName);
                        string ifwPath = Path.Combine(folderPath, fileName + "_Files", "DefaultAssets", "PresentationData.ips");
                        //read licensed file data
                        licFile = LicenceHelper.ReadLicensedFileDataFile(ifwPath);

                    }
                    var licData = LicenceHelper.GetLicensedFileData<LicensedFileData>(licFile);

                    // Missing or unreadable license data fails verification and leaves data null.
                    if (licData == null)
                    {
                        return false;
                    }
                    else
                    {
                        var hashValue = false;
                        try
                        {
                            //compute hash on unsigned stream
                            hashValue = IFWHashHelper.GetHash(signedFile.UnsignedStream).Equals(licData.FileHash);
                        }
                        catch (Exception ex)
                        {
                            // A hash that cannot be computed counts as a mismatch. data is still
                            // filled below.
                            IFWLoggerHelper.WriteErrorEntry(null, "Unable to compute hash", ex, ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                            hashValue = false;
                        }

                        //compare hashes
                        if (licData.IsTrial)
                        {
                            // Legacy files only get an edition and flags. Trial files are FREE
                            // with deployment disallowed, others are ENTERPRISE with deployment
                            // allowed, and both are marked as the old signature version. data is
                            // set even when the hash does not match.
                            data = new IFWSignatureData(null, null, null, null, null, null, null, null, "FREE", false, false, false, null, true);
                        }
                        else
                        {
                            data = new IFWSignatureData(null, null, null, null, null, null, null, null, "ENTERPRISE", false, true, false, null, true);
                        }

                        //return digest comparison
                        return hashValue;

                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the legacy path is logged and falls through to the false
                    // return below.
                    IFWLoggerHelper.WriteErrorEntry(null, "Error while checking old version signature.", ex);
                }
                finally
                {
                    // Runs on every exit, including the early returns above.
                    if (signedFile != null)
                    {
                        signedFile.Dispose();
                    }
                }

                // Reached only after the catch above, since every path through the try returns.
                IFWLoggerHelper.WriteErrorEntry(null, "No signature found signature.");
                return false;
            }
            else
            {
                //Load signature reference
                m_refInternalSignedXml.LoadXml(m_refSignatureElement);

                //check signature before reading its data
                if (!m_refInternalSignedXml.CheckSignature(algorithm))
                {
                    // A failed RSA check returns before the embedded data is decrypted, so data
                    // stays null.
                    return false;
                }

                //try to get signature in data and check its authenticity
                //with the document's content
                if ((m_refInternalSignedXml.Signature.ObjectList != null) &&
                    (m_refInternalSignedXml.Signature.ObjectList.Count > 0))
                {

                    // Only the first data object and its first node are read. SignDocument writes
                    // a single object that holds the encrypted SignatureData element.
                    DataObject obj = m_refInternalSignedXml.Signature.ObjectList[0] as DataObject;
                    if (obj != null)
                    {
                        try
                        {
                            // extract signature data informations
                            data = IFWSignatureData.FromEncryptedXml(obj.Data[0] as XmlElement, algorithm);
                            // A signature made for another document is caught by comparing
                            // identifiers. data is cleared, but the method still returns true, so
                            // callers must treat a null data as unusable.
                            if (data != null && !IsValidDocumentId(Document, data.SignedDataId))
                            {
                                data = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Decryption and deserialization errors end here, including the
                            // InvalidDataException from FromEncryptedXml, and the signature is
                            // reported as invalid.
                            IFWLoggerHelper.WriteErrorEntry(null, "Corrupted XML signature. Unable to get signature from XML.", ex);
                            data = null;
                            return false;
                        }

                    }
                }

                //signature already checked
                return true;
            }
        }

        /// <summary>
        /// Allows to reload the xml file
        /// </summary>
        /// <param name="path">the file path</param>
        /// <remarks>
        /// If the parameter is empty, we use 
        /// the current file path.
        /// </remarks>
        public void ReloadFile(string path = null)
        {
            // A null, empty or whitespace path reloads the file currently held in FilePath.
            string loadPath = string.IsNullOrWhiteSpace(path) ?
                FilePath : path;

            LoadFile(loadPath);
        }

        private void LoadFile(string path)
        {
            // FilePath is set before loading, so it names the new file even if reading that file
            // throws.
            FilePath = path;

            XmlDocument xmlDoc = new XmlDocument() { XmlResolver = null };

            // IFX2 files are converted to XML text first. A read or conversion error is logged and
            // leaves the XmlDocument empty.
            if (IfxHelper.IsIfx2(path))
            {
                String ifxOutput = string.Empty;
                try
                {

                    Byte[] ifx2Bytes = File.ReadAllBytes(path);
                    ifxOutput = LandeRa.IfxHelper.Ifx2ToIfx(ifx2Bytes);

                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Unable to read Play Only file: " + path + ". " + ex, ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
                }

                if (!String.IsNullOrEmpty(ifxOutput))
                {
                    xmlDoc.LoadXml(ifxOutput);
                }
            }
            else
            {
                using (FileStream fileStream = new FileStream(path,
                                       FileMode.Open, FileAccess.Read, FileShare.Read))
                using (XmlReader xtr = XmlReader.Create(fileStream))
                {
                    xmlDoc.Load(xtr);
                    xtr.Close();
                    fileStream.Close();
                }
            }

            // keep reference of current signaure element in document
            XmlNodeList nodes = xmlDoc.GetElementsByTagName("Signature");
            if (nodes != null && nodes.Count > 0)
            {
                // Only the first Signature element in document order is kept for verification.
                m_refSignatureElement = nodes[0] as XmlElement;
            }

            // create new signed xml object without signature element
            m_refInternalSignedXml = new SignedXml(xmlDoc);

            // create an XML document from current xml document
            using (XmlNodeReader xmlNodeReader = new XmlNodeReader(xmlDoc))
            {
                // Document is built from the full XmlDocument, Signature element included, and it
                // is what IsValidDocumentId compares against.
                Document = XDocument.Load(xmlNodeReader);
            }
        }

        /// <summary>
        /// Sign a document with an RSA Key
        /// </summary>
        /// <param name="path">Destination file path</param>
        /// <param name="data">The signature data</param>
        /// <param name="algorithm">The RSA Private key</param>
        public static void SignDocument(string path, IFWSignatureData data, RSACryptoServiceProvider algorithm)
        {
            // The file is read and closed before being overwritten at the same path at the end of
            // this method.
            XmlDocument xmlDoc = new XmlDocument();

            using (FileStream fileStream = new FileStream(path,
                                       FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (XmlTextReader xtr = new XmlTextReader(fileStream) { XmlResolver = null })
                {
                    xmlDoc.Load(xtr);
                    xtr.Close();
                }
                fileStream.Close();
            }

            //Remove signaure if required.
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

            // GetElementsByTagName returns a live list, so removing item 0 shrinks it. Every
            // existing Signature is stripped before a new one is computed, so re-signing never
            // nests signatures.
            while (nodeList.Count > 0)
            {
                XmlNode node = nodeList.Item(0);
                node.ParentNode.RemoveChild(node);
            }

            // Read content of xml doc
            using (XmlNodeReader xmlNodeReader = new XmlNodeReader(xmlDoc))
            {
                XDocument xdoc = XDocument.Load(xmlNodeReader);
                // The identifier is computed from the content without any Signature element. It is
                // stored in data before encryption, so it travels inside the encrypted payload.
                string signedDataId = ComputeDocumentIdentifier(xdoc, DocumentIdentifierVersion);
                data.SignedDataId = signedDataId;
            }

            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(xmlDoc);

            //Add signing key
            signedXml.SigningKey = algorithm;

            // Add an enveloped reference to the entire XML document.
            XmlElement encryptedSignatureData = data.ToEncryptedXml(algorithm);

            // Create a data object to hold the license datas.
            DataObject dataObject = new DataObject("private",
                                        "text/xml",
                                        "utf-8",
                                        encryptedSignatureData);

            //Set reference to datas object
            signedXml.AddObject(dataObject);

            //Create a reference for signature
            Reference reference = new Reference();

            // Name of the reference
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            XmlDsigEnvelopedSignatureTransform env =
                new XmlDsigEnvelopedSignatureTransform();

            // An empty Uri references the whole document. The enveloped transform leaves the
            // Signature element out of the digest, which lets it be appended to this same document
            // afterwards and still verify.
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));

            //Remove XML Version header if present.
            if (xmlDoc.FirstChild is XmlDeclaration)
            {
                xmlDoc.RemoveChild(xmlDoc.FirstChild);
            }

            //Save in specified path
            XmlWriterSettings xws = new XmlWriterSettings() { Encoding = Encoding.UTF8, Indent = true };
            // The signed document replaces the file at path.
            using (XmlWriter xtw = XmlWriter.Create(path, xws))
            {
                xmlDoc.WriteTo(xtw);
                xtw.Close();
            }
            
        }

        /// <summary>
        /// The format is "&lt;version&gt;/" followed by the V1 identifier, and version 0 has no
        /// prefix. For a Presentation root with Name="Demo", Id="42" and 3 Space descendants,
        /// version 1 gives "1/Demo-42-3" and version 0 gives "Demo-42-3".
        /// </summary>
        private static string ComputeDocumentIdentifier(XDocument document, int idVersion = DocumentIdentifierVersion)
        {
            var rootElements = document.Element("Presentation");
            if (rootElements == null)
            {
                // Without a Presentation root the identifier is empty, and IsValidDocumentId never
                // accepts an empty id.
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            if (idVersion > 0)
            {
                sb.Append(idVersion);
                sb.Append("/");
            }

            switch (idVersion)
            {
                case 0:
                case 1:
                    sb.Append(ComputeDocumentIdentifierV1(document));
                    break;
                default:
                    // Unknown versions yield an empty string, so they never match a stored id.
                    IFWLoggerHelper.WriteErrorEntry(null, "Unmanaged signed XML identifier version.");
                    return string.Empty;
            }


            return sb.ToString();
        }

        /// <summary>
        /// This identifier is used to check that the signature was made for the current document
        /// </summary>
        /// <param name="document">The ifw document</param>
        /// <returns>The document identifier</returns>
        private static string ComputeDocumentIdentifierV1(XDocument document)
        {
            var rootElements = document.Element("Presentation");
            if (rootElements == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            // A missing attribute is skipped together with its dash. Only Id="42" and no Space
            // elements gives "42-0".
            var nameAtt = rootElements.Attribute("Name");
            if (nameAtt != null)
            {
                sb.Append(nameAtt.Value);
                sb.Append("-");
            }

            var idAtt = rootElements.Attribute("Id");
            if (idAtt != null)
            {
                sb.Append(idAtt.Value);
                sb.Append("-");
            }

            // Space elements are counted at any depth, not only as direct children.
            var spaces = rootElements.Descendants("Space");
            sb.Append(spaces.Count());

            return sb.ToString();
        }

        /// <summary>
        /// Check if current signed document id is valid
        /// </summary>
        /// <param name="document">The XML document</param>
        /// <param name="id">The document ID</param>
        /// <returns></returns>
        private static bool IsValidDocumentId(XDocument document, string id)
        {
            // Empty ids are rejected here because a document without a Presentation root also
            // computes an empty id.
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            if (document == null)
            {
                return false;
            }

            //extract identification version
            int idVersion = 0;
            // The version is the number before the first '/'. No slash, a leading slash or a
            // non-numeric prefix leaves version 0, whose identifier has no prefix. So "Demo-42-3"
            // is checked as version 0 and "1/Demo-42-3" as version 1.
            var indexOfSep = id.IndexOf('/');
            if (indexOfSep > 0)
            {
                var superString = id.Substring(0, indexOfSep);
                int.TryParse(superString, out idVersion);
            }

            var documentId = ComputeDocumentIdentifier(document, idVersion);

            // Ordinal, case-sensitive comparison of the whole string.
            return id == documentId;
        }


        /// <summary>
        /// Free memory
        /// </summary>
        public void Dispose()
        {
            Document = null;
            m_refSignatureElement = null;
            m_refInternalSignedXml = null;
        }

    }

    /// <summary>
    /// Provides functions to read and write
    /// IFW Signature Data.
    /// </summary>
    [System.Serializable]
    public sealed class IFWSignatureData
    {
        /// <summary>
        /// The current signature data structure version
        /// </summary>
        public const int CurrentVersion = 2;

        /// <summary>
        /// Gets or sets the current signature data structure version
        /// </summary>
        public int SignatureDataVersion { get; private set; }

        /// <summary>
        /// The license edition level
        /// </summary>
        public string LicenseEdition { get; private set; }

        /// <summary>
        /// The device id to whom the ifw signature is associated
        /// </summary>
        public string DeviceID { get; private set; }

        /// <summary>
        /// The device hostname.
        /// </summary>
        /// 
        public string HostName { get; private set; }

        /// <summary>
        /// Gets the license ID
        /// </summary>
        public string LicenseID { get; private set; }

        /// <summary>
        /// The IFW Document Author user email.
        /// </summary>
        public string AuthorEmail { get; private set; }

        /// <summary>
        /// The IFW Document Author user ID.
        /// </summary>
        public string AuthorID { get; private set; }

        /// <summary>
        /// The IFW Document Creator user email.
        /// </summary>
        public string CreatorEmail { get; private set; }

        /// <summary>
        /// The IFW Document Creator user ID.
        /// </summary>
        public string CreatorID { get; private set; }

        /// <summary>
        /// the Document Creator user api Key.
        /// </summary>
        public string CreatorAPIKey { get; private set; }

        /// <summary>
        /// Original id set in the doc when the doc was created from a template
        /// </summary>
        public string OriginalExperienceId { get; private set; }
        /// <summary>
        /// Whether or not the IFW document is read only.
        /// </summary>
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Gets or sets if the deployment process is allowed.
        /// </summary>
        /// <remarks>
        /// If the user does not have the right to share (Cannot deploy/add new users),
        /// the signature will mark IsDeploymentAllowed to false.
        /// </remarks>
        public bool IsDeploymentAllowed { get; private set; }

        /// <summary>
        /// Gets a boolean indicating if the document's signature
        /// is of the previous version made for RTP-Build 15xx versions.
        /// </summary>
        public bool IsOldSignatureVersion { get; private set; }

        /// <summary>
        /// A boolean indicating whether or not the application should
        /// save curent doc after loading to renew the signature.
        /// This boolean is true for the first time that Author or Creator edit's the doc.
        /// </summary>
        public bool IsSaveRequired { get; private set; }

        /// <summary>
        /// The signature data identifier to verify that the signature 
        /// corresponds to the current document
        /// </summary>
        internal string SignedDataId { get; set; }

        /// <summary>
        /// Save signature data to signed xml.
        /// </summary>
        /// <param name="licenseId"></param>
        /// <param name="authorId"></param>
        /// <param name="authorEmail"></param>
        /// <param name="creatorId"></param>
        /// <param name="creatorEmail"></param>
        /// <param name="creatorApiKey"></param>
        /// <param name="deviceId"></param>
        /// <param name="hostname"></param>
        /// <param name="licenseEdition"></param>
        /// <param name="isReadOnly"></param>
        /// <param name="isDeploymentAllowed"></param>
        /// <param name="isSaveRequired"></param>
        /// <param name="originalExperienceId">The previous version experience id</param>
        public IFWSignatureData(string licenseId, string authorId, string authorEmail, string creatorId, string creatorEmail, string creatorApiKey, string deviceId, string hostname, string licenseEdition, bool isReadOnly, bool isDeploymentAllowed, bool isSaveRequired, string originalExperienceId)
        {
            // Every constructed instance starts at CurrentVersion. The JSON Deserialize path
            // overwrites it with the stored value.
            SignatureDataVersion = CurrentVersion;
            IsDeploymentAllowed = isDeploymentAllowed;
            CreatorEmail = creatorEmail;
            CreatorID = creatorId;
            CreatorAPIKey = creatorApiKey;
            OriginalExperienceId = originalExperienceId;
            IsReadOnly = isReadOnly;
            LicenseEdition = licenseEdition;
            DeviceID = deviceId;
            // HostName is never null after construction, so both encrypt methods always write a
            // value for it.
            HostName = hostname ?? string.Empty;
            LicenseID = licenseId;
            AuthorID = authorId;
            AuthorEmail = authorEmail;

            // A read-only document never requires a save: isSaveRequired is ignored and
            // IsSaveRequired stays false.
            if (!isReadOnly)
            {
                IsSaveRequired = isSaveRequired;
            }
        }

        /// <summary>
        /// Save signature data to signed xml.
        /// </summary>
        /// <param name="licenseId"></param>
        /// <param name="authorId"></param>
        /// <param name="authorEmail"></param>
        /// <param name="creatorId"></param>
        /// <param name="creatorEmail"></param>
        /// <param name="creatorApiKey"></param>
        /// <param name="deviceId"></param>
        /// <param name="hostname"></param>
        /// <param name="licenseEdition"></param>
        /// <param name="isReadOnly"></param>
        /// <param name="isDeploymentAllowed"></param>
        /// <param name="isSaveRequired"></param>
        /// <param name="originalExperienceId">The previous version experience id</param>
        /// <param name="isOldSignatureVersion">True if signature uses the RTP-Build old signature</param>
        public IFWSignatureData(string licenseId, string authorId, string authorEmail, string creatorId, string creatorEmail, string creatorApiKey, string deviceId, string hostname, string licenseEdition, bool isReadOnly, bool isDeploymentAllowed, bool isSaveRequired, string originalExperienceId, bool isOldSignatureVersion)
            : this(licenseId, authorId, authorEmail, creatorId, creatorEmail, creatorApiKey, deviceId, hostname, licenseEdition, isReadOnly, isDeploymentAllowed, isSaveRequired, originalExperienceId)
        {
            IsOldSignatureVersion = isOldSignatureVersion;
        }

        /// <summary>
        /// Save signature data to signed xml.
        /// </summary>
        /// <param name="algorithm">RSA SecurityKey to encrypt signature data.</param>
        /// <returns>XmlElement containing encrypted data</returns>
        public XmlElement ToEncryptedXml(RSACryptoServiceProvider algorithm)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("SignatureData");

            // Edition and host name are also written as plain text beside the encrypted payload,
            // which contains them as well.
            XmlElement lic = doc.CreateElement("EditonLevel");
            lic.AppendChild(doc.CreateTextNode(LicenseEdition));
            root.AppendChild(lic);

            XmlElement hostName = doc.CreateElement("HostName");
            hostName.AppendChild(doc.CreateTextNode(HostName));
            root.AppendChild(hostName);

            string data, iv, key;
            // Each call generates a fresh AES key and IV, so two calls on the same data give
            // different output.
            EncryptData(algorithm, IFWDataFormat.Binary, out data, out iv, out key);

            XmlElement xdata = doc.CreateElement("Data");
            xdata.AppendChild(doc.CreateCDataSection(data));
            root.AppendChild(xdata);

            XmlElement xCrypto = doc.CreateElement("Crypto");

            XmlElement xiv = doc.CreateElement("IV");
            XmlElement xkey = doc.CreateElement("Key");

            xCrypto.AppendChild(xiv);
            xCrypto.AppendChild(xkey);

            // IV and Key hold the AES values encrypted with RSA. FromEncryptedXml finds IV, Key
            // and Data by tag name, so renaming these elements breaks reading existing signatures.
            xiv.AppendChild(doc.CreateCDataSection(iv));
            xkey.AppendChild(doc.CreateCDataSection(key));

            root.AppendChild(xCrypto);

            return root;
        }

        /// <summary>
        /// Encrypt the signature data with the given key
        /// </summary>
        /// <param name="algorithm">The RSA security key</param>
        /// <returns></returns>
        public JObject ToEncryptedJson(RSACryptoServiceProvider algorithm)
        {
            // Same payload as ToEncryptedXml under lowercase keys. FromEncryptedJson reads "iv",
            // "key" and "data".
            JObject root = new JObject();
            string data, iv, key;
            EncryptData(algorithm, IFWDataFormat.Binary, out data, out iv, out key);
            root.Add("editionLevel", LicenseEdition);
            root.Add("hostname", HostName);
            root.Add("data", data);
            root.Add("key", key);
            root.Add("iv", iv);
            
            return root;
        }

        /// <summary>
        /// Encrypts the data using the RSA key and the symetric key
        /// </summary>
        /// <param name="algorithm">The RSA security algorithm</param>
        /// <param name="format">The data format to use when serializing</param>
        /// <param name="encryptedStringData">the encrypted data</param>
        /// <param name="encryptedIV">The symetric algorithm IV encrypted using RSA</param>
        /// <param name="encryptedKey">The symetric algorithm key encrypted using RSA</param>
        private void EncryptData(RSACryptoServiceProvider algorithm, IFWDataFormat format, out string encryptedStringData, out string encryptedIV, out string encryptedKey)
        {
            //Encryption
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                // Mode, padding and sizes must match the decrypt side in FromEncryptedXml and
                // FromEncryptedJson exactly.
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                // The sizes are set before GenerateKey and GenerateIV because changing a size
                // discards the current key or IV. This yields a 32-byte key and a 16-byte IV.
                aesAlg.KeySize = 256;
                aesAlg.BlockSize = 128;

                //Generate Initialisation Vecotr and key
                aesAlg.GenerateKey();
                aesAlg.GenerateIV();


                //serialize given data to sign
                string serializedData = this.Serialize(format);

                //create encryption strategy and encrypt to stream
                var encryptor = aesAlg.CreateEncryptor();

                // The plain text goes through the CryptoStream into memory and is then base64
                // encoded. The AES key and IV are afterwards encrypted with RSA using OAEP padding
                // (the true argument), and the decrypt side also passes true.
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {

                        using (StreamWriter swEncrypt = new StreamWriter(cryptoStream))
                        {
                            swEncrypt.Write(serializedData);
                        }

                        // Read only after the StreamWriter is disposed: disposing it closes the
                        // CryptoStream, which writes the final padded block. ToArray still works
                        // on the closed MemoryStream.
                        byte[] data = memoryStream.ToArray();
                        //Write encrypted data to signed xml
                        encryptedStringData = System.Convert.ToBase64String(data);
                    }
                }

                // Call System.Convert.ToBase64String to get a string representation of the encrypted data
                encryptedIV = System.Convert.ToBase64String(algorithm.Encrypt(aesAlg.IV, true));
                //Same for key
                encryptedKey = System.Convert.ToBase64String(algorithm.Encrypt(aesAlg.Key, true));
            }
        }

        /// <summary>
        /// Serializes the data into a string
        /// </summary>
        /// <param name="format">The data format</param>
        /// <returns></returns>
        private string Serialize(IFWDataFormat format)
        {
            string resultStr = null;

            switch (format)
            {
                case IFWDataFormat.Binary:
                    using (var memStream = new System.IO.MemoryStream())
                    {
                        // Get binary datas
                        var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        // BinaryFormatter writes every field, including the backing field of the
                        // internal SignedDataId.
                        binaryFormatter.Serialize(memStream, this);

                        // convert bytes into string
                        byte[] buffer = memStream.ToArray();
                        resultStr = Convert.ToBase64String(buffer);
                    }
                    break;
                case IFWDataFormat.Json:
                    // JObject.FromObject writes only public properties, so the internal
                    // SignedDataId is added by hand.
                    JObject json = JObject.FromObject(this);
                    json.Add("SignedDataId",SignedDataId);

                    resultStr = json.ToString();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("format", format, null);
            }

            return resultStr;
        }


        /// <summary>
        /// Extract signature data from signed xml.
        /// </summary>
        /// <param name="encryptedXml">XmlElement containing the encrypted dat</param>
        /// <param name="algorithm">RSA SecurityKey to decrypt signature data.</param>
        /// <returns>SignarureData object</returns>
        public static IFWSignatureData FromEncryptedXml(XmlElement encryptedXml, RSACryptoServiceProvider algorithm)
        {
            IFWSignatureData data = null;

            byte[] newIV = null;
            byte[] newKey = null;

            //Get encrypted data
            try
            {
                // IV and Key are looked up by tag name anywhere under the element. A missing one
                // leaves null, and assigning null to aesAlg below throws ArgumentNullException.
                XmlNodeList nodes = encryptedXml.GetElementsByTagName("IV");
                if (nodes.Count > 0)
                {
                    string IV = nodes.Item(0).InnerText;
                    newIV = algorithm.Decrypt(System.Convert.FromBase64String(IV), true);
                }

                nodes = encryptedXml.GetElementsByTagName("Key");
                if (nodes.Count > 0)
                {
                    string key = nodes.Item(0).InnerText;
                    newKey = algorithm.Decrypt(System.Convert.FromBase64String(key), true);
                }
            }
            catch (Exception)
            {
                // Base64 and RSA errors are reported as a single InvalidDataException type.
                throw new System.IO.InvalidDataException("Unable to get XML signature parameters.");
            }


            string dataOut;

            //Decryption
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.KeySize = 256;
                aesAlg.BlockSize = 128;
                // IV and Key are assigned after the sizes, since setting a size clears them. The
                // decrypted key must be a valid AES length, and its length sets KeySize.
                aesAlg.IV = newIV;
                aesAlg.Key = newKey;

                byte[] encrypted = null;

                var nodes = encryptedXml.GetElementsByTagName("Data");
                if (nodes.Count > 0)
                {
                    string dataContainer = nodes.Item(0).InnerText;
                    encrypted = System.Convert.FromBase64String(dataContainer);
                }

                // An empty or missing Data node is rejected before decryption.
                if (encrypted == null || encrypted.Length == 0)
                {
                    throw new System.IO.InvalidDataException("Unable to get signature data.");
                }

                var decryptor = aesAlg.CreateDecryptor();

                using (var memoryStream = new MemoryStream(encrypted))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {

                        using (StreamReader swEncrypt = new StreamReader(cryptoStream))
                        {
                            // A wrong key, a wrong IV or altered data can surface here as a
                            // CryptographicException from the padding check.
                            dataOut = swEncrypt.ReadToEnd();
                        }

                    }
                }
            }

            // The decrypted text is always read as Binary, matching the format EncryptData is
            // called with.
            data = Deserialize(dataOut, IFWDataFormat.Binary);

            return data;
        }

        /// <summary>
        /// From Encrypted Json data retreive the stored object
        /// </summary>
        /// <param name="encryptedJson">The encrypted json data</param>
        /// <param name="algorithm">The RSA security algorithm</param>
        /// <returns></returns>
        public static IFWSignatureData FromEncryptedJson(JObject encryptedJson, RSACryptoServiceProvider algorithm)
        {
            IFWSignatureData data = null;

            byte[] newIV = null;
            byte[] newKey = null;
            JToken ivToken;
            

            // Unlike FromEncryptedXml, base64 and RSA errors here propagate as thrown rather than
            // becoming InvalidDataException.
            if (encryptedJson.TryGetValue("iv", out ivToken))
            {
                newIV = algorithm.Decrypt(System.Convert.FromBase64String(ivToken.ToString()), true);
                
            }

            JToken keyToken;
            if (encryptedJson.TryGetValue("key", out keyToken))
            {
                
                newKey = algorithm.Decrypt(System.Convert.FromBase64String(keyToken.ToString()), true);
            }


            string dataOut;

            //Decryption
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.KeySize = 256;
                aesAlg.BlockSize = 128;
                aesAlg.IV = newIV;
                aesAlg.Key = newKey;

                byte[] encrypted = null;

                JToken tmp;
                if (encryptedJson.TryGetValue("data", out tmp))
                {
                    encrypted = Convert.FromBase64String(tmp.ToString());
                }

                if (encrypted == null || encrypted.Length == 0)
                {
                    throw new System.IO.InvalidDataException("Unable to get signature data.");
                }

                var decryptor = aesAlg.CreateDecryptor();

                using (var memoryStream = new MemoryStream(encrypted))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {

                        using (StreamReader swEncrypt = new StreamReader(cryptoStream))
                        {
                            dataOut = swEncrypt.ReadToEnd();
                        }

                    }
                }
            }

            // Read as Binary, matching the format ToEncryptedJson encrypts with.
            data = Deserialize(dataOut, IFWDataFormat.Binary);

            return data;
        }


        /// <summary>
        /// Deserialize data from a string
        /// </summary>
        /// <param name="value">The value to deserialize</param>
        /// <returns>the deserialized instance</returns>
        private static IFWSignatureData Deserialize(string value, IFWDataFormat format)
        {
            IFWSignatureData data = null;

            switch (format)
            {
                case IFWDataFormat.Binary:
                    // The decrypted string is itself base64, so the binary payload is decoded
                    // twice overall: once as AES ciphertext and once here.
                    byte[] serializedDataObject = System.Convert.FromBase64String(value);
                    data = IFWBinaryHelper.ReadFromBytes<IFWSignatureData>(serializedDataObject);

                    break;
                case IFWDataFormat.Json:

                    JObject jObject = JObject.Parse(value);
                    String licenseID = null;
                    String licenseEdition = null;
                    String authorMail = null;
                    String authorID = null;
                    String creatorMail = null;
                    String creatorID = null;
                    String creatorApiKey = null;
                    string originalExperienceId = null;
                    String deviceId = null;
                    String hostName = null;
                    bool isReadOnly = false;
                    // An absent IsDeploymentAllowed means allowed. A present but unparseable value
                    // makes TryParse set it to false.
                    bool isDeploymentAllowed = true;
                    bool isOldSignatureVersion = false;
                    bool isSaveRequired = false;

                    JToken tmp;
                    if (jObject.TryGetValue("LicenseID", out tmp)) { licenseID = tmp.ToString(); }
                    if (jObject.TryGetValue("LicenseEdition", out tmp)) { licenseEdition = tmp.ToString(); }
                    if (jObject.TryGetValue("DeviceID", out tmp)) { deviceId = tmp.ToString(); }
                    if (jObject.TryGetValue("HostName", out tmp)) { hostName = tmp.ToString(); }
                    if (jObject.TryGetValue("AuthorEmail", out tmp)) { authorMail = tmp.ToString(); }
                    if (jObject.TryGetValue("AuthorID", out tmp)) { authorID = tmp.ToString(); }
                    if (jObject.TryGetValue("CreatorEmail", out tmp)) { creatorMail = tmp.ToString(); }
                    if (jObject.TryGetValue("CreatorID", out tmp)) { creatorID = tmp.ToString(); }
                    if (jObject.TryGetValue("CreatorAPIKey", out tmp)) { creatorApiKey = tmp.ToString(); }
                    if (jObject.TryGetValue("OriginalExperienceId", out tmp)) { originalExperienceId = tmp.ToString(); }
                    // JValue.ToString gives "True" or "False" for JSON booleans, which
                    // bool.TryParse accepts. Any other text yields false.
                    if (jObject.TryGetValue("IsReadOnly", out tmp)) { bool.TryParse(tmp.ToString(),out isReadOnly); }
                    if (jObject.TryGetValue("IsDeploymentAllowed", out tmp)) { bool.TryParse(tmp.ToString(), out isDeploymentAllowed); }
                    if (jObject.TryGetValue("IsOldSignatureVersion", out tmp)) { bool.TryParse(tmp.ToString(), out isOldSignatureVersion); }
                    if (jObject.TryGetValue("IsSaveRequired", out tmp)) { bool.TryParse(tmp.ToString(), out isSaveRequired); }
                    if (jObject.TryGetValue("LicenseID", out tmp)) { licenseID = tmp.ToString(); }

                    // The constructor's rules still apply here, so a read-only record loses
                    // IsSaveRequired.
                    data = new IFWSignatureData(licenseID, authorID, authorMail,
                                                creatorID, creatorMail, creatorApiKey,
                                                deviceId, hostName, licenseEdition, isReadOnly, isDeploymentAllowed, isSaveRequired, originalExperienceId, isOldSignatureVersion);

                    // int.Parse throws on a non-integer version, unlike the lenient bool fields.
                    if (jObject.TryGetValue("SignatureDataVersion", out tmp)) { data.SignatureDataVersion = int.Parse(tmp.ToString()); }
                    // Set after construction because the constructor does not take SignedDataId.
                    if (jObject.TryGetValue("SignedDataId", out tmp)) { data.SignedDataId = tmp.ToString(); }
                    
                    
                    
                    break;
                default:
                    throw new ArgumentOutOfRangeException("format", format, null);
            }

            return data;
        }
    }
}
