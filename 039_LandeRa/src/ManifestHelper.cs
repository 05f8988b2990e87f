/*
 * Parses XML manifests into Experience objects. ExtractManifest reads attributes of a root
 * Presentation element, then walks its Resources, ExternalAssets and Converters children, passing
 * each file reference, its dependencies and its alternates to AddFileRessource, which skips
 * excluded names and case-insensitive duplicates. ExtractCmsManifest does the same for a root
 * Resources element, and GetCMSDictionaryId reads one attribute of a CMS root. Every attribute
 * read goes through GetAttributeValue, which turns a missing node, a missing attribute or a failed
 * conversion into the type's default. Files is sorted once all entries are added.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace LandeRa
{
    public class ManifestHelper
    {
        /// <summary>
        /// DataPath is read before any resource is added because AddFileRessource prefixes every
        /// Path with it. LastModificationDate is settled before the snapshot entry, which copies
        /// it. Malformed XML makes LoadXml throw out of this method, and so does a resource value
        /// that AddFileRessource cannot parse as a URI.
        /// </summary>
        public static Experience ExtractManifest(string ifxContent)
        {
            Experience experience = new Experience();

            experience.IfxContent = ifxContent;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ifxContent);
            // The XPath is relative to the document, so it matches only a root element named
            // Presentation. Otherwise the node is null and every attribute below comes back as its
            // default.
            XmlNode presentationNode = doc.SelectSingleNode("Presentation");

            experience.DataPath = GetAttributeValue<string>(presentationNode, "DataPath");
            experience.Name = GetAttributeValue<string>(presentationNode, "Name");
            // A missing or non-numeric ApiNumber, Height or Width becomes 0 rather than an error.
            experience.ApiNumber = GetAttributeValue<int>(presentationNode, "ApiNumber");
            experience.Id = GetAttributeValue<string>(presentationNode, "Id");
            experience.Snapshot = GetAttributeValue<string>(presentationNode, "SnapshotPath");
            experience.Platform = GetAttributeValue<string>(presentationNode, "Platform");

            // A missing or empty Platform attribute is stored as "unknown", so Platform is never
            // null or empty after this point.
            if (string.IsNullOrEmpty(experience.Platform))
            {
                experience.Platform = "unknown";
            }
            
            experience.Height = GetAttributeValue<int>(presentationNode, "Height");
            experience.Width = GetAttributeValue<int>(presentationNode, "Width");
            try
            {
                DateTime lastModificationDate = GetAttributeValue<DateTime>(presentationNode, "LastModificationDate");
                // A missing or unparsable date arrives as DateTime.MinValue. It is kept as
                // MinValue instead of being converted, so the next check can replace it with the
                // current UTC time.
                experience.LastModificationDate = lastModificationDate == DateTime.MinValue ? DateTime.MinValue : lastModificationDate.ToUniversalTime();
                if (experience.LastModificationDate == DateTime.MinValue)
                {
                    experience.LastModificationDate = DateTime.UtcNow;
                }
            }
            catch
            {
                experience.LastModificationDate = DateTime.UtcNow;
            }

            try
            {
                // Counts Space elements under Presentation/Spaces, giving 0 when there are none.
                experience.NbSpaces = doc.SelectNodes("Presentation/Spaces/Space").Count;

            }
            catch
            {

            }

            // Resources are added before external assets and converters. When two entries share a
            // path and file name, the one added first is kept.
            XmlNode ressources = doc.SelectSingleNode("Presentation/Resources");

            if (ressources != null)
            {
                foreach (XmlNode node in ressources.ChildNodes)
                {
                    AddRessource(experience, node);
                }
            }

            XmlNode externalAssets = doc.SelectSingleNode("Presentation/ExternalAssets");

            if (externalAssets != null)
            {
                foreach (XmlNode externalAsset in externalAssets.ChildNodes)
                {
                    AddExternalAsset(experience, externalAsset);
                }
            }
            // Converters entries go through the same handling as external assets and share the
            // same Files list.
            XmlNode converters = doc.SelectSingleNode("Presentation/Converters");
            if (converters != null)
            {
                foreach (XmlNode externalAsset in converters.ChildNodes)
                {
                    AddExternalAsset(experience, externalAsset);
                }
            }

            Uri snapshotUri;
            // Only an absolute URI yields a snapshot entry. For an AbsolutePath of /img/snap.png,
            // Path is DataPath followed by the /img directory part and FileName is snap.png.
            if (Uri.TryCreate(experience.Snapshot, UriKind.Absolute, out snapshotUri))
            {
                string sPath = string.Format("{0}{1}", experience.DataPath, Path.GetDirectoryName(snapshotUri.AbsolutePath));
                string sFilename = Path.GetFileName(experience.Snapshot);

                // This lookup compares case-sensitively, whereas AddFileRessource ignores case. An
                // existing match is only flagged as the default snapshot, not replaced.
                ExperienceResourceFile snapshotResx = experience.Files.FirstOrDefault(x => x.Path == sPath && x.FileName == sFilename);

                if (snapshotResx == null)
                {
                    snapshotResx = new ExperienceResourceFile();
                    snapshotResx.FileName = sFilename;
                    // The entry is built without a manifest node, so there is no Length attribute
                    // to read. The date comes from the experience itself.
                    snapshotResx.Length = -1;
                    snapshotResx.LastModificationDate = experience.LastModificationDate;
                    snapshotResx.Type = "snapshot";
                    snapshotResx.IsDefaultSnapshot = true;
                    snapshotResx.Uri = snapshotUri;
                    snapshotResx.Path = sPath;
                    experience.Files.Add(snapshotResx);
                }
                else
                {
                    snapshotResx.IsDefaultSnapshot = true;
                }
            }

            // Sorting comes after the snapshot entry is added, so that entry is ordered along with
            // the rest.
            experience.Files.Sort();
            try
            {
                XmlNode cmsNode = doc.SelectSingleNode("Presentation/CMS");

                if (cmsNode != null)
                {
                    string DicoPath = GetAttributeValue<string>(cmsNode, "StructureDefinition");

                    if (!string.IsNullOrEmpty(DicoPath))
                    {
                        // A relative or malformed StructureDefinition makes this constructor
                        // throw. The catch below then leaves CMSDictionaryFilename unset.
                        Uri DicouFilenameUri = new Uri(DicoPath);

                        // For a StructureDefinition URI whose AbsolutePath is /cms/dico.xml, the
                        // filename is DataPath followed by /cms/dico.xml.
                        experience.CMSDictionaryFilename = string.Format("{0}{1}", experience.DataPath, DicouFilenameUri.AbsolutePath);
                    }
                }
            }
            catch
            {

            }

            return experience;
        }

        /// <summary>
        /// The external asset is read only when its DescriptorPath has a file extension. The
        /// descriptor itself is never added; only each Dependencies child with a URI attribute is
        /// added, plus at most one Alternate under that child. All of them get an empty type.
        /// </summary>
        private static void AddExternalAsset(Experience manifestHelper, XmlNode externalAsset)
        {
            string descriptorPath = GetAttributeValue<string>(externalAsset, "DescriptorPath");

            if (IsFile(descriptorPath))
            {
                XmlNode dependencies = externalAsset.SelectSingleNode("Dependencies");

                if (dependencies != null)
                {
                    foreach (XmlNode uri in dependencies.ChildNodes)
                    {
                        string value = GetAttributeValue<string>(uri, "URI");

                        if (value != null)
                        {
                            string archive = GetAttributeValue<string>(uri, "Archive");
                            AddFileRessource(manifestHelper, uri, value, "", false, archive);

                            if (uri.HasChildNodes)
                            {
                                XmlNode alternate = uri.SelectSingleNode("Alternate");

                                if (alternate != null)
                                {
                                    string alternateValue = GetAttributeValue<string>(alternate, "Value");
                                    string alterArchive = GetAttributeValue<string>(alternate, "Archive");

                                    AddFileRessource(manifestHelper, alternate, alternateValue, "", true, alterArchive);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only resources of type uri, generated, font, style or snapshot are read. The
        /// DefaultValue is added if it looks like a file, then the dependencies, all carrying the
        /// resource's own type. A direct Alternate child is read only when there is no Dependencies
        /// element.
        /// </summary>
        private static void AddRessource(Experience manifestHelper, XmlNode node)
        {
            string type = GetAttributeValue<string>(node, "Type");

            // A missing Type attribute arrives as null, which fails every comparison, so the
            // resource is skipped.
            if (type != "uri" && type != "generated" && type != "font" && type != "style" && type != "snapshot")
            {
                return;
            }

            string value = GetAttributeValue<string>(node, "DefaultValue");

            if (IsFile(value))
            {
                string archiveFilename = GetAttributeValue<string>(node, "Archive");
                AddFileRessource(manifestHelper, node, value, type, false, archiveFilename);
            }

            if (node.HasChildNodes)
            {
                XmlNode dependencies = node.SelectSingleNode("Dependencies");

                if (dependencies != null)
                {
                    foreach (XmlNode uri in dependencies.ChildNodes)
                    {
                        string childValue = GetAttributeValue<string>(uri, "URI");

                        if (childValue != null)
                        {
                            string archive = GetAttributeValue<string>(uri, "Archive");
                            AddFileRessource(manifestHelper, uri, childValue, type, false, archive);

                            if (uri.HasChildNodes)
                            {
                                XmlNode alternate = uri.SelectSingleNode("Alternate");

                                if (alternate != null)
                                {
                                    string childAlternateValue = GetAttributeValue<string>(alternate, "Value");
                                    string alterArchive = GetAttributeValue<string>(alternate, "Archive");
                                    AddFileRessource(manifestHelper, alternate, childAlternateValue, type, true, alterArchive);
                                }
                            }
                        }
                    }
                }
                else
                {
                    XmlNode alternate = node.SelectSingleNode("Alternate");

                    if (alternate != null)
                    {
                        string alternateValue = GetAttributeValue<string>(alternate, "Value");
                        string alterArchive = GetAttributeValue<string>(alternate, "Archive");

                        AddFileRessource(manifestHelper, alternate, alternateValue, type, true, alterArchive);
                    }
                }
            }

        }

        /// <summary>
        /// Names are compared after lowercasing, so every entry in this list must be written in
        /// lowercase.
        /// </summary>
        static string[] ExcludeFiles = new string[] { "desktop.ini", "thumbs.db" };

        /// <summary>
        /// A null value adds nothing. Otherwise the value must parse as an absolute URI, because
        /// the Uri constructor is not guarded here and its exception goes to the caller.
        /// </summary>
        private static void AddFileRessource(Experience manifestHelper, XmlNode node, string value, string type, bool alternate, string source)
        {
            if (value == null)
            {
                return;
            }
            ExperienceResourceFile resx = new ExperienceResourceFile();
            // The file name is taken from the raw value, while the directory below comes from the
            // parsed URI's AbsolutePath.
            resx.FileName = Path.GetFileName(value);

            if (ExcludeFiles.Contains(resx.FileName.ToLower()))
            {
                return;
            }
            try
            {
                // A missing or unparsable date comes back as DateTime.MinValue from
                // GetAttributeValue.
                resx.LastModificationDate = GetAttributeValue<DateTime>(node, "LastModificationDate");
            }
            catch
            {
                resx.LastModificationDate = null;
            }

            // A missing Length attribute gives 0, and a missing Key gives null.
            resx.Length = GetAttributeValue<long>(node, "Length");
            resx.Key = GetAttributeValue<string>(node, "Key");
            resx.Alternate = alternate;

            resx.Uri = new Uri(value);

            string directory = Path.GetDirectoryName(resx.Uri.AbsolutePath);

            resx.Path = string.Format("{0}{1}", manifestHelper.DataPath, directory);

            resx.Type = type;
            resx.SourceFileName = source;

            // The extension check is case-sensitive, so only a lowercase .ifd overrides the type
            // passed in.
            if (Path.GetExtension(resx.Uri.AbsolutePath) == ".ifd")
            {
                resx.Type = "ifd";
            }

            // Duplicates are matched on Path and FileName ignoring case, and the entry already in
            // the list wins. For example, an alternate with the same name and directory as its
            // primary value is dropped.
            ExperienceResourceFile exist = manifestHelper.Files.FirstOrDefault(x => x.Path.ToLower() == resx.Path.ToLower() && x.FileName.ToLower() == resx.FileName.ToLower());

            if (exist != null)
            {
                return;
            }

            manifestHelper.Files.Add(resx);
        }

        /// <summary>
        /// Returns true only for a non-empty extension without spaces. For example, "a/b.png" gives
        /// ".png" and true, "folder" gives "" and false, "v1. final" gives ". final" and false, and
        /// null gives false.
        /// </summary>
        private static bool IsFile(string value)
        {
            string ext = Path.GetExtension(value);

            if (ext == null)
            {
                return false;
            }

            if (ext.Contains(" "))
            {
                return false;
            }

            if (ext.Length > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every failure returns default(T): a null node, a missing attribute (its Value access
        /// throws), or a value that cannot be converted. That default is null for string, 0 for int
        /// and long, and DateTime.MinValue for dates. Convert.ChangeType parses using the current
        /// culture.
        /// </summary>
        static T GetAttributeValue<T>(XmlNode node, string attribute)
        {
            try
            {
                return (T)Convert.ChangeType(node.Attributes[attribute].Value, typeof(T));
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// IfxContent holds the reparsed document's InnerXml rather than the input string. DataPath
        /// is fixed to "./Files", so every Path starts with it. The Id is the file name without its
        /// extension.
        /// </summary>
        public static Experience ExtractCmsManifest(string xml, string filename)
        {
            Experience experience = new Experience();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            experience.IfxContent = doc.InnerXml;
            experience.DataPath = "./Files";
            experience.Name = filename;
            experience.ApiNumber = -1;
            experience.Id = Path.GetFileNameWithoutExtension(filename);
            experience.Snapshot = null;
            // MinValue is kept here, whereas ExtractManifest replaces a MinValue date with the
            // current UTC time.
            experience.LastModificationDate = DateTime.MinValue;

            XmlNode ressources = doc.SelectSingleNode("Resources");

            if (ressources != null)
            {
                foreach (XmlNode node in ressources.ChildNodes)
                {
                    string type = GetAttributeValue<string>(node, "Type");

                    if (type == "uri")
                    {
                        // Only uri-typed entries are added, and their value is the element text
                        // rather than a DefaultValue attribute. Each must be an absolute URI, or
                        // AddFileRessource throws.
                        AddFileRessource(experience, node, node.InnerText, type, false, null);

                    }

                }
            }

            experience.Files.Sort();
            return experience;
        }

        public static string GetCMSDictionaryId(string dicoContent)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(dicoContent);
            // Matches only a root element named CMS. The result is null when the root differs or
            // the Key attribute is absent.
            XmlNode presentationNode = doc.SelectSingleNode("CMS");

            return GetAttributeValue<string>(presentationNode, "Key");
        }
    }
}
