namespace Telrario.Common.TeamServerMessages.Protect.Syslog
{
    /// <summary>
    /// How syslog messages are sent.
    /// </summary>
    public enum SyslogConnectionType
    {
        UNENCRYPTED,
        ENCRYPTED
    }
}
