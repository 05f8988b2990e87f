/*
 * Converts XPS documents into one PNG file per page, for a single file, for every top-level .xps
 * file in a folder, or for both. Main reads and checks the command-line options into static
 * fields, then runs the rendering on a separate STA thread and waits for it to finish. The static
 * fields are the shared state between the parsing, checking and rendering steps. A flag set when
 * the optional parent process exits stops the work between pages and between files. Failures are
 * written to a crash log, and the exit code becomes 1 when argument checking or opening a document
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using SellaNex.Helpers;
using SellaNex.IO;

namespace XpsToBitmap
{
    public class XpsToBitmap
    {
        private const string OPTION_CHAR = "-";
        /// <summary>
        /// Shown in the messages thrown by CheckArgs when no XPS file or folder, or no thumbnail
        /// path, is given.
        /// </summary>
        private static string usage = "Usage : XpsToBitmap -xps XpsFile -xpsfolder FolderWithXpsToGenerate -thumbpath PathToSaveThumbs [-pages PagesNums] [-pagesuffix PagesSuffix] [-parentid ParentId]\n" +
                                        "\tExemple : \n" +
                                        "XpsToBitmap -xps c:\\MyDoc\\SampleXps.xps -thumbpath c:\\Temp -pages 0 1 2 3 4 5 6";
        static string m_strXpsPath = string.Empty;
        static string m_strThumbPath = string.Empty;
        static string m_strPageSuffix = "_Page";
        static int m_nParentProcessId = 0;
        static int m_nDPI = 0;
        /// <summary>
        /// Zero-based page indices to render; null means every page of the document.
        /// </summary>
        static List<int> m_refListPages = null;
        static string m_strXpsFolder = string.Empty;
        /// <summary>
        /// Process exit code: 0 for success, set to 1 by a failed argument check or a document that
        /// could not be opened or read.
        /// </summary>
        static int m_refExitCode = 0;

        /// <summary>
        /// Set from the parent process's Exited event and polled by the rendering thread between
        /// files and pages.
        /// </summary>
        static bool m_bShutdownRequired = false;
        static string CrashLogPath;

        // P/Invoke required:
        private const int ATTACH_PARENT_PROCESS = -1;
        /// <summary>
        /// Passing ATTACH_PARENT_PROCESS attaches to the console of the process that launched this
        /// one, so Console output appears there.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(int dwProcessId);

        public XpsToBitmap()
        {
        }

        static int Main(string[] args)
        {
            // Registered first so that a crash anywhere later is still written to the log.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            AttachConsole(ATTACH_PARENT_PROCESS);
            // Set before ReadArgs and CheckArgs, because LogCrash writes nothing while this path
            // is empty.
            CrashLogPath = Path.GetFullPath(Path.Combine(IFWFileHelper.GetPermanentTempDirectory("Logs"), "XpsToBitmap.log"));
            ReadArgs(args);
            if (CheckArgs())
            {
                if (m_nParentProcessId != 0)
                {
                    Process parentProcess = Process.GetProcessById(m_nParentProcessId);
                    if (parentProcess != null)
                    {
                        // Exited is only raised when EnableRaisingEvents is true.
                        parentProcess.EnableRaisingEvents = true;
                        parentProcess.Exited += OnParentProcessExited;
                    }
                }

                Thread processXpsThread = new Thread(new ThreadStart(SaveXpsPageToBitmap));
                // WPF rendering objects such as RenderTargetBitmap need a single-threaded
                // apartment thread.
                processXpsThread.SetApartmentState(ApartmentState.STA);
                processXpsThread.Start();
                while (processXpsThread.IsAlive) ;
            }

            // Returns 0 unless CheckArgs or CreateThumbs set it to 1; a failed single page does
            // not change it.
            return m_refExitCode;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Unsubscribes before logging so the handler runs at most once.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            var ex = (Exception)e.ExceptionObject;
            LogCrash(ex);
        }

        static void OnParentProcessExited(object sender, EventArgs e)
        {
            m_bShutdownRequired = true;
        }

        /// <summary>
        /// Returns false and sets the exit code to 1 on the first failed check, after logging the
        /// exception. When it succeeds, the XPS paths and the thumbnail path are absolute, and the
        /// thumbnail folder exists because it is created when missing.
        /// </summary>
        static bool CheckArgs()
        {
            try
            {
                if (string.IsNullOrEmpty(m_strXpsPath) && string.IsNullOrEmpty(m_strXpsFolder))
                {
                    string toDisplay = "You must specifie a xps file or a xps folder.\n" + usage;

                    throw new InvalidOperationException(toDisplay);
                }

                if (!string.IsNullOrEmpty(m_strXpsPath))
                {
                    m_strXpsPath = IFWFileHelper.GetAbsolutePath(m_strXpsPath);
                    if (!File.Exists(m_strXpsPath))
                        throw new FileNotFoundException("Error:" + m_strXpsPath + " not found");
                }

                if (!string.IsNullOrEmpty(m_strXpsFolder))
                {
                    m_strXpsFolder = IFWFileHelper.GetAbsolutePath(m_strXpsFolder);
                    if (!Directory.Exists(m_strXpsFolder))
                        throw new DirectoryNotFoundException("Error::" + m_strXpsFolder + " not found");
                }

                if (string.IsNullOrEmpty(m_strThumbPath))
                {
                    string toDisplay = "You must specifie a thumb path.\n" + usage;

                    throw new InvalidOperationException(toDisplay);
                }
                m_strThumbPath = IFWFileHelper.GetAbsolutePath(m_strThumbPath);
                if (!Directory.Exists(m_strThumbPath))
                    Directory.CreateDirectory(m_strThumbPath);

                return true;
            }
            catch (Exception ex)
            {
                LogCrash(ex);
                m_refExitCode = 1;

                return false;
            }
        }

        /// <summary>
        /// Option names are compared case-insensitively. An option takes its value only when the
        /// next argument does not start with "-", so a missing value leaves the field at its
        /// default. Arguments that are not options are reported and skipped.
        /// </summary>
        static void ReadArgs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(OPTION_CHAR))
                {
                    if ((args[i].ToLower() == "-xps") && (i + 1 < args.Length) && !args[i + 1].StartsWith(OPTION_CHAR))
                        m_strXpsPath = args[++i];

                    if (args[i].ToLower() == "-xpsfolder")
                    {
                        if ((i + 1 < args.Length) && !args[i + 1].StartsWith(OPTION_CHAR))
                            m_strXpsFolder = args[++i];
                    }
                    else if (args[i].ToLower() == "-pages")
                    {
                        m_refListPages = new List<int>();
                        // Collects every following argument up to the next option, for example
                        // "-pages 0 2 x 5" gives [0, 2] and reports "x". A bare "-pages" leaves an
                        // empty list, so no page is rendered.
                        while ((i + 1 < args.Length) && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            int nPage;
                            if (int.TryParse(args[++i], out nPage))
                                m_refListPages.Add(nPage);
                            else
                                Console.WriteLine(args[i] + " isn't a correct page number");
                        }
                    }
                    else if (args[i].ToLower() == "-thumbpath")
                    {
                        if ((i + 1 < args.Length) && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            m_strThumbPath = args[++i];
                            // Ensures a trailing backslash, so "c:\Temp" becomes "c:\Temp\".
                            if (!m_strThumbPath.EndsWith("\\"))
                                m_strThumbPath += "\\";
                        }
                    }
                    else if (args[i].ToLower() == "-pagesuffix")
                    {
                        if ((i + 1 < args.Length) && !args[i + 1].StartsWith(OPTION_CHAR))
                            m_strPageSuffix = args[++i];
                    }
                    else if (args[i].ToLower() == "-parentid")
                    {
                        if ((i + 1 < args.Length) && !args[i + 1].StartsWith(OPTION_CHAR))
                            int.TryParse(args[++i], out m_nParentProcessId);
                    }
                    else if ((args[i].ToLower() == "-dpi") && (i + 1 < args.Length) && !args[i + 1].StartsWith(OPTION_CHAR))
                        int.TryParse(args[++i], out m_nDPI);
                }
                else
                    Console.WriteLine("Argument " + args[i] + " ignored");
            }
        }

        /// <summary>
        /// Runs on the STA thread. The single file is rendered first, then the folder's files in
        /// the order Directory.GetFiles returns them.
        /// </summary>
        static void SaveXpsPageToBitmap()
        {
            if (!string.IsNullOrEmpty(m_strXpsPath))
                CreateThumbs(m_strXpsPath);

            if (!string.IsNullOrEmpty(m_strXpsFolder))
            {
                string[] strFiles = Directory.GetFiles(m_strXpsFolder, "*.xps", SearchOption.TopDirectoryOnly);
                foreach (string strFile in strFiles)
                {
                    if (m_bShutdownRequired)
                        break;

                    // Resets the page list for each file, so every page of each folder file is
                    // rendered rather than the list built for the previous file.
                    m_refListPages = null;
                    CreateThumbs(strFile);
                }
            }
        }

        /// <summary>
        /// Renders the pages in m_refListPages, or fills that list with every page index when it is
        /// null. Each page's failure is logged and skipped, while a failure to open the document
        /// logs it and sets the exit code to 1.
        /// </summary>
        static void CreateThumbs(string xpsPath)
        {
            try
            {
                XpsDocument xpsDocument = new XpsDocument(xpsPath, FileAccess.Read);
                FixedDocumentSequence seq = xpsDocument.GetFixedDocumentSequence();
                if (seq != null)
                {
                    if (m_refListPages == null)
                    {
                        // The list is stored in the shared field, so any later CreateThumbs call
                        // that runs without a reset reuses these indices.
                        m_refListPages = new List<int>();
                        for (int i = 0; i < seq.DocumentPaginator.PageCount; i++)
                            m_refListPages.Add(i);
                    }

                    string strFileName = Path.GetFileNameWithoutExtension(xpsPath);
                    foreach (int nPage in m_refListPages)
                    {
                        if (m_bShutdownRequired)
                            return;

                        try
                        {
                            // Save page
                            string strPath = IFWFileHelper.GetThumbFilePath(m_strThumbPath, strFileName, m_strPageSuffix + (nPage + 1) + "_" + m_nDPI,
                                                                            xpsPath, ".png");

                            DocumentPage page = seq.DocumentPaginator.GetPage(nPage);
                            // The bitmap size in pixels is the page size in device-independent
                            // units scaled by m_nDPI / 96 and truncated to int; e.g. a 816 x
                            // 1056 page at 192 DPI gives a 1632 x 2112 pixel bitmap.
                            double dScale = m_nDPI > 0 ? m_nDPI / 96.0 : 1.0;
                            RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)(page.Size.Width * dScale), (int)(page.Size.Height * dScale),
                                                                                    m_nDPI, m_nDPI, PixelFormats.Default);
                            renderTarget.Render(page.Visual);
                            PngBitmapEncoder encoder = new PngBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(renderTarget));

                            // The PNG is written to a .tmp file first and renamed only after it is
                            // fully saved, so the final path never holds a partial image.
                            var stream = new FileStream(strPath + ".tmp", FileMode.Create, FileAccess.Write);
                            encoder.Save(stream);
                            stream.Close();
                            stream.Dispose();
                            stream = null;

                            encoder.Frames.Clear();
                            encoder = null;
                            renderTarget.Clear();
                            renderTarget = null;

                            // File.Move fails when the destination already exists, so an older
                            // thumbnail is deleted first.
                            if (File.Exists(strPath))
                                File.Delete(strPath);
                            File.Move(strPath + ".tmp", strPath);

                            Console.Write(strPath);
                            Console.WriteLine(" => Created");

                            FrameworkElement fe = new FrameworkElement();
                            fe.UpdateLayout();
                        }
                        catch (Exception exCreateThumbs)
                        {
                            Console.WriteLine("XpsToBitmap::CreateThumbs: " + exCreateThumbs.Message);
                            // Logged with the file path; the loop then moves on to the next page.
                            LogCrash(exCreateThumbs, xpsPath);
                        }
                    }
                }

                // Release
                xpsDocument.Close();
            }
            catch (Exception Ex)
            {
                LogCrash(Ex, xpsPath);
                m_refExitCode = 1;
            }
        }

        static void LogCrash(Exception ex, string xpsFilePath = null)
        {
            // Does nothing until Main has set CrashLogPath.
            if (!String.IsNullOrWhiteSpace(CrashLogPath))
            {
                var crashInformations = IFWCrashLogHelper.GenerateCrashInformationsFor(null, ex);
                if (!String.IsNullOrWhiteSpace(xpsFilePath))
                {
                    String originalDetails = crashInformations.Details;
                    // Puts a line naming the XPS file first, followed by the helper's original
                    // details when there are any.
                    crashInformations.Details = String.Format("XpsToBitmap crashed while proccessing file : '{0}'.", xpsFilePath);

                    if (!String.IsNullOrWhiteSpace(originalDetails))
                        crashInformations.Details += ("\n" + originalDetails);
                }
                IFWCrashLogHelper.ArchiveLog(CrashLogPath, crashInformations);
            }
        }
    }
}
