/*
 * Checks the folder importer's non-public IsFileImportable, reached through reflection. The check
 * accepts a fresh temporary file, but returns false rather than throwing while another stream
 * holds that file open with no sharing.
 */
using System.IO;
using System.Reflection;
using DefaultPowerPointImporter.Plugin.Composer;
using SellaNex.Composer.Utilities;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Loggers;
using Xunit;

namespace Program.Tests
{
    public class FolderImporterTests
    {
        [Fact]
        public void FileOpenElsewhere_IsSkippedNotThrown()
        {
            var locator = new IFWServicesLocator();
            locator.Add<IIFWLoggerService>(new IFWLoggerMultiplexerService());
            // A logger is created over a locator that holds a logger multiplexer service before
            // the importer is used.
            Logger.Create(locator, true, true, true, true);

            string strFile = Path.GetTempFileName();
            try
            {
                // The method is looked up by name with instance and non-public flags, so renaming
                // it or making it static would leave this null.
                var isFileImportable = typeof(FolderImporter).GetMethod("IsFileImportable", BindingFlags.Instance | BindingFlags.NonPublic);
                var importer = new FolderImporter();

                Assert.True((bool)isFileImportable.Invoke(importer, new object[] { strFile }));
                // A document held open without sharing, as an open editor does.
                using (new FileStream(strFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.False((bool)isFileImportable.Invoke(importer, new object[] { strFile }));
                }
            }
            finally
            {
                // The temp file is removed even if an assertion fails, and the locking stream has
                // already been closed by then.
                File.Delete(strFile);
            }
        }
    }
}
