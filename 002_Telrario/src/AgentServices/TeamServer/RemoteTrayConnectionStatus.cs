/*
 * Passes team server connection events on to the remote tray controller, so connected,
 * disconnected and request-error states show up there; each method forwards its arguments
 * unchanged.
 */
using Telrario.AgentServices.Remote;
using Telrario.RemoteServices.DataContracts.Messages;
using Telrario.TeamServer;

namespace Telrario.AgentServices.TeamServer
{
    public class RemoteTrayConnectionStatus : ITeamServerConnectionStatus
    {
        private readonly IRemoteTrayController _remoteTrayController;
        public RemoteTrayConnectionStatus(IRemoteTrayController remoteTrayController)
        {
            _remoteTrayController = remoteTrayController;
        }

        public void RequestError(string errorMessage)
        {
            // Every request error is reported with the HTTP_Other type, whatever the message says.
            _remoteTrayController.SendError(CoreErrorType.HTTP_Other, errorMessage);
        }

        public void TeamServerConnected()
        {
            _remoteTrayController.SetTeamServerConnected();
        }

        public void TeamServerDisconnected(string errorMessage, int responseCode)
        {
            _remoteTrayController.SetTeamServerDisconnected(errorMessage, responseCode);
        }
    }
}
