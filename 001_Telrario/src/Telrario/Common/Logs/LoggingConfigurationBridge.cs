/*
 * Keeps NLog configured from the agent's logger configuration values. The constructor subscribes
 * to configuration changes, but nothing is applied until TakeControlOfLogging records the log type
 * and source, builds settings, and pushes first the log level and then the full configuration.
 * Later calls to it are ignored. Once in control, a change to any logger key rebuilds the settings
 * and reloads either just the level or the whole configuration. Dispose removes the subscription.
 */
using System;
using System.Linq;
using Telrario.Common.Configurations;
using Telrario.Common.Logs.Internal;
using Telrario.Common.Logs.Internal.Util;
using Telrario.Common.Utilities;

namespace Telrario.Common.Logs
{
    public class LoggingConfigurationBridge : ILoggingConfigurationBridge
    {
        private readonly IConfiguration _configuration;
        private readonly ITelrarioDirectoryProvider _directoryProvider;
        private readonly ILogFileNameFormatter _logFileNameFormatter;
        /// <summary>
        /// Captured once at construction and passed into every settings object, so rebuilt settings
        /// keep the same startup time.
        /// </summary>
        private readonly DateTimeOffset _startupTimeOffset = DateTimeOffset.Now;
        private LoggingType _logType;
        private string _logSource;
        /// <summary>
        /// Set only after the first configuration succeeds; it blocks repeat calls and turns
        /// earlier change events into no-ops.
        /// </summary>
        private bool _hasControl;

        public LoggingConfigurationBridge(IConfiguration configuration, ITelrarioDirectoryProvider directoryProvider, ILogFileNameFormatter logFileNameFormatter)
        {
            _configuration = configuration;
            _directoryProvider = directoryProvider;
            _logFileNameFormatter = logFileNameFormatter;
            _configuration.ConfigChanged += OnConfigChanged;
        }

        /// <inheritdoc />
        public void TakeControlOfLogging(LoggingType logType, string logSource = null)
        {
            if (_hasControl)
            {
                return;
            }
            _logType = logType;
            _logSource = logSource;
            var settings = GetLoggingSettings();
            NLogManager.ReconfigureLogLevelAndReload(settings.LogLevel);
            NLogManager.ConfigureAndReload(settings);
            // If GetLoggingSettings throws, this line is never reached, so a later call can still
            // take control.
            _hasControl = true;
        }

        private void OnConfigChanged(object sender, ConfigValuesChangedEventArgs e)
        {
            if (!_hasControl)
            {
                return;
            }

            if (!e.ChangedContainsAny("agent.logger.level", "agent.logger.stdout", "agent.logger.roll_size", "agent.logger.backups", "agent.dotnet.debug.log_current_culture"))
            {
                return;
            }

            var settings = GetLoggingSettings();
            // True only when every changed key is the level key, so a level-only change skips the
            // full reload; level and stdout changing together take the full path.
            if (e.ChangedValueKeys.All(x => x == "agent.logger.level"))
            {
                NLogManager.ReconfigureLogLevelAndReload(settings.LogLevel);
                return;
            }
            NLogManager.ConfigureAndReload(settings);
        }

        private LoggingSettings GetLoggingSettings()
        {
            var logLevel = _configuration.GetStringValue("agent.logger.level");
            var logMaxBackups = _configuration.GetIntValue("agent.logger.backups");
            var logWriteToConsole = _configuration.GetBoolValue("agent.logger.stdout");
            var logFileSize = _configuration.GetIntValue("agent.logger.roll_size");
            var logCurrentCulture = _configuration.GetBoolValue("agent.dotnet.debug.log_current_culture");
            var logFileDirectory = _directoryProvider.LogDirectory;

            // TakeControlOfLogging stores the log type before building settings, so this throws
            // only when Unknown was passed in.
            if(_logType == LoggingType.Unknown)
            {
                throw new ArgumentNullException(nameof(_logType), "Log Type is impossibly unknown.");
            }

            return new LoggingSettings(_logType, _logSource, logLevel, logFileDirectory, logWriteToConsole, _startupTimeOffset, logFileSize, logMaxBackups, _logFileNameFormatter, logCurrentCulture);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _configuration.ConfigChanged -= OnConfigChanged;
        }
    }
}
