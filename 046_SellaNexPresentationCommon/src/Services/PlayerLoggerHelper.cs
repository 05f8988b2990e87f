/*
 * Turns an exception into a message an end user can read. For a ReflectionTypeLoadException, it
 * scans the types that did load for an assembly whose full name contains one of two markers, and
 * fills a template with that plug-in's display name and file product version. If no marker
 * matches, it fills the same template with the names of the missing types and files taken from the
 * loader exceptions. Any other exception is returned as its full ToString text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SellaNex.Presentation.Common.Services
{
    public static class PlayerLoggerHelper
    {
        /// <summary>
        /// Template with %VERSION% and %PLUGIN% placeholders; %PLUGIN% occurs twice, and
        /// String.Replace substitutes every occurrence.
        /// </summary>
        private const string BAD_PLUGIN_VERSION_ERROR_MESSAGE = "Version %VERSION% of the plug-in %PLUGIN% is incompatible with your current version of TelveFen. To run TelveFen you must first uninstall the plug-in. If you would like to use the %PLUGIN%, please contact Support at https://support.example/discussions with your request, supplying the version number of TelveFen you currently have installed. You can find this version number in the TelveFen menu item Help -> About TelveFen.";
        /// <summary>
        /// Template without %VERSION%, used when no version was read or when %PLUGIN% receives the
        /// list of missing names.
        /// </summary>
        private const string BAD_PLUGIN_VERSION_ERROR_MESSAGE_WITHOUT_VERSION = "The plug-in %PLUGIN% is incompatible with your current version of TelveFen. To run TelveFen you must first uninstall the plug-in. If you would like to use the %PLUGIN%, please contact Support at https://support.example/discussions with your request, supplying the version number of TelveFen you currently have installed. You can find this version number in the TelveFen menu item Help -> About TelveFen.";


        public static string GetEndUserReadableException(Exception e)
        {
            if (e is ReflectionTypeLoadException)
            {
                var reportedExceptions = e as ReflectionTypeLoadException;

                string sPluginName = null;
                string sPluginVersion = null;

                // Types holds null entries for types that failed to load, hence the null checks.
                // On each type the first marker is tested before the second, and break stops at
                // the first match.
                foreach (Type t in reportedExceptions.Types)
                {
                    if (t != null && t.Assembly.FullName.Contains("IMFW"))
                    {
                        sPluginName = "GIS and Position Tracking Extension";
                        // The version comes from the assembly file on disk at Assembly.Location,
                        // not from the assembly's own version attributes.
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(t.Assembly.Location);
                        sPluginVersion = fileVersionInfo.ProductVersion;
                        break;
                    }

                    if (t != null && t.Assembly.FullName.Contains("Kinect"))
                    {
                        sPluginName = "Kinect Extension";
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(t.Assembly.Location);
                        sPluginVersion = fileVersionInfo.ProductVersion;
                        break;
                    }
                }

                if (sPluginName != null)
                {
                    string sOutputErrorMessage;
                    // A null ProductVersion falls back to the template without a version instead
                    // of leaving the %VERSION% text in place.
                    if (sPluginVersion != null)
                    {
                        sOutputErrorMessage = BAD_PLUGIN_VERSION_ERROR_MESSAGE.Replace("%PLUGIN%", sPluginName);
                        sOutputErrorMessage = sOutputErrorMessage.Replace("%VERSION%", sPluginVersion);
                    }
                    else
                    {
                        sOutputErrorMessage = BAD_PLUGIN_VERSION_ERROR_MESSAGE_WITHOUT_VERSION.Replace("%PLUGIN%", sPluginName);
                    }
                    return sOutputErrorMessage;
                }
                else
                {
                    // Builds a comma-separated list: a TypeLoadException for type A followed by a
                    // FileNotFoundException for B.dll gives "A, B.dll". Other loader exception
                    // types are skipped, so with none matching, %PLUGIN% is replaced by an empty
                    // string.
                    string sMissing = "";
                    foreach (Exception exception in reportedExceptions.LoaderExceptions)
                    {
                        if (exception is TypeLoadException)
                        {
                            if (sMissing.Length > 0)
                            {
                                sMissing += ", ";
                            }
                            sMissing += ((TypeLoadException)exception).TypeName;
                        }
                        if (exception is FileNotFoundException)
                        {
                            if (sMissing.Length > 0)
                            {
                                sMissing += ", ";
                            }
                            sMissing += ((FileNotFoundException)exception).FileName;
                        }
                    }
                    return BAD_PLUGIN_VERSION_ERROR_MESSAGE_WITHOUT_VERSION.Replace("%PLUGIN%", sMissing);
                }
            }
            else
            {
                // ToString includes the exception type, message and stack trace.
                return e.ToString();
            }
        }    
    }
}
