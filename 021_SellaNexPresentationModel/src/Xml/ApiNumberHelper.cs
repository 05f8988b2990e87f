/*
 * Reads the ApiNumber attribute from the root Presentation element of a project file or signed
 * project, compares it with the model's API_NUMBER and maps API numbers to release strings. Both
 * readers fall back to 0 when the file is missing, has a wrong extension, or lacks an integer
 * ApiNumber on a Presentation root. IsValidApiNumber accepts any number up to API_NUMBER, so such
 * files count as compatible.
 */
using SellaNex.Common;
using SellaNex.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace SellaNex.Presentation.Model.Xml
{
    public static class ApiNumberHelper
    {
        /// <summary>
        /// Release string per API number; 8 and 9 both map to "4.5", so the table can't be inverted
        /// uniquely.
        /// </summary>
        private static Dictionary<int, string> VERSIONS = new Dictionary<int, string>() {
            { 0, "3.1" },
            { 1, "3.5" },
            { 2, "3.6" },
            { 3, "3.7" },
            { 4, "3.8" },
            { 5, "4.0" },
            { 6, "4.2" },
            { 7, "4.3" },
            { 8, "4.5" },
            { 9, "4.5" },
            { 10, "4.6" },
            { 11, "4.7" },
            { 12, "4.8" },
            { 13, "5.0" },
            { 14, "5.1" },
            { 15, "5.2" },
            { 16, "5.3" },
            { 17, "5.4" },
        };
        /// <summary>
        /// Highest API number this model accepts; GetCurrentReleaseNumber maps it through VERSIONS
        /// to "5.4".
        /// </summary>
        public const int API_NUMBER = 17;
        public const int JSON_API_NUMBER = 0;

        public static int GetApiNumber(string strXmlFilePath)
        {
            // Stays 0 when the file is missing, has a wrong extension, isn't well-formed XML (the
            // XmlException is swallowed), has another root name, or has no ApiNumber attribute;
            // Int32.TryParse also writes 0 when the value isn't an integer, e.g. ApiNumber="abc".
            int apiNumber = 0;
            if (File.Exists(strXmlFilePath) && ConfigurationParser.IsValidExtension(strXmlFilePath))
            {
                try
                {
                    XDocument xDoc;
                    using (XmlReader reader = XmlReader.Create(strXmlFilePath))
                    {
                        xDoc = System.Xml.Linq.XDocument.Load(reader);
                        reader.Close();
                    }

                    if (xDoc.Root != null && xDoc.Root.Name == "Presentation")
                    {
                        System.Xml.Linq.XAttribute apiAttribute = xDoc.Root.Attribute("ApiNumber");

                        if (apiAttribute != null)
                        {
                            Int32.TryParse(apiAttribute.Value, out apiNumber);
                        }
                    }
                }
                catch (XmlException)
                {

                }
            }

            return apiNumber;
        }

        public static int GetApiNumber(IFWSignedXml signedProject)
        {
            int apiNumber = 0;

            if (signedProject == null)
                throw new ArgumentNullException("signedProject");

            // The document is already in memory, but the file at FilePath must still exist on disk
            // and carry an accepted extension, otherwise 0 is returned.
            if (File.Exists(signedProject.FilePath) && ConfigurationParser.IsValidExtension(signedProject.FilePath))
            {
                var xDoc = signedProject.Document;
                try
                {
                    if (xDoc.Root != null && xDoc.Root.Name == "Presentation")
                    {
                        var apiAttribute = xDoc.Root.Attribute("ApiNumber");

                        if (apiAttribute != null)
                        {
                            Int32.TryParse(apiAttribute.Value, out apiNumber);
                        }
                    }
                }
                catch (XmlException)
                {

                }
            }

            return apiNumber;
        }

        /// <summary>
        /// Check whether an xml file is still compatible with the current version of the model
        /// </summary>
        /// <param name="strXmlFilePath">The xml file to check</param>
        /// <returns>True if it is still compatible</returns>
        public static bool IsValidApiNumber(string strXmlFilePath)
        {
            // Example: ApiNumber="17" passes, "18" fails, and a file that yields 0 passes.
            return GetApiNumber(strXmlFilePath) <= API_NUMBER;
        }

        public static bool IsValidApiNumber(IFWSignedXml signedProject)
        {
            return GetApiNumber(signedProject) <= API_NUMBER;
        }

        public static string GetReleaseNumberFromApi(int apiNumber)
        {
            if (VERSIONS.ContainsKey(apiNumber))
            {
                return VERSIONS[apiNumber];
            }

            // Numbers outside the table, such as 18 or -1, give "unknown".
            return "unknown";
        }

        public static string GetCurrentReleaseNumber()
        {
            return GetReleaseNumberFromApi(API_NUMBER);
        }

        public static string GetCompleteReleaseNumber()
        {
            // Comes from the application details rather than from VERSIONS.
            return IFWApplicationDetails.ProductVersion;
        }
    }
}
