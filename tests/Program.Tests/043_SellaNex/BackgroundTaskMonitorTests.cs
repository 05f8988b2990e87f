/*
 * Checks that the background task monitor follows its cancellation token: no exception before
 * Cancel, and an OperationCanceledException or a subclass of it after.
 */
using System;
using System.Threading;
using SellaNex.Base.Deferring;
using Xunit;

namespace Program.Tests
{
    public class BackgroundTaskMonitorTests
    {
        [Fact]
        public void ThrowIfCancellationRequested_Throws_OnceTheTokenIsCancelled()
        {
            using (var source = new CancellationTokenSource())
            {
                var monitor = new IFWBackgroundTaskMonitor(source.Token);
                monitor.ThrowIfCancellationRequested();

                source.Cancel();
                // ThrowsAny also accepts derived types such as TaskCanceledException, not only
                // OperationCanceledException itself.
                Assert.ThrowsAny<OperationCanceledException>(() => monitor.ThrowIfCancellationRequested());
            }
        }
    }
}
