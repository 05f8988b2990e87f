/*
 * Checks that the downloader keeps working after a download fails. A second request made right
 * after the first must raise DownloadCompleted. So must a request queued from inside the
 * AllDownloadFinished handler.
 */
using System;
using System.IO;
using SellaNex.Network;
using Xunit;

namespace Program.Tests
{
    // The requests' destination lies under a file, so each download fails as soon as it starts.
    public class DownloaderServiceTests
    {
        readonly string file = Path.GetTempFileName();

        IFWDownloadRequest Request()
        {
            // Combining beneath the temp file gives a folder that cannot be created while the file
            // exists.
            return new IFWDownloadRequest(new Uri("http://localhost/a.zip"), Path.Combine(file, "sub"), "a.zip");
        }

        [Fact]
        public void ADownloadAfterOneThatFailedAtOnceIsDownloaded()
        {
            var service = new IFWDownloaderService();
            int nCompleted = 0;
            service.DownloadCompleted += (sender, e) => nCompleted++;

            service.Download(Request());
            service.Download(Request());
            // The file is deleted only after both calls, so the destination stays unusable for
            // each request. The count is read straight after, so both completions must already
            // have been raised.
            File.Delete(file);

            Assert.Equal(2, nCompleted);
        }

        [Fact]
        public void ARequestQueuedWhenAllDownloadsFinishedIsDownloaded()
        {
            var service = new IFWDownloaderService();
            int nCompleted = 0;
            service.DownloadCompleted += (sender, e) => nCompleted++;
            service.AllDownloadFinished += (sender, e) =>
            {
                // This guard stops the handler after one extra request. When the second download
                // finishes, the count is 2, so nothing more is queued.
                if (nCompleted == 1)
                    service.Download(Request());
            };

            service.Download(Request());
            File.Delete(file);

            Assert.Equal(2, nCompleted);
        }
    }
}
