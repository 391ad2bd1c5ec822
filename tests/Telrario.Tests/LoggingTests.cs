using System;
using System.IO;
using System.Linq;
using Telrario.Common.Logs;
using Telrario.Common.Logs.Internal;
using Telrario.Common.Logs.Internal.Util;
using Xunit;

namespace Telrario.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ConfiguredLoggingWritesTheLogFileInTheLayoutAndUnmasksValues()
        {
            string directory = Path.Combine(Path.GetTempPath(), "telrario-logs-" + Guid.NewGuid().ToString("N"));
            var settings = new LoggingSettings(LoggingType.Service, null, "info", directory, false, DateTimeOffset.Now,
                10, 2, new LogFileNameFormatter(new LogFileUniqueId()), false);
            try
            {
                var logger = NLogManager.CreateLogger("Telrario.Tests.LoggingTests");
                NLogManager.ConfigureMemoryBufferingAndReload();
                logger.Info("buffered before configuration");
                NLogManager.ReconfigureLogLevelAndReload(settings.LogLevel);
                NLogManager.ConfigureAndReload(settings);

                logger.Debug("below the level");
                logger.Info($"user {Log.Mask("alice", "name")} signed in");
                logger.Info($"user {Log.Mask("alice", "name")} signed in");

                string file = Directory.GetFiles(directory, "dotnet_service_*.log").Single();
                string[] lines = File.ReadAllLines(file);
                Assert.Contains(lines, line => line.EndsWith("buffered before configuration"));
                Assert.DoesNotContain(lines, line => line.Contains("below the level"));
                string line = Assert.Single(lines, l => l.Contains("signed in"));
                string[] columns = line.Split('\t');
                Assert.Equal("INFO", columns[1].Trim());
                Assert.Equal("LoggingTests", columns[4].Trim());
                Assert.Equal("user alice signed in", columns[5]);
            }
            finally
            {
                NLogManager.ConfigureForTesting(new NLog.Config.LoggingConfiguration());
                if (Directory.Exists(directory))
                {
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
