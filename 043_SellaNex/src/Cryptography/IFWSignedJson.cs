/*
 * Signs JSON files and checks those signatures. The signature sits under a top-level "signature"
 * property: a Base64 SHA-1 hash of the rest of the document, plus RSA-encrypted IFWSignatureData.
 * That data carries a document identifier built from name, title, protocol and the counts of
 * schemas and resources. SignDocument rewrites the file in place. An instance loads a file into
 * Document, and CheckSignature hashes it with the signature removed. The signature is then put
 * back, so Document keeps its content.
 */
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SellaNex.Cryptography
{
    public sealed class IFWSignedJson : IIFWSignedDocument, IDisposable
    {
        /// <summary>
        /// Written as the "1/" prefix of new identifiers, and passed to identifier computation
        /// during signing and checking.
        /// </summary>
        private const int DocumentIdentifierVersion = 1;

        /// <summary>
        /// Gets the path of the file.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets the JSON data of the file.
        /// </summary>
        public JObject Document { get; private set; }

        public IFWSignedJson(string path)
        {
            LoadFile(path);
        }

        /// <summary>
        /// Checks the signature of the document.
        /// </summary>
        public bool CheckSignature(RSACryptoServiceProvider algorithm, out IFWSignatureData data)
        {
            // The hash result is the return value. Valid signature data and a matching identifier
            // are reported only through data, which stays null otherwise.
            data = null;
            JToken token;

            JObject signature = null;
            String clearHash = null;
            if (Document.TryGetValue("signature", out token))
            {
                signature = (JObject)token;
                try
                {
                    data = IFWSignatureData.FromEncryptedJson(signature.Value<JObject>("signatureData"), algorithm);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Corrupted JSON signature. Unable to get signature from JSON.", ex, IFWLogPriority.High);
                }

                // Stays null when the document has no signature, so the final comparison returns
                // false.
                clearHash = signature.Value<string>("hash");
            }

            // Signing also hashed the document without this property, so it must be removed before
            // hashing here for the two hashes to agree.
            Document.Remove("signature");
            String computedHash = Convert.ToBase64String(ComputeHash(Document));
            
            if (data != null)
            {
                // data is not null if and only if signature is also not null because it is created from the signature JSON object and the FromEncryptedJson returns an instance.
                ComputeDocumentIdentifier(Document, DocumentIdentifierVersion);
                // When the identifier stored in the signature data no longer matches name, title,
                // protocol or the counts, data is cleared, but the hash result is unaffected.
                if (!IsValidDocumentId(Document, data.SignedDataId))
                {
                    data = null;
                }
            }
            
            if (signature != null)
            {
                // Re-added at the end of the object, so property order in Document can differ from
                // the file.
                Document.Add("signature", signature);
            }

            return computedHash == clearHash;
        }

        /// <summary>
        /// Reloads the file.
        /// </summary>
        /// <param name="path">The path of the document to open. If it is not defined, the current file is reopened.</param>
        public void ReloadFile(string path = null)
        {
            // A blank path reopens the file last loaded.
            string newPath = !string.IsNullOrWhiteSpace(path) ? path : FilePath;

            LoadFile(newPath);
        }
        
        /// <summary>
        /// Signs the document.
        /// </summary>
        public static void SignDocument(string path, IFWSignatureData data, RSACryptoServiceProvider algorithm)
        {
            JObject doc;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var sr = new StreamReader(fs))
                {
                    doc = (JObject)JToken.ReadFrom(new JsonTextReader(sr));
                    sr.Close();
                }
                fs.Close();
            }

            // Any old signature is removed first, so re-signing hashes the same content that
            // CheckSignature hashes.
            doc.Remove("signature");
            byte[] hash = ComputeHash(doc);

            string docId = ComputeDocumentIdentifier(doc, DocumentIdentifierVersion);
            // The identifier is stored inside the signature data before it is encrypted, so it is
            // covered by the RSA encryption.
            data.SignedDataId = docId;

            var signature = new JObject();
            signature.Add("hash", Convert.ToBase64String(hash));
            
            var encryptedSignature = data.ToEncryptedJson(algorithm);
            signature.Add("signatureData", encryptedSignature);

            doc.Add("signature", signature);

            // FileMode.Create truncates the existing file, which is then replaced by the indented
            // document with its new signature.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                using (var sw = new StreamWriter(fs))
                {
                    // Indentation does not affect verification, because hashing always uses the
                    // compact form re-serialized from the parsed object.
                    var docText = JsonConvert.SerializeObject(doc, Formatting.Indented);
                    sw.Write(docText);
                    sw.Close();
                }
                fs.Close();
            }
        }

        /// <summary>
        /// FilePath is set before opening, so it holds the new path even if reading fails. Content
        /// that is not a JSON object makes the cast throw.
        /// </summary>
        private void LoadFile(string path)
        {
            FilePath = path;
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var sr = new StreamReader(fs))
                {
                    Document = (JObject)JToken.ReadFrom(new JsonTextReader(sr));
                    sr.Close();
                }
                fs.Close();
            }
        }
        
        /// <summary>
        /// Versions above zero get a "version/" prefix. For example, name "A", title "B", protocol
        /// "P", two schemas and three resources give "1/A-B-P-2-3". Version 0 uses the same format
        /// without a prefix. Any other version is logged and yields an empty string.
        /// </summary>
        private static string ComputeDocumentIdentifier(JObject doc, int idVersion = DocumentIdentifierVersion)
        {
            var identifier = new StringBuilder();

            if (idVersion > 0)
            {
                identifier.Append(idVersion);
                identifier.Append("/");
            }

            switch (idVersion)
            {
                case 0:
                case 1:
                    identifier.Append(ComputeDocumentIdentifierV1(doc));
                    break;
                default:
                    IFWLoggerHelper.WriteErrorEntry(null, "Unmanaged signed XML identifier version.", IFWLogPriority.High);
                    return string.Empty;
            }

            return identifier.ToString();
        }

        /// <summary>
        /// Missing properties are skipped, not left empty. For schemas and resources only the
        /// number of child properties counts, and values that are not objects are ignored.
        /// </summary>
        private static string ComputeDocumentIdentifierV1(JObject doc)
        {
            var identifier = new StringBuilder();
            JToken token;

            if (doc.TryGetValue("name", out token))
            {
                identifier.Append(token.ToString());
                identifier.Append("-");
            }

            if (doc.TryGetValue("title", out token))
            {
                identifier.Append(token.ToString());
                identifier.Append("-");
            }

            if (doc.TryGetValue("protocol", out token))
            {
                identifier.Append(token.ToString());
                identifier.Append("-");
            }

            if (doc.TryGetValue("schemas", out token))
            {
                JObject schemas = token as JObject;
                if (schemas != null)
                {
                    int count = schemas.Properties().Count();
                    identifier.Append(count);
                    identifier.Append("-");
                }
            }

            if (doc.TryGetValue("resources", out token))
            {
                JObject resources = token as JObject;
                if (resources != null)
                {
                    int count = resources.Properties().Count();
                    identifier.Append(count);
                }
            }

            return identifier.ToString();
        }

        /// <summary>
        /// The version is read from the text before the first '/'. With no slash, a slash at index
        /// 0 or an unparsable prefix, it stays 0, and the identifier is recomputed without a
        /// prefix. For example, "1/A-B-P-2-3" is recomputed with version 1 and compared.
        /// </summary>
        private static bool IsValidDocumentId(JObject document, string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }
            if (document == null)
            {
                return false;
            }

            int idvToCheck = 0;

            int i = id.IndexOf('/');
            if (i > 0)
            {
                var value = id.Substring(0, i);
                int.TryParse(value, out idvToCheck);
            }

            string mustBeId = ComputeDocumentIdentifier(document, idvToCheck);

            return id == mustBeId;
        }

        /// <summary>
        /// Hashes the compact JSON text written with StreamWriter's default UTF-8 encoding, so
        /// equal objects with equal property order always hash the same.
        /// </summary>
        private static byte[] ComputeHash(JObject json)
        {
            var algorithm = new SHA1CryptoServiceProvider();
            byte[] hash;
            using (var m = new MemoryStream())
            {
                using (var sw = new StreamWriter(m))
                {
                    sw.Write(JsonConvert.SerializeObject(json, Formatting.None));
                    // The writer must be flushed and the stream rewound, or the hash would cover a
                    // partial or empty stream.
                    sw.Flush();
                    m.Position = 0;
                    hash = algorithm.ComputeHash(m);
                }
            }

            return hash;
        }

        public void Dispose()
        {
            // Only Document is released. Afterwards CheckSignature throws until ReloadFile loads a
            // file again.
            this.Document = null;
        }
    }
}
