using Telrario.Common.Logs.Internal;
using Telrario.Common.Logs.Internal.Filters;
using Telrario.Common.Logs.Internal.Renderers;
using Telrario.Common.Logs.Internal.Rules;
using Telrario.Common.Logs.Internal.Targets;
using Telrario.Common.Logs.Internal.Wrappers;
using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.LayoutRenderers;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Logs
{
    /// <summary>
    /// Highest class in our logging class hierarchy. He uses NLog wrappers to configure and set up our loggers.
    /// This class can configure logs at different levels, and print those logs to a file or to the console.
    /// The loggers themselves are simple enough to use, just call CreateLogger. That will create a logger under the name specified in the parameter.
    /// Then to print in the logger, use the logger.Log function, which will print to the log. 
    /// 
    /// Please rely on this class for most of your logging needs.
    /// </summary>
    public static class NLogManager
    {
        /// <summary>
        /// Our logging object.
        /// </summary>
        private static readonly LogFactory LogFactory;

        /// <summary>
        /// Our current logger.
        /// </summary>
        private static readonly ILogger Logger;

        private static readonly MemoryBufferTarget MemoryBufferTarget;
        private static readonly LoggingCircularBuffer CircularBuffer;

        private static readonly IReadOnlyList<ILoggerRuleConvention> LoggingConventions;
        private static readonly IList<ILoggerRuleConvention> AdditionalLoggingConventions;

        /// <summary>
        /// Layout renderers are registered before any configuration is built, so layouts naming
        /// these renderers resolve when a configuration is assigned.
        /// </summary>
        static NLogManager()
        {
            LayoutRenderer.Register<CurrentCultureLayoutRender>("telrario-current-culture");
            LayoutRenderer.Register<UnMaskingMessageRenderer>("unmasked-message");
            LayoutRenderer.Register<CorrelationIdLayoutRenderer>("telrario-correlation-id");
            LayoutRenderer.Register<Internal.Renderers.ThreadIdLayoutRenderer>("telrario-thread-id");
            LayoutRenderer.Register<PaddedLoggerNameLayoutRenderer>("telrario-padded-logger");

            MemoryBufferTarget = new MemoryBufferTarget();
            CircularBuffer = new LoggingCircularBuffer();

            // Rules are added in this list order, with conventions from
            // AddAdditionalLoggingConvention after them, so the order of these entries is the
            // order of rules in a file configuration.
            LoggingConventions = new List<ILoggerRuleConvention>
            {
                new LogSuppressionRuleConvention(),
                new DetailedFindingsRuleConvention(),
                new InsightsRuleConvention(),
                new CommunicationRuleConvention(),
                new ExceptionTelemetryRuleConvention(),
                new CircularBufferRuleConvention(CircularBuffer),
                new GlobalLoggerRuleConvention()
            };
            AdditionalLoggingConventions = new List<ILoggerRuleConvention>();

            // The telemetry target is registered before the factory exists, so conventions can
            // refer to it by this name.
            Target.Register<ExceptionTelemetryTarget>("telrario-exception-telemetry-target");
            LogFactory = CreateDefaultLogFactory();
            Logger = LogFactory.GetLogger(nameof(NLogManager));
        }

        /// <summary>
        /// NLog returns the same logger for the same name, so repeated calls with one name share
        /// one logger.
        /// </summary>
        public static ILogger CreateLogger(string namedLogger) => LogFactory.GetLogger(namedLogger);

        /// <summary>
        /// Adds an additional logging convention.
        /// 
        /// If the logging service configures before this function is called, this logging convention won't take effect.
        /// </summary>
        public static void AddAdditionalLoggingConvention(ILoggerRuleConvention convention) 
            => AdditionalLoggingConventions.Add(convention);

        /// <summary>
        /// Assigning the new configuration replaces the memory-buffer rule. Replay runs only
        /// afterwards, so buffered events reach the new targets and are not captured again.
        /// </summary>
        public static void ConfigureAndReload(LoggingSettings settings)
        {
            var configuration = new LoggingConfiguration();

            // Console logging replaces the file conventions with only the telemetry and
            // suppression rules plus one rule for all levels; the circular buffer is not fed in
            // this mode.
            if (!settings.ConsoleEnabled) ConfigureForFileLogging(configuration, settings);
            else ConfigureForConsoleLogging(configuration, settings);
            LogFactory.Configuration = configuration;

            Logger.Debug(() => $"Logging is being re-configured (LogLevel: '{settings.LogLevel}', " +
                                            $"LogDirectory: '{settings.LogDirectory}', " +
                                            $"LogType: '{settings.LogType}', " +
                                            $"LogSource: '{settings.LogSource}', " +
                                            $"FileRollSizeMb: '{settings.FileRollSizeMb}', " +
                                            $"ArchivedFileCount: '{settings.ArchivedFileCount}', " +
                                            $"ConsoleEnabled: '{settings.ConsoleEnabled}').");

            // Replay drains the memory buffer, so a second call finds it empty and logs nothing.
            ReplayMemoryBuffer();
        }

        private static void ConfigureForFileLogging(LoggingConfiguration configuration, LoggingSettings settings)
        {
            // Conventions added after this runs take effect only on a later reconfiguration.
            foreach (var rule in LoggingConventions.Concat(AdditionalLoggingConventions).Select(convention => convention.CreateRule(settings)))
            {
                configuration.LoggingRules.Add(rule);
                ApplyTelrarioRuleConventions(rule);
            }
        }

        private static void ConfigureForConsoleLogging(LoggingConfiguration configuration, LoggingSettings settings)
        {
            var target = new ConsoleTarget
            {
                Layout = "${longdate}\t${event-properties:item=levelNameOverride:whenEmpty=${level:uppercase=true:padding=-6}}\t" +
                            "${processid}:${telrario-thread-id:padding=-4}\t${telrario-correlation-id:padding=-8}\t" +
                            "${telrario-padded-logger}\t" +
                            "${replace-newlines:replacement=\\\\r\\\\n:" +
                            "${unmasked-message}${onexception:inner= Exception\\: ${exception:format=ToString}}}"
            };

            configuration.AddTarget("telrario-dotnet", target);

            var conventions = new List<ILoggerRuleConvention>
            {
                new ExceptionTelemetryRuleConvention(),
                new LogSuppressionRuleConvention()
            };

            // Here conventions are applied before the rule is added, the reverse of the file path;
            // either order gives the same rule.
            foreach (var loggerRule in conventions.Select(convention => convention.CreateRule(settings)))
            {
                ApplyTelrarioRuleConventions(loggerRule);
                configuration.LoggingRules.Add(loggerRule);
            }

            // The console rule comes after the suppression rule, whose Final stops suppressed
            // events before they reach the console.
            configuration.AddRuleForAllLevels(target);
        }

        /// <summary>
        /// Configures the global logger to log at the global logging level and 
        /// captures logs in memory until logging to a file is ready to go.
        /// </summary>
        public static void ConfigureMemoryBufferingAndReload()
        {
            // The global threshold set here stays in force through ConfigureAndReload, which never
            // resets it, until ReconfigureLogLevelAndReload changes it.
            LogFactory.GlobalThreshold = GetMemoryBufferingLogLevel();

            var configuration = new LoggingConfiguration();
            // Each wrapper captures its value when the event is written, so replayed events keep
            // the thread, correlation id, telemetry context and culture they were logged with
            // rather than those of the replaying thread.
            var target = new CaptureThreadIdLayoutWrapper(
                             new CaptureCorrelationIdLayoutWrapper(
                                 new CaptureTelemetryContextLayoutWrapper(
                                     new CaptureCurrentCultureLayoutWrapper(MemoryBufferTarget))));
            configuration.AddRuleForAllLevels(target);
            LogFactory.Configuration = configuration;
        }

        private static void ReplayMemoryBuffer()
        {
            var messages = MemoryBufferTarget.TakeMessages(out var numberOfDiscardedMessages);
            if (messages.Any())
            {
                Logger.Info(() => $"Replaying buffered logs ({numberOfDiscardedMessages} events were discarded)...");
                // Caches one logger per buffered name so a replay of many events resolves each
                // name once.
                var loggers = new Dictionary<string, ILogger>();
                foreach (var logEventInfo in messages)
                {
                    var loggerName = logEventInfo.LoggerName;
                    if (!loggers.TryGetValue(loggerName, out var logger))
                    {
                        logger = CreateLogger(loggerName);
                        loggers.Add(loggerName, logger);
                    }

                    logger.Log(logEventInfo);
                }

                Logger.Info(() => $"Completed replay of {messages.Count} buffered logs across {loggers.Count} loggers.");
            }
        }

        /// <summary>
        /// Re-configures the log level for telrario.
        /// </summary>
        public static void ReconfigureLogLevelAndReload(string logLevel)
        {
            // Input is matched case-insensitively and trimmed. "fatal" maps to Fatal, "disabled"
            // to Off, and any unrecognised text to Warn, so a typo never turns logging off. A null
            // argument throws.
            var parsedLogLevel = logLevel.ToLowerInvariant().Trim() switch
            {
                "trace" => LogLevel.Trace,
                "debug" => LogLevel.Debug,
                "info" => LogLevel.Info,
                "warn" => LogLevel.Warn,
                "error" => LogLevel.Error,
                "fatal" => LogLevel.Fatal,
                "off" => LogLevel.Off,
                "disabled" => LogLevel.Off,
                _ => LogLevel.Warn
            };
            // This message is filtered by the old threshold and the next by the new one, so only
            // one of them may appear.
            Logger.Info(() => $"Applying new log level '{logLevel}' ({parsedLogLevel}).");
            LogFactory.GlobalThreshold = parsedLogLevel;
            Logger.Info(() => $"Log level is now at '{logLevel}' ({parsedLogLevel}).");
        }

        /// <summary>
        /// Used for custom logging configuration with unit testing.
        /// Not for general use outside of unit tests.
        /// </summary>
        public static void ConfigureForTesting(LoggingConfiguration configuration)
        {
            LogFactory.Configuration = configuration;
        }

        /// <summary>
        /// Rules log by default; only the repeated-message filter can drop events.
        /// </summary>
        private static void ApplyTelrarioRuleConventions(LoggingRule rule)
        {
            rule.DefaultFilterResult = FilterResult.Log;
            rule.Filters.Add(new RepeatedMessageFilter());
        }


        public static LogFactory CreateDefaultLogFactory()
        {
            var logFactory = new LogFactory();

            logFactory.Configuration = new LoggingConfiguration(logFactory);

            return logFactory;
        }

        public static ExportedLogEventMessages GetBufferRing(Guid instanceId, long afterIndex)
        {
            return CircularBuffer.GetMessages(instanceId, afterIndex);
        }

        private static LogLevel GetMemoryBufferingLogLevel()
        {
            try
            {
                // An unparsable value makes FromString throw, and the catch falls back to Trace,
                // as it does when the variable is unset.
                var environmentVariableValue = Environment.GetEnvironmentVariable(
                    "TELRARIO_MEMORY_BUFFER_LOGGING_LEVEL");
                if (environmentVariableValue != null)
                {
                    return LogLevel.FromString(environmentVariableValue);
                }
            }
            catch
            {
                // Something is wrong with the environment variable, let's just use the default value.
            }

            return LogLevel.Trace;
        }
    }
}
