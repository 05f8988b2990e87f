/*
 * Builds a 600x300 24-bit bitmap in a temporary folder and runs the BitmapToDeepZoom program as a
 * child process under the same runtime executable as the test. It then checks the Deep Zoom
 * output: the size in the .dzi descriptor, the set of level folders, and the tile files at the top
 * and bottom levels. The temporary folder is deleted afterwards whether the checks pass or fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Program.Tests
{
    public class BitmapToDeepZoomTests
    {
        // A 24-bit BMP of the given size, filled with a gradient
        static void WriteBmp(string path, int width, int height)
        {
            // Each BMP row is padded to a multiple of 4 bytes: for width 600, 600*3 = 1800 already
            // is one, while width 5 gives 15, which rounds up to 16.
            int stride = (width * 3 + 3) & ~3;
            // The first 54 bytes hold the 14-byte file header plus the 40-byte info header, and
            // the pixel rows follow them.
            var bmp = new byte[54 + stride * height];
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
            // These offsets follow the BMP header layout: file size at 2, pixel data offset at 10,
            // info header size at 14, width and height at 18 and 22, one plane at 26 and 24 bits
            // per pixel at 28.
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(54).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes(width).CopyTo(bmp, 18);
            // A positive height means the rows are stored bottom-up, so y = 0 here is the bottom
            // row of the image.
            BitConverter.GetBytes(height).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = 54 + y * stride + x * 3;
                    // Pixels are stored blue, green, red, and the byte casts wrap x and y modulo
                    // 256, for example x = 300 gives 44.
                    bmp[i] = (byte)x; bmp[i + 1] = (byte)y; bmp[i + 2] = 128;
                }
            File.WriteAllBytes(path, bmp);
        }

        // Started as 028 starts it, as its own process, here under the runtime running the tests;
        // its kernel32 stand-in is found beside the program.
        static int Run(string program, string[] args)
        {
            // The runtime's own executable is started with the program's path as its first
            // argument, and every argument is wrapped in quotes so that paths with spaces survive.
            var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" \"" + string.Join("\" \"", args) + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Standard output is read to its end before waiting, so a child that fills the
                // redirected pipe cannot stall while the test waits for it to exit.
                process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }

        [Fact]
        public void TurnsTheBitmap_IntoADziFileAndItsTileLevels()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                var source = Path.Combine(dir, "photo.bmp");
                WriteBmp(source, 600, 300);
                var dzi = Path.Combine(dir, "deepzoom", "photo.dzi");
                Directory.CreateDirectory(Path.GetDirectoryName(dzi));

                // The arguments 028's IFWMultiScaleImage gives
                var args = new[] { "-source", source, "-destination", dzi, "-parentid", Process.GetCurrentProcess().Id.ToString() };
                var exitCode = Run("BitmapToDeepZoom.exe", args);

                Assert.Equal(0, exitCode);
                // Size is matched by local name, so the check holds whatever XML namespace the
                // descriptor uses.
                var size = XDocument.Load(dzi).Root.Elements().Single(e => e.Name.LocalName == "Size");
                Assert.Equal("600x300", size.Attribute("Width").Value + "x" + size.Attribute("Height").Value);
                // Levels 0 (1x1) to 10 (600x300, 3 x 2 tiles of 256)
                var levels = Path.Combine(dir, "deepzoom", "photo_files");
                // Folder names are sorted as numbers so that 10 comes after 9 rather than after 1.
                Assert.Equal(Enumerable.Range(0, 11).Select(l => l.ToString()), Directory.GetDirectories(levels).Select(Path.GetFileName).OrderBy(int.Parse));
                // Tile names are column_row: 600 / 256 rounds up to 3 columns and 300 / 256 rounds
                // up to 2 rows.
                Assert.Equal(new[] { "0_0.jpg", "0_1.jpg", "1_0.jpg", "1_1.jpg", "2_0.jpg", "2_1.jpg" }, Directory.GetFiles(Path.Combine(levels, "10")).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(new[] { "0_0.jpg" }, Directory.GetFiles(Path.Combine(levels, "0")).Select(Path.GetFileName));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
