namespace Telrario.Common.Logs.Internal;

/// <summary>
/// Represents a log event message that is being exported.
/// </summary>
/// <param name="LoggerName">The name of the logger.</param>
/// <param name="Level">The log level.</param>
/// <param name="Message">The actual message.</param>
/// <param name="Exception">The associated exception (if any).</param>
public record ExportedLogEventMessage(string LoggerName, string Level, string Message, string Exception);
