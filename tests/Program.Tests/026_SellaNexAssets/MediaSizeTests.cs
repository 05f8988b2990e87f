/*
 * Checks how media view models report their size; each test writes 1234 bytes to a temporary file
 * and deletes it in finally. For cached media, GetSize reads the length of the cached copy at
 * LocalFilePath and not the source Uri, which points to a file that does not exist. For local
 * media, FileSize is the length of the file at Source.
 */
using System;
using System.IO;
using SellaNex.Assets.DomainComponents;
using Xunit;

namespace Program.Tests
{
    public class MediaSizeTests
    {
        /// <summary>
        /// Claims to be in the cache and points LocalFilePath at a file chosen by the test.
        /// </summary>
        private class CachedMediaVM : IFWMediaVM
        {
            public string CachedPath;
            public override bool IsInCache { get { return true; } }
            public override string LocalFilePath { get { return CachedPath; } }
        }

        /// <summary>
        /// Overrides nothing, so the base behaviour for a local file is what gets tested.
        /// </summary>
        private class LocalMediaVM : IFWMediaVM
        {
        }

        [Fact]
        public void CachedMedia_SizeIsReadFromTheCachedCopy()
        {
            string cachedPath = Path.Combine(Path.GetTempPath(), "026-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(cachedPath, new byte[1234]);
            try
            {
                var media = new CachedMediaVM { CachedPath = cachedPath };

                Assert.Equal(1234L, IFWMediaVM.GetSize(new Uri(cachedPath + ".source"), media));
            }
            finally
            {
                File.Delete(cachedPath);
            }
        }

        [Fact]
        public void LocalMedia_FileSizeIsTheLengthOfTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "026-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, new byte[1234]);
            try
            {
                var media = new LocalMediaVM { Source = new Uri(path) };

                Assert.Equal(1234L, (long)media.FileSize);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
