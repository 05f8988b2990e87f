/*
 * Picks, once per process, the path of the input device configuration file and exposes it through
 * the INSTANCE singleton. If the file exists in the shared ProgramData location under the company,
 * product family and product names, that path wins. Otherwise the path falls back to the folder
 * holding the executing assembly, without checking that the file exists there.
 */
using System;
using System.IO;
using System.Reflection;
using SellaNex.Common;

namespace SellaNex.Helpers
{
    public class IFWInputDeviceHelper
    {
        #region Public properties

        /// <summary>
        /// Built during type initialization, so the path is fixed at first use; files added or
        /// removed on disk later are not noticed.
        /// </summary>
        public static IFWInputDeviceHelper INSTANCE = new IFWInputDeviceHelper();
        
        public string ConfigurationFile { get; protected set; }

        #endregion

        #region Constructors

        private IFWInputDeviceHelper()
        {
            InitConfigurationFile();
        }

        #endregion

        #region Private methods

        private void InitConfigurationFile()
        {
            // Trying to get the configuration from ProgramData folder
            string strConfigFileFromPD =
                Path.GetFullPath
                    (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        IFWApplicationDetails.CompanyName, IFWApplicationDetails.ProductFamily,
                        IFWApplicationDetails.ProductName, DEFAULT_CONFIGURATION_FILE));
            
            if (File.Exists(strConfigFileFromPD))
                ConfigurationFile = strConfigFileFromPD;
            else
            {
                // Getting the directory where is living the current application
                var assemblyCodeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder Uri = new UriBuilder(assemblyCodeBase);
                // CodeBase is a file URI whose path is percent-escaped, so it is unescaped before
                // use; a folder such as 'My Apps' would otherwise read 'My%20Apps'.
                string strPath = System.Uri.UnescapeDataString(Uri.Path);
                string strFullDirectoryPath = Path.GetDirectoryName(strPath);
                ConfigurationFile = Path.Combine(strFullDirectoryPath, DEFAULT_CONFIGURATION_FILE);
            }

        }

        #endregion


        #region Private constants
        private const string DEFAULT_CONFIGURATION_FILE = "inputdevicesconfiguration.xml";
        #endregion
    }
}
