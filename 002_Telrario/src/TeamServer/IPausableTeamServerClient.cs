using System.Net;

namespace Telrario.TeamServer
{
    /// <summary>
    /// A client that stops talking to the team server for a while after an authentication error.
    /// </summary>
    public interface IPausableTeamServerClient
    {
        void PauseCommunication(HttpStatusCode responseCode, string errorMessage);
    }

    public interface IPausableTeamServerClientNotifier
    {
        void AddClient(IPausableTeamServerClient pausableClient);

        void PauseClients(IPausableTeamServerClient source, HttpStatusCode responseCode, string errorMessage);
    }
}
