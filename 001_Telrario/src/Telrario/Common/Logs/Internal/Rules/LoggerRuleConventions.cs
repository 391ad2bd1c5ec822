using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using Telrario.Common.Logs.Internal.Targets;

namespace Telrario.Common.Logs.Internal.Rules
{
    /// <summary>
    /// Builds one logging rule (loggers, levels, targets) from the current logging settings.
    /// </summary>
    public interface ILoggerRuleConvention
    {
        LoggingRule CreateRule(LoggingSettings settings);
    }

    /// <summary>
    /// The layout of every log line: date, level, process and thread, correlation id, logger, message.
    /// </summary>
    internal static class LogLayouts
    {
        public static string Line(LoggingSettings settings) =>
            "${longdate}\t${event-properties:item=levelNameOverride:whenEmpty=${level:uppercase=true:padding=-6}}\t" +
            "${processid}:${telrario-thread-id:padding=-4}\t${telrario-correlation-id:padding=-8}\t" +
            (settings.LogCurrentCulture ? "${telrario-current-culture}\t" : string.Empty) +
            "${telrario-padded-logger}\t" +
            "${replace-newlines:replacement=\\\\r\\\\n:" +
            "${unmasked-message}${onexception:inner= Exception\\: ${exception:format=ToString}}}";

        public static FileTarget File(LoggingSettings settings, string suffix)
        {
            string fileName = settings.LogFileNameFormatter.GetLogFileName(settings);
            if (suffix != null)
            {
                fileName = Path.GetFileNameWithoutExtension(fileName) + "_" + suffix + Path.GetExtension(fileName);
            }

            return new FileTarget
            {
                FileName = Path.Combine(settings.LogDirectory, fileName),
                Layout = Line(settings),
                ArchiveAboveSize = settings.FileRollSizeMb * 1024L * 1024L,
                MaxArchiveFiles = settings.ArchivedFileCount,
                KeepFileOpen = false
            };
        }
    }

    /// <summary>
    /// Every logger, at every level the global threshold lets through, goes to the main log file.
    /// </summary>
    public class GlobalLoggerRuleConvention : ILoggerRuleConvention
    {
        public LoggingRule CreateRule(LoggingSettings settings) =>
            new LoggingRule("*", LogLevel.Trace, LogLevel.Off, LogLayouts.File(settings, null));
    }

    /// <summary>
    /// A named logger whose lines go to a file of its own beside the main log, and not to the main log.
    /// </summary>
    public abstract class SeparateFileRuleConvention : ILoggerRuleConvention
    {
        protected abstract string LoggerName { get; }

        public LoggingRule CreateRule(LoggingSettings settings) =>
            new LoggingRule(LoggerName + "*", LogLevel.Trace, LogLevel.Off, LogLayouts.File(settings, LoggerName.ToLowerInvariant())) { Final = true };
    }

    public class DetailedFindingsRuleConvention : SeparateFileRuleConvention
    {
        protected override string LoggerName => "DetailedFindings";
    }

    public class InsightsRuleConvention : SeparateFileRuleConvention
    {
        protected override string LoggerName => "Insights";
    }

    public class CommunicationRuleConvention : SeparateFileRuleConvention
    {
        protected override string LoggerName => "Communication";
    }

    /// <summary>
    /// Lines of loggers named "Suppressed..." are written nowhere.
    /// </summary>
    public class LogSuppressionRuleConvention : ILoggerRuleConvention
    {
        public LoggingRule CreateRule(LoggingSettings settings) =>
            new LoggingRule("Suppressed*", LogLevel.Trace, LogLevel.Off, new NullTarget()) { Final = true };
    }

    /// <summary>
    /// Logged errors with an exception are kept for exception telemetry.
    /// </summary>
    public class ExceptionTelemetryRuleConvention : ILoggerRuleConvention
    {
        public LoggingRule CreateRule(LoggingSettings settings) =>
            new LoggingRule("*", LogLevel.Error, LogLevel.Off, new ExceptionTelemetryTarget());
    }

    /// <summary>
    /// Every line also goes to the in-memory ring the tray and diagnostics read.
    /// </summary>
    public class CircularBufferRuleConvention : ILoggerRuleConvention
    {
        private readonly LoggingCircularBuffer _buffer;

        public CircularBufferRuleConvention(LoggingCircularBuffer buffer) => _buffer = buffer;

        public LoggingRule CreateRule(LoggingSettings settings) =>
            new LoggingRule("*", LogLevel.Trace, LogLevel.Off, new MethodCallTarget("telrario-circular-buffer", (logEvent, _) => _buffer.Write(logEvent)));
    }
}
