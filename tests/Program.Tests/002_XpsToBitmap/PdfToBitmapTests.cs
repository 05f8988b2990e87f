/*
 * Writes a two-page PDF by hand and runs the PdfToBitmap program on it as a separate process, with
 * the arguments the media helper passes. The test then checks that each page produced a PNG under
 * the expected thumbnail name, and that the PNG has the page's size in pixels. WriteTwoPagePdf
 * supplies the input, Run starts the program and waits for it, and PngWidth and PngHeight read the
 * result back. Everything lives in a random temp folder that is deleted afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using SellaNex.IO;
using Xunit;

namespace Program.Tests
{
    public class PdfToBitmapTests
    {
        // A PDF whose first page takes its size from the page tree and whose second page has its own
        static void WriteTwoPagePdf(string path)
        {
            // Object numbers are the array index plus one. Page 3 has no MediaBox of its own, so
            // it inherits 612x792 from the page tree. Page 4 sets 144x72.
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 612 792] >>",
                "<< /Type /Page /Parent 2 0 R >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 144 72] >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                // The cross-reference table needs the byte offset of every object. The text is
                // pure ASCII, so the character count of the builder equals the byte count of the
                // file.
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the head of the free list. Every entry, including this one, is exactly 20
            // bytes: 10 digits, a space, 5 digits, a space, the type letter, a space and a
            // newline.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            // startxref gives the byte offset of the xref keyword, recorded just before the table
            // was appended.
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }

        /// <summary>
        /// A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and 4-byte
        /// type. The width is the big-endian integer at bytes 16 to 19, and the height is at bytes
        /// 20 to 23.
        /// </summary>
        static int PngWidth(string path) { var b = File.ReadAllBytes(path); return (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19]; }
        static int PngHeight(string path) { var b = File.ReadAllBytes(path); return (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]; }

        // Started as 043 starts it, as its own process, here under the runtime running the tests;
        // its kernel32 stand-in is found beside the program.
        static int Run(string program, string[] args)
        {
            // Each argument is wrapped in quotes, so the paths in the temp folder can hold spaces.
            var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" \"" + string.Join("\" \"", args) + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Standard output is drained before waiting. Otherwise a full pipe could block the
                // child, and WaitForExit would time out.
                process.StandardOutput.ReadToEnd();
                // The run must end within 60 seconds. Otherwise the test fails instead of hanging.
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        [Fact]
        public void RendersEachPage_ToOnePngNamedForThePage()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                var pdf = Path.Combine(dir, "report.pdf");
                WriteTwoPagePdf(pdf);
                var thumbs = Path.Combine(dir, "thumbs");

                // The arguments 043's IFWMediaHelper gives
                var args = new[] { "-pdf", pdf, "-thumbpath", thumbs, "-pagesuffix", "_Page", "-parentid", Process.GetCurrentProcess().Id.ToString(), "-pages", "-dpi", "72" };
                var exitCode = Run("PdfToBitmap.exe", args);

                Assert.Equal(0, exitCode);
                // The program ends the thumb path with a backslash, a separator on Windows, part of the folder name elsewhere
                var thumbDir = thumbs + "\\";
                var page1 = IFWFileHelper.GetThumbFilePath(thumbDir, "report", "_Page1_72", pdf, ".png");
                var page2 = IFWFileHelper.GetThumbFilePath(thumbDir, "report", "_Page2_72", pdf, ".png");
                // Exactly two files must exist. Ordering by whether the name contains "_Page2_"
                // puts page 1 first, since false sorts before true.
                Assert.Equal(new[] { page1, page2 }, Directory.GetFiles(thumbDir).OrderBy(f => f.Contains("_Page2_")));
                Assert.Equal("612x792 144x72", PngWidth(page1) + "x" + PngHeight(page1) + " " + PngWidth(page2) + "x" + PngHeight(page2));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
