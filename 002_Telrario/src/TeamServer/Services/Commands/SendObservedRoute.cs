/*
 * Handles a MediatR command that reports an observed HTTP route to the team server. The handler
 * takes a client from a shared cache, sends the route together with the server and application
 * identifiers, and copies the HTTP outcome into a plain result object. The command's sources are
 * mapped one by one into the client's event source model.
 */
namespace Telrario.TeamServer.Services.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Telrario.TeamServer.Clients.TeamServer;
    using global::Telrario.TeamServer.Clients.TeamServer.Models;
    using MediatR;

    public static class SendObservedRoute
    {
        /// <summary>
        /// Sources must not be null, because the handler projects it with Select.
        /// </summary>
        public record Command(string ServerHostName, string ServerPath, string ServerType, string AppLanguage, string AppName, string AppPath, string SessionId, IReadOnlyCollection<Source> Sources, string Signature, string Verb, string Url): IRequest<ITeamServerCommandResult>;

        public record Source(string Name, string Type);

        public class Handler: IRequestHandler<Command, ITeamServerCommandResult>
        {
            private readonly ITeamServerClientCache _clientCache;

            public Handler(ITeamServerClientCache clientCache)
            {
                _clientCache = clientCache;
            }

            public async Task<ITeamServerCommandResult> Handle(SendObservedRoute.Command request, CancellationToken cancellationToken)
            {
                // The client is fetched from the cache on every request instead of being kept in a
                // field, so whichever client the cache holds at that moment is used.
                var client = _clientCache.Get();
                
                // The first five arguments identify the server and the application. The route
                // itself travels as an ObservedRoute body whose Sources list is built fresh with
                // ToList.
                var response = await client.RouteObserved(
                    request.ServerHostName,
                    request.ServerPath,
                    request.ServerType,
                    request.AppLanguage,
                    request.AppName,
                    new ObservedRoute
                    {
                        SessionId = request.SessionId,
                        Verb = request.Verb,
                        Url = request.Url,
                        Signature = request.Signature,
                        Sources = request.Sources.Select(x => new EventSource()
                        {
                            Name = x.Name,
                            Type = x.Type
                        }).ToList()
                    }
                );
                
                // Only status details are copied out, so callers can check success, the status
                // code, any Retry-After delay and the request URI.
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

    /// <summary>
    /// A mutable result filled in by the handler, and RetryAfterHeaderValue is nullable so that an
    /// absent delay can be represented.
    /// </summary>
    public class TeamServerCommandResult: ITeamServerCommandResult
    {
        public bool IsSuccessStatusCode { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public Uri RequestUri { get; set; }
        public TimeSpan? RetryAfterHeaderValue { get; set; }
    }
}
