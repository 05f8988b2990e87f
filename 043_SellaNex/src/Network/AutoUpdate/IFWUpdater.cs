/*
 * Hands an installer to a Windows service: Run writes an XML command file, then sends the service
 * a custom command with the same number. Before writing, Run fills an UpdaterConfig with the
 * install details, the calling process's name, id and path, a SHA-1 hash of the installer, and a
 * Key derived from those fields. The static folder fields are computed once, on first use of the
 * class, and shared by every call.
 */
using System;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Diagnostics;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Security.Cryptography;


namespace SellaNex.Network.AutoUpdate
{
    /// <summary>
    /// Manage updater functions (install new version)
    /// </summary>
    public class IFWUpdater
    {
        /// <summary>
        /// Both values fall in the 128 to 255 range that Windows allows for custom service control
        /// commands.
        /// </summary>
        private enum IFWUpdaterCommand
        {
            TelvefenPresentationPlayer = 128,
            TelvefenPresentationComposer = 129,

        }

        [Serializable()]
        public class UpdaterConfig
        {
            public string Version { get; set; }
            public DateTime Date { get; set; }
            public int InstallCommand { get; set; }
            public string InstallFilename { get; set; }
            public string InstallArguments { get; set; }
            public string InstallHash { get; set; }
            public string ProcessFileName { get; set; }
            public string ProcessName { get; set; }
            public int ProcessID { get; set; }
            private bool processKill;
            public bool ProcessKill
            {
                get { return processKill; }
                set { processKill = value; }
            }
            public int UpdateId { get; set; }
            public string Key { get; set; }

            /// <summary>
            /// Joins the install and process fields with '|' in a fixed order, leaving out Version,
            /// Date, UpdateId and Key. The Key is derived from this string, so changing the order
            /// or the set of fields changes every Key.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}",
                    InstallFilename,
                    InstallHash,
                    InstallArguments,
                    InstallCommand,
                    ProcessFileName,
                    ProcessName,
                    ProcessID,
                    ProcessKill);
            }
        }

        private static string Version = "1.0";
        private static string ServiceName = "TelveFenPlayerAgent";
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above
        /// ServiceCommandFolder, which combines it. With CommonApplicationData at C:\ProgramData,
        /// ServiceCommandFolder becomes C:\ProgramData\SellaNex\TelveFen5\Agent\Command.
        /// </summary>
        private static string ServiceInstallFolder = FindServiceInstallFolder();
        private static string ServiceCommandFolder = Path.Combine(ServiceInstallFolder, "Command");

        private static string FindServiceInstallFolder()
        {
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            return string.Format("{0}\\SellaNex\\TelveFen5\\{1}", folder, "Agent");
        }

        /// <summary>
        /// Calculate the key from the content
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private static string CalculateHashKey(string content)
        {
            // ASCII encoding turns any non-ASCII character into '?' before hashing. The first 8
            // hash bytes then serve as both the RC2 key and the IV, so a hash shorter than 8 bytes
            // makes Array.Copy throw.
            var hash = Helpers.IFWHashHelper.GetHash(Encoding.ASCII.GetBytes(content));

            var key = new byte[8];
            Array.Copy(hash, key, 8);

            using (var crypto = new RC2CryptoServiceProvider())
            {
                crypto.Key = key;
                crypto.IV = key;

                var encryptor = crypto.CreateEncryptor(crypto.Key, crypto.IV);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream crypta = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (BinaryWriter sw = new BinaryWriter(crypta))
                        {
                            sw.Write(content);
                            return Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
            }
        }

        private static string CalculateHashFile(string filename)
        {
            using (var md5 = new SHA1Managed())
            {
                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    var sha = md5.ComputeHash(stream);
                    // SHA-1 gives 20 bytes, which BitConverter prints as dash-joined upper-case
                    // pairs; dropping the dashes leaves 40 hex characters.
                    return BitConverter.ToString(sha).Replace("-", "");
                }
            }
        }

        /// <summary>
        /// Install the new version with silent
        /// </summary>
        public static void Run(int command, string filename, string arguments = "", bool closeCurrentProcess = false)
        {
            if (!File.Exists(filename))
            {
                throw new Exception(filename + " does not exist !");
            }

            // The flags are appended with a leading space, so an empty argument list becomes "
            // QUIET AUTO_UPDATE UPDATER_SERVICE"; callers cannot leave them out.
            arguments += " QUIET AUTO_UPDATE UPDATER_SERVICE";

            // Create the command folder if not exist
            if (!new FileInfo(ServiceCommandFolder).Exists)
            {
                Directory.CreateDirectory(ServiceCommandFolder);
            }

            // Create the command file
            var path = String.Format("{0}\\{1}.xml", ServiceCommandFolder, command);

            // The path above uses the command number as the file name, e.g. 128.xml, so a later
            // Run with the same command overwrites that file.
            var updaterConfig = new UpdaterConfig()
            {
                Version = Version,
                Date = DateTime.Now,
                InstallFilename = filename,
                InstallArguments = arguments,
                InstallCommand = command,
                ProcessKill = closeCurrentProcess
            };

            using (Process process = Process.GetCurrentProcess())
            {
                updaterConfig.ProcessName = process.ProcessName;
                updaterConfig.ProcessID = process.Id;
                updaterConfig.ProcessFileName = process.MainModule.FileName;
            }

            // Save the file hash
            updaterConfig.InstallHash = CalculateHashFile(updaterConfig.InstallFilename);

            // Key must be set last, because ToString reads InstallHash and the process fields;
            // changing any of them afterwards would leave Key out of step with the saved values.
            updaterConfig.Key = CalculateHashKey(updaterConfig.ToString());

            var serializer = new XmlSerializer(typeof(UpdaterConfig));

            // StreamWriter replaces any existing file at this path, and the using block closes it,
            // so the XML is complete before the command is sent.
            using (var writer = new StreamWriter(path))
            {
                serializer.Serialize(writer, updaterConfig);
            }

            using(var sc = new ServiceController(ServiceName))
            {
                // If the service is missing or cannot take the command, ExecuteCommand throws to
                // the caller, after the command file has already been written.
                sc.ExecuteCommand(updaterConfig.InstallCommand);
            }
        }

        public static bool IsRunning {
            get
            {
                // Any failure, such as the service not being installed, yields false, as does
                // every status other than Running, including StartPending.
                try
                {
                    using (var sc = new ServiceController(ServiceName))
                    {
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public IFWUpdater()
        {
        }
    }
}
