using System;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Agents.Telemetry.Models;
using Telrario.Agents.Telemetry.Providers;
using MediatR;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Telrario.TeamServer.IndustryClassifications;
using Telrario.TeamServer.RestEase;
using Telrario.TeamServer.Security;
using Telrario.TeamServer.Settings;
using Telrario.TeamServer.TeamServerServices;
using Telrario.TeamServer.WebPageVisits;

namespace Telrario.TeamServer.Services.Commands
{
    /// <summary>
    /// Groups the request and its handler under one name, so MediatR routes each Command to this
    /// Handler by type.
    /// </summary>
    public static class SendHeartbeat
    {
        /// <summary>
        /// Command to send a heartbeat to the TeamServer.
        /// </summary>
        /// <param name="ServerHostName">The host name</param>
        /// <param name="ServerPath">The server path</param>
        /// <param name="ServerType">The server type</param>
        /// <param name="AppLanguage">The application language</param>
        /// <param name="AppName">The application name</param>
        /// <param name="AppPath">The application path</param>
        public record Command(string ServerHostName, string ServerPath, string ServerType, string AppLanguage, string AppName, string AppPath) : IRequest<ITeamServerCommandResult> { }

        /// <summary>
        /// Handles instances of <see cref="Command"/> and sends the Heartbeat request to TeamServer.
        /// </summary>
        public class Handler : IRequestHandler<Command, ITeamServerCommandResult>
        {
            private readonly ITeamServerClientCache _clientCache;

            /// <summary>
            /// Initializes a new instance of the <see cref="Handler"/> class.
            /// </summary>
            /// <param name="clientCache">The client cache.</param>
            public Handler(ITeamServerClientCache clientCache)
            {
                _clientCache = clientCache;
            }

            /// <inheritdoc />
            public async Task<ITeamServerCommandResult> Handle(Command request, CancellationToken cancellationToken)
            {
                // The client is fetched from the cache on every heartbeat rather than once in the
                // constructor, so each call uses whatever client the cache returns at that moment.
                var response = await _clientCache.Get().Heartbeat(request.ServerHostName, request.ServerPath, request.ServerType, request.AppLanguage, request.AppName);
                // Only these four response fields are copied. A non-success status is not turned
                // into an exception here; it reaches the caller through IsSuccessStatusCode and
                // StatusCode, and acting on the retry delay is left to the caller.
                return new TeamServerCommandResult
                {
                    IsSuccessStatusCode = response.IsSuccessStatusCode,
                    StatusCode = response.StatusCode,
                    RetryAfterHeaderValue = response.RetryAfterHeaderValue,
                    RequestUri = response.RequestUri
                };
            }
        }
    }
}
