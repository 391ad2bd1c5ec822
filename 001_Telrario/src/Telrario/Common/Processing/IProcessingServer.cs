using System.Threading;
using System.Threading.Tasks;

namespace Telrario.Common.Processing
{
    /// <summary>
    /// A long running unit of work hosted by a <see cref="IProcessingServerWorker"/>.
    /// </summary>
    public interface IProcessingServer
    {
        string Name { get; }

        Task Process(CancellationToken cancellationToken, ProcessingServerContext processingServerContext);
    }
}
