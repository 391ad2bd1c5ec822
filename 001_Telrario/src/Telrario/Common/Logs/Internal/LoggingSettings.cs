using System;
using Telrario.Common.Logs.Internal.Util;

namespace Telrario.Common.Logs.Internal;

/// <summary>
/// Settings direct from the Telrario.yaml.
/// </summary>
/// <param name="LogSource">What is producing these logs.</param>
/// <param name="LogLevel">The level of logs the user wants to have written to disk (or displayed in console).</param>
/// <param name="LogDirectory">Absolute path to the logging dir in which logs will be written.</param>
/// <param name="ConsoleEnabled">Only used for .NET.</param>
/// <param name="StartupTime">The hosting processes start time.</param>
/// <param name="FileRollSizeMb">Only used for .NET.</param>
/// <param name="ArchivedFileCount">Only used for .NET.</param>
/// <param name="LogFileNameFormatter">Logic behind the log file name.</param>
/// <param name="LogCurrentCulture">Should the logs be written using the current culture.</param>
public record LoggingSettings(
    LoggingType LogType,
    string LogSource,
    string LogLevel,
    string LogDirectory,
    bool ConsoleEnabled,
    DateTimeOffset StartupTime,
    int FileRollSizeMb,
    int ArchivedFileCount,
    ILogFileNameFormatter LogFileNameFormatter,
    bool LogCurrentCulture);
