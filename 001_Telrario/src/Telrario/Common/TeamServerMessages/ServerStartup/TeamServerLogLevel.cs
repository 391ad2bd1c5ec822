namespace Telrario.Common.TeamServerMessages.ServerStartup
{
    /// <summary>
    /// A log level as named by the Telrario UI and the agent.logger.level setting.
    /// </summary>
    public enum TeamServerLogLevel
    {
        DISABLED,
        ERROR,
        WARN,
        INFO,
        DEBUG,
        TRACE
    }
}
