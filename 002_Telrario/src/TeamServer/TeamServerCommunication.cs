/*
 * Passes team server requests straight to an injected reporting client, offering blocking and
 * asynchronous sends, and disposes that client when this object is disposed.
 */
using Telrario.TeamServer.Requests;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telrario.TeamServer
{
    public class TeamServerCommunication : ITeamServerCommunication, IDisposable
    {
        private IReportingClient _reportingClient;
        private bool _disposed;

        public TeamServerCommunication(IReportingClient reportingClient)
        {
            _reportingClient = reportingClient;
        }

        /// <summary>
        /// Calls the same blocking Send as SendRequestAndWaitForResponse and discards the response,
        /// so it returns only after the client's Send has returned.
        /// </summary>
        public void EnqueueRequest(TeamServerBaseRequest request)
        {
            _reportingClient.Send(request);
        }

        public TeamServerResponse SendRequestAndWaitForResponse(TeamServerBaseRequest request)
        {
            return _reportingClient.Send(request);
        }

        public async Task<TeamServerResponse> SendRequest(TeamServerBaseRequest request)
        {
            return await _reportingClient.SendAsync(request);
        }

        /// <summary>
        /// The token goes to the client's SendAsync unchanged.
        /// </summary>
        public async Task<TeamServerResponse> SendRequest(TeamServerBaseRequest request, CancellationToken connectionCancellationToken)
        {
            return await _reportingClient.SendAsync(request, connectionCancellationToken);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns early; after the first, the client reference is null, so the send
        /// methods must not be used on a disposed instance.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing && _reportingClient != null)
            {
                _reportingClient.Dispose();
                _reportingClient = null;
            }

            _disposed = true;
        }
    }
}
