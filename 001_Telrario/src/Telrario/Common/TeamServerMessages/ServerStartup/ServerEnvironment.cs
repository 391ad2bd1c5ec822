namespace Telrario.Common.TeamServerMessages.ServerStartup
{
    /// <summary>
    /// Environment the server reports itself in (setting server.environment); NONE reports none.
    /// </summary>
    public enum ServerEnvironment
    {
        NONE,
        DEVELOPMENT,
        QA,
        PRODUCTION
    }
}
