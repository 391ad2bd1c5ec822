namespace Telrario.Common.TeamServerMessages.ServerStartup
{
    /// <summary>
    /// The environment the server reports; NONE reports none.
    /// </summary>
    public enum ServerEnvironment
    {
        NONE,
        DEVELOPMENT,
        QA,
        PRODUCTION
    }
}
