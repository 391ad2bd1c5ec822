namespace Telrario.Common.Logs.Internal.Util
{
    public interface ILogFileNameFormatter
    {
        string GetLogFileName(LoggingSettings settings);
    }

    /// <summary>
    /// Names the log file after the program that writes it, its source and this process.
    /// </summary>
    public class LogFileNameFormatter : ILogFileNameFormatter
    {
        private readonly ILogFileUniqueId _uniqueId;

        public LogFileNameFormatter(ILogFileUniqueId uniqueId) => _uniqueId = uniqueId;

        public string GetLogFileName(LoggingSettings settings)
        {
            string source = string.IsNullOrEmpty(settings.LogSource) ? string.Empty : "_" + settings.LogSource;
            return $"dotnet_{settings.LogType.ToString().ToLowerInvariant()}{source}_{_uniqueId.Value}.log";
        }
    }
}
