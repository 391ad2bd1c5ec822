using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.Pipes
{
    /// <summary>
    /// The named pipe the in-process sensors send their messages on.
    /// </summary>
    public interface INamedPipeServer
    {
        Task Start(CancellationToken cancellationToken);
        void Stop();
    }
}
