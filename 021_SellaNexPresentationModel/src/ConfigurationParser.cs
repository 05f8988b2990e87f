/*
 * Loads a presentation model from a configuration file on disk or from an already signed XML
 * project. Both Parse overloads first store the file's directory in the shared static
 * ConfigurationDirectoryPath. They then hand the work to an Xml.Deserializer that carries the
 * caller's services locator. The path overload also checks existence and extension, and logs a
 * high-priority warning before throwing on either failure.
 */
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.IO;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Cryptography;
using System.Linq;

namespace SellaNex.Presentation.Model
{
    public class ConfigurationParser
    {
        /// <summary>
        /// Static and shared by every caller: each Parse call overwrites it with the directory of
        /// the file being parsed, so it reflects only the most recent parse.
        /// </summary>
        public static string ConfigurationDirectoryPath { get; set; }
        public const string FILE_MAIN_EXTENSTION = ".ifx";
        public const string FILE_PLAY_EXTENSTION = ".ifxp";
        public static readonly string[] FILE_OLD_EXTENSIONS = { ".ip3" };

        public static PresentationModel Parse(IIFWServicesLocator refServicesLocator, string strFilePath)
        {
            // Existence is checked before the extension, so a missing file with a wrong extension
            // is reported as missing; a null or empty path also fails here and ends in
            // FileNotFoundException.
            if (File.Exists(strFilePath))
            {
                if (IsValidExtension(strFilePath))
                {
                    ConfigurationDirectoryPath = Path.GetDirectoryName(strFilePath);
                    var deserializer = new Xml.Deserializer() { ServicesLocator = refServicesLocator };
                    return deserializer.DeserializeFile(strFilePath, false);
                }
                else
                {
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "The file '" + strFilePath + "' hasn't a correct extension", IFWLogPriority.High);
                    throw new Exception("The file '" + strFilePath + "' hasn't a correct extension");
                }
            }
            else
            {
                IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "The file '" + strFilePath + "' doesn't exist", IFWLogPriority.High);
                throw new FileNotFoundException("The file '" + strFilePath + "' doesn't exist");
            }
        }

        public static PresentationModel Parse(IIFWServicesLocator refServicesLocator, IFWSignedXml refSignedProject, bool mergeLanguageResources = false)
        {
            // Unlike the path overload, this one checks neither the existence nor the extension of
            // FilePath before using it.
            ConfigurationDirectoryPath = Path.GetDirectoryName(refSignedProject.FilePath);
            var deserializer = new Xml.Deserializer() { ServicesLocator = refServicesLocator };
            return deserializer.DeserializeFile(refSignedProject, mergeLanguageResources);
        }

        public static bool IsValidExtension(string strFilePath)
        {
            // Path.GetExtension keeps the leading dot, so "Show.IFX" gives ".IFX", which is
            // lowered below to ".ifx" and accepted. "archive.ip3" passes through the old list, and
            // "notes" has no extension and is rejected here.
            string strFileExtension = Path.GetExtension(strFilePath);
            if (string.IsNullOrEmpty(strFileExtension))
            {
                return false;
            }

            strFileExtension = strFileExtension.ToLowerInvariant();

            if (strFileExtension == FILE_MAIN_EXTENSTION)
            {
                return true;
            }
            else if (strFileExtension == FILE_PLAY_EXTENSTION)
            {
                return true;
            }
            else if (FILE_OLD_EXTENSIONS.Contains(strFileExtension))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
