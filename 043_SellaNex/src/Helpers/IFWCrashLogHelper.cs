/*
 * Builds crash records from an exception and the running machine, saves each as a standalone XML
 * file, reads such files back, deletes them, and appends entries to an archive XML file that holds
 * many records. GenerateCrashInformationsFor fills an IFWCrashInformations, WriteLog turns it into
 * XML through CreateCrashLogNode, saves it and then raises ApplicationCrashed. ReadLog looks up
 * the very element and attribute names that CreateCrashLogNode writes, so the two must be changed
 * together. ArchiveLog reuses the same node builder under a CrashLogs root, so archived entries
 * have the same shape as single logs.
 */
using System.Diagnostics;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Xml;
using SellaNex.Common;
using System.IO;
using System.Management;
using Microsoft.Win32;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Helpers
{      
    /// <summary>
    /// Helper for generate crash log and saving
    /// </summary>
    public static class IFWCrashLogHelper
    {
        /// <summary>
        /// Handlers receive the same crash information object that WriteLog has just saved, with
        /// LogFile already set to the saved path.
        /// </summary>
        public delegate void ApplicationCrashedEventHandler(IFWCrashInformations crashInfos);
        
        /// <summary>
        /// Static event, raised only by WriteLog and only after the file was saved; nothing in this
        /// class removes handlers, so a subscriber stays attached for the life of the process.
        /// </summary>
        public static event ApplicationCrashedEventHandler ApplicationCrashed;


        /// <summary>
        /// Write crash log on the disk
        /// </summary>
        /// <param name="crashInfos">Crash info's</param>
        public static void WriteLog(IIFWServicesLocator refServicesLocator, string strCrashLogPath, IFWCrashInformations crashInfos)
        {
            // CreateCrashLogNode writes no LogFile element, so this path reaches only the
            // in-memory object handed to event handlers; ReadLog restores it from the path it is
            // given instead.
            crashInfos.LogFile = strCrashLogPath;

            XmlDocument xmlRes = new XmlDocument();
            // A single-record log has CrashLog as its document element, which ReadLog relies on
            // when reading the Id and Type attributes.
            xmlRes.AppendChild(CreateCrashLogNode(xmlRes, crashInfos));

            // Create directory if the path doesn't not exist
            var strFolderPath = Path.GetDirectoryName(strCrashLogPath);
            // GetDirectoryName gives an empty string for a bare file name, so such a log goes to
            // the current directory without creating anything; Directory.CreateDirectory does
            // nothing harmful when the folder already exists.
            if (!string.IsNullOrEmpty(strFolderPath) && !File.Exists(strFolderPath))
            {
                Directory.CreateDirectory(strFolderPath);
            }

            // Overwrites any existing file at this path; an exception here leaves WriteLog before
            // the event, so handlers are not told about an unsaved log.
            xmlRes.Save(strCrashLogPath);

            // Throw crashed event
            if (ApplicationCrashed != null)
            {
                // Handlers run synchronously on the calling thread, and an exception from one of
                // them escapes WriteLog even though the file is already on disk.
                ApplicationCrashed(crashInfos);
            }
        }

        /// <summary>
        /// Generate crash infos for the given exception
        /// </summary>
        /// <param name="refServicesLocator">Services for log</param>
        /// <param name="ex">Exception</param>
        /// <returns>Crash infos of the given exception</returns>
        public static IFWCrashInformations GenerateCrashInformationsFor(IIFWServicesLocator refServicesLocator, Exception ex)
        {
            // create new crash info object, fill it and return it
            var crashInfos = new IFWCrashInformations {Id = Guid.NewGuid(), Exception = FormatException(ex), CrashType = IFWCrashType.Fatal};

            crashInfos.ProductName = IFWApplicationDetails.ProductName;
            crashInfos.ProductVersion = IFWApplicationDetails.ProductVersion;
            // Describes the operating system's bitness, not the process's, so a 32-bit process on
            // a 64-bit system still reports "64 bits".
            crashInfos.SystemArch = Environment.Is64BitOperatingSystem ? "64 bits" : "32 bits";
            crashInfos.SystemVersion = Environment.OSVersion.ToString();
            crashInfos.ComputerName = Environment.MachineName;
            // Preset to an empty string so the record still has a value when the resource probe
            // below fails part way and its catch swallows the error.
            crashInfos.SystemInfos = "";

            crashInfos.CrashTime = DateTime.Now;
            // Uses the same timestamp stored in CrashTime, so the uptime matches the recorded
            // crash moment.
            var processUptime = crashInfos.CrashTime - Process.GetCurrentProcess().StartTime;
            // Whole seconds, truncated: an uptime of 90.7 s is 907,000,000 ticks, and dividing by
            // TicksPerSecond (10,000,000) gives 90.
            crashInfos.RunningTime = processUptime.Ticks / TimeSpan.TicksPerSecond;

            // The runtime service is optional: with no locator or no registration, RuntimeFile
            // stays null and is written as an empty element.
            if (refServicesLocator != null && refServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                crashInfos.RuntimeFile = refServicesLocator.Resolve<IIFWRuntimeService>().RuntimeFilePath;
            }

            // Getting .NET build and video controller name
            try
            {
                // Stays at this placeholder when the registry key is absent, so the summary below
                // always has a .NET entry.
                string netVersion = "<unknown>";

                //Detect .NET framework version
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    // OpenSubKey returns null when the key does not exist, which is the normal
                    // case on machines without that framework setup key.
                    if (ndpKey != null)
                    {
                        // If the Release value is missing, GetValue returns null and ToString
                        // throws; the catch below then drops the whole resource summary, leaving
                        // SystemInfos empty.
                        netVersion = ndpKey.GetValue("Release").ToString();
                    }
                }

                //Get PC ressources
                Microsoft.VisualBasic.Devices.ComputerInfo oComputIno = new Microsoft.VisualBasic.Devices.ComputerInfo();
                // AvailablePhysicalMemory is in bytes, so dividing by 1,048,576 gives whole
                // megabytes: 3,221,225,472 bytes becomes 3072.
                string memoryAvailable = Convert.ToUInt64(oComputIno.AvailablePhysicalMemory / (1024 * 1024)) + "Mb";
                // Private bytes of the crashing process itself, truncated to whole megabytes by
                // the two integer divisions.
                string memoryUse = (Process.GetCurrentProcess().PrivateMemorySize64 / 1024 / 1024) + " Mb";
                string totalPhysicalMemory = (oComputIno.TotalPhysicalMemory / (1024 * 1024)) + " Mb";
                // The CPU and video controller names are read from IFWApplicationDetails, so any
                // failure there also ends in the silent catch below.
                string CpuName = IFWApplicationDetails.CPUName;
                string VideoControllerName = IFWApplicationDetails.VideoControllerName;

                //Format ressources infomations
                crashInfos.SystemInfos = " CPU Name :" + CpuName + "| Memory available : " + memoryAvailable + "| Memory usage : " + memoryUse + "| Total physical memory : " + totalPhysicalMemory + "| Video Controller :" + VideoControllerName + "| .NET Build :" + netVersion + "| Date: " + DateTime.Now.ToShortDateString();
            }
            catch { }

            // return crash infos
            return crashInfos;
        }

        /// <summary>
        /// Format the string representation of the given exception
        /// </summary>
        /// <param name="ex">Exception to format</param>
        /// <returns>Formated string representation of the given exception</returns>
        public static string FormatException(Exception ex)
        {
            // The source line comes first, then ex.ToString(), which carries the exception type,
            // message, stack trace and inner exceptions.
            return "Source : " + ex.Source + "\r\n" + ex;
        }

        /// <summary>
        /// Create a crash log node from crash infos
        /// </summary>
        /// <param name="crashLogXml">XmlDocument the element will be attached to</param>
        /// <param name="crashInfos">Crash infos</param>
        /// <returns>Crash log node created</returns>
        private static XmlElement CreateCrashLogNode(XmlDocument crashLogXml, IFWCrashInformations crashInfos)
        {
            // create elements
            var crashLogNode = crashLogXml.CreateElement("CrashLog");
            // Guid.ToString uses the hyphenated form, which Guid.TryParse in ReadLog accepts.
            crashLogNode.SetAttribute("Id", crashInfos.Id.ToString());
            // Stored as the enum member name, which ReadLog parses back without regard to case.
            crashLogNode.SetAttribute("Type", crashInfos.CrashType.ToString());

            // Every element name used here is looked up with a matching //Name XPath in ReadLog;
            // renaming one silently leaves that field unset when the log is read.
            var node = crashLogXml.CreateElement("ProductName");
            node.InnerText = crashInfos.ProductName;
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("ProductVersion");
            node.InnerText = crashInfos.ProductVersion;
            crashLogNode.AppendChild(node);

            // A record that never got a crash time omits the element, and ReadLog then leaves
            // CrashTime at its default.
            if (crashInfos.CrashTime != default(DateTime))
            {
                node = crashLogXml.CreateElement("CrashTime");
                // The "o" round-trip format keeps full precision and the local offset, and ReadLog
                // parses it with the invariant culture.
                node.InnerText = crashInfos.CrashTime.ToString("o");
                crashLogNode.AppendChild(node);

            }

            node = crashLogXml.CreateElement("RunningTime");
            // Plain digits of a long, read back with long.Parse; a value ReadLog cannot parse
            // makes the whole read return null.
            node.InnerText = crashInfos.RunningTime.ToString();
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("SystemVersion");
            node.InnerText = crashInfos.SystemVersion;
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("SystemArch");
            node.InnerText = crashInfos.SystemArch;
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("ComputerName");
            node.InnerText = crashInfos.ComputerName;
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("RuntimeFile");
            node.InnerText = crashInfos.RuntimeFile;
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("Exception");
            node.InnerText = crashInfos.Exception;
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("SystemInfos");
            node.InnerText = crashInfos.SystemInfos;
            crashLogNode.AppendChild(node);

            node = crashLogXml.CreateElement("Details");
            node.InnerText = crashInfos.Details;
            crashLogNode.AppendChild(node);

            // The element belongs to crashLogXml and is not yet attached; callers must append it
            // to that same document.
            return crashLogNode;
        }

        /// <summary>
        /// Read crash log from the specified crash log path
        /// </summary>
        /// <param name="strCrashLogPath">Path to the crash log file</param>
        /// <returns>Crash log, or null if there was an error</returns>
        public static IFWCrashInformations ReadLog(string strCrashLogPath)
        {
            // A missing file yields null without throwing, the same result as an unreadable one.
            if (File.Exists(strCrashLogPath))
            {
                // Any failure while loading or parsing, such as malformed XML, a file with no root
                // or a non-numeric RunningTime, is swallowed and turns into a null result.
                try
                {
                    var crashInfos = new IFWCrashInformations();
                    crashInfos.LogFile = strCrashLogPath;

                    //Load Xml data
                    var xml = new XmlDocument();
                    // With no resolver, DTDs and external entities referenced by the file are not
                    // fetched while loading.
                    xml.XmlResolver = null;
                    xml.Load(strCrashLogPath);

                    //Read the log Id
                    var attr = xml.DocumentElement.GetAttributeNode("Id");
                    Guid id = Guid.Empty;
                    if (attr != null)
                    {
                        // TryParse leaves id as Guid.Empty when the text is not a GUID, which the
                        // next check treats like a missing attribute.
                        Guid.TryParse(attr.Value, out id);
                    }
                    if (id == Guid.Empty)
                    {
                        // A missing or bad Id gets a fresh GUID, so reading the same damaged file
                        // twice gives two different Ids.
                        id = Guid.NewGuid();
                    }
                    crashInfos.Id = id;

                    //Read crash type
                    attr = xml.DocumentElement.GetAttributeNode("Type");
                    IFWCrashType ctype = IFWCrashType.Undefined;
                    // A missing attribute keeps Undefined; a bad value is reset to Undefined
                    // because TryParse stores the default on failure. Case is ignored, so "fatal"
                    // reads as Fatal, and numeric text is accepted as well.
                    if (attr != null && !Enum.TryParse(attr.Value, true, out ctype))
                    {
                        ctype = IFWCrashType.Undefined;
                    }
                    crashInfos.CrashType = ctype;

                    //Read product name and version
                    var productNode = xml.SelectSingleNode("//ProductName");
                    // The //ProductName XPath matches anywhere in the document and takes the first
                    // match in document order, so element position does not matter.
                    if (productNode != null) crashInfos.ProductName = productNode.InnerText;

                    productNode = xml.SelectSingleNode("//ProductVersion");
                    if (productNode != null) crashInfos.ProductVersion = productNode.InnerText;

                    //Read system informations
                    var systemNode = xml.SelectSingleNode("//SystemVersion");
                    if (systemNode != null) crashInfos.SystemVersion = systemNode.InnerText;

                    systemNode = xml.SelectSingleNode("//SystemArch");
                    if (systemNode != null) crashInfos.SystemArch = systemNode.InnerText;

                    systemNode = xml.SelectSingleNode("//ComputerName");
                    if (systemNode != null) crashInfos.ComputerName = systemNode.InnerText;


                    //Read runtime file from which the log has been extracted
                    var runtimeFileNode = xml.SelectSingleNode("//RuntimeFile");
                    if (runtimeFileNode != null) crashInfos.RuntimeFile = runtimeFileNode.InnerText;

                    //Read exception
                    var exceptionNode = xml.SelectSingleNode("//Exception");
                    if (exceptionNode != null) crashInfos.Exception = exceptionNode.InnerText;

                    exceptionNode = xml.SelectSingleNode("//SystemInfos");
                    // SystemInfos is set to an empty string when absent, unlike the other text
                    // fields, which stay null.
                    if (exceptionNode != null) crashInfos.SystemInfos = exceptionNode.InnerText;
                    else crashInfos.SystemInfos = "";

                    //Read details
                    var detailsNode = xml.SelectSingleNode("//Details");
                    if (detailsNode != null) crashInfos.Details = detailsNode.InnerText;

                    //Read crash time
                    var crashTimeNode = xml.SelectSingleNode("//CrashTime");
                    DateTime crashTime;
                    // Absent or unparseable text leaves CrashTime at its default, matching what
                    // CreateCrashLogNode does for a default time.
                    if (crashTimeNode != null && DateTime.TryParse(crashTimeNode.InnerText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out crashTime))
                    {
                        crashInfos.CrashTime = crashTime;
                    }

                    //Read running time
                    var runningTimeNode = xml.SelectSingleNode("//RunningTime");
                    if (runningTimeNode != null)
                    {
                        // Unlike the other fields, this uses Parse rather than TryParse, so bad
                        // text throws and the catch discards the whole log.
                        crashInfos.RunningTime = long.Parse(runningTimeNode.InnerText);
                    }

                    return crashInfos;
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Remove crash log linked to the given app
        /// </summary>
        /// <param name="app">Application for which the crash log must be deleted</param>
        public static void RemoveLog(IFWApplication app)
        {
            // Delegates to the path overload, so the same missing-file and access rules apply.
            RemoveLog(app.CrashLogPath);
        }

        /// <summary>
        /// Remove crash log file for the given file path
        /// </summary>
        /// <param name="file">Crash log file</param>
        public static void RemoveLog(string file)
        {
            // Only access-denied errors are ignored; other IO errors, such as a file locked by
            // another process, reach the caller.
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Appends one crash record to an archive whose root is CrashLogs, creating the file on
        /// first use; failures here are logged rather than thrown.
        /// </summary>
        public static void ArchiveLog(string dstFile, IFWCrashInformations crashInfos)
        {
            try
            {
                var xml = new XmlDocument();
                xml.XmlResolver = null;
                XmlElement root = null;
                if (File.Exists(dstFile))
                {
                    try
                    {
                        xml.Load(dstFile);
                        root = xml.DocumentElement;
                        // A well-formed file with any other root is emptied and replaced, so its
                        // previous content is lost on the save below.
                        if (root != null && root.Name != "CrashLogs")
                        {
                            root = null;
                            xml.RemoveAll();
                        }
                    }
                    catch (XmlException)
                    {
                    }
                }
                // Reached for a new file, a file that failed to parse, or one just emptied; in
                // each case a fresh CrashLogs root is created.
                if (root == null)
                {
                    root = xml.CreateElement("CrashLogs");
                    xml.AppendChild(root);
                }

                root.AppendChild(CreateCrashLogNode(xml, crashInfos));

                // Rewrites the whole archive file each time, so it grows by one CrashLog element
                // per call.
                xml.Save(dstFile);
            }
            catch (Exception ex)
            {
                // The archiving error is logged first, then the crash text as a second entry, so
                // the crash details still reach the logger when the archive could not be written.
                IFWLoggerHelper.WriteErrorEntry(null, "Error archiving crash log", ex, IFWLogPriority.High);
                IFWLoggerHelper.WriteErrorEntry(null, "Original (crash) exception was " + crashInfos.Exception, IFWLogPriority.High);
            }
        }
    }    
}
