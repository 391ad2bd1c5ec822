/*
 * Tests the NLog-based logging layer through its static manager and a few helpers, each test
 * installing the configuration it needs and resetting it in a finally block, since the
 * configuration is process-wide. The tests cover writing the service log file after a container
 * takes over logging, polling the in-memory buffer ring incrementally, filtering console output by
 * logger name, the format of masked values, and restoring correlation ids across parallel scopes.
 * Environment variables and Console.Out are saved and restored around the tests that change them.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Telrario.Common.Autofac;
using Telrario.Common.Logs;
using Telrario.Common.Logs.Internal;
using Telrario.Common.Logs.Internal.Util;
using Telrario.Common.Registries;
using Telrario.Common.Utilities;
using Xunit;

namespace Telrario.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void TakingControlOfLoggingWritesTheLogFileInTheLayoutAndUnmasksValues()
        {
            string directory = Path.Combine(Path.GetTempPath(), "telrario-logs-" + Guid.NewGuid().ToString("N"));
            // Both variables are process-wide, so their old values are kept and restored in the
            // finally block.
            string savedDirectory = Environment.GetEnvironmentVariable(TelrarioDirectoryProvider.TelrarioLogsDirectory);
            string savedLevel = Environment.GetEnvironmentVariable("TELRARIO__AGENT__LOGGER__LEVEL");
            Environment.SetEnvironmentVariable(TelrarioDirectoryProvider.TelrarioLogsDirectory, directory);
            Environment.SetEnvironmentVariable("TELRARIO__AGENT__LOGGER__LEVEL", "INFO");
            var builder = new ContainerBuilder().WithTelrarioConventions().AddRegistry<CommonRegistry>().AddRegistry<ConfigurationRegistry>();
            // A no-op event logger lets the container resolve IEventLogger without writing
            // anywhere.
            builder.RegisterInstance(new EventLogger()).As<IEventLogger>();
            try
            {
                using (var container = builder.Build())
                {
                    var logger = NLogManager.CreateLogger("Telrario.Tests.LoggingTests");
                    // Buffering starts before the takeover, and the line logged in between must
                    // still reach the file once logging is configured.
                    NLogManager.ConfigureMemoryBufferingAndReload();
                    logger.Info("buffered before configuration");
                    container.Resolve<ILoggingConfigurationBridge>().TakeControlOfLogging(LoggingType.Service);

                    logger.Debug("below the level");
                    logger.Info($"user {Log.Mask("alice", "name")} signed in");
                    // The same line is logged twice, but the test expects only one "signed in"
                    // line in the file.
                    logger.Info($"user {Log.Mask("alice", "name")} signed in");

                    string file = Directory.GetFiles(directory, "dotnet_service_*.log").Single();
                    string[] lines = File.ReadAllLines(file);
                    Assert.Contains(lines, line => line.EndsWith("buffered before configuration"));
                    Assert.DoesNotContain(lines, line => line.Contains("below the level"));
                    string line = Assert.Single(lines, l => l.Contains("signed in"));
                    // Columns are tab-separated: index 1 holds the level, index 4 the short logger
                    // name, and index 5 the message with the masked name written in clear.
                    string[] columns = line.Split('\t');
                    Assert.Equal("INFO", columns[1].Trim());
                    Assert.Equal("LoggingTests", columns[4].Trim());
                    Assert.Equal("user alice signed in", columns[5]);
                }
            }
            finally
            {
                NLogManager.ConfigureForTesting(new NLog.Config.LoggingConfiguration());
                Environment.SetEnvironmentVariable(TelrarioDirectoryProvider.TelrarioLogsDirectory, savedDirectory);
                Environment.SetEnvironmentVariable("TELRARIO__AGENT__LOGGER__LEVEL", savedLevel);
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }

        [Fact]
        public void TheBufferRingExportsFormattedMessagesAndEachOnceWhenPolledFromTheReturnedIndex()
        {
            string directory = Path.Combine(Path.GetTempPath(), "telrario-logs-" + Guid.NewGuid().ToString("N"));
            try
            {
                NLogManager.ReconfigureLogLevelAndReload("info");
                NLogManager.ConfigureAndReload(Settings(directory, false));
                var logger = NLogManager.CreateLogger("Telrario.Tests.LoggingTests");
                logger.Info("first poll {0}", 1);
                // The empty id with -1 asks for the ring from its start. The returned InstanceId
                // and Index are passed back to fetch only later messages.
                var first = NLogManager.GetBufferRing(Guid.Empty, -1);
                logger.Info("second poll {0}", 2);
                var second = NLogManager.GetBufferRing(first.InstanceId, first.Index);

                Assert.Contains(first.Messages, message => message.Message == "first poll 1");
                // Messages from other loggers may land in the ring, so only this logger's entries
                // are compared. The "{0}" placeholder arrives already formatted.
                Assert.Equal(new[] { "second poll 2" }, second.Messages.Where(message => message.LoggerName == logger.Name).Select(message => message.Message));
            }
            finally
            {
                NLogManager.ConfigureForTesting(new NLog.Config.LoggingConfiguration());
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void ConsoleLoggingLeavesOutSuppressedLoggers()
        {
            var console = new StringWriter();
            var savedOut = Console.Out;
            // Console output is redirected into a StringWriter and restored before the assertions
            // run, so a failed assertion cannot leave it redirected.
            Console.SetOut(console);
            try
            {
                NLogManager.ReconfigureLogLevelAndReload("info");
                NLogManager.ConfigureAndReload(Settings(null, true));
                NLogManager.CreateLogger("Suppressed.Tests").Info("suppressed line");
                NLogManager.CreateLogger("Telrario.Tests.LoggingTests").Info("console line");
            }
            finally
            {
                NLogManager.ConfigureForTesting(new NLog.Config.LoggingConfiguration());
                Console.SetOut(savedOut);
            }

            Assert.Contains("console line", console.ToString());
            Assert.DoesNotContain("suppressed line", console.ToString());
        }

        [Fact]
        public void AMaskIsAKeyedHashAndMaskingTheValueAgainAfterItWasRenderedAddsNoEntry()
        {
            var context = new MaskedValuesContext();

            // ToString renders the mask as "<pwd:" followed by eight upper-case hex digits and
            // ">".
            string mask = context.Mask("secret", "pwd").ToString();
            string again = context.Mask("secret", "pwd").ToString();

            Assert.Matches("^<pwd:[0-9A-F]{8}>$", mask);
            Assert.Equal(mask, again);
            // Masking the same value and name twice yields one stored entry.
            Assert.Single(context.GetMaskedValues());
            using (var sha1 = SHA1.Create())
            {
                // The first four bytes of a plain SHA-1 of the value must not equal the mask,
                // which shows the hash is keyed.
                var unkeyed = sha1.ComputeHash(Encoding.UTF8.GetBytes("secret")).Take(4).Select(b => b.ToString("X2"));
                Assert.NotEqual("<pwd:" + string.Concat(unkeyed) + ">", mask);
            }
        }

        [Fact]
        public void ACorrelationScopeDisposedWhileAParallelFlowHoldsItsOwnRestoresTheOuterId()
        {
            using (LoggingContext.CreateCorrelationScope())
            {
                var outer = CorrelationIdContext.Current;
                var pushed = new ManualResetEventSlim();
                var release = new ManualResetEventSlim();
                // The parallel task opens its own scope and holds it open until it is released, so
                // that scope overlaps the inner scope below.
                var parallel = Task.Run(() =>
                {
                    using (LoggingContext.CreateCorrelationScope())
                    {
                        pushed.Set();
                        release.Wait();
                    }
                });
                // The wait ensures the parallel scope is open before the inner scope is created
                // and disposed.
                pushed.Wait();
                using (LoggingContext.CreateCorrelationScope())
                {
                }

                release.Set();
                parallel.Wait();
                // After both the inner scope and the parallel scope have ended, the id must be
                // back to the outer scope's value.
                Assert.Equal(outer.Value, CorrelationIdContext.Current.Value);
            }
        }

        /// <summary>
        /// Tests only vary the log directory and whether console output is on. All other settings
        /// are fixed.
        /// </summary>
        private static LoggingSettings Settings(string directory, bool consoleEnabled) =>
            new LoggingSettings(LoggingType.Service, null, "INFO", directory, consoleEnabled, DateTimeOffset.Now, 10, 2, new LogFileNameFormatter(new LogFileUniqueId()), false);

        /// <summary>
        /// Discards every event, and is registered only so the container can build components that
        /// need IEventLogger.
        /// </summary>
        private class EventLogger : IEventLogger
        {
            public void LogEvent(TelrarioLogLevel logLevel, string eventMessage)
            {
            }
        }
    }
}
