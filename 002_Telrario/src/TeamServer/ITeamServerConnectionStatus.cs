namespace Telrario.TeamServer
{
    /// <summary>
    /// Told of the team server connection's state changes and of failed requests.
    /// </summary>
    public interface ITeamServerConnectionStatus
    {
        void RequestError(string errorMessage);

        void TeamServerConnected();

        void TeamServerDisconnected(string errorMessage, int responseCode);
    }
}
