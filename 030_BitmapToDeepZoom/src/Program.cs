/*
 * Converts one bitmap file into a Deep Zoom image from the command line, returning 0 on success
 * and 1 on failure. Main hooks a crash logger, attaches to the parent's console and resolves the
 * crash log path before it reads, validates and then converts. The static fields are the shared
 * state: ReadArgs fills the paths and parent id, CheckArgs rewrites the paths to absolute ones,
 * and a failure in CheckArgs or CreateDeepZoomFile sets the exit code and writes a crash log
 * entry.
 */
using System;
using Microsoft.DeepZoomTools;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization.Json;
using SellaNex.IO;
using SellaNex.Helpers;


namespace BitmapToDeepZoom
{
    public class BitmapToDeepZoom
    {
        #region Consts & constants
        private const string c_strUSAGE = "Usage : BitmapToDeepZoom -source BitmapFile -destination DZIFile [-parentid ParentId]\nExemple : \nBitmapToDeepZoom -source c:\\MyDoc\\MyPicture.jpg -destination :\\MyDoc\\DeepZoom\\MyPicture.dzi";
        private const string c_strOPTION_CHAR = @"-";

        /// <summary>
        /// Passing -1 to AttachConsole selects the console of the parent process.
        /// </summary>
        private const Int32 c_nATTACH_PARENT_PROCESS = -1;
        #endregion

        #region private members

        /// <summary>
        /// Stays 0 when no usable -parentid value is given, and Main then skips watching a parent.
        /// </summary>
        private static int m_nParentProcessId;

        private static string m_strSourcePath = String.Empty;
        private static string m_strDestinationPath = String.Empty;

        /// <summary>
        /// Returned by Main; set to 1 by CheckArgs or CreateDeepZoomFile when they fail.
        /// </summary>
        private static int m_refExitCode = 0;
        private static bool m_bShutdownRequired = false;

        private static string CrashLogPath;
        #endregion

        #region used for redirection of the console outputs only 
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);
        #endregion

        #region static methods
        static int Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;

            // Attaching to the parent's console lets the Console.WriteLine messages appear in the
            // console this process was started from.
            AttachConsole(c_nATTACH_PARENT_PROCESS);

            // This must run before CheckArgs, because LogCrash writes nothing while CrashLogPath
            // is empty.
            CrashLogPath = Path.GetFullPath(Path.Combine(IFWFileHelper.GetPermanentTempDirectory("Logs"), "BitmapToDeepZoom.log"));

            ReadArgs(args);
            if (CheckArgs())
            {
                try
                {
                    // GetProcessById throws ArgumentException when no process has this id; the
                    // catch below prints the message and the conversion still runs.
                    if (m_nParentProcessId != 0)
                    {
                        Process parentProc = Process.GetProcessById(m_nParentProcessId);
                        parentProc.Exited += new EventHandler(OnParentProcessExited);
                    }
                }
                catch (ArgumentException aExc)
                {
                    Console.WriteLine(aExc.Message);
                }
                
                CreateDeepZoomFile();
            }

            return m_refExitCode;
        }

        private static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Removing the handler first means a later unhandled exception, including one raised
            // while logging, is not routed here again.
            AppDomain.CurrentDomain.UnhandledException -= OnCurrentDomainUnhandledException;

            var ex = (Exception)e.ExceptionObject;

            LogCrash(ex, null);
        }

        static void OnParentProcessExited(object sender, EventArgs e)
        {
            m_bShutdownRequired = true;
        }

        static bool CheckArgs()
        {
            try
            {
                if (String.IsNullOrEmpty(m_strSourcePath))
                {
                    String usage = "You must specify a source bitmap file.\n" + c_strUSAGE;
                    throw new InvalidOperationException(usage);
                }

                if (!String.IsNullOrEmpty(m_strSourcePath))
                {
                    m_strSourcePath = IFWFileHelper.GetAbsolutePath(m_strSourcePath);
                    // Turns percent escapes such as %20 back into characters, so the File.Exists
                    // check below uses the literal path.
                    m_strSourcePath = Uri.UnescapeDataString(m_strSourcePath);

                    if (!File.Exists(m_strSourcePath))
                    {
                        throw new FileNotFoundException("Error: the source path '" + m_strSourcePath + "' can't be found");
                    }
                }

                if (!String.IsNullOrEmpty(m_strDestinationPath))
                {
                    m_strDestinationPath = IFWFileHelper.GetAbsolutePath(m_strDestinationPath);
                    m_strDestinationPath = Uri.UnescapeDataString(m_strDestinationPath);
                }
                else
                {
                    // Without -destination the output goes next to the source, e.g.
                    // C:\MyDoc\MyPicture.jpg gives C:\MyDoc\MyPicture.dzi.
                    String strDirName = Path.GetDirectoryName(m_strSourcePath);
                    String strBitmapName = Path.GetFileNameWithoutExtension(m_strSourcePath);
                    m_strDestinationPath = strDirName + @"\" + strBitmapName + ".dzi";
                }

                return true;
            }
            catch (Exception e)
            {
                // Validation errors, including the usage text, are written to the crash log, not
                // to the console.
                LogCrash(e, m_strSourcePath);

                m_refExitCode = 1;
                return false;
            }
        }

        /// <summary>
        /// Option names match without regard to case. A value is taken only when a next argument
        /// exists and does not start with "-". For example, "-source -destination x.dzi" leaves the
        /// source empty and reads -destination on the next pass. Unknown dash options are skipped
        /// silently, and other bare words are reported as ignored.
        /// </summary>
        static void ReadArgs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(c_strOPTION_CHAR))//-
                {
                    if (args[i].ToLower() == "-source")
                    {
                        if ((i + 1) < args.Length && !args[i + 1].StartsWith(c_strOPTION_CHAR))
                            m_strSourcePath = args[++i];

                    }
                    else if (args[i].ToLower() == "-destination")
                    {
                        if ((i + 1) < args.Length && !args[i + 1].StartsWith(c_strOPTION_CHAR))
                            m_strDestinationPath = args[++i];
                    }
                    else if (args[i].ToLower() == "-parentid")
                    {
                        if ((i + 1) < args.Length && !args[i + 1].StartsWith(c_strOPTION_CHAR))
                            Int32.TryParse(args[++i], out m_nParentProcessId);
                    }
                }
                else
                {
                    Console.WriteLine("Argument " + args[i] + " ignored");
                }
            }
        }


        

        private static void CreateDeepZoomFile()
        {
            try
            {
                Stopwatch watch = new Stopwatch();

                ImageCreator creator = new ImageCreator();

                Console.WriteLine("Start conversion: " + m_strSourcePath);

                watch.Start();

                // Writes the Deep Zoom output to the destination path; the elapsed time is printed
                // in milliseconds.
                creator.Create(m_strSourcePath, m_strDestinationPath);

                watch.Stop();

                Console.WriteLine("Time elapsed: " + watch.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                LogCrash(e, m_strSourcePath);
                m_refExitCode = 1;
            }
        }


        #region private methods

        /// <summary>
        /// Builds crash information for the exception and, when a file path is given, puts a line
        /// naming that file in front of any existing details before archiving to CrashLogPath. The
        /// unhandled-exception handler passes null, so its entries carry no file line.
        /// </summary>
        private static void LogCrash(Exception ex, string bitmapFilePath)
        {
            if (!string.IsNullOrWhiteSpace(CrashLogPath))
            {
                var infos = IFWCrashLogHelper.GenerateCrashInformationsFor(null, ex);

                if (!string.IsNullOrWhiteSpace(bitmapFilePath))
                {
                    var details = infos.Details;
                    infos.Details = $"BitmapToDeepZoom crashed while proccessing file : '{bitmapFilePath}'.";
                    if (!string.IsNullOrWhiteSpace(details))
                        infos.Details = infos.Details + "\n" + details;
                }
                IFWCrashLogHelper.ArchiveLog(CrashLogPath, infos);
            }
        }

        #endregion //private methods


        #endregion //static methods
    }
}
