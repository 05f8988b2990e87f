/*
 * Locates and creates the CMS files kept in a CMS folder below the runtime data folder, whose path
 * is built from the runtime service's RuntimeLocalPath and RuntimeDataPath. In that folder,
 * current.txt holds the current configuration ID, <ID>.xml holds each configuration and dico.xml
 * is the structure definition. Every method that reads the runtime paths logs a high-priority
 * warning and returns null when either path is empty. CreateEmptyCMSDictionary ensures the folder
 * exists, creates dico.xml through CreateEmptyCMSStructureFile, and returns a data-relative
 * DataUriValueModel that GetFileFromProperty can turn back into a full path.
 */
using System;
using System.Linq;
using SellaNex.Presentation.Model.Xml;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Helpers;
using System.IO;
using SellaNex.IO;
using SellaNex.Presentation.Model.Uris;

namespace SellaNex.Presentation.Model.Xml
{
    public class CMSHelper
    {
        public const string CMS_Folder = "CMS";
        public const string Current_Configuration_File_Name = "current.txt";
        public const string CMS_Structure_Definition_File_Name = "dico.xml";

        public static string GetFileFromProperty(IIFWServicesLocator refServicesLocator, PropertyValueModel refStructureDefinitionRelativePath)
        {

            // Only DataUriValueModel values are resolved; any other property value, or a resolved
            // file that doesn't exist, gives null.
            if (refStructureDefinitionRelativePath is DataUriValueModel)
            {
                // Gets Data Folder path from services locator
                DataUriValueModel dataUriValueModel = refStructureDefinitionRelativePath as DataUriValueModel;
                var dataPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                var basePath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;
                if (string.IsNullOrEmpty(dataPath) || string.IsNullOrEmpty(basePath))
                {
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get the full path for : "+dataUriValueModel.DataRelativePath, IFWLogPriority.High);
                    return null;
                }

                // Path.Combine joins the three parts, e.g. base "/app", data "Data" and relative
                // "CMS/dico.xml" give "/app/Data/CMS/dico.xml"; a rooted data or relative path
                // would discard the parts before it.
                string strDataUriPath = Path.Combine(basePath, dataPath, dataUriValueModel.DataRelativePath);
                if (File.Exists(strDataUriPath))
                {
                    return strDataUriPath;
                }
            }

            return null;
        }


        /// <summary>
        /// Inverse of the naming used by GetConfigurationFile: ".../CMS/abc.xml" gives "abc".
        /// </summary>
        public static string GetAssociatedCMSConfigurationID(FileInfo configurationFile)
        {
            return Path.GetFileNameWithoutExtension(configurationFile.FullName);
        }


        /// <summary>
        /// Returns the ID stored in current.txt, or null when there is no runtime service, either
        /// path is empty, or the file is missing and bCreateNewConfig is false.
        /// </summary>
        public static string GetCurrentCMSConfiguration(IIFWServicesLocator refServicesLocator, bool bCreateNewConfig = false)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                // Gets Data Folder path from services locator
                var dataPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                var basePath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;
                if (string.IsNullOrEmpty(dataPath) || string.IsNullOrEmpty(basePath))
                {
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get CMS configuration files !", IFWLogPriority.High);
                    return null;
                }

                // Get CMS directory
                string cmsPath = IFWFileHelper.GetAbsolutePath(Path.Combine(basePath, dataPath, CMS_Folder, Current_Configuration_File_Name));
                if (File.Exists(cmsPath))
                {
                    // The whole file text is returned as is, without trimming, so any trailing
                    // newline becomes part of the ID.
                    return File.ReadAllText(cmsPath);
                }
                else if (bCreateNewConfig)
                {
                    // With bCreateNewConfig the CMS folder is created if needed, then current.txt
                    // is written with a new GUID string, which becomes the current configuration
                    // ID and is returned.
                    Directory.CreateDirectory(Path.GetDirectoryName(cmsPath));
                    // Create empty file !
                    var file = File.Create(cmsPath);

                    file.Close();

                    var configID = Guid.NewGuid().ToString();

                    File.WriteAllText(cmsPath, configID);

                    return configID;
                }
            }

            return null;
        }


        /// <summary>
        /// Returns the path of &lt;strConfigID&gt;.xml in the CMS folder, or null when it is
        /// missing and bCreateNewFile is false.
        /// </summary>
        public static string GetConfigurationFile(IIFWServicesLocator refServicesLocator, string strConfigID, bool bCreateNewFile = false)
        {

            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                // Gets Data Folder path from services locator
                var dataPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                var basePath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;
                if (string.IsNullOrEmpty(dataPath) || string.IsNullOrEmpty(basePath))
                {
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get CMS configuration files !", IFWLogPriority.High);
                    return null;
                }

                // Get CMS directory
                string cmsPath = IFWFileHelper.GetAbsolutePath(Path.Combine(basePath, dataPath, CMS_Folder, strConfigID + ".xml"));
                // When bCreateNewFile is set an empty file is created, but this method does not
                // create the CMS folder, so it must already exist or File.Create throws
                // DirectoryNotFoundException.
                if (File.Exists(cmsPath))
                {
                    return cmsPath;
                }
                else if (bCreateNewFile)
                {
                    // Create empty file !
                    var file = File.Create(cmsPath);

                    file.Close();

                    return cmsPath;
                }
            }

            return null;
        }

        public static PropertyValueModel CreateEmptyCMSDictionary(IIFWServicesLocator refServicesLocator)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                // Gets Data Folder path from services locator
                var dataPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                var basePath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;
                if (string.IsNullOrEmpty(dataPath) || string.IsNullOrEmpty(basePath))
                {
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to create new CMS configuration files !", IFWLogPriority.High);
                    return null;
                }

                // Create CMS folder if it doesn't exist
                string cmsPath = IFWFileHelper.GetAbsolutePath(Path.Combine(basePath, dataPath, CMS_Folder));
                // The folder must exist before CreateEmptyCMSStructureFile runs, since that method
                // creates dico.xml without creating its directory.
                if (!Directory.Exists(cmsPath))
                {
                    Directory.CreateDirectory(cmsPath);
                }

                // Create file dico.xml
                string strCreatedPath = CreateEmptyCMSStructureFile(refServicesLocator);

                // Create Data Uri from created file path
                string strDataBasePath = IFWFileHelper.GetAbsolutePath(Path.Combine(basePath, dataPath));
                Uri createdFile;
                // The created path becomes a data-relative URI only when it parses as an absolute
                // URI and lies inside the data folder; a null path from
                // CreateEmptyCMSStructureFile fails TryCreate and the method returns null.
                if (Uri.TryCreate(strCreatedPath, UriKind.Absolute, out createdFile)
                    && IFWFileHelper.IsPathIncluded(strDataBasePath, createdFile.LocalPath))
                {
                    Uri dataBase = new Uri(strDataBasePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar);
                    // Gives a path relative to the data folder. For example, base ".../Data" and
                    // file ".../Data/CMS/dico.xml" give "CMS/dico.xml", because a trailing
                    // separator is added to the base.
                    Uri fileUri = dataBase.MakeRelativeUri(createdFile);
                    DataUriValueModel dataUriValue = new DataUriValueModel();
                    // Stored as the data-relative path so that GetFileFromProperty, which combines
                    // base, data and relative paths, resolves it back to the created file.
                    dataUriValue.DataRelativePath = fileUri.OriginalString;

                    return dataUriValue;
                }
            }

            return null;
        }

        private static string CreateEmptyCMSStructureFile(IIFWServicesLocator refServicesLocator)
        {
            if (refServicesLocator.HasService<IIFWRuntimeService>())
            {
                // Gets Data Folder path from services locator
                var dataPath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeDataPath;
                var basePath = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;
                if (string.IsNullOrEmpty(dataPath) || string.IsNullOrEmpty(basePath))
                {
                    IFWLoggerHelper.WriteWarningEntry(refServicesLocator, "No Data Path set : unable to get CMS configuration files !", IFWLogPriority.High);
                    return null;
                }

                // Get CMS directory
                string cmsPath = IFWFileHelper.GetAbsolutePath(Path.Combine(basePath, dataPath, CMS_Folder, CMS_Structure_Definition_File_Name));
                // An existing dico.xml is left untouched and its path returned, so repeated calls
                // don't erase its content.
                if (!File.Exists(cmsPath))
                {
                    // Create empty file !
                    var file = File.Create(cmsPath);

                    file.Close();
                }

                return cmsPath;
            }

            return null;
        }
    }
}
