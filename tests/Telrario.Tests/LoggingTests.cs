using System;
using System.IO;
using System.Linq;
using Autofac;
using Telrario.Common.Autofac;
using Telrario.Common.Logs;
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
            string savedDirectory = Environment.GetEnvironmentVariable(TelrarioDirectoryProvider.TelrarioLogsDirectory);
            string savedLevel = Environment.GetEnvironmentVariable("TELRARIO__AGENT__LOGGER__LEVEL");
            Environment.SetEnvironmentVariable(TelrarioDirectoryProvider.TelrarioLogsDirectory, directory);
            Environment.SetEnvironmentVariable("TELRARIO__AGENT__LOGGER__LEVEL", "INFO");
            var builder = new ContainerBuilder().WithTelrarioConventions().AddRegistry<CommonRegistry>().AddRegistry<ConfigurationRegistry>();
            builder.RegisterInstance(new EventLogger()).As<IEventLogger>();
            try
            {
                using (var container = builder.Build())
                {
                    var logger = NLogManager.CreateLogger("Telrario.Tests.LoggingTests");
                    NLogManager.ConfigureMemoryBufferingAndReload();
                    logger.Info("buffered before configuration");
                    container.Resolve<ILoggingConfigurationBridge>().TakeControlOfLogging(LoggingType.Service);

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

        private class EventLogger : IEventLogger
        {
            public void LogEvent(TelrarioLogLevel logLevel, string eventMessage)
            {
            }
        }
    }
}
