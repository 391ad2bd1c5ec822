/*
 * Turns a MediatR command describing a server, an application and its library observations into a
 * usage report. It sends the report through a client taken from the cache and reduces the HTTP
 * response to a command result. The handler holds no state beyond the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrario.TeamServer.Clients.TeamServer.Models;
using Telrario.TeamServer.RestEase;
using MediatR;

namespace Telrario.TeamServer.Services.Commands
{
    public static class SendObservedLibraryUsageReport
    {
        /// <summary>
        /// Server and application fields other than AppPath become separate arguments of the client
        /// call, while Observations forms the report body.
        /// </summary>
        public record Command(
            string ServerHostName,
            string ServerPath,
            string ServerType,
            string AppLanguage,
            string AppName,
            string AppPath,
            IReadOnlyCollection<Observation> Observations) : IRequest<ITeamServerCommandResult>;

        /// <summary>
        /// Each observation maps one-to-one onto a LibraryUsageObservation with the same Id and
        /// Names.
        /// </summary>
        public record Observation(string Id, IReadOnlyCollection<string> Names);

        public class Handler : IRequestHandler<Command, ITeamServerCommandResult>
        {
            private readonly ITeamServerClientCache _clientCache;

            public Handler(ITeamServerClientCache clientCache)
            {
                _clientCache = clientCache;
            }

            public async Task<ITeamServerCommandResult> Handle(Command request, CancellationToken cancellationToken)
            {
                // A client is fetched from the cache on every request rather than kept in a field.
                var client = _clientCache.Get();
                var (serverHostName, serverPath, serverType, appLanguage, appName, _, observations) = request;
                // ToList runs the projection before sending, so an empty Observations collection
                // yields a report with an empty list.
                var observedLibraryReport = new ObservedLibraryUsageReport
                {
                    Observations = observations
                        .Select(x => new LibraryUsageObservation
                        {
                            Id = x.Id,
                            Names = x.Names
                        })
                        .ToList()
                };
                var response = await client.LibraryUsage(
                    serverHostName,
                    serverPath,
                    serverType,
                    appLanguage,
                    appName,
                    observedLibraryReport);

                // Only these four response values are returned to the caller.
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
