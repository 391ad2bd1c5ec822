using System;
using System.Threading;
using System.Threading.Tasks;
using Telrario.TeamServer.Requests;

namespace Telrario.TeamServer.Http
{
    /// <summary>
    /// Sends one request to the team server and returns what the request made of the reply.
    /// </summary>
    public interface IHttpClientWrap : IDisposable
    {
        /// <summary>
        /// False when the sender has no usable team server URL; it then sends nothing.
        /// </summary>
        bool IsValid();

        TeamServerResponse Send(ITeamServerRequest request);

        Task<TeamServerResponse> SendAsync(ITeamServerRequest request, CancellationToken cancellationToken);
    }
}
