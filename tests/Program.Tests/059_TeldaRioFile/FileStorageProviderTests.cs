/*
 * Tests the file storage provider that StorageFactory builds from an XML-serialized configuration
 * pointing at a fresh temp folder. Deleting one file of an experience must leave its other files.
 * Writing from a source path must work while another stream holds that source open for reading.
 */
using System;
using System.IO;
using TeldaRio;
using TeldaRio.File;
using TeldaRio.Interface.Helpers;
using TeldaRio.Interface.Log;
using Xunit;

namespace Program.Tests
{
    public class FileStorageProviderTests
    {
        [Fact]
        public void Delete_KeepsTheOtherFilesOfTheExperience()
        {
            // A new GUID folder per test keeps runs apart, and the test removes it at the end.
            var store = Path.Combine(Path.GetTempPath(), "TeldaRioFile_" + Guid.NewGuid().ToString("N"));
            var provider = StorageFactory.GetStorageProviderStatic(1, "File",
                IFSXmlSerializer.StringSerialize(new FileStorageConfiguration { BaseDirectory = store }), new DefaultLogger());
            provider.Write("xp", "a.txt", new byte[] { 1 });
            // This file sits in a subfolder of the same experience, so the check covers a file
            // beside the deleted one's folder level.
            provider.Write("xp", "media/b.bin", new byte[] { 2 });

            Assert.True(provider.Delete("xp", "a.txt"));

            Assert.True(provider.Exists("xp", "media/b.bin"));
            Directory.Delete(store, true);
        }

        [Fact]
        public void Write_UploadsAFileThatAnotherReaderHasOpen()
        {
            var store = Path.Combine(Path.GetTempPath(), "TeldaRioFile_" + Guid.NewGuid().ToString("N"));
            var provider = StorageFactory.GetStorageProviderStatic(1, "File",
                IFSXmlSerializer.StringSerialize(new FileStorageConfiguration { BaseDirectory = store }), new DefaultLogger());
            var source = Path.GetTempFileName();
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });

            // FileShare.Read admits other readers but no writers, so Write must open the source
            // for reading only. It is expected to return 3, the source's byte count.
            using (new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(3, provider.Write("xp", "a.bin", source));
            }

            // Cleanup runs after the using block has closed the reader.
            File.Delete(source);
            Directory.Delete(store, true);
        }
    }
}
