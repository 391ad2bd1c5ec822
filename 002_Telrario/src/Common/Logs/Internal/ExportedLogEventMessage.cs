/*
 * Holds one exported log entry as four plain strings.
 */
namespace Telrario.Common.Logs.Internal;

/// <summary>
/// Equality and hashing compare all four strings by value.
/// </summary>
public record ExportedLogEventMessage
    (string LoggerName, string Level, string Message, string Exception);
