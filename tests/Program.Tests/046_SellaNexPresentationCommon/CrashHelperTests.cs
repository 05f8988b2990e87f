/*
 * Tests how TelveFenCrashHelper classifies a crash from its exception text. A known exception type
 * gets a title, a message and an id, and keeps the default crash window. Text matching a
 * particular stack frame replaces the default window with the helper's own action. Unknown text,
 * or no text at all, gives nulls and the default window with no fallback.
 */
using System;
using SellaNex.Helpers;
using SellaNex.Presentation.Common.Helpers;
using Xunit;

namespace Program.Tests
{
    public class CrashHelperTests
    {
        [Fact]
        public void KnownCrash_GetsItsTitleMessageAndTheDefaultWindow()
        {
            var crash = new IFWCrashInformations { Exception = "System.OutOfMemoryException: Insufficient memory to continue.\n   at X.Y()" };

            Assert.Equal("Out of memory", TelveFenCrashHelper.GetErrorTitleFor(crash));
            // The id is the exception type name without its namespace.
            Assert.Equal("OutOfMemoryException", TelveFenCrashHelper.GetErrorIdFor(crash));
            Assert.Contains("ran out of memory", TelveFenCrashHelper.GetErrorMessageFor(crash));
            Action fallback;
            Assert.True(TelveFenCrashHelper.GetUseDefaultCrashWindow(crash, out fallback));
            Assert.Null(fallback);
        }

        [Fact]
        public void SurfaceSdkCrash_ReplacesTheDefaultWindowByItsOwnAction()
        {
            // The text is a single stack frame with no exception type, so this case is recognised
            // from the frame alone.
            var crash = new IFWCrashInformations { Exception = "at System.Diagnostics.PerformanceCounterLib.GetStringTable(Boolean isHelp)" };

            Action fallback;
            Assert.False(TelveFenCrashHelper.GetUseDefaultCrashWindow(crash, out fallback));
            Assert.NotNull(fallback);
            Assert.Equal("Error in Microsoft Surface SDK", TelveFenCrashHelper.GetErrorTitleFor(crash));
        }

        [Fact]
        public void UnknownCrash_OrNoExceptionText_IsNotClassified()
        {
            // The second record has no Exception text at all; every lookup must handle that and
            // answer as it does for an unknown crash.
            foreach (var crash in new[] { new IFWCrashInformations { Exception = "System.InvalidOperationException: boom" }, new IFWCrashInformations() })
            {
                Assert.Null(TelveFenCrashHelper.GetErrorTitleFor(crash));
                Assert.Null(TelveFenCrashHelper.GetErrorMessageFor(crash));
                Assert.Null(TelveFenCrashHelper.GetErrorIdFor(crash));
                Action fallback;
                Assert.True(TelveFenCrashHelper.GetUseDefaultCrashWindow(crash, out fallback));
                Assert.Null(fallback);
            }
        }
    }
}
