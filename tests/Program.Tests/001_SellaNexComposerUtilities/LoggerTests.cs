/*
 * Builds the logging setup the composer uses: a locator whose logger service is a multiplexer that
 * includes the recording Logger. It then checks that the static shortcuts and a direct error entry
 * reach the recorder through that setup. With the flags given to Create, the Warn call leaves no
 * entry. The error with an exception adds two: one for the message and one for the exception.
 */
using System;
using SellaNex.Composer.Utilities;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Loggers;
using SellaNex.SystemCore;
using Xunit;

namespace Program.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void Shortcuts_ReachTheRecorderThroughTheLocatorsLogger_AndSkipDisabledCategories()
        {
            // As the composer sets it up: the recorder is one of the loggers of the registered multiplexer.
            var locator = new IFWServicesLocator();
            var multiplexer = new IFWLoggerMultiplexerService();
            locator.Add<IIFWLoggerService>(multiplexer);
            var logger = (Logger)Logger.Create(locator, true, false, true, true);
            multiplexer.AddLogger(logger);

            Logger.Log("Saved");
            Logger.Warn("ignored");
            logger.WriteErrorEntry("Failed", IFWLogPriority.High, new InvalidOperationException("boom"));

            Assert.Same(logger, Logger.Instance);
            Assert.Equal(3, logger.Messages.Count);
            // Only the end of each entry is checked, from the bracketed category and priority on,
            // because the part before them varies.
            Assert.EndsWith("][General][Medium] Saved", logger.Messages[0]);
            Assert.EndsWith("][Error][High] Failed", logger.Messages[1]);
            Assert.Contains("][Error][High] boom, ", logger.Messages[2]);
        }
    }
}
