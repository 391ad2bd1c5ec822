/*
 * Implements the team server service without doing any work: enqueued commands are dropped and
 * disposal does nothing.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Telrario.TeamServer.Services.Commands;

namespace Telrario.TeamServer.Services
{
    public class FakeTeamServerService : ITeamServerService
    {
        public void Dispose()
        { }

        public Task Start(CancellationToken cancellationToken)
        {
            // A delay of -1 never elapses, so Start finishes only when the token is cancelled.
            return Task.Delay(-1, cancellationToken);
        }

        public void EnqueueCommand(IRequest<ITeamServerCommandResult> command)
        { }
    }
}
