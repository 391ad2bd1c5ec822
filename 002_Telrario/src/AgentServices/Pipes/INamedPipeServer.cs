using System.Threading;
using System.Threading.Tasks;

namespace Telrario.AgentServices.Pipes
{
    public interface INamedPipeServer
    {
        Task Start(CancellationToken cancellationToken);
        void Stop();
    }
}
