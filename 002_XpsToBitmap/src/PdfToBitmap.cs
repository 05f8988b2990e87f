/*
 * Renders PDF pages to PNG thumbnails from the command line. Main parses and validates the options
 * into static fields, then runs SavePdfPageToBitmap on a worker thread, which draws one file
 * and/or every PDF in a folder through CreateThumbs. The static fields are the only state these
 * methods share: ReadArgs and CheckArgs fill them first, and the worker reads them afterwards. If
 * a watched parent process exits, a shared flag is set, and the worker stops between files and
 * between pages. Failures go to LogCrash and set the exit code to 1, which Main returns.
 */
using pdftron;
using pdftron.PDF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace XpsToBitmap
{
    public class PdfToBitmap
    {
        /// <summary>
        /// Shown in validation errors; options are matched case-insensitively by ReadArgs.
        /// </summary>
        const string usage = "Usage : pdfToBitmap -pdf PdfFile -pdffolder FolderWithPdfToGenerate -thumbpath PathToSaveThumbs [-pages PagesNums] [-pagesuffix PagesSuffix] [-parentid ParentId]\n\tExemple : \nPdfToBitmap -pdf c:\\MyDoc\\Sample.pdf -thumbpath c:\\Temp -pages 0 1 2 3 4 5 6";
        const string OPTION_CHAR = "-";
        const string PDFTRON_KEY = "YOUR_PDFTRON_LICENSE_KEY";

        static string m_strPDFPath = string.Empty;
        static string m_strThumbPath = string.Empty;
        /// <summary>
        /// Default suffix placed before the 1-based page number in output names, e.g. "_Page3".
        /// </summary>
        static string m_strPageSuffix = "_Page";
        /// <summary>
        /// Requested resolution; ReadArgs clamps it to 72..300 and CreateThumbs may lower it per
        /// page.
        /// </summary>
        static int m_nDpi = 96;
        static string m_strPDFFolder = string.Empty;
        const int ATTACH_PARENT_PROCESS = -1;
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean AttachConsole(Int32 dwProcessId);
        /// <summary>
        /// Returned by Main: 0 unless CheckArgs or a whole-file failure in CreateThumbs sets it to
        /// 1.
        /// </summary>
        static int m_refExitCode = 0;
        /// <summary>
        /// Zero means no parent is watched; a failed parse of -parentid also leaves 0.
        /// </summary>
        static int m_nParentProcessId;
        /// <summary>
        /// 0-based page indexes to draw; null or empty means all pages.
        /// </summary>
        static List<int> m_refListPages;
        /// <summary>
        /// Left empty until Main sets it, and LogCrash writes nothing while it is empty.
        /// </summary>
        static string CrashLogPath;
        /// <summary>
        /// Set from the parent process's Exited event and polled by the worker thread between files
        /// and pages.
        /// </summary>
        static bool m_bShutdownRequired;


        static int Main(string[] args)
        {
            // Hooked before anything else so that crashes during argument handling are also
            // logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            AttachConsole(ATTACH_PARENT_PROCESS);
            // Must be set before ReadArgs and CheckArgs, because CheckArgs logs through LogCrash.
            CrashLogPath = Path.GetFullPath(Path.Combine(SellaNex.IO.IFWFileHelper.GetPermanentTempDirectory("Logs"), "PdfToBitmap.log"));

            ReadArgs(args);
            if (CheckArgs())
            {
                // Watching the parent lets rendering stop early when the process that launched
                // this one exits.
                if (m_nParentProcessId != 0)
                {
                    Process proc = Process.GetProcessById(m_nParentProcessId);
                    proc.EnableRaisingEvents = true;
                    proc.Exited += new EventHandler(OnParentProcessExited);
                }

                // Main blocks in the loop below until the worker finishes, then returns the exit
                // code the worker may have set.
                Thread processPdfThread = new Thread(SavePdfPageToBitmap);
                processPdfThread.SetApartmentState(ApartmentState.STA);
                processPdfThread.Start();
                do { } while (processPdfThread.IsAlive);
            }
            return m_refExitCode;
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Unsubscribing first means later unhandled exceptions do not invoke this handler
            // again.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            var ex = (Exception)e.ExceptionObject;
            LogCrash(ex);
        }

        static void OnParentProcessExited(object sender, EventArgs e)
        {
            m_bShutdownRequired = true;
        }

        static bool CheckArgs()
        {
            try
            {
                // At least one of -pdf or -pdffolder is required; both may be given and both are
                // processed.
                if (String.IsNullOrEmpty(m_strPDFPath) && String.IsNullOrEmpty(m_strPDFFolder))
                {
                    string strMsg = "You must specifie a pdf file or a pdf folder." + "\n" + usage;
                    throw new InvalidOperationException(strMsg);
                }
                if (!String.IsNullOrEmpty(m_strPDFPath))
                {
                    Uri uri;
                    // A non-file absolute URI such as an http address skips the existence check
                    // and is downloaded later in CreateThumbs.
                    var isRemoteFile = Uri.TryCreate(m_strPDFPath, UriKind.Absolute, out uri) && !uri.IsFile;
                    m_strPDFPath = SellaNex.IO.IFWFileHelper.GetAbsolutePath(m_strPDFPath);
                    if (!isRemoteFile && !File.Exists(m_strPDFPath))
                    {
                        throw new FileNotFoundException("Error:" + m_strPDFPath + " not found");
                    }
                }
                if (!String.IsNullOrEmpty(m_strPDFFolder))
                {
                    m_strPDFFolder = SellaNex.IO.IFWFileHelper.GetAbsolutePath(m_strPDFFolder);
                    if (!Directory.Exists(m_strPDFFolder))
                    {
                        throw new DirectoryNotFoundException("Error::" + m_strPDFFolder + " not found");
                    }
                }
                // The thumb directory is created if missing, so only its absence as an option is
                // an error.
                if (String.IsNullOrEmpty(m_strThumbPath))
                {
                    string strMsg = "You must specifie a thumb path." + "\n" + usage;
                    throw new InvalidOperationException(strMsg);
                }
                m_strThumbPath = SellaNex.IO.IFWFileHelper.GetAbsolutePath(m_strThumbPath);
                if (!Directory.Exists(m_strThumbPath))
                {
                    Directory.CreateDirectory(m_strThumbPath);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any validation error is logged, Main then skips rendering and returns 1.
                LogCrash(e);

                m_refExitCode = 1;
                return false;
            }
        }

        /// <summary>
        /// Values starting with "-" are never taken as option values, so "-pages 0 -1" records only
        /// 0 and then treats "-1" as an unknown option.
        /// </summary>
        static void ReadArgs(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(OPTION_CHAR))
                {
                    if (args[i].ToLower() == "-pdf")
                    {
                        if (i + 1 < args.Length && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            m_strPDFPath = args[++i];
                        }
                    }
                    if (args[i].ToLower() == "-pdffolder")
                    {
                        if (i + 1 < args.Length && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            m_strPDFFolder = args[++i];
                        }
                    }
                    else if (args[i].ToLower() == "-pages")
                    {
                        // A repeated -pages replaces any earlier list. The list keeps taking
                        // values until the next option; non-numbers are reported and skipped.
                        m_refListPages = new List<int>();
                        while (i + 1 < args.Length && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            int nPage;
                            if (int.TryParse(args[++i], out nPage))
                            {
                                m_refListPages.Add(nPage);
                            }
                            else
                            {
                                Console.WriteLine(args[i] + " isn't a correct page number");
                            }
                        }
                    }
                    else if (args[i].ToLower() == "-thumbpath")
                    {
                        if (i + 1 < args.Length && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            m_strThumbPath = args[++i];
                            // A trailing backslash is appended, e.g. "c:\Temp" becomes "c:\Temp\".
                            if (!m_strThumbPath.EndsWith("\\"))
                            {
                                m_strThumbPath += "\\";
                            }
                        }
                    }
                    else if (args[i].ToLower() == "-pagesuffix")
                    {
                        if (i + 1 < args.Length && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            m_strPageSuffix = args[++i];
                        }
                    }
                    else if (args[i].ToLower() == "-parentid")
                    {
                        if (i + 1 < args.Length && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            int.TryParse(args[++i], out m_nParentProcessId);
                        }
                    }
                    else if (args[i].ToLower() == "-dpi")
                    {
                        if (i + 1 < args.Length && !args[i + 1].StartsWith(OPTION_CHAR))
                        {
                            // A non-numeric value makes TryParse set 0, which then clamps up to
                            // 72; 600 would clamp to 300.
                            int.TryParse(args[++i], out m_nDpi);
                            if (m_nDpi < 72)
                            {
                                m_nDpi = 72;
                            }
                            else if (m_nDpi > 300)
                            {
                                m_nDpi = 300;
                            }
                        }
                    }
                }
                else
                {
                    // Bare words that are not option values are reported and otherwise ignored.
                    Console.WriteLine("Argument " + args[i] + " ignored");
                }
            }
        }

        static void SavePdfPageToBitmap()
        {
            // The single -pdf file is drawn first with the -pages list; folder files follow.
            if (!String.IsNullOrEmpty(m_strPDFPath))
            {
                CreateThumbs(m_strPDFPath);
            }
            if (!String.IsNullOrEmpty(m_strPDFFolder))
            {
                // Only the folder's top level is searched.
                var allPdfPaths = Directory.GetFiles(m_strPDFFolder, "*.pdf", SearchOption.TopDirectoryOnly);
                foreach (var path in allPdfPaths)
                {
                    if (m_bShutdownRequired)
                    {
                        break;
                    }
                    // Folder files ignore -pages, so every page of each of them is drawn.
                    m_refListPages = null;
                    CreateThumbs(path);
                }
            }
        }

        /// <summary>
        /// Loads the document from disk or from a downloaded byte buffer, then exports each
        /// selected page to the thumb folder. A page failure is logged and the next page is tried.
        /// A failure outside the page loop marks the whole run as failed.
        /// </summary>
        private static void CreateThumbs(string pdfPath)
        {
            try
            {
                // Initialize the PDFNet unit before using it
                PDFNet.Initialize(PDFTRON_KEY);

                var uri = new Uri(pdfPath);

                PDFDoc pdfdoc = null;

                WebClient wc = null;
                Stream stream = null;
                MemoryStream buffer = null;

                // A remote file is read fully into memory because the document is built from a
                // byte array in that case.
                var isRemoteFile = uri.IsAbsoluteUri && !uri.IsFile;
                if (isRemoteFile)
                {
                    wc = new WebClient();
                    stream = wc.OpenRead(pdfPath);
                    if (stream != null)
                    {
                        buffer = new MemoryStream();
                        stream.CopyTo(buffer);
                        var pdfBytes = buffer.ToArray();
                        pdfdoc = new PDFDoc(pdfBytes, pdfBytes.Length);
                    }
                }
                else
                {
                    pdfdoc = new PDFDoc(pdfPath);
                }


                // A shutdown requested during loading skips rendering, but the streams are still
                // closed below.
                if (pdfdoc != null && !m_bShutdownRequired)
                {
                    // Security is initialized before any page is read, so documents with a
                    // security handler can be opened.
                    pdfdoc.InitSecurityHandler();

                    // Rasterize
                    PDFDraw draw = new PDFDraw();
                    // Set DPI
                    draw.SetDPI(m_nDpi);

                    string strFileWithoutExt = Path.GetFileNameWithoutExtension(pdfPath);
                    // Pages are 1-based here, so the 0-based list check uses i - 1: "-pages 0 2"
                    // draws pages 1 and 3.
                    for (int i = 1; i <= pdfdoc.GetPageCount() && !m_bShutdownRequired; ++i)
                    {
                        // Only the listed 0-based pages are drawn; a bare -pages (empty list) keeps them all.
                        if (m_refListPages != null && m_refListPages.Count > 0 && !m_refListPages.Contains(i - 1))
                        {
                            continue;
                        }
                        try
                        {
                            // The name carries the requested DPI even when a lower one is used
                            // below, e.g. suffix "_Page1_96".
                            var bitmapFilePath = SellaNex.IO.IFWFileHelper.GetThumbFilePath(m_strThumbPath, strFileWithoutExt, m_strPageSuffix + i + "_" + m_nDpi, pdfPath, ".png");

                            Page pdfpage = pdfdoc.GetPage(i);
                            // pdfNet uses 72dpi as the 100% size
                            double dHeight = ((double)pdfpage.GetPageHeight() / 72) * m_nDpi;
                            double dWidth = ((double)pdfpage.GetPageWidth() / 72) * m_nDpi;
                            // Images are capped near four million pixels. A 612x792-point page at
                            // 300 DPI would be 2550x3300 (8,415,000 pixels), so the DPI drops to
                            // int(sqrt(4000000/484704)*72) = 206. At 96 DPI the same page is
                            // 816x1056, under the cap, and keeps 96.
                            if (dHeight * dWidth > 4000000)
                            {
                                // We calculte a new dpi
                                int nLowDpi = (int)(Math.Sqrt(4000000 / ((double)(pdfpage.GetPageWidth() * pdfpage.GetPageHeight()))) * 72);
                                draw.SetDPI(nLowDpi);
                            }
                            // The export goes to a temporary name first, so an existing thumbnail
                            // is only replaced after this page renders. The requested DPI is
                            // restored for the next page.
                            draw.Export(pdfpage, bitmapFilePath + ".tmp");
                            draw.SetDPI(m_nDpi);

                            if (File.Exists(bitmapFilePath))
                            {
                                File.Delete(bitmapFilePath);
                            }

                            File.Move(bitmapFilePath + ".tmp", bitmapFilePath);
                        }
                        catch (Exception e)
                        {
                            // A page failure is logged but leaves the exit code unchanged.
                            Console.WriteLine("PdfToBitmap::CreateThumbs: " + e.Message);
                            LogCrash(e, pdfPath);
                        }
                    }
                    pdfdoc.Close();
                    draw.Dispose();
                }

                if (buffer != null)
                {
                    buffer.Close();
                    buffer.Dispose();
                }
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
                if (wc != null)
                {
                    wc.Dispose();
                }

                // Release resources allocated by the PDFNet unit
                PDFNet.Terminate();
            }
            catch (Exception ex)
            {
                LogCrash(ex, pdfPath);
                m_refExitCode = 1;
            }
        }

        /// <summary>
        /// When a file path is given, a line naming it is put before any details the helper
        /// produced, separated by a newline.
        /// </summary>
        private static void LogCrash(Exception ex, string pdfFilePath = null)
        {
            if (!string.IsNullOrWhiteSpace(CrashLogPath))
            {
                var ifwCrashInformations = SellaNex.Helpers.IFWCrashLogHelper.GenerateCrashInformationsFor(refServicesLocator:null, ex: ex);

                if (!string.IsNullOrWhiteSpace(pdfFilePath))
                {
                    var details = ifwCrashInformations.Details;
                    ifwCrashInformations.Details = "PdfToBitmap crashed while proccessing file : '"+pdfFilePath+"'.";
                    if (!string.IsNullOrWhiteSpace(details))
                    {
                        ifwCrashInformations.Details = ifwCrashInformations.Details+"\n"+details;
                    }
                }

                SellaNex.Helpers.IFWCrashLogHelper.ArchiveLog(CrashLogPath, ifwCrashInformations);
            }
        }
    }
}
