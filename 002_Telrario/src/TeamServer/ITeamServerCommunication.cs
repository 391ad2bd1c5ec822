using System.Threading;
using System.Threading.Tasks;
using Telrario.TeamServer.Requests;

namespace Telrario.TeamServer
{
    public interface ITeamServerCommunication
    {
        void EnqueueRequest(TeamServerBaseRequest request);

        TeamServerResponse SendRequestAndWaitForResponse(TeamServerBaseRequest request);

        Task<TeamServerResponse> SendRequest(TeamServerBaseRequest request);

        Task<TeamServerResponse> SendRequest(TeamServerBaseRequest request, CancellationToken connectionCancellationToken);
    }
}
