namespace Telrario.Common.TeamServerMessages.ServerStartup
{
    /// <summary>
    /// Log levels as the team server names them (agent.logger.level, reaction levels).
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
