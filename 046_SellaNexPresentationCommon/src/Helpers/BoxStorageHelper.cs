using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Helpers;
using System.Xml.Serialization;
using SellaNex.IO;
using LandeRa;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.Common.Helpers
{
    /// <summary>
    /// Every lookup rereads the file system and host.db, so results reflect the current machine
    /// state rather than a cached value.
    /// </summary>
    public class BoxStorageHelper
    {
        /// <summary>
        /// Dropbox folders name depends from the operating system language
        /// </summary>
        private static readonly List<string> DROPBOX_APPS_FOLDER = new List<string>() { "Apps", "Applications", "Aplicaciones", "アプリ", "앱" };

        /// <summary>
        /// Check if the experience is in Dropbox folder,
        /// If dropbox folder is found, and the experience is in the Dropbox TelveFen folder, return Error_736.
        /// If dropbox folder is found, and the experience is elsewhere in dropbox folder, check if Dropbox is configured as a storage
        /// </summary>
        /// <param name="servicesLocator"></param>
        /// <param name="strPresentationPath"></param>
        /// <returns></returns>
        public static OpenProjectReturnCode CheckForDropboxPathInPresentation(IIFWServicesLocator servicesLocator, string strPresentationPath)
        {
            // A missing path or a machine without Dropbox both mean no Dropbox handling, so
            // opening continues normally.
            if (string.IsNullOrEmpty(strPresentationPath))
            {
                return OpenProjectReturnCode.Continue;
            }
            string strDropboxFolder = GetDropboxLocalDirectory(servicesLocator);
            if (string.IsNullOrEmpty(strDropboxFolder))
            {
                return OpenProjectReturnCode.Continue;
            }
            // This check must run before the general Dropbox test: the TelveFen folder lies
            // inside the Dropbox folder, so the broader check would otherwise return 734 or 735
            // instead of 736.
            if (IsExperienceInDropboxTelveFenFolder(servicesLocator, strPresentationPath))
            {
                return OpenProjectReturnCode.Error_736;
            }
            // Reached only when the project is under Dropbox but outside the TelveFen apps
            // folder; the result then depends on whether a Dropbox storage is configured.
            if (IFWFileHelper.IsPathIncluded(strDropboxFolder, strPresentationPath))
            {
                if (!IsDropboxConnectorConfigured(servicesLocator))
                {
                    return OpenProjectReturnCode.Error_734;
                }
                return OpenProjectReturnCode.Error_735;
            }

            return OpenProjectReturnCode.Continue;
        }

        /// <summary>
        /// search dropbox folder to retrieve Dropbox folder for the current user
        /// empty is not found
        /// </summary>
        /// <param name="servicesLocator"></param>
        /// <returns></returns>
        public static string GetDropboxLocalDirectory(IIFWServicesLocator servicesLocator)
        {
            try
            {
                string strAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!string.IsNullOrEmpty(strAppDataFolder))
                {
                    string hostDb = Path.Combine(strAppDataFolder, "Dropbox\\host.db");
                    if (!string.IsNullOrEmpty(hostDb) && File.Exists(hostDb))
                    {
                        string[] dropboxFile = File.ReadAllLines(hostDb);
                        if (dropboxFile != null && dropboxFile.Count() > 1)
                        {
                            // The second line of host.db is taken as Base64 of a UTF-8 path; the
                            // first line is skipped, so a file with fewer than two lines yields
                            // empty.
                            byte[] data = Convert.FromBase64String(dropboxFile[1]);
                            string dropboxPath = Encoding.UTF8.GetString(data);
                            // A decoded path that no longer exists on disk is treated as no
                            // Dropbox folder, so callers never get a stale location.
                            if (Directory.Exists(dropboxPath))
                            {
                                return dropboxPath;
                            }
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteWarningEntry(servicesLocator, "Error when trying to find dropbox folder : " + ex.Message, IFWLogPriority.High);
                return string.Empty;
            }
        }

        /// <summary>
        /// Get found Dropbox Applications Directory
        /// </summary>
        /// <param name="servicesLocator"></param>
        /// <returns></returns>
        public static string GetDropboxApplicationsDirectory(IIFWServicesLocator servicesLocator)
        {
            string strDropboxFolder = BoxStorageHelper.GetDropboxLocalDirectory(servicesLocator);
            if (!string.IsNullOrEmpty(strDropboxFolder))
            {
                // Names are tried in list order and the first existing folder wins, so if several
                // localized folders exist, the earlier entry is used.
                foreach (string strDropboxAppFolderName in DROPBOX_APPS_FOLDER)
                {
                    string strDropboxAppsFolderPath = Path.Combine(strDropboxFolder, strDropboxAppFolderName);
                    if (Directory.Exists(strDropboxAppsFolderPath))
                    {
                        return strDropboxAppsFolderPath;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get found Dropbox TelveFen folder
        /// </summary>
        /// <param name="servicesLocator"></param>
        public static string GetDropboxTelveFenApplicationsDirectory(IIFWServicesLocator servicesLocator)
        {
            string strDropboxAppFolder = GetDropboxApplicationsDirectory(servicesLocator);
            if (!string.IsNullOrEmpty(strDropboxAppFolder))
            {
                // Empty unless both the apps folder and its TelveFen subfolder exist on disk.
                string strDropboxTelveFenApplicationsDirectory = Path.Combine(strDropboxAppFolder, "TelveFen");
                if (Directory.Exists(strDropboxTelveFenApplicationsDirectory))
                {
                    return strDropboxTelveFenApplicationsDirectory;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Check if the experience is in Dropbox TelveFen folder if present
        /// </summary>
        /// <param name="servicesLocator"></param>
        /// <param name="xpPath"></param>
        public static bool IsExperienceInDropboxTelveFenFolder(IIFWServicesLocator servicesLocator, string xpPath)
        {
            string strTelvefenDropboxFolder = GetDropboxTelveFenApplicationsDirectory(servicesLocator);
            // An absent TelveFen folder always counts as not included, so the path test never
            // runs against an empty root.
            return (!string.IsNullOrEmpty(strTelvefenDropboxFolder) && IFWFileHelper.IsPathIncluded(strTelvefenDropboxFolder, xpPath));
        }

        /// <summary>
        /// True when any configured storage is named Dropbox, compared case-insensitively; a
        /// missing configuration or storage list counts as not configured.
        /// </summary>
        public static bool IsDropboxConnectorConfigured(IIFWServicesLocator refServicesLocator)
        {
            TelveFenMCConfiguration config = TelveFenMCHelper.GetMCConfiguration(refServicesLocator, false);
            if (config != null && config.Storages != null)
            {
                foreach (TelveFenMCStorage stor in config.Storages)
                {
                    if ("Dropbox".Equals(stor.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public BoxStorageHelper()
        {

        }
    }
}
