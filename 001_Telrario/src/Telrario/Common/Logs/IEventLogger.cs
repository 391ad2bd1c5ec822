namespace Telrario.Common.Logs
{
    /// <summary>
    /// Writes entries to the Windows event log.
    /// </summary>
    public interface IEventLogger
    {
        void LogEvent(TelrarioLogLevel logLevel, string eventMessage);
    }
}
