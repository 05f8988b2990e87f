/*
 * Tests the crash log round trip. A crash record is generated from an exception, written to its
 * own file, read back, appended to an archive and its file removed; then a second record is
 * appended to the same archive. The test owns a random temporary folder and deletes it, with
 * everything under it, on disposal. Nothing here creates the logs subfolder beforehand, so the
 * test relies on the helper doing so.
 */
using System;
using System.IO;
using System.Xml;
using SellaNex.Helpers;
using Xunit;

namespace Program.Tests
{
    public class CrashLogHelperTests : IDisposable
    {
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            // Guarded because Directory.Delete throws on a missing folder, and a test that fails
            // early may never have created it.
            if (Directory.Exists(m_strFolder))
                Directory.Delete(m_strFolder, true);
        }

        [Fact]
        public void CrashLog_IsWrittenReadBackAndArchived()
        {
            string crashLog = Path.Combine(m_strFolder, "logs", "Crash.log");
            string archive = Path.Combine(m_strFolder, "logs", "Crashes.log");

            // The crash, as IFWApplication logs an unhandled exception
            var first = IFWCrashLogHelper.GenerateCrashInformationsFor(null, new InvalidOperationException("first crash"));
            IFWCrashLogHelper.WriteLog(null, crashLog, first);

            // The next start reads it, archives it and removes it
            var read = IFWCrashLogHelper.ReadLog(crashLog);
            // A matching Id shows ReadLog returns the record that was written, not a fresh one,
            // and that an unhandled exception is recorded as Fatal.
            Assert.Equal(first.Id, read.Id);
            Assert.Equal(IFWCrashType.Fatal, read.CrashType);
            Assert.Contains("first crash", read.Exception);
            IFWCrashLogHelper.ArchiveLog(archive, read);
            // RemoveLog takes the path carried by the record that was read, so each record keeps
            // the file it came from.
            IFWCrashLogHelper.RemoveLog(read.LogFile);
            Assert.False(File.Exists(crashLog));

            var second = IFWCrashLogHelper.GenerateCrashInformationsFor(null, new ArgumentException("second crash"));
            // The second record goes straight to the archive without a crash file, so ArchiveLog
            // must append to the existing archive rather than replace it.
            IFWCrashLogHelper.ArchiveLog(archive, second);

            var xml = new XmlDocument();
            xml.Load(archive);
            Assert.Equal("CrashLogs", xml.DocumentElement.Name);
            var logs = xml.DocumentElement.SelectNodes("CrashLog");
            // Exactly two CrashLog children under one CrashLogs root, in the order they were
            // archived.
            Assert.Equal(2, logs.Count);
            Assert.Equal(first.Id.ToString(), logs[0].Attributes["Id"].Value);
            Assert.Equal(second.Id.ToString(), logs[1].Attributes["Id"].Value);
        }
    }
}
