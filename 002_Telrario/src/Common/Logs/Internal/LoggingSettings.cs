using Telrario.Common.Logs.Internal.Util;
using System;

namespace Telrario.Common.Logs.Internal
{
  /// <summary>
  /// Options for configuring a session logger.
  /// </summary>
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
    bool LogCurrentCulture
  );
}
