namespace Telrario.Common.Logs
{
    /// <summary>
    /// Severity of a message written to the event log, and the agent's own logging level.
    /// </summary>
    public enum TelrarioLogLevel
    {
        LoggingDisabled,
        Trace,
        Verbose,
        Debug,
        Info,
        Warning,
        Error
    }
}
