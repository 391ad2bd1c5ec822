/*
 * Forwards discovered application routes to the Team Server application inventory API through
 * MediatR. A Command carries the server, app and session details plus Route records. Its Handler
 * gets a client from the shared cache, turns each Route into a DiscoveredRoute, sends them with
 * the session id, and returns the HTTP outcome as a TeamServerCommandResult.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Telrario.TeamServer.Clients.TeamServer.Models;

namespace Telrario.TeamServer.Services.Commands
{
    /// <summary>
    /// Used to mediate sending application inventory results to Team Server
    /// </summary>
    public static class SendApplicationInventory
    {
        /// <summary>
        /// Command used to make call to TS ApplicationInventory API
        /// </summary>
        public record Command(
            string ServerHostName,
            string ServerPath,
            string ServerType,
            string AppLanguage,
            string AppName,
            string AppPath,
            string SessionId,
             IReadOnlyCollection<Route> Routes)
            : IRequest<ITeamServerCommandResult>;


        /// <summary>
        /// Matches DiscoveredRoute field for field, and Handle copies Signature, Verb and Url
        /// across in that order.
        /// </summary>
        public record Route(
            string Signature,
            string Verb,
            string Url);

        /// <summary>
        /// Handler to access TeamServerClient to make ApplicationInventory API call
        /// </summary>
        public class Handler : IRequestHandler<Command, ITeamServerCommandResult>
        {
            /// <summary>
            /// Handle asks this cache for a client on every call instead of keeping one in a field.
            /// </summary>
            private readonly ITeamServerClientCache _clientCache;

            public Handler(ITeamServerClientCache clientCache)
            {
                _clientCache = clientCache;
            }

            public async Task<ITeamServerCommandResult> Handle(Command request, CancellationToken cancellationToken)
            {
                var client = _clientCache.Get();
                // A null Routes makes Select throw, while an empty collection sends an empty list.
                // ConfigureAwait(false) lets the rest of the method run without returning to the
                // captured context.
                var response = await client.ApplicationInventory(
                    request.ServerHostName,
                    request.ServerPath,
                    request.ServerType,
                    request.AppLanguage,
                    request.AppName,
                    new ApplicationInventory
                    {
                        SessionId = request.SessionId,
                        Routes = request.Routes
                            .Select(x => new DiscoveredRoute(x.Signature, x.Verb, x.Url))
                            .ToList()
                    })
                    .ConfigureAwait(continueOnCapturedContext: false);

                // Only these four response values reach the caller, and a non-success status is
                // returned here, not thrown.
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
