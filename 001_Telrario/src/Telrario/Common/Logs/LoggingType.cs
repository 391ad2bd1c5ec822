namespace Telrario.Common.Logs
{
    /// <summary>
    /// Which program writes the log; it names the log file.
    /// </summary>
    public enum LoggingType
    {
        Unknown,
        Service
    }
}
