/*
 * Starts two processes with the same command line. The first one's callback cancels its own token;
 * the second must still be told its process exited with code 0. The test needs /bin/sleep on the
 * machine.
 */
using System.Threading;
using SellaNex.Helpers;
using Xunit;

namespace Program.Tests
{
    public class ProcessHelperTests
    {
        [Fact]
        public void SharedProcess_TellsEveryToken_WhenAHandlerCancelsItsOwnToken()
        {
            IFWProcessCancellationToken first = null;
            IFWProcessTaskResult secondResult = null;
            var done = new ManualResetEventSlim();

            first = IFWProcessHelper.StartProcess("/bin/sleep", "1", result => first.Cancel(), null, null);
            IFWProcessHelper.StartProcess("/bin/sleep", "1", result => { secondResult = result; done.Set(); }, null, null);

            // Waits up to ten seconds for the second callback, so a lost notification fails the
            // test instead of hanging it.
            Assert.True(done.Wait(10000));
            Assert.Equal(IFWProcessStatus.Exited, secondResult.Status);
            Assert.Equal(0, secondResult.ExitCode);
        }
    }
}
