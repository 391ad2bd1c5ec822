/*
 * Builds one private NLog factory whose configuration is swapped at runtime.
 * ConfigureMemoryBufferingAndReload routes every event through capture wrappers into an in-memory
 * target. Later, ConfigureAndReload installs real rules (console or convention-based) and replays
 * the held events through loggers of the same names. The static constructor registers the custom
 * renderers and target names that the layouts refer to. It also fixes the built-in rule
 * conventions, one of which is given the circular buffer that GetBufferRing later reads. The level
 * can be changed afterwards through the factory's global threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Telrario.Common.Logs.Internal;
using Telrario.Common.Logs.Internal.Decorators;
using Telrario.Common.Logs.Internal.Filters;
using Telrario.Common.Logs.Internal.Renderers;
using Telrario.Common.Logs.Internal.Rules;
using Telrario.Common.Logs.Internal.Targets;
using Telrario.Common.Logs.Internal.Wrappers;
using NLog;
using NLog.Config;
using NLog.Filters;
using NLog.Layouts;
using NLog.LayoutRenderers;
using NLog.Targets;
using NLog.Targets.Wrappers;

namespace Telrario.Common.Logs
{
    public static class NLogManager
    {
        private static readonly LogFactory LogFactory;

        private static readonly ILogger Logger;

        /// <summary>
        /// Holds the events logged while the memory-buffering configuration is active, until
        /// ReplayMemoryBuffer drains it.
        /// </summary>
        private static readonly MemoryBufferTarget MemoryBufferTarget;

        /// <summary>
        /// The same instance is handed to CircularBufferRuleConvention and read back by
        /// GetBufferRing.
        /// </summary>
        private static readonly LoggingCircularBuffer CircularBuffer;

        private static readonly IReadOnlyList<ILoggerRuleConvention> LoggingConventions;

        /// <summary>
        /// These conventions are used only by file logging and take effect on the next
        /// ConfigureAndReload, after all built-in ones.
        /// </summary>
        private static readonly IList<ILoggerRuleConvention> AdditionalLoggingConventions;

        static NLogManager()
        {
            LogFactory = CreateDefaultLogFactory();

            AdditionalLoggingConventions = new List<ILoggerRuleConvention>();

            CircularBuffer = new LoggingCircularBuffer();

            const string padded_logger_name = "telrario-padded-logger";
            LayoutRenderer.Register<PaddedLoggerNameLayoutRenderer>(padded_logger_name);

            LayoutRenderer.Register<CorrelationIdLayoutRenderer>("telrario-correlation-id");

            // Rules are added to the configuration in this order and NLog evaluates rules in
            // order, so the suppression rule sits ahead of the rest.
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

            // This logger comes from the same factory, so its own messages follow whichever
            // configuration is current.
            Logger = LogFactory.GetLogger(nameof(NLogManager));

            LayoutRenderer.Register<Internal.Renderers.ThreadIdLayoutRenderer>("telrario-thread-id");

            const string unmasked_message = "unmasked-message";
            LayoutRenderer.Register<UnMaskingMessageRenderer>(unmasked_message);

            MemoryBufferTarget = new MemoryBufferTarget();
            Target.Register<ExceptionTelemetryTarget>("telrario-exception-telemetry-target");

            LayoutRenderer.Register<CurrentCultureLayoutRender>("telrario-current-culture");
        }

        public static ILogger CreateLogger(string namedLogger)
        {
            return LogFactory.GetLogger(namedLogger);
        }

        public static void AddAdditionalLoggingConvention(ILoggerRuleConvention convention)
        {
            AdditionalLoggingConventions.Add(convention);
        }

        public static void ConfigureAndReload(LoggingSettings settings)
        {
            var config = new LoggingConfiguration();

            if (settings.ConsoleEnabled)
            {
                ConfigureForConsoleLogging(config, settings);
            }
            else
            {
                ConfigureForFileLogging(config, settings);
            }

            // Assigning the configuration activates the new rules, so the debug message below is
            // already routed by them.
            LogFactory.Configuration = config;
            Logger.Debug(() => $@"Logging is being re-configured (LogLevel: '{settings.LogLevel}', " +
                         $@"LogDirectory: '{settings.LogDirectory}', " +
                         $@"LogType: '{settings.LogType}', " +
                         $@"LogSource: '{settings.LogSource}', " +
                         $@"FileRollSizeMb: '{settings.FileRollSizeMb}', " +
                         $@"ArchivedFileCount: '{settings.ArchivedFileCount}', " +
                         $@"ConsoleEnabled: '{settings.ConsoleEnabled}')."
            );

            // Replay runs after the new configuration is in place, so buffered events reach the
            // real targets instead of the memory target again.
            ReplayMemoryBuffer();
        }

        private static void ConfigureForFileLogging(LoggingConfiguration configuration, LoggingSettings settings)
        {
            // Built-in conventions come first, then added ones in the order they were added; each
            // produces one rule.
            foreach (var convention in LoggingConventions.Concat(AdditionalLoggingConventions))
            {
                var rule = convention.CreateRule(settings);
                ApplyTelrarioRuleConventions(rule);
                configuration.LoggingRules.Add(rule);
            }
        }

        private static void ConfigureForConsoleLogging(LoggingConfiguration configuration, LoggingSettings settings)
        {
            // The levelNameOverride event property, when present, replaces the level column.
            // Newlines are rewritten as a literal \r\n so each event, exception text included,
            // stays on one console line.
            var consoleLogging = new ConsoleTarget
            {
                Layout = new SimpleLayout("${longdate}\t" +
                                          // If missing, we use the log level
                                          "${event-properties:item=levelNameOverride:" +
                                          "whenEmpty=${level:uppercase=true:padding=-6}}\t" +
                                          "${processid}:${telrario-thread-id:padding=-4}\t" +
                                          "${telrario-correlation-id:padding=-8}\t" +
                                          "${telrario-padded-logger}\t" +
                                          "${replace-newlines:replacement=\\\\r\\\\n:" +
                                          "${unmasked-message}" +
                                          "${onexception:inner= Exception\\: ${exception:format=ToString}}}")
            };

            configuration.AddTarget("telrario-dotnet", consoleLogging);
            // The catch-all console rule is added after the suppression rule, whose Final stops
            // suppressed events before they reach the console.
            var suppressionRule = new LogSuppressionRuleConvention();

            // Console mode uses only these two conventions; the other built-in and any added
            // conventions are not applied here.
            var otherRules = new List<ILoggerRuleConvention>
            {
                new ExceptionTelemetryRuleConvention(),
                suppressionRule
            };
            foreach (var convention in otherRules)
            {
                var rule = convention.CreateRule(settings);
                ApplyTelrarioRuleConventions(rule);
                configuration.LoggingRules.Add(rule);
            }

            // Added last, this catch-all rule receives every event not stopped by an earlier rule.
            configuration.AddRuleForAllLevels(consoleLogging, "*");
        }

        public static void ConfigureMemoryBufferingAndReload()
        {
            // ConfigureAndReload does not touch GlobalThreshold, so this level stays in force
            // after the switch until ReconfigureLogLevelAndReload changes it.
            LogFactory.GlobalThreshold = GetMemoryBufferingLogLevel();
            var config = new LoggingConfiguration();
            // Each wrapper wraps the next, so an event passes all four capture wrappers from
            // outermost to innermost before it reaches MemoryBufferTarget.
            var memoryBufferWrapper = new CaptureThreadIdLayoutWrapper(
                new CaptureCorrelationIdLayoutWrapper(
                    new CaptureTelemetryContextLayoutWrapper(
                        new CaptureCurrentCultureLayoutWrapper(
                            MemoryBufferTarget)))
            );
            config.AddRuleForAllLevels(memoryBufferWrapper, "*");
            LogFactory.Configuration = config;
        }

        private static void ReplayMemoryBuffer()
        {
            // An empty result means nothing was buffered, and the method then logs nothing at all.
            var messages = MemoryBufferTarget.TakeMessages(out var discardedCount);
            if (messages.Any())
            {
                Logger.Info($"Replaying buffered logs ({discardedCount} events were discarded)...");

                // One logger is created per distinct name and reused. For example, three events
                // from "A" and one from "B" create two loggers and report 4 logs across 2 loggers.
                var loggers = new Dictionary<string, ILogger>();

                foreach (var logEventInfo in messages)
                {
                    var loggerName = logEventInfo.LoggerName;
                    if (!loggers.TryGetValue(loggerName, out var logger))
                    {
                        logger = CreateLogger(loggerName);
                        loggers.Add(loggerName, logger);
                    }

                    // Replaying under the original logger name lets name-based rules treat the
                    // event as if it had been logged just now.
                    logger.Log(logEventInfo);
                }

                Logger.Info($"Completed replay of {messages.Count} buffered logs across {loggers.Count} loggers.");
            }
        }

        /// <summary>
        /// Matching ignores case and surrounding whitespace; "fatal" maps to Fatal, and any unknown
        /// value falls back to Warn. A null argument throws.
        /// </summary>
        public static void ReconfigureLogLevelAndReload(string logLevel)
        {
            // The input is lowered, then trimmed, before matching, so " Info " becomes "info" and
            // maps to LogLevel.Info.
            var level = logLevel.ToLowerInvariant().Trim() switch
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

            Logger.Info($"Applying new log level '{logLevel}' ({level}).");
            // The first message is filtered by the old threshold and the second by the new one.
            // Switching to Off therefore writes the first message but not the second.
            LogFactory.GlobalThreshold = level;
            Logger.Info($"Log level is now at '{logLevel}' ({level}).");
        }

        public static void ConfigureForTesting(LoggingConfiguration configuration)
        {
            // This replaces the configuration directly, without conventions, filters or replay of
            // buffered events.
            LogFactory.Configuration = configuration;
        }

        private static void ApplyTelrarioRuleConventions(LoggingRule rule)
        {
            // Events that no filter decides on are logged. The repeated-message filter is attached
            // to every rule built from a convention, but not to the console catch-all rule.
            rule.DefaultFilterResult = FilterResult.Log;
            rule.Filters.Add(new RepeatedMessageFilter());
        }

        public static LogFactory CreateDefaultLogFactory()
        {
            var logFactory = new LogFactory();
            // The empty configuration is bound to this factory, so loggers work before any reload.
            logFactory.Configuration = new LoggingConfiguration(logFactory);
            return logFactory;
        }

        public static ExportedLogEventMessages GetBufferRing(Guid instanceId, long afterIndex)
        {
            // When instanceId differs from the buffer's own, every buffered message is returned
            // whatever afterIndex is.
            return CircularBuffer.GetMessages(instanceId, afterIndex);
        }

        private static LogLevel GetMemoryBufferingLogLevel()
        {
            var logLevel = LogLevel.Trace;
            try
            {
                // With the variable unset the level stays Trace. An unrecognised value makes
                // FromString throw, the catch swallows it, and Trace is kept.
                var memoryBufferLoggingLevel = Environment.GetEnvironmentVariable("TELRARIO_MEMORY_BUFFER_LOGGING_LEVEL");
                if (memoryBufferLoggingLevel != null)
                    logLevel = LogLevel.FromString(memoryBufferLoggingLevel);
            }
            catch
            {
                /* we don't care */
            }

            return logLevel;
        }
    }
}
