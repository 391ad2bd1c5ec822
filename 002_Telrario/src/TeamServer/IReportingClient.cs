using System;
using System.Threading;
using System.Threading.Tasks;
using Telrario.TeamServer.Requests;

namespace Telrario.TeamServer
{
    public interface IReportingClient : IDisposable
    {
        TeamServerResponse Send(TeamServerBaseRequest request);

        Task<TeamServerResponse> SendAsync(TeamServerBaseRequest request);

        Task<TeamServerResponse> SendAsync(TeamServerBaseRequest request, CancellationToken connectionCancellationToken);
    }
}
