/*
 * Converts office documents to PDF through the PDFNet virtual printer on a background worker.
 * CanConvert is a synchronous pre-check; when the printer is missing, it asks the user and can run
 * a bundled installer and wait for it. Convert starts the inherited worker with the file name and
 * destination folder. DoAsyncWork then initializes the library, prints the document into a new
 * PDF, saves it in the destination folder and returns its path as the result. If the printer is
 * missing or any exception occurs during conversion, the work is marked cancelled and no path is
 * returned.
 */
using System;
using pdftron;
using SellaNex.Composer.Contracts.Services;
using System.IO;
using System.Threading;
using System.Windows;
using Microsoft.Windows.Controls;
using System.Diagnostics;
using SellaNex.Composer.Utilities;
using pdftron.PDF;
using System.ComponentModel;

namespace SellaNex.ContentConverters
{
    /// <summary>
    /// Implements File converter of office documents to pdf format with pdftron library.
    /// </summary>
    public class OfficeDocumentConverter : ContentConverter, IContentConverter
    {
        /// <summary>
        /// License key passed to PDFNet.Initialize at the start of every conversion.
        /// </summary>
        const string PDFTRON_KEY = "YOUR_PDFNET_LICENSE_KEY";
        
        #region Converter Utilisties

        /// <summary>
        /// Check if the document can be converted
        /// </summary>
        /// <param name="strFilename"></param>
        /// <returns></returns>
        public override bool CanConvert(string strFilename)
        {
            try
            {
                // The prompt and installation happen only when the printer is absent; if it is
                // present, the method goes straight to returning true.
                if (!pdftron.PDF.Convert.Printer.IsInstalled())
                {
                    // Send warning message
                    MessageBoxResult result = Microsoft.Windows.Controls.MessageBox.Show("PDF Printer not installed, Do you want to install it ? This action requires administrator privileges", "TelveFen", MessageBoxButton.YesNoCancel, MessageBoxImage.Hand);

                    // Both No and Cancel fall through to return false.
                    if (result == MessageBoxResult.Yes)
                    {
                        string path;
                        // The installer package is chosen by operating system bitness and looked
                        // up under the current working directory.
                        if (Environment.Is64BitOperatingSystem)
                            path = Path.Combine(Directory.GetCurrentDirectory(), "PDFPrinter\\x64\\pdfnetDriver_x64.msi");
                        else
                            path = Path.Combine(Directory.GetCurrentDirectory(), "PDFPrinter\\x86\\pdfnetDriver_x86.msi");

                        if (File.Exists(path))
                        {
                            ProcessStartInfo pi = new ProcessStartInfo(path, "/qb");
                            Process installing = Process.Start(pi);

                            // Polls every 200 ms and blocks the calling thread until the installer
                            // exits; only exit code 0 counts as success, and any other code
                            // returns false.
                            while (installing != null && !installing.HasExited)
                                Thread.Sleep(200);

                            if (installing != null && installing.ExitCode == 0)
                                return true;
                        }
                    }

                    return false;
                }
            }
            catch (Exception)
            {
                // Any failure while checking or installing reports the file as not convertible
                // instead of propagating.
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Method to perform the asynchronous task
        /// </summary>
        /// <param name="sender">The worker that triggers the event.</param>
        /// <param name="e">The DoWorkEventArgs instance containing the event data.</param>
        protected override void DoAsyncWork(object sender, DoWorkEventArgs e)
        {
            object[] arguments = e.Argument as object[];
            BackgroundWorker worker = sender as BackgroundWorker;

            if (arguments != null)
            {
                String strFilename = arguments[0] as String;
                String destinationFolder = arguments[1] as String;

                if (destinationFolder != null)
                {
                    // The original extension is kept and .pdf is appended. For example,
                    // C:\in\report.docx with folder C:\out gives C:\out\report.docx.pdf.
                    String convertedFile = Path.Combine(destinationFolder, Path.GetFileName(strFilename) + ".pdf");
                    this.convertedFile = convertedFile;

                    backgroundWorker.ReportProgress(0, "Importing " + this.convertedFile + " ...");

                    try
                    {
                        pdftron.PDFNet.Initialize(PDFTRON_KEY);

                        // Convert does not call CanConvert, so printer availability is checked
                        // again before printing.
                        if (pdftron.PDF.Convert.Printer.IsInstalled())
                        {
                            pdftron.PDF.Convert.Printer.SetPrinterName();
                            PDFDoc pdfDoc = new PDFDoc();

                            pdftron.PDF.Convert.RequiresPrinter(strFilename);
                            pdftron.PDF.Convert.ToPdf(pdfDoc, strFilename);

                            // The document is saved linearized to the path built above, then
                            // closed before the path is set as the result.
                            pdfDoc.Save(ConvertedFile, pdftron.SDF.SDFDoc.SaveOptions.e_linearized);
                            pdfDoc.Close();

                            e.Result = ConvertedFile;
                        }
                        else
                        {
                            if (worker != null)
                                worker.CancelAsync();

                            // Setting e.Cancel makes the worker report the run as cancelled, so no
                            // result path is delivered.
                            e.Cancel = true;
                        }

                        pdftron.PDFNet.Terminate();
                    }
                    catch (Exception)
                    {
                        if (worker != null)
                            worker.CancelAsync();

                        // Any library or file error is also reported as a cancellation rather than
                        // as an error.
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Convert a file into pdf format.
        /// </summary>
        /// <param name="strFilename"></param>
        /// <param name="destinationFolder"></param>
        public void Convert(string strFilename, string destinationFolder)
        {
            backgroundWorker.RunWorkerAsync(new object[] { strFilename, destinationFolder });
        }
    }
}
