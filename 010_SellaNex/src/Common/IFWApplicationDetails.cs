/*
 * Reports details about the running application and the machine. The product properties read
 * assembly-level attributes from the entry assembly and keep the result in static fields, which
 * are returned as they stand when there is no entry assembly. Most properties re-read the
 * attributes on every get, but ProductCodeName reads only while its field still holds the
 * placeholder text. The OS methods rely on Environment, while CPUName and VideoControllerName run
 * WMI queries through System.Management on every call.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Management;

namespace SellaNex.Common
{
    /// <summary>
    /// Static class which defines some methods to get informations from assembly (customAttribute in assembly info)
    /// and infos details from the PC.
    /// </summary>
    public static class IFWApplicationDetails
    {
        /// <summary>
        /// These fields hold the last value read. A getter returns its field unchanged when no
        /// entry assembly exists, or when the assembly lacks the attribute, so a value read earlier
        /// stays in use.
        /// </summary>
        static string companyName = string.Empty;
        /// <summary>
        /// Returned only when no entry assembly is found, because ProductVersion otherwise
        /// overwrites it on each call.
        /// </summary>
        static string productVersion = "0.0.0.0";
        /// <summary>
        /// This text is both the default result and the marker that ProductCodeName checks to
        /// decide whether the attribute still has to be read.
        /// </summary>
        static string productCodeName = "CODENAME not set";
        static string productFamily = string.Empty;
        static string productName = string.Empty;
        static string copyRightsDetail = string.Empty;
        static string productTitle = string.Empty;
        static string productDescription = string.Empty;

        /// <summary>
        /// The company name where the assembly has been delivered
        /// </summary>
        public static string CompanyName
        {
            get
            {

                // When there is no entry assembly, all lookups are skipped and the cached field is
                // returned.
                Assembly executingApplication = Assembly.GetEntryAssembly();

                if (executingApplication != null)
                {
                    // Only the first matching attribute is used.
                    object[] attributes = executingApplication.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);

                    if (attributes != null && attributes.Length > 0)
                    {
                        companyName = ((AssemblyCompanyAttribute)attributes[0]).Company;
                    }
                    // A null Company is normalised to an empty string, so callers never receive
                    // null from this property.
                    if (string.IsNullOrEmpty(companyName))
                    {
                        companyName = string.Empty;
                    }
                }

                return companyName;
            }
        }

        /// <summary>
        /// The product version of the assembly
        /// </summary>
        public static string ProductVersion
        {
            get
            {
                Assembly executingApplication = Assembly.GetEntryAssembly();

                if (executingApplication != null)
                {
                    // The version comes from the assembly name rather than from an attribute, so
                    // every assembly has one to report.
                    productVersion = executingApplication.GetName().Version.ToString();
                }

                return productVersion;
            }
        }

        /// <summary>
        /// The ProductCodeName of the assembly
        /// </summary>
        public static string ProductCodeName
        {
            get
            {
                // Once a non-null value other than the placeholder is stored, the lookup is never
                // repeated for the rest of the process. A null InformationalVersion leaves the
                // field null, and the next get tries the lookup again.
                if (productCodeName == null || productCodeName == "CODENAME not set")
                {
                    Assembly executingApplication = Assembly.GetEntryAssembly();

                    if (executingApplication != null)
                    {
                       
                        object[] attributes = executingApplication.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

                        if (attributes != null && attributes.Length > 0)
                        {
                            // The informational version string is what this property reports as
                            // the code name.
                            productCodeName = ((AssemblyInformationalVersionAttribute)attributes[0]).InformationalVersion;
                        }
                    }
                }

                return productCodeName;
            }
        }

        /// <summary>
        /// The ProductFamily of the assembly
        /// </summary>
        public static string ProductFamily
        {
            get
            {
                Assembly executingApplication = Assembly.GetEntryAssembly();

                if (executingApplication != null)
                {
                    // The family is taken from the default alias attribute.
                    object[] attributes = executingApplication.GetCustomAttributes(typeof(AssemblyDefaultAliasAttribute), false);

                    if (attributes != null && attributes.Length > 0)
                    {
                        productFamily = ((AssemblyDefaultAliasAttribute)attributes[0]).DefaultAlias;
                    }

                    // A null DefaultAlias is normalised to an empty string, as the other attribute
                    // properties do.
                    if (string.IsNullOrEmpty(productFamily))
                    {
                        productFamily = string.Empty;
                    }
                }

                return productFamily;
            }
        }

        /// <summary>
        /// The product name
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly executingApplication = Assembly.GetEntryAssembly();

                if (executingApplication != null)
                {
                    object[] attributes = executingApplication.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                    if (attributes != null && attributes.Length > 0)
                    {
                        productName = ((AssemblyProductAttribute)attributes[0]).Product;
                    }
                    if (string.IsNullOrEmpty(productName))
                    {
                        productName = string.Empty;
                    }
                }

                return productName;
            }
        }

        /// <summary>
        /// The copyRights detail of the assembly 
        /// </summary>
        public static string CopyRightsDetail
        {
            get
            {
                Assembly executingApplication = Assembly.GetEntryAssembly();

                if (executingApplication != null)
                {
                    object[] attributes = executingApplication.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                    if (attributes != null && attributes.Length > 0)
                    {
                        copyRightsDetail = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                    }

                    if (string.IsNullOrEmpty(copyRightsDetail))
                    {
                        copyRightsDetail = string.Empty;
                    }
                }

                return copyRightsDetail;
            }
        }

        /// <summary>
        /// The product title of the assembly
        /// </summary>
        public static string ProductTitle
        {
            get
            {
                Assembly executingApplication = Assembly.GetEntryAssembly();

                if (executingApplication != null)
                {
                    object[] attributes = executingApplication.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

                    if (attributes != null && attributes.Length > 0)
                    {
                        productTitle = ((AssemblyTitleAttribute)attributes[0]).Title;
                    }
                    if (string.IsNullOrEmpty(productTitle))
                    {
                        productTitle = string.Empty;
                    }
                }

                return productTitle;
            }
        }

        /// <summary>
        /// The product description of the assembly
        /// </summary>
        public static string ProductDescription
        {
            get
            {
                Assembly executingApplication = Assembly.GetEntryAssembly();

                if (executingApplication != null)
                {
                    object[] attributes = executingApplication.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

                    if (attributes != null && attributes.Length > 0)
                    {
                        productDescription = ((AssemblyDescriptionAttribute)attributes[0]).Description;
                    }

                    // A null Description is normalised to an empty string.
                    if (string.IsNullOrEmpty(productDescription))
                    {
                        productDescription = string.Empty;
                    }
                }

                return productDescription;
            }
        }

        /// <summary>
        /// The os name  
        /// </summary>
        /// <returns>The Os name if known, return "Unknown" if not</returns>
        public static string GetOSName()
        {
            OperatingSystem os = Environment.OSVersion;
            // This value is kept for any platform or version the switches below do not match. The
            // version string is still appended at the end.
            string osName = "Unknown";

            switch (os.Platform)
            {
                case PlatformID.Win32Windows:
                    // On the Win32Windows platform the minor version picks the name: 0, 10 and 90
                    // are matched, and any other minor stays "Unknown".
                    switch (os.Version.Minor)
                    {
                        case 0:
                            osName = "Windows 95";
                            break;
                        case 10:
                            osName = "Windows 98";
                            break;
                        case 90:
                            osName = "Windows ME";
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    // On Win32NT the major version picks the family. Majors 5 and 6 are narrowed
                    // further by the minor version, and a major such as 10 stays "Unknown".
                    switch (os.Version.Major)
                    {
                        case 3:
                            osName = "Windws NT 3.51";
                            break;
                        case 4:
                            osName = "Windows NT 4";
                            break;
                        case 5:
                            // A major of 5 with a minor above 2 matches none of the branches and
                            // keeps "Unknown".
                            if (os.Version.Minor == 0) osName = "Windows 2000";
                            else if (os.Version.Minor == 1) osName = "Windows XP";
                            else if (os.Version.Minor == 2) osName = "Windows Server 2003";
                            break;
                        case 6:
                            // For major 6, any minor other than 0 or 1 keeps this name. For
                            // example, 6.2 and 6.3 also report Vista.
                            osName = "Windows Vista"; // default
                            if (os.Version.Minor == 0) osName = "Windows Vista";
                            else if (os.Version.Minor == 1) osName = "Windows 7";
                            break;
                    }
                    break;
                default:
                    break;
            }
            // The name and the full version are joined. For example, Win32NT 6.1.7601.65536 gives
            // "Windows 7, 6.1.7601.65536".
            return osName + ", " + os.Version.ToString();
        }

        /// <summary>
        /// the os bits 
        /// </summary>
        /// <returns>32bits or 64bits</returns>
        public static string GetOSBits()
        {
            string bits = "32bits";
            // Only the presence of this environment variable is tested, not its value. Its absence
            // leaves "32bits".
            if (Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null)
            {
                bits = "64bits";
            }
            return bits;
        }

        /// <summary>
        /// The CPU name
        /// </summary>
        public static string CPUName
        {
            get
            {
                // The WMI query runs on every get, and nothing is cached.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Processor");

                string retString = "";
                // The loop breaks after the first processor. With no results, the empty string is
                // returned.
                foreach (ManagementObject obj in searcher.Get())
                {
                    // When the Name value cannot be read or is null, ToString throws, and the
                    // catch falls back to the object's own string form.
                    try
                    {
                        retString = obj["Name"].ToString();
                        break;
                    }
                    catch
                    {
                        retString = obj.ToString();
                        break;
                    }
                }
                return retString;
            }
        }

        /// <summary>
        /// The Video CPU name
        /// </summary>
        public static string VideoControllerName
        {
            get
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_VideoController");

                string retString = "";
                foreach (ManagementObject obj in searcher.Get())
                {
                    // The same fallback to the object's string form applies when the Name value
                    // cannot be read.
                    try
                    {
                        retString = obj["Name"].ToString();
                    }
                    catch
                    {
                        retString = obj.ToString();
                    }
                    // The properties are scanned by name for DriverVersion, and its value is
                    // appended after the name. For example, a name "X" and a version "1.0" give
                    // "X, Driver Version:1.0".
                    foreach (PropertyData pd in obj.Properties)
                    {
                        if (pd.Name == "DriverVersion")
                        {
                            retString += ", Driver Version:" + pd.Value.ToString();
                            break;
                        }
                    }
                    // Only the first video controller is reported.
                    break;
                }
                return retString;
            }
        }
    }
}
