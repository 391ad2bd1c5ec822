namespace Telrario.Common.TeamServerMessages.Protect.Syslog
{
    /// <summary>
    /// The syslog level an attack outcome is sent with.
    /// </summary>
    public enum SyslogSeverity
    {
        ALERT,
        CRITICAL,
        ERROR,
        WARNING,
        NOTICE,
        INFO,
        DEBUG
    }
}
